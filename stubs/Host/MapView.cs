// Stand-in for the host application's map view, which the host hands to plug-ins through
// MEF: the host and its renderer are not available. Plain: it keeps the SRS, extent, scale,
// layers, overlays and mode, and draws nothing; its map control holds the context menu.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.WPF;
using WELNEVEL.NAVIS.Commons;

namespace Stubs.Host
{
    [Export(typeof(IMapView))]
    public class MapView : IMapView
    {
        public MapView()
        {
            MapControl.ContextMenu = new ContextMenu();
            MapControl.ContextMenu.Opened += (sender, e) => ContextMenuPosition = Mouse.GetPosition(MapControl);
        }

        public bool Intialized { get; private set; }

        public bool IsAutoPan { get { return MapMode == MapActionType.AutoPan; } }

        public MapActionType MapMode { get; private set; } = MapActionType.Pan;

        public MapControl MapControl { get; } = new MapControl();

        public int MapSRS
        {
            get { return MapControl.Map.MapSRS; }
            set
            {
                if (MapControl.Map.MapSRS == value) return;
                MapControl.Map.MapSRS = value;
                MapSRSChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public RectangleShape CurrentExtent { get { return MapControl.Map.CurrentExtent; } }

        public double CurrentScale { get { return MapControl.Map.CurrentScale; } }

        public Point ContextMenuPosition { get; private set; }

        public Dictionary<string, InMemoryFeatureLayer> Layers { get; } = new Dictionary<string, InMemoryFeatureLayer>();

        public List<KeyValuePair<string, Overlay>> Overlays { get; } = new List<KeyValuePair<string, Overlay>>();

        public event EventHandler MapSRSChanged;
        public event EventHandler MapInitialized;
        public event EventHandler ZoomToDataSet;

        /// <summary>Called by the host once its map is ready.</summary>
        public void Initialize()
        {
            Intialized = true;
            MapInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Called by the host when the user asks to see the data set.</summary>
        public void RaiseZoomToDataSet()
        {
            ZoomToDataSet?.Invoke(this, EventArgs.Empty);
        }

        public void SetMapMode(MapActionType mode)
        {
            MapMode = mode;
        }

        public void ZoomTo(PointShape center, double scale)
        {
            var extent = MapControl.Map.CurrentExtent;
            double halfWidth = (extent.MaxX - extent.MinX) / 2, halfHeight = (extent.MaxY - extent.MinY) / 2;
            MapControl.Map.CurrentExtent = new RectangleShape(center.X - halfWidth, center.Y + halfHeight, center.X + halfWidth, center.Y - halfHeight);
            MapControl.Map.CurrentScale = scale;
        }

        public void ZoomTo(RectangleShape extent, bool animate)
        {
            MapControl.Map.CurrentExtent = extent;
        }

        /// <summary>Maps a point of the control onto the current extent.</summary>
        public PointShape ToWorldCoordinate(Point screenPoint)
        {
            var extent = CurrentExtent;
            double width = Math.Max(MapControl.Map.ActualWidth, 1), height = Math.Max(MapControl.Map.ActualHeight, 1);
            return new PointShape(extent.MinX + (extent.MaxX - extent.MinX) * screenPoint.X / width, extent.MaxY - (extent.MaxY - extent.MinY) * screenPoint.Y / height);
        }

        public void Refresh()
        {
        }

        public void Refresh(string key)
        {
        }

        public void AddLayer(string key, InMemoryFeatureLayer layer)
        {
            Layers[key] = layer;
        }

        public void RemoveLayer(string key)
        {
            Layers.Remove(key);
        }

        public void InsertOverlay(int index, string key, Overlay overlay, bool refresh)
        {
            Overlays.Insert(index, new KeyValuePair<string, Overlay>(key, overlay));
        }

        public void RemoveOverlay(Overlay overlay)
        {
            Overlays.RemoveAll(o => o.Value == overlay);
        }

        public void AddContextMenuItem(MenuItem menuItem)
        {
            MapControl.ContextMenu.Items.Add(menuItem);
        }
    }
}
