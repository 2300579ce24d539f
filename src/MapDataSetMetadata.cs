using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Utils;
using ThinkGeo.MapSuite.Core;
using NLog;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    /// <summary>
    /// This class holds the map catalog meta data for map data sets.
    /// Each directory is a map data set. Metadata of the map data set is read from
    /// the xml file located in the dataset's root directory.
    /// </summary>
    public class MapDataSetMetadata : INotifyPropertyChanged
    {
        /// <summary>
        /// Both file names are resolved relative to the data set's registration directory.
        /// </summary>
        private const string METADATA_FILE_NAME = "mapdataset.xml";
        private const string MAP_EXTENTS_FILE_NAME = "maps.shp";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private bool _isActive;
        private string _registrationDirectory;

        #region Fields

        private string _name;
        private DateTime? _date;
        private int _srs;
        private MapDataSetType _mapDataSetType = MapDataSetType.Tcc;
        private string _connectionString;

        #endregion

        public MapDataSetMetadata()
        {
        }

        public MapDataSetMetadata(string directory)
        {
            RegistrationDirectory = directory;
        }

        #region Properties

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged.Raise(() => Name);
            }
        }

        public int SRS
        {
            get { return _srs; }
            set
            {
                _srs = value;
                PropertyChanged.Raise(() => SRS);
            }
        }



        public DateTime? Date
        {
            get { return _date; }
            set
            {
                _date = value;
                PropertyChanged.Raise(() => Date);
            }
        }

        public MapDataSetType MapDataSetType
        {
            get { return _mapDataSetType; }
            set
            {
                _mapDataSetType = value;
                PropertyChanged.Raise(() => MapDataSetType);
            }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                PropertyChanged.Raise(() => ConnectionString);
            }
        }

        public double? MinX { get; set; }

        public double? MinY { get; set; }

        public double? MaxX { get; set; }

        public double? MaxY { get; set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                PropertyChanged.Raise(() => IsActive);
            }
        }


        /// <summary>
        /// Returns whether the map data set is auto registered.
        /// </summary>
        public bool IsAutoRegistered { get; set; }

        /// <summary>
        /// Stores a reference to the directory where MapDataSetMetadata was found.
        /// </summary>
        public string RegistrationDirectory
        {
            get
            {
                return _registrationDirectory;
            }
            set
            {
                _registrationDirectory = value;
            }
        }

        #endregion

        /// <summary>
        /// Compares registration directories of two map data sets.
        /// </summary>
        public bool EqualsByRegistrationDirectory(MapDataSetMetadata other)
        {
            // Paths are normalised before comparing, so relative and absolute forms of one folder
            // are equal; the string comparison is still case-sensitive. Throws if either directory
            // is null.
            return Path.GetFullPath(RegistrationDirectory).Equals(Path.GetFullPath(other.RegistrationDirectory));
        }

        public bool ContainsMapMetadata { get; set; }

        /// <summary>
        /// Updates metadata from the metadata file
        /// </summary>
        public void ReadMetadata()
        {
            // Failures are logged and swallowed, so callers never see an exception and all
            // properties keep their previous values. A missing folder or metadata file ends up
            // here.
            try
            {
                var metadata = ReadMapDataSetMetadata(_registrationDirectory);
                Name = metadata.Name;
                SRS = metadata.SRS;
                Date = metadata.Date;

                this.MapDataSetType = metadata.MapDataSetType;
                ConnectionString = metadata.ConnectionString;

                //Extent
                MinX = metadata.MinX;
                MinY = metadata.MinY;
                MaxX = metadata.MaxX;
                MaxY = metadata.MaxY;

                ContainsMapMetadata = metadata.ContainsMapMetadata;
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Format("ReadMetadata failed, registrationDirectory={0}", _registrationDirectory), ex);
            }
        }

        /// <summary>
        /// Determines whether dataset has specified extent.
        /// </summary>
        public bool HasExtent
        {
            // An extent exists only when all four bounds are set; a partial extent counts as none.
            get { return (MinX.HasValue && MinY.HasValue && MaxX.HasValue && MaxY.HasValue); }
        }

        /// <summary>
        /// Returns the extent of the map data set, or null if no extent is specified.
        /// </summary>
        /// <returns></returns>
        public RectangleShape GetExtent()
        {
            if (HasExtent)
            {
                // RectangleShape takes upper-left then lower-right corners, so MaxY is the top.
                // For example, X 0..10 and Y 0..5 gives (0, 5, 10, 0).
                return new RectangleShape(MinX.Value, MaxY.Value, MaxX.Value, MinY.Value);
            }
            return null;
        }

        /// <summary>
        /// Retrieves list of available maps within a given extent belonging to the specified map data set.
        /// 
        /// If extent is not supplied then full extent of maps is returned.
        /// </summary>
        /// <param name="mapDataSet">Map data set</param>
        /// <param name="extent">Extent to search. Extent must be in the Map SRS.</param>
        /// <param name="srs">Spatial reference system having the extent. Local SRS</param>
        /// <returns></returns>
        public static IEnumerable<MapMetadata> FindAvailableMaps(MapDataSetMetadata mapDataSet, RectangleShape extent, int srs)
        {
            // The returned maps get their MapDataSet set to the given data set. A missing
            // shapefile is logged and yields an empty array instead of an exception.
            var extentsFile = Path.Combine(mapDataSet.RegistrationDirectory, MAP_EXTENTS_FILE_NAME);
            if (!File.Exists(extentsFile))
            {
                logger.Error("Maps metadata file not found: {0}", extentsFile);
                return new MapMetadata[0];
            }
            //Project local SRS to dataset SRS.
            var projectedExtent = extent.Project(srs, mapDataSet.SRS);

            //Build index
            ShapeFileFeatureSource.BuildIndexFile(extentsFile, BuildIndexMode.DoNotRebuild);

            var shapeFileFeatureSource = new ShapeFileFeatureSource(extentsFile, ShapeFileReadWriteMode.ReadOnly);
            shapeFileFeatureSource.Open();

            System.Collections.ObjectModel.Collection<Feature> features;
            try
            {
                // A null extent returns every feature in the shapefile.
                if (extent != null)
                    features = shapeFileFeatureSource.GetFeaturesInsideBoundingBox(projectedExtent, ReturningColumnsType.AllColumns);
                else
                    features = shapeFileFeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
            }
            finally
            {
                // Features are already loaded into a collection, so closing before the projection
                // below is fine; finally closes the source when the query throws too.
                shapeFileFeatureSource.Close();
            }

            // ToArray materialises the results so callers get a finished list rather than a
            // deferred query.
            return features.Select(feature =>
            {
                var mapMetadata = FeatureToMapMetadata(feature);
                mapMetadata.MapDataSet = mapDataSet;
                return mapMetadata;
            }).ToArray();
        }

        public static MapMetadata FeatureToMapMetadata(Feature feature)
        {
            var mapMetadata = new MapMetadata();
            // Name, Scale, ZOrder and BestScale columns are read directly; MinScale and MaxScale
            // are optional and left unset when empty.
            mapMetadata.Name = feature.ColumnValues["Name"];
            mapMetadata.ReferenceScale = feature.ColumnValues["Scale"].ParseDouble();
            mapMetadata.ZOrder = feature.ColumnValues["ZOrder"].ParseInt();

            string tmpString;
            if (!string.IsNullOrEmpty(tmpString = feature.ColumnValues["MinScale"])) mapMetadata.MinScale = tmpString.ParseDouble();
            if (!string.IsNullOrEmpty(tmpString = feature.ColumnValues["MaxScale"])) mapMetadata.MaxScale = tmpString.ParseDouble();
            mapMetadata.BestScale = feature.ColumnValues["BestScale"].ParseDouble();

            mapMetadata.Shape = feature.GetShape();

            return mapMetadata;
        }

        /// <summary>
        /// Reads metadata file from the given directory.
        /// </summary>
        /// <param name="registrationDirectory"></param>
        /// <returns></returns>
        public static MapDataSetMetadata ReadMapDataSetMetadata(string registrationDirectory)
        {
            // Throws when the folder or its metadata file is missing; ReadMetadata turns these
            // into log entries.
            if (!System.IO.Directory.Exists(registrationDirectory)) throw new DirectoryNotFoundException(string.Format("Directory not found: {0}", registrationDirectory));
            var metadataFile = Path.Combine(registrationDirectory, METADATA_FILE_NAME);
            if (!File.Exists(metadataFile)) throw new FileNotFoundException(string.Format("File not found: {0}", metadataFile));
            var metadata = ReadMapDataSetMetadataFile(metadataFile);
            // The directory is not taken from the file's contents but set after deserialisation,
            // so it always matches where the file was found.
            metadata.RegistrationDirectory = registrationDirectory;
            return metadata;
        }

        private static MapDataSetMetadata ReadMapDataSetMetadataFile(string metadataFile)
        {
            var str = File.ReadAllText(metadataFile);
            var metadata = ObjectUtils.DeserializeXML<MapDataSetMetadata>(str);
            //Check maps file exists
            var extentsFile = Path.Combine(Path.GetDirectoryName(metadataFile), MAP_EXTENTS_FILE_NAME);
            // Derived from whether maps.shp sits next to the metadata file, so any value stored in
            // the XML is overwritten.
            metadata.ContainsMapMetadata = File.Exists(extentsFile);
            return metadata;
        }

        public static void WriteMapDataSetMetadataFile(MapDataSetMetadata ds, string metadataFile)
        {
            if (ds == null) throw new ArgumentNullException("ds");

            var dir = Path.GetDirectoryName(metadataFile);
            // Creates the target folder when missing so the write does not fail on a new data set.
            // An existing file is overwritten.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            var str = ds.SeralizeObjectToXML();
            File.WriteAllText(metadataFile, str);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
