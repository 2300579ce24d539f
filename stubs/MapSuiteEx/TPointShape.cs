// Stand-in for the map engine extension library's SRS-aware point and projection cache: the
// library is not available.
using System;
using System.Collections.Concurrent;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>A point that knows its spatial reference system.</summary>
    public class TPointShape : PointShape
    {
        public TPointShape(PointShape point, int srs)
            : this(point.X, point.Y, srs)
        {
        }

        public TPointShape(double x, double y, int srs)
            : base(x, y)
        {
            SRS = srs;
        }

        public int SRS { get; set; }

        public TPointShape Project(int toSrs)
        {
            return new TPointShape(((PointShape)this).Project(SRS, toSrs), toSrs);
        }
    }

    /// <summary>Hands out one projection per pair of SRS codes.</summary>
    public class CachedProjection
    {
        private readonly ConcurrentDictionary<Tuple<int, int>, Projection> _projections = new ConcurrentDictionary<Tuple<int, int>, Projection>();

        public Projection CreateProjection(int fromSrs, int toSrs)
        {
            return _projections.GetOrAdd(Tuple.Create(fromSrs, toSrs), pair => new SrsProjection(pair.Item1, pair.Item2));
        }

        private class SrsProjection : Projection
        {
            public SrsProjection(int fromSrs, int toSrs)
            {
                FromSrs = fromSrs;
                ToSrs = toSrs;
            }

            public int FromSrs { get; private set; }

            public int ToSrs { get; private set; }
        }
    }
}
