// Stand-in for the GIS map engine's (ThinkGeo Map Suite) core shapes and features: the
// engine is not available. The geometry that the catalog's results depend on is computed here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public abstract class BaseShape
    {
        public abstract RectangleShape GetBoundingBox();

        public virtual PointShape GetCenterPoint()
        {
            return GetBoundingBox().GetCenterPoint();
        }
    }

    public class PointShape : BaseShape
    {
        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y cannot be changed after construction in this stub, unlike Map Suite's
        /// PointShape, whose X and Y can be set.
        /// </summary>
        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>A point's bounding box has no size.</summary>
        public override RectangleShape GetBoundingBox()
        {
            return new RectangleShape(X, Y, X, Y);
        }
    }

    public class PolygonShape : BaseShape
    {
        public PolygonShape(IEnumerable<PointShape> vertices)
        {
            Vertices = vertices.ToList();
        }

        /// <summary>The outer ring.</summary>
        public List<PointShape> Vertices { get; private set; }

        public override RectangleShape GetBoundingBox()
        {
            return new RectangleShape(Vertices.Min(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.X), Vertices.Min(v => v.Y));
        }
    }

    public class RectangleShape : BaseShape
    {
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            MinX = upperLeftX;
            MaxY = upperLeftY;
            MaxX = lowerRightX;
            MinY = lowerRightY;
        }

        public double MinX { get; private set; }

        public double MinY { get; private set; }

        public double MaxX { get; private set; }

        public double MaxY { get; private set; }

        public override RectangleShape GetBoundingBox()
        {
            return new RectangleShape(MinX, MaxY, MaxX, MinY);
        }

        public override PointShape GetCenterPoint()
        {
            return new PointShape((MinX + MaxX) / 2, (MinY + MaxY) / 2);
        }

        public PolygonShape ToPolygon()
        {
            return new PolygonShape(new[] { new PointShape(MinX, MaxY), new PointShape(MaxX, MaxY), new PointShape(MaxX, MinY), new PointShape(MinX, MinY), new PointShape(MinX, MaxY) });
        }

        /// <summary>True when the two rectangles share no point.</summary>
        public bool IsDisjointed(RectangleShape other)
        {
            return other.MinX > MaxX || other.MaxX < MinX || other.MinY > MaxY || other.MaxY < MinY;
        }

        /// <summary>Shrinks the width and height by the given percentage, keeping the centre.</summary>
        public void ScaleDown(double percentage)
        {
            var dx = (MaxX - MinX) * percentage / 200;
            var dy = (MaxY - MinY) * percentage / 200;
            MinX += dx;
            MaxX -= dx;
            MinY += dy;
            MaxY -= dy;
        }
    }

    public class Feature
    {
        private readonly BaseShape _shape;

        public Feature(BaseShape shape)
        {
            _shape = shape;
        }

        /// <summary>Column names are case-insensitive, as dBase field names are.</summary>
        public Dictionary<string, string> ColumnValues { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public BaseShape GetShape()
        {
            return _shape;
        }
    }

    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }
    }
}
