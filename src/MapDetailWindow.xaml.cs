/*
 * Shows a map's metadata in a window that binds to itself under a localized title, and turns a
 * button click into a plugin event. A caller must set MapMetadata and EventManager before the
 * button is clicked, because Button_Click reads the metadata's name and raises its event through
 * the manager. A name that begins with "kort", in any case, yields a map key: the text after those
 * four characters, cut at the first underscore. The key is sent under "mapKey", and other names
 * raise nothing. The load, unload and double-click handlers do no work.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx;
using NLog;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    /// <summary>
    /// Interaction logic for MapDetailWindow.xaml
    /// </summary>
    public partial class MapDetailWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private MapMetadata _mapMetadata;
        /// <summary>
        /// Starts as the localized map detail title, looked up once when the window is built.
        /// </summary>
        private string _mapDetail = TH.Localise(TH.C_MAP_DETAIL_TITLE);
        private IPluginEventManager _eventManager = null;

        public MapDetailWindow()
        {
            InitializeComponent();

            // With the window as its own DataContext, XAML bindings reach MapDetail and
            // MapMetadata directly, and their setters signal changes so the view can refresh.
            this.DataContext = this;
            
        }
        
        public string MapDetail
        {
            get { return _mapDetail; }
            set { _mapDetail = value; PropertyChanged.Raise(() => this.MapDetail); }
        }

        public IPluginEventManager EventManager
        {
            get { return _eventManager; }
            set { _eventManager = value; }
        }

        public MapMetadata MapMetadata
        {
            get
            {
                return _mapMetadata;
            }
            set
            {
                _mapMetadata = value;
                PropertyChanged.Raise(() => this.MapMetadata);
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _logger.Trace("Start");
            var eventType = "WELNEVEL.NAVIS.Plugins.MapCatalogPlugin:MapMetadata";
            var pEvent = new PluginEvent(eventType);
            if (_mapMetadata.Name.StartsWith(
                "kort",
                StringComparison.CurrentCultureIgnoreCase))
            {
                // For "Kort12_B" this gives "12_B", and the split below keeps "12". A name like
                // "kort7" gives "7" unchanged.
                var mapKey = _mapMetadata.Name.Substring(4);
                _logger.Debug(string.Format("MapKey: {0}", mapKey));
                if(mapKey.Contains('_')){
                    var split = mapKey.Split('_');
                    mapKey = split[0];
                }
                pEvent.Data.Add("mapKey", mapKey);
                _eventManager.RaiseEvent(this, pEvent);
            }
            _logger.Trace("End");
        }
    }
}
