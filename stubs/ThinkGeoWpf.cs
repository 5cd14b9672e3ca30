// Stand-in for ThinkGeo Map Suite's WPF edition (ThinkGeo.MapSuite.WpfDesktopEdition): the attached
// properties that place an element on the map's overlay canvas. Plain: nothing is drawn.
using System.Windows;

namespace ThinkGeo.MapSuite.WpfDesktopEdition
{
    public enum PositionOrigin { BottomCenter }

    public static class MapCanvas
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached(
            "Position", typeof(object), typeof(MapCanvas), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PositionOriginProperty = DependencyProperty.RegisterAttached(
            "PositionOrigin", typeof(PositionOrigin), typeof(MapCanvas), new FrameworkPropertyMetadata(PositionOrigin.BottomCenter));
    }
}
