// Stand-in for the navigation host's shared library (coordinates, speed, the map view and map
// catalog contracts): the library is not available.
using System;
using System.Windows;
using System.Windows.Controls;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.WPF;

namespace WELNEVEL.NAVIS.Commons
{
    public class Coordinate
    {
        private const double EARTH_RADIUS_METERS = 6371000;

        public Coordinate(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; private set; }

        public double Latitude { get; private set; }

        /// <summary>The point reached after the given distance on the given heading, on a sphere.</summary>
        public Coordinate TranslateByDegree(double distanceMeters, double headingDegrees)
        {
            double angle = distanceMeters / EARTH_RADIUS_METERS, heading = headingDegrees * Math.PI / 180;
            double lat = Latitude * Math.PI / 180, lon = Longitude * Math.PI / 180;
            var lat2 = Math.Asin(Math.Sin(lat) * Math.Cos(angle) + Math.Cos(lat) * Math.Sin(angle) * Math.Cos(heading));
            var lon2 = lon + Math.Atan2(Math.Sin(heading) * Math.Sin(angle) * Math.Cos(lat), Math.Cos(angle) - Math.Sin(lat) * Math.Sin(lat2));
            return new Coordinate(lon2 * 180 / Math.PI, lat2 * 180 / Math.PI);
        }
    }

    public static class SpeedConverter
    {
        public static double KnotsToMs(double knots)
        {
            return knots * 1852 / 3600;
        }
    }

    public enum MapActionType { Pan, AutoPan }

    /// <summary>The host's map view, handed in through MEF.</summary>
    public interface IMapView
    {
        bool Intialized { get; }
        bool IsAutoPan { get; }
        int MapSRS { get; set; }
        MapControl MapControl { get; }
        RectangleShape CurrentExtent { get; }
        double CurrentScale { get; }
        Point ContextMenuPosition { get; }

        event EventHandler MapSRSChanged;
        event EventHandler MapInitialized;
        event EventHandler ZoomToDataSet;

        void SetMapMode(MapActionType mode);
        void ZoomTo(PointShape center, double scale);
        void ZoomTo(RectangleShape extent, bool animate);
        PointShape ToWorldCoordinate(Point screenPoint);
        void Refresh();
        void Refresh(string key);
        void AddLayer(string key, InMemoryFeatureLayer layer);
        void RemoveLayer(string key);
        void InsertOverlay(int index, string key, Overlay overlay, bool refresh);
        void RemoveOverlay(Overlay overlay);
        void AddContextMenuItem(MenuItem menuItem);
    }

    /// <summary>What other plug-ins call on the map catalog.</summary>
    public interface IMapCatalog
    {
        int DataSetsCount { get; }
        void Import();
        void SetActiveDefaultDataSet();
    }
}
