// Stand-in for the GIS map engine's (ThinkGeo Map Suite) WPF map control and overlays: the
// engine and its renderer are not available. Plain: it keeps the view's state and draws nothing.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.WpfDesktopEdition
{
    public abstract class Overlay : IDisposable
    {
        public DrawingExceptionMode DrawingExceptionMode { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public class WpfMap : UserControl
    {
        public WpfMap()
        {
            // A background makes the map hit-testable, so that it receives MouseWheel.
            Background = Brushes.White;
        }

        public bool IsMouseWheelZoomEnabled { get; set; } = true;

        public bool IsBusy { get; set; }

        public object Locker { get; } = new object();

        public int MapSRS { get; set; } = 4326;

        public GeographyUnit MapUnit { get; set; } = GeographyUnit.DecimalDegree;

        public RectangleShape CurrentExtent { get; set; } = new RectangleShape(-180, 90, 180, -90);

        public double CurrentScale { get; set; } = 590591790d;

        public double MinimumScale { get; set; }

        public double MaximumScale { get; set; }

        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        public void ZoomIn()
        {
            CurrentScale = ZoomLevelSet.GetLowerZoomLevelScale(CurrentScale, ZoomLevelSet);
            IsBusy = false;
        }

        public void ZoomOut()
        {
            CurrentScale = ZoomLevelSet.GetHigherZoomLevelScale(CurrentScale, ZoomLevelSet);
            IsBusy = false;
        }
    }
}
