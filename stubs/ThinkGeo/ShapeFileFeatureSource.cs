// Stand-in for the GIS map engine's (ThinkGeo Map Suite) shapefile feature source: the engine
// is not available. The .shp and .dbf are read for real through NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;

namespace ThinkGeo.MapSuite.Core
{
    public enum ShapeFileReadWriteMode { ReadOnly }

    public enum BuildIndexMode { DoNotRebuild }

    public enum ReturningColumnsType { AllColumns }

    public class ShapeFileFeatureSource
    {
        private readonly string _shapePathFileName;
        private Feature[] _features;

        public ShapeFileFeatureSource(string shapePathFileName, ShapeFileReadWriteMode readWriteMode)
        {
            _shapePathFileName = shapePathFileName;
        }

        /// <summary>
        /// Keeps no index: the features are few and are all read when the source opens.
        /// </summary>
        public static void BuildIndexFile(string shapePathFileName, BuildIndexMode buildIndexMode)
        {
        }

        public void Open()
        {
            _features = Shapefile.ReadAllFeatures(_shapePathFileName).Select(ToFeature).ToArray();
        }

        public void Close()
        {
            _features = null;
        }

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnsType)
        {
            return new Collection<Feature>(_features.ToList());
        }

        /// <summary>The features whose bounding box touches the given box.</summary>
        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, ReturningColumnsType returningColumnsType)
        {
            return new Collection<Feature>(_features.Where(f => !f.GetShape().GetBoundingBox().IsDisjointed(boundingBox)).ToList());
        }

        private static Feature ToFeature(NetTopologySuite.Features.Feature source)
        {
            var geometry = source.Geometry;
            BaseShape shape;
            if (geometry is Point point)
                shape = new PointShape(point.X, point.Y);
            else
                shape = new PolygonShape((geometry as Polygon ?? geometry.Envelope as Polygon).ExteriorRing.Coordinates.Select(c => new PointShape(c.X, c.Y)));

            var feature = new Feature(shape);
            foreach (var name in source.Attributes.GetNames())
            {
                var value = source.Attributes[name];
                feature.ColumnValues[name] = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return feature;
        }
    }
}
