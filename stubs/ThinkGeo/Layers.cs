// Stand-in for the GIS map engine's (ThinkGeo Map Suite) layers, zoom levels and styles: the
// engine and its renderer are not available. Plain: features and zoom levels are kept, nothing
// is drawn. No WPF type is used here, so these load under Mono.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public enum DrawingExceptionMode { DrawException }

    public enum ApplyUntilZoomLevel { Level20 }

    public enum GeographyUnit { Meter, DecimalDegree }

    public abstract class Projection
    {
        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }
    }

    public class FeatureSource
    {
        public Projection Projection { get; set; }
    }

    public abstract class GeoCanvas
    {
    }

    public class SimpleCandidate
    {
    }

    public class GeoColor
    {
        public GeoColor(int alpha, int red, int green, int blue)
        {
            Argb = (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        public int Argb { get; private set; }

        public static class SimpleColors
        {
            public static GeoColor Transparent { get { return new GeoColor(0, 255, 255, 255); } }
        }

        public static class StandardColors
        {
            public static GeoColor DarkGray { get { return new GeoColor(255, 169, 169, 169); } }
        }
    }

    public class AreaStyle
    {
    }

    public static class AreaStyles
    {
        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor, int outlineWidth)
        {
            return new AreaStyle();
        }
    }

    public class ZoomLevel
    {
        public ZoomLevel(double scale)
        {
            Scale = scale;
        }

        public double Scale { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }
    }

    /// <summary>
    /// Twenty default levels, each half the scale of the one before, unless custom levels are set.
    /// </summary>
    public class ZoomLevelSet
    {
        private readonly ZoomLevel[] _defaultLevels = Enumerable.Range(0, 20).Select(i => new ZoomLevel(590591790d / Math.Pow(2, i))).ToArray();

        public ZoomLevel ZoomLevel01 { get { return _defaultLevels[0]; } }

        public Collection<ZoomLevel> CustomZoomLevels { get; } = new Collection<ZoomLevel>();

        public Collection<ZoomLevel> GetZoomLevels()
        {
            return CustomZoomLevels.Count > 0 ? CustomZoomLevels : new Collection<ZoomLevel>(_defaultLevels);
        }

        /// <summary>The next level scale below the given scale, or the lowest one.</summary>
        public static double GetLowerZoomLevelScale(double scale, ZoomLevelSet zoomLevelSet)
        {
            var scales = zoomLevelSet.GetZoomLevels().Select(z => z.Scale).ToArray();
            return scales.Where(s => s < scale).DefaultIfEmpty(scales.Min()).Max();
        }

        /// <summary>The next level scale above the given scale, or the highest one.</summary>
        public static double GetHigherZoomLevelScale(double scale, ZoomLevelSet zoomLevelSet)
        {
            var scales = zoomLevelSet.GetZoomLevels().Select(z => z.Scale).ToArray();
            return scales.Where(s => s > scale).DefaultIfEmpty(scales.Max()).Min();
        }
    }

    public static class ExtentHelper
    {
        /// <summary>The extent of the given pixel size at the given scale (96 dpi), around the extent's centre.</summary>
        public static RectangleShape ZoomToScale(double targetScale, RectangleShape worldExtent, GeographyUnit worldExtentUnit, float screenWidth, float screenHeight)
        {
            var unitsPerPixel = targetScale * 0.0254 / 96 / (worldExtentUnit == GeographyUnit.DecimalDegree ? 111319.49 : 1);
            var center = worldExtent.GetCenterPoint();
            var halfWidth = screenWidth * unitsPerPixel / 2;
            var halfHeight = screenHeight * unitsPerPixel / 2;
            return new RectangleShape(center.X - halfWidth, center.Y + halfHeight, center.X + halfWidth, center.Y - halfHeight);
        }
    }

    public class InMemoryFeatureLayer
    {
        public DrawingExceptionMode DrawingExceptionMode { get; set; }

        public bool IsOpen { get; private set; }

        public Collection<Feature> InternalFeatures { get; } = new Collection<Feature>();

        public Collection<FeatureSourceColumn> Columns { get; } = new Collection<FeatureSourceColumn>();

        public FeatureSource FeatureSource { get; } = new FeatureSource();

        public ZoomLevelSet ZoomLevelSet { get; } = new ZoomLevelSet();

        public void Open()
        {
            IsOpen = true;
        }

        /// <summary>Drawing is the renderer's work; nothing is drawn here.</summary>
        protected virtual void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }
}
