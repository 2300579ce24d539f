// Stand-in for the host application's event manager, which the host hands to plug-ins
// through MEF: the host is not available.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using WELNEVEL.Framework.Rawe.Core;

namespace Stubs.Host
{
    /// <summary>Delivers a raised event to every handler registered for its name.</summary>
    [Export(typeof(IPluginEventManager))]
    public class PluginEventManager : IPluginEventManager
    {
        private readonly Dictionary<string, List<SinglePlugin>> _handlers = new Dictionary<string, List<SinglePlugin>>();

        public void RegisterEvent(SinglePlugin handler, string eventName)
        {
            List<SinglePlugin> handlers;
            if (!_handlers.TryGetValue(eventName, out handlers)) _handlers.Add(eventName, handlers = new List<SinglePlugin>());
            handlers.Add(handler);
        }

        public void RaiseEvent(object sender, PluginEvent pluginEvent)
        {
            List<SinglePlugin> handlers;
            if (!_handlers.TryGetValue(pluginEvent.Name, out handlers)) return;
            foreach (var handler in handlers.ToList()) handler.NotifyEvent(sender as IPluginInfo, pluginEvent);
        }
    }
}
