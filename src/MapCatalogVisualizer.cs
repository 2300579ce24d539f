using System.Windows.Controls.Ribbon;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.MapSuiteEx;
using WELNEVEL.MapSuiteEx.WPF;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.MapRegister;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx.WPF;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;


namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    [Export(typeof(IMapCatalog))]
    [Export]
    public partial class MapCatalogVisualizer : IPartImportsSatisfiedNotification, INotifyPropertyChanged, IMapCatalog
    {
        #region Constants

        private const bool IS_MAP_CATALOG_MOUSE_WHEEL_ZOOM = true;

        // Map catalog overlay constants
        private const int MAP_CATALOG_OVERLAY_INDEX = 3;
        private const string MAP_CATALOG_OVERLAY_KEY = "MapCatalogPlugin.MapCatalogOverlay";
        private const string EXTENTS_LAYER_KEY = "MapCatalogPlugin.ExtentsLayer";

        #endregion Constants
        #region Fields

        private Overlay _mapCatalogOverlay = null;

        private RibbonSplitButton _availableMapsButton;


        private BoatModel _boatModel = new BoatModel();
        private ICommand _zoomToActiveMapDataSetCommand;
        private ICommand _zoomToBestMapScaleCommand;
        private ICommand _zoomToBestMapScaleCtxCommand;
        private ICommand _showMapInfoCommand;
        private ICommand _zoomToMapCommand;
        private ICommand _zoomToMapCtxCommand;
        private ICommand _zoomToShowMapCommand;
        private ICommand _startMapDownloaderCmd;
        private MapDataSetExtentLayer _extentsLayer;
        private MenuItem _availableMapsCtxMenuItem;
        private MenuItem _allMapsCtxMenuItem;
        private Timer _timer = new Timer(20000);

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        [Import(typeof(IPluginEventManager))]
        private IPluginEventManager _eventManager = null;

        // IsAutoBestMap is used to control the periodic update of the best map

        private bool _isAutoBestMap = false;

        // Flag indicating if currently initializing the map

        private bool _initializingMap = false;

        // NoDataImage is used when a tile cannot be found

        private BitmapImage _noDataImage;

        #endregion Fields

        #region Constructors

        public MapCatalogVisualizer()
        {
            // Setup NoDataImage

            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _noDataImage = new BitmapImage();
            _noDataImage.BeginInit();
            _noDataImage.CacheOption = BitmapCacheOption.OnLoad;
            _noDataImage.UriSource = new Uri("pack://application:,,,/MapCatalogPlugin;component/icons/noDataTile.png", UriKind.Absolute);
            _noDataImage.EndInit();
            // Freezing makes the image usable from threads other than the one that created it, and
            // OnLoad reads the whole image when EndInit runs.
            _noDataImage.Freeze();
        }

        #endregion Constructors

        #region MEFProperties

        [Import]
        private IMapView MapView
        {
            get;
            set;
        }

        [Import]
        private MapCatalogProperties Properties
        {
            get;
            set;
        }

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public BoatModel BoatModel
        {
            get
            {
                return _boatModel;
            }
            set
            {
                _boatModel = value;
            }
        }

        public int DataSetsCount
        {
            get
            {
                return Properties.AvailableMapDataSets.Count();
            }
        }

        public bool IsAutoBestMap
        {
            get
            {
                return _isAutoBestMap;
            }

            set
            {
                // Auto best map can only be on while the view follows the boat; a true value is
                // dropped when MapView.IsAutoPan is false, and the timer is enabled or disabled to
                // match the stored value.
                _isAutoBestMap = value && MapView.IsAutoPan;
                PropertyChanged.Raise(() => IsAutoBestMap);
                _timer.Enabled = _isAutoBestMap;
            }
        }

        public ICommand StartMapDownloaderCmd
        {
            get
            {
                if (_startMapDownloaderCmd == null)
                    _startMapDownloaderCmd = new RelayCommand((param) => StartMapDownloader());
                return _startMapDownloaderCmd;
            }
        }

        public ICommand ImportDataSet
        {
            get
            {
                return new RelayCommand((param) =>
                    {
                        var mapRegisterWindow = new MapRegisterWindow();
                        mapRegisterWindow.Owner = Application.Current.MainWindow;
                        mapRegisterWindow.ShowDialog();
                        Properties.AutoRegisterMapDataSets();
                    });
            }
        }

        public ICommand ZoomToActiveMapDataSetCommand
        {
            get
            {
                if (_zoomToActiveMapDataSetCommand == null)
                    _zoomToActiveMapDataSetCommand = new RelayCommand(
                        (param) => ZoomToMapDataSet(Properties.ActiveMapDataSet),
                        (param) => Properties != null && Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.HasExtent && MapView != null
                        );
                return _zoomToActiveMapDataSetCommand;
            }
        }

        public ICommand ZoomToShowMapCommand
        {
            get
            {
                if (_zoomToShowMapCommand == null)
                    _zoomToShowMapCommand = new RelayCommand(
                        (param) => {
                            // Showing a chosen map turns off auto best map and, while the view is
                            // following the boat, switches to pan mode so neither the timer nor
                            // the follow mode moves the view away again.
                            IsAutoBestMap = false; 
                            if(MapView.IsAutoPan) MapView.SetMapMode(MapActionType.Pan);
                            ZoomToShowMap(param as MapMetadata); 
                        }, (param) => Properties != null && param != null);
                return _zoomToShowMapCommand;
            }
        }

        private void ZoomToShowMap(MapMetadata map)
        {
            if (map == null) return;
            try
            {
                var ptToShow = new TPointShape(map.Shape.GetCenterPoint(), map.MapDataSet.SRS);

                ZoomToMap(map, ptToShow);
            }
            catch (Exception ex)
            {
                logger.Error("ZoomToShowMap", ex);
            }
          
        }

        public ICommand ZoomToBestMapScaleCommand
        {
            get
            {
                if (_zoomToBestMapScaleCommand == null)
                    _zoomToBestMapScaleCommand = new RelayCommand(
                        (param) => ZoomToBestMapScale(false), 
                        (param) => Properties != null && Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.ContainsMapMetadata );
                return _zoomToBestMapScaleCommand;
            }
        }

        public ICommand ZoomToBestMapScaleCtxCommand
        {
            get
            {
                if (_zoomToBestMapScaleCtxCommand == null)
                    _zoomToBestMapScaleCtxCommand = new RelayCommand(
                        (param) => ZoomToBestMapScale(true),
                        (param) => Properties != null && Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.ContainsMapMetadata);
                return _zoomToBestMapScaleCtxCommand;
            }
        }

        public ICommand ShowMapInfoCommand
        {
            get
            {
                if (_showMapInfoCommand == null)
                    _showMapInfoCommand = new RelayCommand((param) => ShowMapInfo(Properties.ActiveMapDataSet),
                        (param) => Properties != null && Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.ContainsMapMetadata);
                return _showMapInfoCommand;
            }
        }

        public ICommand ZoomToMapCommand
        {
            get
            {
                if (_zoomToMapCommand == null)
                    _zoomToMapCommand = new RelayCommand(
                        (param) => {
                            // A manual map choice stops the timer-driven best-map zoom so it does
                            // not override the user's choice.
                            IsAutoBestMap = false;
                                ZoomToMap(param as MapMetadata, FindZoomPoint(false));
                            },
                        (param) => Properties != null && param != null);
                return _zoomToMapCommand;
            }
        }

        public ICommand ZoomToMapCtxCommand
        {
            get
            {
                if (_zoomToMapCtxCommand == null)
                    _zoomToMapCtxCommand = new RelayCommand(
                        (param) => {
                            IsAutoBestMap = false;
                            ZoomToMap(param as MapMetadata, FindZoomPoint(true));
                        }, 
                        (param) =>  Properties != null && Properties.ActiveMapDataSet != null && param != null && Properties.ActiveMapDataSet.ContainsMapMetadata);
                return _zoomToMapCtxCommand;
            }
        }

        #endregion Properties
        #region Methods

        public void OnImportsSatisfied()
        {
            try
            {
                // Set _timer interval to BestMapTimerInterval
                _timer.Interval = Properties.BestMapTimerInterval;

                // Subscribe to property changed events of Properties
                Properties.PropertyChanged += Properties_PropertyChanged;
                Properties.ActiveMapDataSetChanged += Properties_ActiveMapDataSetChanged;

                // Subscribe to update event of Properties
                Properties.Updated +=Properties_Updated;

                // Add context menu items
                AddContextMenuItems();

                // Add menu buttons
                _availableMapsButton = MenuControl.GetMenuControl(typeof(AvailableMapsMenuBtn)).Control as RibbonSplitButton;
                // A click on the split button zooms to the best scale, and its checked state is
                // bound two-way to IsAutoBestMap.
                _availableMapsButton.Command = this.ZoomToBestMapScaleCommand;
                _availableMapsButton.DropDownOpened += AvailableMapsButton_DropDownOpened;
                _availableMapsButton.SetBinding(RibbonSplitButton.IsCheckedProperty, new Binding("IsAutoBestMap") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                // Subscribe to SRS changes on map
                MapView.MapSRSChanged += MapView_MapSRSChanged;

                // Disable MapView.MapControl's mouse wheel zoom
                MapView.MapControl.Map.IsMouseWheelZoomEnabled = false;

                // Subscribe to MapControl_MouseWheel
                if (IS_MAP_CATALOG_MOUSE_WHEEL_ZOOM)
                    MapView.MapControl.Map.MouseWheel += MapControl_MouseWheel;

                // Subscribe to initialization of the map
                MapView.MapInitialized += MapView_MapInitialized;

                // Subscribe to ZoomToDataSet
                MapView.ZoomToDataSet += MapView_ZoomToDataSet;
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                // The error is logged and then rethrown, so a failed setup still reaches the
                // composition host.
                throw;
            }
        }

        /// <summary>
        /// Update or init _extentsLayer and add to MapView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Properties_Updated(object sender, EventArgs e)
        {
            // Update extents layer

            if (_extentsLayer != null)
            {
                // The old layer is removed by key before a new one is added under the same key, so
                // the view never holds two extent layers.
                MapView.RemoveLayer(EXTENTS_LAYER_KEY);
            }
            _extentsLayer = new MapDataSetExtentLayer(Properties.AvailableMapDataSets);
            // The extents are drawn as outlines only: a transparent fill with a 1-pixel dark grey
            // border at every zoom level up to 20.
            _extentsLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.Transparent, GeoColor.StandardColors.DarkGray, 1);
            _extentsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            // Extents are stored in WGS84 (4326) and projected to the map's current SRS, and the
            // projection is opened before the layer is drawn.
            _extentsLayer.FeatureSource.Projection = Singleton<CachedProjection>.Instance.CreateProjection(4326, MapView.MapSRS);
            _extentsLayer.DrawingExceptionMode = DrawingExceptionMode.DrawException;
            _extentsLayer.MapView = MapView;

            if (!_extentsLayer.FeatureSource.Projection.IsOpen) _extentsLayer.FeatureSource.Projection.Open();

            MapView.AddLayer(EXTENTS_LAYER_KEY, _extentsLayer);
        }
        #region Commands

        public void Import()
        {
            StartMapDownloaderCmd.Execute(null);
        }

        public void SetActiveDefaultDataSet()
        {
            // The first available data set becomes active, or none when the list is empty; the
            // following zoom only runs when the command is allowed to execute.
            Properties.ActiveMapDataSet = Properties.AvailableMapDataSets.FirstOrDefault();
            ZoomToActiveMapDataSetCommand.Execute(null);
        }

        private void StartMapDownloader()
        {
            var psi = new ProcessStartInfo();
            psi.FileName = "DLSNGMapDownloader.exe";
            Process.Start(psi);
        }

        #endregion
        #region Context Menu

        private void AddContextMenuItems()
        {

            var mapCatalogMenuItem = new MenuItem() { Header = TH.Localise(TH.C_MAP_CATALOG) };

            mapCatalogMenuItem.Items.Add(new MenuItem()
            {
                Header = TH.Localise(TH.C_ZOOM_TO_BEST_SCALE),
                ToolTip = TH.Localise(TH.T_ZOOM_TO_BEST_SCALE),
                Command = ZoomToBestMapScaleCtxCommand
            });

            _availableMapsCtxMenuItem = new MenuItem()
            {
                Header = TH.Localise(TH.C_MAPS_AROUND_YOU),
                ToolTip = TH.Localise(TH.T_MAPS_AROUND_YOU)
            };
            _availableMapsCtxMenuItem.Items.Add(new Separator());
            _availableMapsCtxMenuItem.SubmenuOpened += AvailableMapsCtxMenuItem_SubmenuOpened;
            mapCatalogMenuItem.Items.Add(_availableMapsCtxMenuItem);

            _allMapsCtxMenuItem = new MenuItem()
            {
                Header = TH.Localise(TH.C_ALL_MAPS),
                ToolTip = TH.Localise(TH.T_ALL_MAPS)
            };
            _allMapsCtxMenuItem.Items.Add(new Separator());
            _allMapsCtxMenuItem.SubmenuOpened += AllMapsCtxMenuItem_SubmenuOpened;
            mapCatalogMenuItem.Items.Add(_allMapsCtxMenuItem);

            mapCatalogMenuItem.Items.Add(new MenuItem()
            {
                Header = TH.Localise(TH.C_TOP_VIEW_OF_ALL_MAPS),
                ToolTip = TH.Localise(TH.T_TOP_VIEW_OF_ALL_MAPS),
                Command = ZoomToActiveMapDataSetCommand
            });

            mapCatalogMenuItem.Items.Add(new MenuItem()
            {
                Header = TH.Localise(TH.C_SHOW_MAP_INFO),
                ToolTip = TH.Localise(TH.T_SHOW_MAP_INFO),
                Command = ShowMapInfoCommand
            });
            MapView.AddContextMenuItem(mapCatalogMenuItem);


        }

        /// <summary>
        /// Add available maps to RibbonSplitButton.Items
        /// </summary>
        private void AddAvailableMapItems()
        {

            var checkPoint = FindCheckPoint(false);
            var extent = checkPoint.GetBoundingBox();
            AddAvailableMapItems<RibbonMenuItem>(_availableMapsButton.Items, extent, checkPoint.SRS, ZoomToMapCommand);
        }


        private void AddAvailableMapCtxItems(MenuItem menuItem)
        {
            var checkPoint = FindCheckPoint(true);
            var extent = checkPoint.GetBoundingBox();
            AddAvailableMapItems<MenuItem>(menuItem.Items, extent, checkPoint.SRS, ZoomToMapCtxCommand);
        }
        private void AddAllMapCtxItems(MenuItem menuItem)
        {
            // A null extent and SRS 0 list all maps, not just those near a point, sorted by name.
            AddAvailableMapItems<MenuItem>(menuItem.Items, null, 0, ZoomToShowMapCommand, true);
        }

        private void AddAvailableMapItems<T>(ItemCollection items, RectangleShape extent, int srs, ICommand command, bool orderByName = false) where T: MenuItem, new()
        {
            try
            {
                // The items are rebuilt on every open, so the list matches the current position
                // and the data sets registered at that moment.
                items.Clear();

                // Add items for _activeMapDataSet
                AddAvailableMapItems<T>(items, Properties.ActiveMapDataSet, extent, srs, command, orderByName);

                // Add items for any other data set available
                var mapDataSets = Properties.AvailableMapDataSets.Where(ds => Properties.ActiveMapDataSet == null || ds.RegistrationDirectory != Properties.ActiveMapDataSet.RegistrationDirectory);
                if (mapDataSets.Count() > 0)
                {
                    bool addSeparator = false;
                    var menu = new T()
                    {
                        Header = TH.Localise(TH.C_OTHER_DATASETS),
                        ToolTip = TH.Localise(TH.T_OTHER_DATASETS)
                    };
                    foreach (var mapDataSet in mapDataSets)
                    {
                        var item = new T()
                        {
                            Header = String.Format("{0}", mapDataSet.Name),
                            ToolTip = String.Format(TH.Localise(TH.T_MAP_DATA_SET_FORMAT), mapDataSet.Name)
                        };
                        var addedItems = AddAvailableMapItems<T>(item.Items, mapDataSet, extent, srs, command, orderByName);
                        // The separator and the "other data sets" submenu are added only when at
                        // least one other data set produced items, so empty groups are never
                        // shown.
                        addSeparator |= addedItems;

                        if (addedItems)
                        {
                            menu.Items.Add(item);
                        }
                    }
                    if (addSeparator)
                    {
                        items.Add(new Separator());
                        items.Add(menu);
                    }

                }

            }
            catch (Exception ex)
            {
                logger.ErrorException("Add available map items failed", ex);
            }
        }

       

        /// <summary>
        /// Adds one item per map of the data set within the extent, ordered by name or by reference
        /// scale, or the "no maps available" item when there is none. Returns whether maps were added.
        /// </summary>
        private bool AddAvailableMapItems<T>(ItemCollection items, MapDataSetMetadata mapDataSet, RectangleShape extent, int srs, ICommand command, bool orderByName) where T : MenuItem, new()
        {
            var maps = mapDataSet == null ? new MapMetadata[0] : MapDataSetMetadata.FindAvailableMaps(mapDataSet, extent, srs);
            var orderedMaps = (orderByName ? maps.OrderBy(m => m.Name) : maps.OrderBy(m => m.ReferenceScale)).ToList();
            foreach (var map in orderedMaps)
            {
                items.Add(new T()
                {
                    Header = map.Name,
                    ToolTip = String.Format(TH.Localise(TH.T_ZOOM_TO_MAP_FORMAT), map.Name),
                    Command = command,
                    CommandParameter = map
                });
            }
            if (orderedMaps.Count == 0) AddNoMapsAvailableItem(items);
            return orderedMaps.Count > 0;
        }

        private void AddNoMapsAvailableItem(ItemCollection items)
        {
            items.Add(new MenuItem() { Header = TH.Localise(TH.C_NO_MAPS_AVAILABLE), IsEnabled = false });
        }

        private void ZoomToMap(MapMetadata mapMetadata, TPointShape pt)
        {
            logger.Debug("+");

            // Update _activeMapDataset - if different than _activeMapDataset
            if (Properties.ActiveMapDataSet == null) Properties.ActiveMapDataSet = mapMetadata.MapDataSet;
            else if (Properties.ActiveMapDataSet.RegistrationDirectory != mapMetadata.MapDataSet.RegistrationDirectory) Properties.ActiveMapDataSet = mapMetadata.MapDataSet;

            // The point is projected to the map SRS because it may arrive in 4326 (the boat) or in
            // the map SRS (cursor or view centre).
            MapView.ZoomTo(pt.Project(MapView.MapSRS), mapMetadata.BestScale);

            logger.Debug("-");
        }

     

        private void ZoomToMapDataSet(MapDataSetMetadata mapDataSet)
        {
            try
            {
                if (mapDataSet != null && mapDataSet.HasExtent)
                {
                    var extent = mapDataSet.GetExtent();
                    // Leaving auto pan stops the follow mode from pulling the view straight back
                    // to the boat after zooming to the extent.
                    if (MapView.IsAutoPan) MapView.SetMapMode(MapActionType.Pan);
                    MapView.ZoomTo(extent, true);
                }
                else
                {
                    logger.Debug("MapDataSet does not have extent defined.");
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Zoom to dataset failed", ex);
            }
        }
        #endregion Context Menu

        /// <summary>
        /// Zoom to the best scale
        /// </summary>
        /// <param name="checkPoint"></param>
        /// <param name="zoomPoint"></param>
        private void ZoomToBestMapScale(TPointShape checkPoint, TPointShape zoomPoint)
        {
            logger.Debug("+");

            try
            {
                // Find all maps that are relevant
                var maps = FindAvailableMaps(checkPoint);

                // If no maps available, then return
                if (maps.Count() == 0)
                {
                    logger.Debug("No maps available");
                    return;
                }

                // Find best map by looking for minimum reference scale
                var bestMap = maps.MinBy(m => m.ReferenceScale);

                // If the active data set is defined, then find maps from this set and replace 
                // bestMap metadata if scale is smaller or equal as long as scale is
                // greater than zero
                if (Properties.ActiveMapDataSet != null)
                {
                    // activeMaps is filtered from maps, which is known to be non-empty here, but
                    // activeMaps itself may be empty; the null check on min relies on MinBy
                    // returning null for an empty sequence.
                    var activeMaps = maps.Where((m) => m.MapDataSet.RegistrationDirectory == Properties.ActiveMapDataSet.RegistrationDirectory);
                    if (maps.Count() > 0)
                    {
                        var min = activeMaps.MinBy(m => m.ReferenceScale);
                        // A map from the active data set replaces the overall best one when its
                        // reference scale is equal or smaller, so a tie goes to the active data
                        // set.
                        if (min != null && min.ReferenceScale <= bestMap.ReferenceScale)
                        {
                            bestMap = min;
                        }
                    }
                }

                ZoomToMap(bestMap, zoomPoint);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Zoom to best scale failed", ex);
            }

            logger.Debug("-");
        }
        #endregion Methods
        #region Helper Methods

        /// <summary>
        /// Find maps overlapping a given point, in the point's SRS
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private IEnumerable<MapMetadata> FindAvailableMaps(TPointShape pt)
        {
            return FindAvailableMaps(pt.GetBoundingBox(), pt.SRS);
        }

        private IEnumerable<MapMetadata> FindAvailableMaps(RectangleShape extent, int srs)
        {
            List<MapMetadata> maps = new List<MapMetadata>();
            Properties.AvailableMapDataSets.ForEach(mapDataSet => maps.AddRange(MapDataSetMetadata.FindAvailableMaps(mapDataSet, extent, srs)));
            return maps;
        }

        private IEnumerable<MapMetadata> FindAvailableMapsInActiveDataSet(RectangleShape extent, int srs)
        {
            return MapDataSetMetadata.FindAvailableMaps(Properties.ActiveMapDataSet, extent, srs);
        }

        /// <summary>
        /// Popup window with found maps but limited to a single overlying map at the current point
        /// of the mouse position
        /// </summary>
        /// <param name="mapDataSet"></param>
        private void ShowMapInfo(MapDataSetMetadata mapDataSet)
        {
            try
            {
                // Get mouse position and convert to the maps SRS
                var ptCurrent = MapView.ToWorldCoordinate(MapView.ContextMenuPosition);
                var foundMaps = MapDataSetMetadata.FindAvailableMaps(mapDataSet, ptCurrent.GetBoundingBox(), MapView.MapSRS);
                var currentScale = MapView.CurrentScale;

                var map = foundMaps.Where((m) =>
                {
                    return
                        (m.MinScale == null || m.MinScale <= currentScale) &&
                        (m.MaxScale == null || currentScale <= m.MaxScale);

                }).OrderBy(m => m.ZOrder).FirstOrDefault();

                if (map == null) // Should not happen but you never know
                {
                    logger.Debug("No maps available");
                    MessageBox.Show(TH.Localise(TH.C_NO_MAPS_AVAILABLE), TH.Localise(TH.C_NO_MAPS_AVAILABLE_TITLE));
                }
                else
                {
                    MapDetailDialog(map, mapDataSet, currentScale);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Show map info failed", ex);
                MessageBox.Show(TH.Localise(TH.C_SHOW_MAP_INFO_FAILED));

            }
        }


        void MapDetailDialog(MapMetadata map, MapDataSetMetadata mapDataSet, double currentScale)
        {
            logger.Trace("Start");
            string eventStreamCategory = "WELNEVEL.NAVIS.Plugins.MapCatalogPlugin:MapMetadata";

            // Build event
            var evt = new PluginEvent(eventStreamCategory);
            // An event is raised only for maps whose names start with "kort" (case-insensitive);
            // the key is the text after those four characters, cut at the first underscore.
            if (map.Name.StartsWith("kort", StringComparison.CurrentCultureIgnoreCase))
            {

                string mapKey = map.Name.Substring(4);
                logger.Debug($"MapKey: {mapKey}");
                if (mapKey.Contains("_"))
                {
                    var parts = mapKey.Split('_');
                    mapKey = parts[0];
                }

                evt.Data.Add("mapKey", mapKey);
                evt.Data.Add("currentScale", currentScale);
                evt.Data.Add("referenceScale", map.ReferenceScale);
                evt.Data.Add("mapDatasetName", mapDataSet.Name);

                _eventManager.RaiseEvent(this, evt);
            }
            logger.Trace("End");
        }


        private void ActivateMapDataSet(MapDataSetMetadata mapDataSet)
        {
            try
            {
                if (mapDataSet != null)
                {
                    Overlay overlay;
                    switch (mapDataSet.MapDataSetType)
                    {
                        case MapDataSetType.Tcc:
                            overlay = CreateTccOverlay(mapDataSet);

                            // zoom levels needs to navigate to the correct overlay scales 
                            var scaleInfos = (overlay as TccOverlay).GetLevels().OrderBy(scaleInfo => scaleInfo.Level);
                            var zoomLevels = new ZoomLevelSet();
                            scaleInfos.ForEach(scaleInfo => zoomLevels.CustomZoomLevels.Add(new ZoomLevel(scaleInfo.Scale)));

                            // Add zoom levels to map in order to
                            // 1. Match number of zoom levels of the map set levels 19, 20, 21, 22
                            // 2. Set one zoom level double the level 19 level
                            // NB: These added zoom levels are mandatory to allow customized zoom for TCC project
                            var customLevelCount = scaleInfos.Count();
                            var mapLevelCount = MapView.MapControl.Map.ZoomLevelSet.GetZoomLevels().Count();
                            // The first custom level is the starting point for doubling; this
                            // throws if the overlay reports no levels, and the outer catch then
                            // shows the error message.
                            var scale = zoomLevels.CustomZoomLevels[0].Scale;
                            var minimumScale = 590591790d;
                            // Prepend levels, each double the scale of the one before, until the
                            // coarsest scale reaches at least half of 590591790 and the custom set
                            // has at least as many levels as the map's current set. Example: a
                            // coarsest level of 100000 doubles to 200000, 400000 and so on, each
                            // inserted at index 0.
                            while (scale < minimumScale/2d || customLevelCount < mapLevelCount)
                            {
                                scale = scale * 2;
                                zoomLevels.CustomZoomLevels.Insert(0, new ZoomLevel(scale));
                                customLevelCount++;
                            }
                            

                            // Set minimum and maximum the the zoom levels found using GetLevels from overlay
                            // Set ZoomLevelSet to the zoom levels found - note bottom zoom level has to be first in zoomlevelset
                            MapView.MapControl.Map.MinimumScale = zoomLevels.CustomZoomLevels[zoomLevels.CustomZoomLevels.Count - 1].Scale;
                            MapView.MapControl.Map.MaximumScale = zoomLevels.CustomZoomLevels[0].Scale;
                            MapView.MapControl.Map.ZoomLevelSet = zoomLevels;

                            break;
                        case MapDataSetType.Test:
                        default:
                            overlay = CreateTestOverlay(mapDataSet);
                            break;
                    }
                    // The map SRS is set before the overlay is inserted, so the overlay is added
                    // to a map that already uses the data set's projection.
                    MapView.MapSRS = mapDataSet.SRS;
                    SetMapCatalogOverlay(overlay);

                    // Check if the map's extent is currently visible, if this is not the case
                    // then zoom to map data set

                    if (!_initializingMap && mapDataSet.HasExtent)
                    {
                        var areaOverlay = mapDataSet.GetExtent();

                        if (areaOverlay.IsDisjointed(MapView.CurrentExtent))
                        {
                            ZoomToMapDataSet(mapDataSet);
                        }
                    }
                }
                else
                {
                    SetMapCatalogOverlay(null);
                }
                MapView.Refresh();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error opening Map catalog data set", ex);
                MessageBox.Show(TH.Localise(TH.C_ERROR_OPENING_MAP_CATALOG_DATA_SET));
            }
        }

        private void SetMapCatalogOverlay(Overlay overlay)
        {
            // The previous overlay is removed and disposed before it is replaced; passing null
            // just clears it.
            if (_mapCatalogOverlay != null)
            {
                MapView.RemoveOverlay(_mapCatalogOverlay);
                _mapCatalogOverlay.Dispose();
                _mapCatalogOverlay = null;
            }

            if (overlay != null)
            {

                // Add the overlay at index 0 (bottom of all overlays)
                MapView.InsertOverlay(0, MAP_CATALOG_OVERLAY_KEY, overlay, true);
                _mapCatalogOverlay = overlay;
            }

        }

        /// <summary>
        /// Create a TccOverlay based on the given data set
        /// </summary>
        /// <param name="mapDataSet"></param>
        /// <returns></returns>
        private Overlay CreateTccOverlay(MapDataSetMetadata mapDataSet)
        {

            // Get the full connection string
            var connectionString = Path.IsPathRooted(mapDataSet.ConnectionString) ? mapDataSet.ConnectionString : Path.Combine(mapDataSet.RegistrationDirectory, mapDataSet.ConnectionString);
            var tccOverlay = new TccOverlay(connectionString);
            tccOverlay.DrawingExceptionMode = DrawingExceptionMode.DrawException;
            tccOverlay.TileError += OnTccOverlay_TileError;
            return tccOverlay;
        }

        private void OnTccOverlay_TileError(object sender, TileErrorEventArgs e)
        {
            // Tiles with no data show the frozen placeholder image; other tile errors are left as
            // they are.
            if (e.Error == TileErrorTypes.NoData)
            {
                e.Image = _noDataImage;
            }
        }

        /// <summary>
        /// Create a test overlay based on the given data set. The test overlay refers to a graphics overlay that displays a radar indicating the location of the 
        /// map data set as a scaled and rotated radar
        /// </summary>
        /// <param name="mapDataSet"></param>
        /// <returns></returns>
        private static Overlay CreateTestOverlay(MapDataSetMetadata mapDataSet)
        {
            // Add a graphic overlay
            var overlay = new GraphicsOverlay { CurrentSRS = mapDataSet.SRS };

            // Add dome

            var spaceNeedle = new SpaceNeedle()
            {
                Visibility = Visibility.Visible,
                Width = 100,
                Height = 100
            };

            MapCanvas.SetPosition(spaceNeedle, new TPointShape(14, 49, 4326));
            MapCanvas.SetPositionOrigin(spaceNeedle, PositionOrigin.BottomCenter);
            overlay.OverlayCanvas.Children.Add(spaceNeedle);
            return overlay;

        }

        private TPointShape CalculateFuturePosition(double time)
        {
            // Without a fix there is no future position; the null returned here reaches callers
            // that call GetBoundingBox on it.
            if (Double.IsNaN(_boatModel.Latitude) || Double.IsNaN(_boatModel.Longitude)) return null;

            // Calculate using time and speed where time is given in minutes
            var speed = SpeedConverter.KnotsToMs(_boatModel.SOG);
            var heading = _boatModel.COG;

            // Calculate the distance in meters
            var dist = speed * time * 60;
            Coordinate c = new Coordinate(_boatModel.Longitude, _boatModel.Latitude).TranslateByDegree(dist, heading);

            // Convert to Point shape instance
            return new TPointShape(c.Longitude, c.Latitude, 4326);
        }

        /// <summary>
        /// Find location for checking best scale
        /// </summary>
        /// <param name="isCtxPosition"></param>
        /// <returns></returns>


        private TPointShape FindCheckPoint(bool isCtxPosition)
        {
            logger.Debug("+");
            TPointShape checkPoint;
            if (isCtxPosition)
            {
                checkPoint = new TPointShape(MapView.ToWorldCoordinate(MapView.ContextMenuPosition), MapView.MapSRS);
            }
            else if (MapView.IsAutoPan && !Double.IsNaN(_boatModel.Latitude) && !Double.IsNaN(_boatModel.Longitude))
            {
                checkPoint = CalculateFuturePosition(Properties.BestMapEstimateTime);
            }
            else
            {
                checkPoint = new TPointShape(MapView.CurrentExtent.GetCenterPoint(), MapView.MapSRS);
            }
            logger.Debug("-");
            return checkPoint;
        }

        /// <summary>
        /// Find location for zooming in
        /// </summary>
        /// <param name="isCtxPosition"></param>
        /// <returns></returns>
        private TPointShape FindZoomPoint(bool isCtxPosition)
        {
            logger.Debug("+");
            TPointShape zoomPoint;
            if (isCtxPosition)
            {
                zoomPoint = new TPointShape(MapView.ToWorldCoordinate(MapView.ContextMenuPosition), MapView.MapSRS);
            }
            else if (MapView.IsAutoPan && !Double.IsNaN(_boatModel.Latitude) && !Double.IsNaN(_boatModel.Longitude))
            {
                zoomPoint = new TPointShape(_boatModel.Longitude, _boatModel.Latitude, 4326);
            }
            else
            {
                zoomPoint = new TPointShape(MapView.CurrentExtent.GetCenterPoint(), MapView.MapSRS);
            }
            logger.Debug("-");
            return zoomPoint;
        }

        private void ZoomToBestMapScale(bool isCtxPosition)
        {
            // Calculate check point and zoom point - these could be the same and can, depending on the state, be the
            // current position or the center of the current view
            TPointShape checkPoint = FindCheckPoint(isCtxPosition);
            TPointShape zoomPoint = FindZoomPoint(isCtxPosition);
            ZoomToBestMapScale(checkPoint, zoomPoint);

        }



        /// <summary>
        /// Check if any maps happens to be visible on the active data set at the given scale, where
        /// the check checks the center part of the map (not in the edges)
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        private bool IsAnyMapVisible(double scale)
        {
            if (Properties.ActiveMapDataSet == null) return false;
            if (!Properties.ActiveMapDataSet.ContainsMapMetadata) return false;

            var map = MapView.MapControl.Map;

            // The candidate extent is what the current view would cover at the given scale, using
            // the control's actual pixel size.
            var extent = ExtentHelper.ZoomToScale(scale, map.CurrentExtent, map.MapUnit, (float)map.ActualWidth, (float)map.ActualHeight);
            // The extent is shrunk so that only maps over the central part of the view count, and
            // maps that just touch the edges are ignored.
            extent.ScaleDown(70);
            var maps = FindAvailableMapsInActiveDataSet(extent, map.MapSRS);
            var availableMap = maps.Where(m =>
            {
                return
                    (m.MinScale == null || m.MinScale <= scale) &&
                    (m.MaxScale == null || scale <= m.MaxScale);
            });

            return availableMap.Count() > 0;
        }

        /// <summary>
        /// Zoom in/out at mouse position according to delta, unless we are in auto pan mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                var map = MapView.MapControl.Map;

                // If the mouse wheel zoom is still enabled somehow, then exit
                if (map.IsMouseWheelZoomEnabled) return;

                // If the map is already busy then exit
                if (map.IsBusy) return;

                lock (map.Locker)
                {
                    // IsBusy is set here and never cleared in this method, so clearing it is left
                    // to the map.
                    map.IsBusy = true;


                    // If we are panning, then the zoom should be around the center point of the screen
                    // otherwise use the position of the mouse

                    var zoomPoint = MapView.IsAutoPan ? new Point(MapView.MapControl.RotationCenterX, MapView.MapControl.RotationCenterY) : e.GetPosition(MapView.MapControl);
                    var currentScale = map.CurrentScale;

                    if (e.Delta > 0)
                    {
                        // If there are any maps in the data set then zoom to the inverse order of maps including all scales between when
                        // a map is visible.
                        if (Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.ContainsMapMetadata) // check if any maps in data set - or else continue as usual

                        {
                            // Zooming in walks the finer zoom levels from the nearest one downward
                            // and stops at the first scale where a map of the active data set is
                            // visible.
                            var scales = map.ZoomLevelSet.GetZoomLevels().Where((zl) => zl.Scale < currentScale).OrderByDescending(zl => zl.Scale).Select((zl) => zl.Scale);
                            foreach (var s in scales)
                            {
                                if (IsAnyMapVisible(s))
                                {
                                    // Set the scale minus a factor used visually to adjust scales
                                    MapView.MapControl.ZoomToScale(s - 200, zoomPoint);
                                    return;
                                }
                            }

                        }

                        // No maps visible - then continue with calculated scales depending on whether the zoom
                        // should keep screen center point or to the mouse position
                        if (MapView.IsAutoPan) map.ZoomIn();
                        else
                        {
                            var prevScale = ZoomLevelSet.GetLowerZoomLevelScale(currentScale, map.ZoomLevelSet);
                            MapView.MapControl.ZoomToScale(prevScale - 200, zoomPoint);
                        }

                    }
                    else if (e.Delta < 0)
                    {
                        // If there are any maps in the data set then zoom to the inverse order of maps including all scales between when
                        // a map is visible.
                        if (Properties.ActiveMapDataSet != null && Properties.ActiveMapDataSet.ContainsMapMetadata) // check if any maps in data set - or else continue as usual
                        {
                            // Zooming out walks the coarser zoom levels from the nearest one
                            // upward and stops at the first scale where a map of the active data
                            // set is visible.
                            var scales = map.ZoomLevelSet.GetZoomLevels().Where((zl) => zl.Scale > currentScale).OrderBy(zl => zl.Scale).Select((zl) => zl.Scale);
                            foreach (var s in scales)
                            {
                                if (IsAnyMapVisible(s))
                                {
                                    // Set the found scale
                                    MapView.MapControl.ZoomToScale(s, zoomPoint);
                                    return;
                                }
                            }

                        }

                        // No maps visible - then continue with calculated scales depending on whether the zoom
                        // should keep screen center point or the mouse position
                        if (MapView.IsAutoPan) map.ZoomOut();
                        else
                        {
                            var nextScale = ZoomLevelSet.GetHigherZoomLevelScale(currentScale, map.ZoomLevelSet);
                            MapView.MapControl.ZoomToScale(nextScale, zoomPoint);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("MapControl_MouseWheel", ex);
            }
        }

        #endregion Helper Methods
        #region AvailableMapItem Events

        private void AvailableMapsButton_DropDownOpened(object sender, EventArgs e)
        {
            AddAvailableMapItems();
        }

        /// <summary>
        /// Event handler creating map items at the time the popup menu opens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AvailableMapsCtxMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened bubbles up from nested submenus, so the list is rebuilt only when this
            // item itself opens; otherwise opening a child would clear the items.
            if (e.Source != _availableMapsCtxMenuItem) return;
            AddAvailableMapCtxItems(sender as MenuItem);
        }



        /// <summary>
        /// Event handler creating map items at the time the popup menu opens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllMapsCtxMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Rebuilds only for this item's own submenu, for the same bubbling reason as above.
            if (e.Source != _allMapsCtxMenuItem) return;
            AddAllMapCtxItems(sender as MenuItem);
        }

        #endregion AvailableMapItem Events
        #region Event Handling

        private void Properties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The layer's data set list is swapped in place and then only that layer is redrawn,
            // without rebuilding it.
            if (e.PropertyName == "AvailableMapDataSets")
            {
                if (_extentsLayer != null)
                {
                    _extentsLayer.MapDataSets = Properties.AvailableMapDataSets;
                    MapView.Refresh(EXTENTS_LAYER_KEY);
                }
            }

            // Listen for BestMapTimerInterval is being updated (Note - is not monitored in Update/Set)
            if (e.PropertyName == "BestMapTimerInterval")
            {
                _timer.Interval = Properties.BestMapTimerInterval;
            }
        }

        private void Properties_ActiveMapDataSetChanged(object sender, PropertyChangedEventArgs e)
        {
            // Activation is held back until the map view is initialized; MapView_MapInitialized
            // then activates the data set that is current at that point.
            if (MapView != null && MapView.Intialized)
                ActivateMapDataSet(Properties.ActiveMapDataSet);
        }

        private void MapView_MapInitialized(object sender, EventArgs e)
        {
            // The flag stops ActivateMapDataSet from moving the view during startup, and finally
            // clears it even when activation throws.
            _initializingMap = true;
            try
            {
                if (Properties != null && Properties.ActiveMapDataSet != null)
                    ActivateMapDataSet(Properties.ActiveMapDataSet);
            }
            finally
            {
                _initializingMap = false;
            }

        }

        /// <summary>
        /// Handle the ZoomToDataSet event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapView_ZoomToDataSet(object sender, EventArgs e)
        {
            // With no active data set the view falls back to a fixed rectangle given in SRS
            // 666666; if projecting it fails, the unprojected rectangle is assigned as is.
            if (Properties != null && Properties.ActiveMapDataSet != null)
            {
                logger.Debug($"1 - ActiveMapDataset");
                ZoomToMapDataSet(Properties.ActiveMapDataSet);
            }
            else
            {
                logger.Debug($"2 - DENMARK");
                var extent = new RectangleShape(-374439.8193, 4677410.2275, 478344.5814, 3946864.651);
                try
                {
                    MapView.MapControl.Extent = extent.Project(666666, MapView.MapSRS);
                }
                catch (Exception ex)
                {
                    logger.ErrorException($"Zoom to DENMARK failed: MapSRS={MapView.MapSRS}", ex);
                    MapView.MapControl.Map.CurrentExtent = extent;
                }
            }
        }

        void MapView_MapSRSChanged(object sender, EventArgs e)
        {
            // This handler uses _extentsLayer without a null check, so the layer must already
            // exist from Properties_Updated when the SRS changes.
            _extentsLayer.FeatureSource.Projection = Singleton<CachedProjection>.Instance.CreateProjection(4326, MapView.MapSRS);
            if (!_extentsLayer.FeatureSource.Projection.IsOpen) _extentsLayer.FeatureSource.Projection.Open();
        }

        /// <summary>
        /// This is raised on a System.Timers thread pool thread, not the UI thread, so the zoom
        /// logic is handed to the map control's dispatcher.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            MapView.MapControl.Dispatcher.BeginInvoke(new Action(() => ZoomToBestMapScale(false)));
        }
        #endregion Event Handling
    }
}
