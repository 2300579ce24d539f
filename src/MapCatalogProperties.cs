/*
 * Holds the map catalog's settings, the map data sets it can offer, and which of them is active.
 * Data sets come from two lists. The first is filled at construction by scanning values in the
 * local machine registry and the subdirectories of a search path; the second holds user
 * registrations. AvailableMapDataSets merges both lists by RegistrationDirectory on every read,
 * and each method that changes a list raises that notification itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Plugins.MapCatalogPlugin;
using System.IO;
using Microsoft.Win32;
using WELNEVEL.NAVIS.MapRegister;
using NLog;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using System.Windows.Media;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    [Export]
    [XmlInclude(typeof(System.Windows.Media.Brush))]
    public class MapCatalogProperties : APluginProperties<MapCatalogProperties>
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Construction

        /// <summary>
        /// Field initializers run before this body, so the scan in AutoRegisterMapDataSets uses the
        /// default search path, not a value assigned later through DataSetSearchPath.
        /// </summary>
        public MapCatalogProperties()
        {
            _control = new MapCatalogWindow(this);
            AutoRegisterMapDataSets();
        }

        public override void Update(object obj)
        {
            try
            {
                base.Update(obj);
                OnPropertyChanged(() => AvailableMapDataSets);
                // After base.Update, an active set is cleared if no available set shares its
                // RegistrationDirectory. For example, an active set at directory D is dropped when
                // neither list holds an entry for D.
                if (ActiveMapDataSet != null && !AvailableMapDataSets.Contains(ActiveMapDataSet, ds => ds.RegistrationDirectory))
                {
                    ActiveMapDataSet = null;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }
        }
        #endregion // Construction

        #region Public Methods

        /// <summary>
        /// Returns the MEF import of the MapCatalogPlugin export, which is null until composition
        /// fills it.
        /// </summary>
        public override IPluginInfo GetPluginInfo()
        {
            return _pluginInfo;
        }

        public override UserControl GetControl()
        {
            return _control;
        }

        #endregion // Public Methods

        #region  Public Properties

        [Browsable(false)]
        public int BestMapTimerInterval
        {
            get { return _bestMapTimerInterval; }
            // This setter raises a notification on every assignment, even when the value is
            // unchanged. DataSetSearchPath and ActiveMapDataSet instead return early on an equal
            // value.
            set
            {
                _bestMapTimerInterval = value;
                OnPropertyChanged(() => BestMapTimerInterval);
            }
        }

        [Browsable(false)]
        public double BestMapEstimateTime
        {
            get { return _bestMapEstimateTime; }
            set
            {
                _bestMapEstimateTime = value;
                OnPropertyChanged(() => BestMapEstimateTime);
            }
        }

        [Browsable(false)]
        public string DataSetSearchPath
        {
            get { return _dataSetSearchPath; }
            set
            {
                // Changing the path does not trigger a rescan; scanning happens only inside
                // AutoRegisterMapDataSets.
                if (_dataSetSearchPath == value) return;

                _dataSetSearchPath = value;

                OnPropertyChanged(() => DataSetSearchPath);
            }
        }

        [Browsable(false)]
        public MapDataSetMetadata ActiveMapDataSet
        {
            get { return _activeMapDataSet; }
            set
            {
                if (_activeMapDataSet == value) return;

                _activeMapDataSet = value;
                // Each available set's IsActive becomes true only if its directory matches the new
                // active set, and a null value clears every flag. For example, switching from A at
                // X to B at Y sets A to false and B to true.
                if (AvailableMapDataSets != null) AvailableMapDataSets.ForEach(ds => ds.IsActive = _activeMapDataSet != null && ds.EqualsByRegistrationDirectory(_activeMapDataSet));

                OnPropertyChanged(() => ActiveMapDataSet);

                // This is raised after PropertyChanged, so handlers of either event see the new
                // value and the updated IsActive flags.
                ActiveMapDataSetChanged.Raise(() => ActiveMapDataSet);
            }
        }

        public event PropertyChangedEventHandler ActiveMapDataSetChanged = null;

        [Browsable(false)]
        public ObservableCollection<MapDataSetMetadata> UserRegisteredMapDataSets
        {
            get { return _userRegisteredMapDataSets; }
            set
            {
                _userRegisteredMapDataSets = value;
                OnPropertyChanged(() => UserRegisteredMapDataSets);
                OnPropertyChanged(() => AvailableMapDataSets);
            }
        }

        [XmlIgnore]
        public IEnumerable<MapDataSetMetadata> AvailableMapDataSets
        {
            get
            {
                // The merged sequence is rebuilt on every read, with auto-registered sets first
                // and user sets second, keyed by RegistrationDirectory. Changes to either list
                // therefore show up only on the next read.
                return _autoRegisteredMapDataSets.Union(_userRegisteredMapDataSets, ds => ds.RegistrationDirectory);
            }
        }

        #endregion // Public Properties

        #region  Auto Registration

        /// <summary>
        /// This matches the [Export] on MapCatalogPlugin, so MEF supplies that plugin here.
        /// </summary>
        [Import(typeof(MapCatalogPlugin))]
        IPluginInfo _pluginInfo = null;

        MapCatalogWindow _control = null;

        ObservableCollection<MapDataSetMetadata> _autoRegisteredMapDataSets = new ObservableCollection<MapDataSetMetadata>();
        ObservableCollection<MapDataSetMetadata> _userRegisteredMapDataSets = new ObservableCollection<MapDataSetMetadata>();

        /// <summary>
        /// The $(APPLICATION_DIRECTORY) token is expanded by EvaluateEnvironmentVariables when the
        /// path is scanned, not when it is stored.
        /// </summary>
        private string _dataSetSearchPath = @"$(APPLICATION_DIRECTORY)\data\DS";
        private MapDataSetMetadata _activeMapDataSet;
        private int _bestMapTimerInterval = 10000;
        private double _bestMapEstimateTime = 5;


        /// <summary>
        /// Registers an user defined map into those maps that will be available
        /// </summary>
        public void RegisterMapDataSet(ObservableCollection<MapDataSetMetadata> registrationList, string dataSetDirectory, bool isAutoRegistered = false, bool activateDataSet = false)
        {
            // An empty or whitespace-only directory throws ArgumentNullException before anything
            // is read.
            if (string.IsNullOrWhiteSpace(dataSetDirectory)) throw new ArgumentNullException("dataSetDirectory");

            var newMeta = MapDataSetMetadata.ReadMapDataSetMetadata(dataSetDirectory);
            MapDataSetMetadata oldMeta = null;

            //remove it from any list that it may be already registered
            if (registrationList != null)
            {
                // Walking backwards keeps the indices valid while RemoveAt deletes matches. Only
                // registrationList is searched, so the same directory can appear in both lists;
                // AvailableMapDataSets then merges them by key.
                for (int i = registrationList.Count - 1; i >= 0; i--)
                {
                    if (registrationList[i].EqualsByRegistrationDirectory(newMeta))
                    {
                        oldMeta = registrationList[i];
                        // An existing auto-registered match makes the call return with no changes.
                        // For example, a second scan of directory D keeps the first entry and adds
                        // no duplicate.
                        if (oldMeta.IsAutoRegistered) return;
                        registrationList.RemoveAt(i);
                    }
                }
            }

            // The directory string is stored exactly as passed, and UnRegisterMapDataSet(string)
            // compares with ==, so callers must use the same spelling.
            newMeta.RegistrationDirectory = dataSetDirectory;
            newMeta.IsAutoRegistered = isAutoRegistered;
            if (oldMeta != null)
                newMeta.IsActive = oldMeta.IsActive; //preserve current is active state

            registrationList.Add(newMeta);

            // The first set registered while nothing is active becomes active, and so does a set
            // registered with activateDataSet. For example, after A and then B, A stays active.
            if (ActiveMapDataSet == null || activateDataSet)
                ActiveMapDataSet = newMeta; //if there is no other map, or activation is asked for, then use this one

            OnPropertyChanged(() => AvailableMapDataSets);
        }

        /// <summary>
        /// Unregisters the user defined map from the preferences store
        /// </summary>
        public void UnRegisterMapDataSet(string dataSetDirectory)
        {
            // Both lists are searched by exact string equality, and an unknown directory is
            // ignored.
            var mapmeta = AvailableMapDataSets.FirstOrDefault(d => d.RegistrationDirectory == dataSetDirectory);
            if (mapmeta == null) return;

            UnRegisterMapDataSet(mapmeta);
        }

        public void UnRegisterMapDataSet(MapDataSetMetadata mapDataSet)
        {
            if (mapDataSet == null) throw new ArgumentNullException("mapDataSet");

            // Only the user list is edited. An active set that matches by directory is cleared
            // whichever list it came from.
            _userRegisteredMapDataSets.Remove(mapDataSet);

            if (ActiveMapDataSet != null
                 && mapDataSet.EqualsByRegistrationDirectory(ActiveMapDataSet))
            {
                ActiveMapDataSet = null;
            }
            OnPropertyChanged(() => AvailableMapDataSets);
        }

        /// <summary>
        /// Registers all map data sets found in the registry and in the search path
        /// </summary>
        public void AutoRegisterMapDataSets()
        {
            List<string> dirs = new List<string>();

            // Sources are scanned in this order: the primary registry path, the second registry
            // path if it is non-empty, then the search path. A single AvailableMapDataSets
            // notification is raised at the end.
            dirs.AddRange(AutoRegisterMapDataSetsFromRegistry(MapRegister.MapRegister.GetRegistrySubPath()));
            string anotherPath = MapRegister.MapRegister.GetAnotherRegistrySubPath();
            if (!string.IsNullOrEmpty(anotherPath))
            {
                dirs.AddRange(AutoRegisterMapDataSetsFromRegistry(anotherPath));
            }

            dirs.AddRange(AutoRegisterMapDataSets(DataSetSearchPath));

            OnPropertyChanged(() => AvailableMapDataSets);
        }

        private string[] AutoRegisterMapDataSetsFromRegistry(string regPath)
        {
            using (RegistryKey dsKey = Registry.LocalMachine.OpenSubKey(regPath, false))
            {
                if (dsKey == null)
                {
                    logger.Warn("Auto registration registry key does not exist: {0}", regPath);
                    return new string[] { };
                }
                var dsValueNames = dsKey.GetValueNames();
                // Value names are not used; the data of each value, cast to string, is taken as a
                // data set directory.
                var dsDirs = dsValueNames.Select(dsValueName => (string)dsKey.GetValue(dsValueName)).ToArray();
                dsDirs.ForEach(dir =>
                {
                    AutoRegisterMapDataSet(dir);
                });
                return dsDirs;
            }
        }

        private IEnumerable<string> AutoRegisterMapDataSets(string path)
        {
            string evaluatedSearchPath = path.EvaluateEnvironmentVariables();
            if (Directory.Exists(evaluatedSearchPath) == false)
            {
                logger.Debug("Auto registration path does not exist: {0}", evaluatedSearchPath);
                return new List<string>();
            }

            // Only immediate subdirectories are listed, and each one is treated as one data set.
            var dirs = Directory.Exists(evaluatedSearchPath) ? new DirectoryInfo(evaluatedSearchPath).EnumerateDirectories().Select(di => di.FullName) : new string[] { };
            dirs.ForEach(dir =>
            {
                AutoRegisterMapDataSet(dir);
            });
            return dirs;
        }


        private void AutoRegisterMapDataSet(string dataSetDirectory)
        {
            // Any failure for one directory is logged as a warning and swallowed, so a single bad
            // data set stops neither the scan nor the constructor.
            try
            {
                if (!Directory.Exists(dataSetDirectory))
                {
                    logger.Warn("DataSetDirectory does not exist: {0}", dataSetDirectory);
                    return;
                }
                // Entries are marked IsAutoRegistered, which later makes RegisterMapDataSet leave
                // them in place.
                RegisterMapDataSet(_autoRegisteredMapDataSets, dataSetDirectory, isAutoRegistered: true);
            }
            catch (Exception ex)
            {
                logger.WarnException(string.Format("AutoRegister failed. Dir={0}", dataSetDirectory), ex);
            }
        }

        #endregion // Auto Registration
    }
}
