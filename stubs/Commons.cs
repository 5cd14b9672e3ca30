// Stand-in for the host application's common library (WELNEVEL.LORRAVEX.Commons): general
// settings, unit conversion, geographic coordinates, the licence manager and the map view's
// interface. Plain; the licence stand-in always refuses.
using System;
using System.Windows.Controls;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.LORRAVEX.Commons
{
    public enum BaseUnits { NauticalMiles, Miles, Kilometers }

    public class GeneralProperties : APluginProperties<GeneralProperties>
    {
        public BaseUnits BaseUnit { get; set; }
        public string RedmineUri { get; set; }
        public string RedmineProjectIdentifier { get; set; }
        public string RedmineCrashReporter { get; set; }
        public string RedminePasswd { get; set; }

        public override IPluginInfo GetPluginInfo() => null;
        public override UserControl GetControl() => null;
    }

    public static class DistanceConverter
    {
        public static double MilesToMeters(double miles) => miles * 1609.344;
    }

    /// <summary>A WGS 84 position.</summary>
    public class Coordinate
    {
        private const double EARTH_RADIUS = 6371008.8;

        public Coordinate() { }
        public Coordinate(double longitude, double latitude) { Longitude = longitude; Latitude = latitude; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }

        /// <summary>Great-circle distance in metres.</summary>
        public double Distance(Coordinate other)
        {
            double rad = Math.PI / 180, dLat = (other.Latitude - Latitude) * rad, dLon = (other.Longitude - Longitude) * rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * rad) * Math.Cos(other.Latitude * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EARTH_RADIUS * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    /// <summary>Licence stand-in: there is no licence server here, so every licence is refused.</summary>
    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new LicenseManager();

        public string LicenseCode => throw new InvalidOperationException("No licence: the licence manager refuses.");
    }

    public enum MapActionType { Pan, ZoomIn, ZoomOut }

    public class MapClickEventArgs : EventArgs
    {
        public MapClickEventArgs(PointShape worldLocation) { WorldLocation = worldLocation; }
        public PointShape WorldLocation { get; }
        public bool Handled { get; set; }
    }

    public interface IMapControl
    {
        MapActionType MapAction { get; }
    }

    public interface IGraphicsOverlay
    {
        Canvas OverlayCanvas { get; }
    }

    public interface IMapView
    {
        event EventHandler<MapClickEventArgs> MapClick;
        event EventHandler MapSRSChanged;
        int MapSRS { get; }
        double MouseWgsX { get; }
        double MouseWgsY { get; }
        RectangleShape CurrentExtent { get; }
        float ScreenWidth { get; }
        float ScreenHeight { get; }
        IMapControl MapControl { get; }
        IGraphicsOverlay GraphicsOverlay { get; }
        void AddLayer(string key, Layer layer);
        Layer FindLayer(string key);
        void Refresh(string key);
        void CenterAt(PointShape point);
        void AddContextMenuItem(MenuItem item);
    }
}
