// Stand-in for the map engine extension library's WPF parts (map control, overlays, canvas
// helpers): the library and its renderer are not available. Plain: state is kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;

namespace WELNEVEL.MapSuiteEx.WPF
{
    public enum PositionOrigin { BottomCenter }

    public enum TileErrorTypes { NoData }

    public class TileErrorEventArgs : EventArgs
    {
        public TileErrorTypes Error { get; set; }

        public ImageSource Image { get; set; }
    }

    public class MapControl : UserControl
    {
        public MapControl()
        {
            Content = Map;
        }

        public WpfMap Map { get; } = new WpfMap();

        public RectangleShape Extent
        {
            get { return Map.CurrentExtent; }
            set { Map.CurrentExtent = value; }
        }

        public double RotationCenterX { get; set; }

        public double RotationCenterY { get; set; }

        public void ZoomToScale(double scale, Point screenPoint)
        {
            Map.CurrentScale = scale;
            Map.IsBusy = false;
        }
    }

    public class GraphicsOverlay : Overlay
    {
        public int CurrentSRS { get; set; }

        public Canvas OverlayCanvas { get; } = new Canvas();
    }

    public class SpaceNeedle : Control
    {
    }

    public static class MapCanvas
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(PointShape), typeof(MapCanvas));

        public static readonly DependencyProperty PositionOriginProperty = DependencyProperty.RegisterAttached("PositionOrigin", typeof(PositionOrigin), typeof(MapCanvas));

        public static void SetPosition(UIElement element, PointShape position)
        {
            element.SetValue(PositionProperty, position);
        }

        public static void SetPositionOrigin(UIElement element, PositionOrigin origin)
        {
            element.SetValue(PositionOriginProperty, origin);
        }
    }

    public class ScaleInfo
    {
        public int Level { get; set; }

        public double Scale { get; set; }
    }

    /// <summary>A tile cache overlay; the tiles lie in one numbered folder per zoom level.</summary>
    public class TccOverlay : Overlay
    {
        private readonly string _connectionString;

        public TccOverlay(string connectionString)
        {
            _connectionString = connectionString;
        }

        public event EventHandler<TileErrorEventArgs> TileError;

        public IEnumerable<ScaleInfo> GetLevels()
        {
            var levels = new List<ScaleInfo>();
            if (!Directory.Exists(_connectionString)) return levels;
            foreach (var directory in Directory.GetDirectories(_connectionString))
            {
                int level;
                if (int.TryParse(Path.GetFileName(directory), out level))
                    levels.Add(new ScaleInfo { Level = level, Scale = 590591790d / Math.Pow(2, level) });
            }
            return levels;
        }
    }
}
