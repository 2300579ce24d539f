/*
 * A MEF-exported plugin that connects the map catalog visualizer to the rest of the application.
 * When composition finishes, OnImportsSatisfied subscribes to GPS position events and wires the
 * import and downloader menu items to commands on the imported MapCatalogVisualizer. NotifyEvent
 * then copies each GPS event into the visualizer's BoatModel, so both methods depend on that
 * import being filled first.
 */
using System;
using System.ComponentModel.Composition;
using WELNEVEL.Framework.Rawe.Core;
using NLog;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    [Export]
    public class MapCatalogPlugin : SinglePlugin
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Construction

        public MapCatalogPlugin()
        {
        }

        #endregion Construction

        #region Public Properties

        public override string Title
        {
            get { return TH.Localise(TH.TITLE); }
        }

        #endregion Public Properties

        #region Protected Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        #endregion


        #region Private Properties

        /// <summary>
        /// MEF fills this before OnImportsSatisfied runs. Both OnImportsSatisfied and NotifyEvent
        /// dereference it, so it must be set before either of them is called.
        /// </summary>
        [Import]
        private MapCatalogVisualizer MapCatalogVisualizer { get; set; }

        #endregion

        #region IEventHandlerImplementation

        public override void OnImportsSatisfied()
        {
            try
            {
                _eventManager.RegisterEvent(this, GPS_POSITION);

                // The menu controls are found by type and cast with as. If the lookup yields null,
                // or the item has not been built yet, the property access throws, and the catch
                // logs the exception and rethrows it.
                ImportDataSetRibbonApplictionMenuItem btn = MenuControl.GetMenuControl(typeof(ImportDataSetRibbonApplictionMenuItem)) as ImportDataSetRibbonApplictionMenuItem;
                btn.ImportMenuItem.Command = this.MapCatalogVisualizer.ImportDataSet;

                StartMapDownloaderRibbonApplictionMenuItem startDownloaderBtn = MenuControl.GetMenuControl(typeof(StartMapDownloaderRibbonApplictionMenuItem)) as StartMapDownloaderRibbonApplictionMenuItem;
                startDownloaderBtn.DownloadMenuItem.Command = this.MapCatalogVisualizer.StartMapDownloaderCmd;
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }
        }

        // Know events:
        private const string GPS_POSITION = "cz.welnevel.navis.plugins.gps:position";

        public override void NotifyEvent(IPluginInfo sender, PluginEvent e)
        {
            // Event names other than the GPS position name fall through the switch and are
            // ignored.
            switch (e.Name)
            {
                case GPS_POSITION:
                    // Course and speed are updated only when both keys are present; otherwise the
                    // previous COG and SOG stay. Position is handled separately: a message without
                    // both coordinates sets latitude and longitude to NaN instead of keeping the
                    // last fix.
                    if (e.Data.ContainsKey("course") && e.Data.ContainsKey("speed"))
                    {
                        this.MapCatalogVisualizer.BoatModel.COG = (double)e.Data["course"];
                        this.MapCatalogVisualizer.BoatModel.SOG = (double)e.Data["speed"];
                    }

                    if (e.Data.ContainsKey("longitude") && e.Data.ContainsKey("latitude"))
                    {                       
                        this.MapCatalogVisualizer.BoatModel.Latitude = (double)e.Data["latitude"];
                        this.MapCatalogVisualizer.BoatModel.Longitude = (double)e.Data["longitude"];
                    }
                    else
                    {
                        this.MapCatalogVisualizer.BoatModel.Latitude = double.NaN;
                        this.MapCatalogVisualizer.BoatModel.Longitude = double.NaN;
                    }
                    break;
            }
        }

        #endregion // IEventHandlerImplementation
    }
}
