// Stand-in for the host framework's plug-in base library (plug-ins, events, menu controls,
// plug-in properties): the library is not available.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELNEVEL.SystemEx;

namespace WELNEVEL.Framework.Rawe.Core
{
    public interface IPluginInfo
    {
    }

    public class PluginEvent
    {
        public PluginEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();
    }

    /// <summary>The host's event manager, handed in through MEF.</summary>
    public interface IPluginEventManager
    {
        void RegisterEvent(SinglePlugin handler, string eventName);

        void RaiseEvent(object sender, PluginEvent pluginEvent);
    }

    public abstract class SinglePlugin : IPluginInfo, IPartImportsSatisfiedNotification, IDisposable
    {
        [Import(typeof(IPluginEventManager))]
        protected IPluginEventManager _eventManager = null;

        public abstract string Title { get; }

        public virtual void OnImportsSatisfied()
        {
        }

        public virtual void NotifyEvent(IPluginInfo sender, PluginEvent e)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public enum MenuControlType { Ribbon, ApplictionMenu }

    public class MenuControlRegistration
    {
        public string Path { get; set; }

        public int Index { get; set; }

        public MenuControlType MenuType { get; set; }
    }

    /// <summary>A ribbon or menu control that a plug-in adds; one instance per type.</summary>
    public abstract class MenuControl
    {
        private static readonly Dictionary<Type, MenuControl> _menuControls = new Dictionary<Type, MenuControl>();

        public FrameworkElement Control { get; private set; }

        /// <summary>Where the host places Control.</summary>
        public MenuControlRegistration Registration { get; private set; }

        public static MenuControl GetMenuControl(Type type)
        {
            lock (_menuControls)
            {
                MenuControl menuControl;
                if (!_menuControls.TryGetValue(type, out menuControl))
                {
                    menuControl = (MenuControl)Activator.CreateInstance(type);
                    menuControl.Control = menuControl.GetRegistrationControl();
                    menuControl.Registration = menuControl.GetRegistration();
                    _menuControls.Add(type, menuControl);
                }
                return menuControl;
            }
        }

        protected abstract MenuControlRegistration GetRegistration();

        protected abstract FrameworkElement GetRegistrationControl();
    }

    public abstract class APluginProperties<T> : NotifyPropertyChanged where T : APluginProperties<T>
    {
        public event EventHandler Updated;

        public abstract IPluginInfo GetPluginInfo();

        public abstract UserControl GetControl();

        /// <summary>
        /// Copies the persisted properties (public, read-write, not [XmlIgnore]) from obj into this
        /// object, then raises Updated.
        /// </summary>
        public virtual void Update(object obj)
        {
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(XmlIgnoreAttribute), true));
            foreach (var property in properties)
                property.SetValue(this, property.GetValue(obj, null), null);
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
