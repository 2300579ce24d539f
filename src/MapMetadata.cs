/*
 * Plain data holder for one map: its name, reference, best, minimum and maximum scales, a z order,
 * a ThinkGeo BaseShape, and the MapDataSetMetadata it belongs to. Each property is a simple get
 * and set with no checks or notifications.
 */
using ThinkGeo.MapSuite.Core;
using WELNEVEL.SystemEx.Extension.StringExtensions;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public class MapMetadata
    {
        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public double ReferenceScale
        {
            get { return _referenceScale; }
            set { _referenceScale = value; }
        }

        public int ZOrder
        {
            get { return _zOrder; }
            set { _zOrder = value; }
        }

        public double BestScale
        {
            get { return _bestScale; }
            set { _bestScale = value; }
        }

        /// <summary>
        /// MinScale and MaxScale are nullable, so an unset limit stays distinct from zero; the
        /// other numeric properties default to 0.
        /// </summary>
        public double? MinScale
        {
            get { return _minScale; }
            set { _minScale = value; }
        }

        public double? MaxScale
        {
            get { return _maxScale; }
            set { _maxScale = value; }
        }

        public BaseShape Shape { get; set; }

        public MapDataSetMetadata MapDataSet { get; set; }

        #endregion Properties

        #region Implementation

        private string _name;
        private double _referenceScale;
        private int _zOrder;
        private double _bestScale;
        private double? _minScale;
        private double? _maxScale;

        #endregion Implementation
    }
}
