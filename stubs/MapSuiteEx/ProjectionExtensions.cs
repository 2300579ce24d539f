// Stand-in for the map engine extension library's projections: the library is not available.
// Coordinates are converted for real through ProjNET.
using System;
using System.Collections.Concurrent;
using System.Linq;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx.ProjectionExtensions
{
    public static class ProjectionExtensions
    {
        private const int EDGE_SAMPLES = 8;

        /// <summary>
        /// The bounding box of the rectangle's outline in the other SRS; the outline is sampled
        /// along its edges, as straight edges may bend when projected.
        /// </summary>
        public static RectangleShape Project(this RectangleShape shape, int fromSrs, int toSrs)
        {
            if (shape == null || fromSrs == toSrs) return shape;
            var transform = CreateTransform(fromSrs, toSrs);
            var outline = Enumerable.Range(0, EDGE_SAMPLES + 1).SelectMany(i =>
            {
                double x = shape.MinX + (shape.MaxX - shape.MinX) * i / EDGE_SAMPLES, y = shape.MinY + (shape.MaxY - shape.MinY) * i / EDGE_SAMPLES;
                return new[] { new PointShape(x, shape.MinY), new PointShape(x, shape.MaxY), new PointShape(shape.MinX, y), new PointShape(shape.MaxX, y) };
            });
            return new PolygonShape(outline.Select(p => Project(transform, p))).GetBoundingBox();
        }

        public static PolygonShape Project(this PolygonShape shape, int fromSrs, int toSrs)
        {
            if (shape == null || fromSrs == toSrs) return shape;
            var transform = CreateTransform(fromSrs, toSrs);
            return new PolygonShape(shape.Vertices.Select(p => Project(transform, p)));
        }

        internal static PointShape Project(this PointShape shape, int fromSrs, int toSrs)
        {
            if (shape == null || fromSrs == toSrs) return shape;
            return Project(CreateTransform(fromSrs, toSrs), shape);
        }

        private static PointShape Project(MathTransform transform, PointShape point)
        {
            var (x, y) = transform.Transform(point.X, point.Y);
            return new PointShape(x, y);
        }

        private static MathTransform CreateTransform(int fromSrs, int toSrs)
        {
            return new CoordinateTransformationFactory().CreateFromCoordinateSystems(CreateCoordinateSystem(fromSrs), CreateCoordinateSystem(toSrs)).MathTransform;
        }

        private const string ETRS89_UTM_WKT = "PROJCS[\"ETRS89 / UTM zone {0}N\",GEOGCS[\"ETRS89\",DATUM[\"European_Terrestrial_Reference_System_1989\",SPHEROID[\"GRS 1980\",6378137,298.257222101],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",{1}],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";

        private static readonly ConcurrentDictionary<int, CoordinateSystem> _coordinateSystems = new ConcurrentDictionary<int, CoordinateSystem>();

        /// <summary>EPSG 4326, 3857 (and 900913), WGS84 UTM 326xx/327xx and ETRS89 UTM 258xx.</summary>
        private static CoordinateSystem CreateCoordinateSystem(int srs)
        {
            return _coordinateSystems.GetOrAdd(srs, code =>
            {
                if (code == 4326) return GeographicCoordinateSystem.WGS84;
                if (code == 3857 || code == 900913) return ProjectedCoordinateSystem.WebMercator;
                if (code > 32600 && code <= 32660) return ProjectedCoordinateSystem.WGS84_UTM(code - 32600, true);
                if (code > 32700 && code <= 32760) return ProjectedCoordinateSystem.WGS84_UTM(code - 32700, false);
                if (code > 25800 && code <= 25860) return new CoordinateSystemFactory().CreateFromWkt(string.Format(ETRS89_UTM_WKT, code - 25800, (code - 25800) * 6 - 183));
                throw new NotSupportedException(string.Format("SRS {0} cannot be converted.", code));
            });
        }
    }
}
