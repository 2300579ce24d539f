// A short host: it does the host application's part in loading the plug-in and no more.
// Usage: Host [latitude longitude course speed]
using System;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Stubs.Host;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.Plugins.MapCatalogPlugin;

namespace Host
{
    public static class Program
    {
        private const string GPS_POSITION = "cz.welnevel.navis.plugins.gps:position";

        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapCatalogProperties.xml");

        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application();

            // The plug-in's assembly and the host services from stubs/ (event manager, map view)
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(MapCatalogPlugin).Assembly),
                new AssemblyCatalog(typeof(MapView).Assembly)));
            var plugin = container.GetExportedValue<MapCatalogPlugin>();
            var properties = container.GetExportedValue<MapCatalogProperties>();

            var serializer = new XmlSerializer(typeof(MapCatalogProperties));
            if (File.Exists(SettingsFile))
            {
                using (var reader = File.OpenText(SettingsFile)) properties.Update(serializer.Deserialize(reader));
            }
            else
            {
                properties.Update(properties);
            }
            ((MapView)container.GetExportedValue<IMapView>()).Initialize();

            var menu = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var type in new[] { typeof(AvailableMapsMenuBtn), typeof(ImportDataSetRibbonApplictionMenuItem), typeof(StartMapDownloaderRibbonApplictionMenuItem) })
                menu.Children.Add(MenuControl.GetMenuControl(type).Control);
            var content = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            content.Children.Add(menu);
            content.Children.Add(properties.GetControl());
            var window = new Window { Title = plugin.Title, Width = 640, Height = 480, Content = content };
            window.Closed += (sender, e) =>
            {
                using (var writer = File.CreateText(SettingsFile)) serializer.Serialize(writer, properties);
            };

            if (args.Length == 4)
            {
                var values = args.Select(arg => double.Parse(arg, CultureInfo.InvariantCulture)).ToArray();
                container.GetExportedValue<IPluginEventManager>().RaiseEvent(null, new PluginEvent(GPS_POSITION)
                {
                    Data = { { "latitude", values[0] }, { "longitude", values[1] }, { "course", values[2] }, { "speed", values[3] } }
                });
            }

            application.Run(window);
        }
    }
}
