// A short host: it does the host application's part in loading the plug-in and no more.
// Usage: Host [latitude longitude course speed]
using System;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Xml.Serialization;
using Stubs.Host;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.Plugins.MapCatalogPlugin;

namespace Host
{
    /// <summary>
    /// Builds the plug-in through MEF, loads its saved properties, places its menu controls in a
    /// ribbon, can feed one GPS fix from the command line, and saves the properties again when the
    /// window closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The event name the position is raised under; it must match, character for character, the
        /// name handlers registered for.
        /// </summary>
        private const string GPS_POSITION = "cz.welnevel.navis.plugins.gps:position";

        /// <summary>
        /// Resolved from the base directory, which Main also makes the current directory, so the
        /// load and the save both use the file beside the executable.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapCatalogProperties.xml");

        /// <summary>
        /// WPF requires a single-threaded apartment, and building the window and ribbon controls on
        /// any other thread throws.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The host runs in its own folder, where the plug-in's Process.Start finds DLSNGMapDownloader.exe
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Created first and run last: Run(window) at the end shows the window and blocks until
            // the application shuts down.
            var application = new Application();

            // The plug-in's assembly and the host services from stubs/ (event manager, map view)
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(MapCatalogPlugin).Assembly),
                new AssemblyCatalog(typeof(MapView).Assembly)));
            var plugin = container.GetExportedValue<MapCatalogPlugin>();
            var properties = container.GetExportedValue<MapCatalogProperties>();

            // One serializer serves both the load below and the save when the window closes.
            var serializer = new XmlSerializer(typeof(MapCatalogProperties));
            if (File.Exists(SettingsFile))
            {
                // The loaded values are copied into the composed instance through Update rather
                // than replacing it, so anything already holding that instance sees them.
                using (var reader = File.OpenText(SettingsFile)) properties.Update(serializer.Deserialize(reader));
            }
            else
            {
                // Updating from itself changes no values, but Update still runs, so the after-load
                // step happens whether or not a settings file exists.
                properties.Update(properties);
            }
            // Cast to the concrete view because Initialize and RaiseZoomToDataSet are not on
            // IMapView; Initialize plays the host saying its map is ready, after the settings are
            // loaded.
            var mapView = (MapView)container.GetExportedValue<IMapView>();
            mapView.Initialize();

            // As another plug-in would
            var mapCatalog = container.GetExportedValue<IMapCatalog>();
            // A default is chosen only when the settings restored no active data set and the
            // catalog holds at least one; with zero data sets nothing is activated.
            if (properties.ActiveMapDataSet == null && mapCatalog.DataSetsCount > 0) mapCatalog.SetActiveDefaultDataSet();

            // Menu registrations address groups by tab and group Name, here HomeTab/MapGroup, not
            // by header.
            var group = new RibbonGroup { Name = "MapGroup", Header = "Map" };
            var zoomToDataSet = new RibbonButton { Label = "Zoom to data set" };
            zoomToDataSet.Click += (sender, e) => mapView.RaiseZoomToDataSet();
            group.Items.Add(zoomToDataSet);
            var tab = new RibbonTab { Name = "HomeTab", Header = "Home" };
            tab.Items.Add(group);
            // The application menu has to exist before the loop, which adds application-menu items
            // to it.
            var ribbon = new Ribbon { ApplicationMenu = new RibbonApplicationMenu() };
            ribbon.Items.Add(tab);

            // Each menu control goes where its registration says
            foreach (var type in new[] { typeof(AvailableMapsMenuBtn), typeof(ImportDataSetRibbonApplictionMenuItem), typeof(StartMapDownloaderRibbonApplictionMenuItem) })
            {
                var menuControl = MenuControl.GetMenuControl(type);
                var registration = menuControl.Registration;
                if (registration.MenuType == MenuControlType.ApplictionMenu)
                {
                    ribbon.ApplicationMenu.Items.Add(menuControl.Control);
                    continue;
                }
                // The path is read as tab name, then group name: "HomeTab/MapGroup" gives HomeTab
                // and MapGroup. A path without '/' throws on path[1], and Single throws when no
                // tab or group has that name, or when more than one does.
                var path = registration.Path.Split('/');
                var items = ribbon.Items.OfType<RibbonTab>().Single(t => t.Name == path[0]).Items.OfType<RibbonGroup>().Single(g => g.Name == path[1]).Items;
                // Index -1 appends; any other index inserts at that position, so an index past the
                // group's item count throws.
                if (registration.Index == -1) items.Add(menuControl.Control);
                else items.Insert(registration.Index, menuControl.Control);
            }

            // Order matters here: the ribbon docks top, then the catalog page docks right, and the
            // map control, added last, fills the rest because LastChildFill is true by default.
            var content = new DockPanel();
            DockPanel.SetDock(ribbon, Dock.Top);
            content.Children.Add(ribbon);
            var catalogPage = properties.GetControl();
            DockPanel.SetDock(catalogPage, Dock.Right);
            content.Children.Add(catalogPage);
            content.Children.Add(mapView.MapControl);
            var window = new Window { Title = plugin.Title, Width = 1024, Height = 640, Content = content };
            // Each close overwrites the file with the current properties, so changes made while
            // running are there at the next start.
            window.Closed += (sender, e) =>
            {
                using (var writer = File.CreateText(SettingsFile)) serializer.Serialize(writer, properties);
            };

            // Exactly four arguments are needed; any other count starts without a fix. They are
            // parsed with the invariant culture, so "Host 50.08 14.42 90 12" gives latitude 50.08,
            // longitude 14.42, course 90 and speed 12. A value that is not a number throws before
            // the window opens.
            if (args.Length == 4)
            {
                var values = args.Select(arg => double.Parse(arg, CultureInfo.InvariantCulture)).ToArray();
                // Raised with a null sender through the container's event manager, so only
                // handlers already registered under GPS_POSITION at this point receive it.
                container.GetExportedValue<IPluginEventManager>().RaiseEvent(null, new PluginEvent(GPS_POSITION)
                {
                    Data = { { "latitude", values[0] }, { "longitude", values[1] }, { "course", values[2] }, { "speed", values[3] } }
                });
                // The host's follow mode
                mapView.SetMapMode(MapActionType.AutoPan);
            }

            // Blocks until the application shuts down; the Closed handler has saved the settings
            // by then.
            application.Run(window);
        }
    }
}
