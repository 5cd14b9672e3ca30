// Stand-in for the host application's map view (the map control behind IMapView). Plain: a WPF
// panel with an overlay canvas that keeps layers by key and overlay elements, raises MapClick for
// a click, accepts a dragged item's drop as a Move, and renders nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx;

namespace WELNEVEL.LORRAVEX.Commons
{
    /// <summary>
    /// Converts screen pixels to world points at a fixed scale of 10 per pixel around a centre that
    /// only CenterAt moves, in fixed SRS 23032. Mouse moves, drag-overs and drops store the pointer
    /// projected to 4326, a left-button release raises MapClick with the world point, and Refresh
    /// does nothing.
    /// </summary>
    [Export(typeof(IMapView))]
    public class MapView : Grid, IMapView, IMapControl, IGraphicsOverlay
    {
        private const double METERS_PER_PIXEL = 10;
        private readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>();
        private PointShape _center = new PointShape(500000, 6200000);

        public MapView()
        {
            Children.Add(OverlayCanvas);
            Background = System.Windows.Media.Brushes.White;
            ContextMenu = new ContextMenu();
            AllowDrop = true;
            MouseMove += (s, e) => TrackMouse(e.GetPosition(this));
            MouseLeftButtonUp += (s, e) => MapClick?.Invoke(this, new MapClickEventArgs(ToWorld(e.GetPosition(this))));
            DragOver += (s, e) => { TrackMouse(e.GetPosition(this)); e.Effects = DragDropEffects.Move; e.Handled = true; };
            Drop += (s, e) => { TrackMouse(e.GetPosition(this)); e.Effects = DragDropEffects.Move; e.Handled = true; };
        }

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler MapSRSChanged;

        public int MapSRS { get; } = 23032;
        public double MouseWgsX { get; private set; }
        public double MouseWgsY { get; private set; }
        public float ScreenWidth => (float)Math.Max(1, ActualWidth);
        public float ScreenHeight => (float)Math.Max(1, ActualHeight);
        public RectangleShape CurrentExtent => new RectangleShape(
            _center.X - ScreenWidth / 2 * METERS_PER_PIXEL, _center.Y + ScreenHeight / 2 * METERS_PER_PIXEL,
            _center.X + ScreenWidth / 2 * METERS_PER_PIXEL, _center.Y - ScreenHeight / 2 * METERS_PER_PIXEL);
        public MapActionType MapAction => MapActionType.Pan;
        public IMapControl MapControl => this;
        public IGraphicsOverlay GraphicsOverlay => this;
        public Canvas OverlayCanvas { get; } = new Canvas();

        public void AddLayer(string key, Layer layer) => _layers[key] = layer;
        public Layer FindLayer(string key) => _layers.TryGetValue(key, out var layer) ? layer : null;
        public void Refresh(string key) { }
        public void CenterAt(PointShape point) => _center = new PointShape(point.X, point.Y);
        public void AddContextMenuItem(MenuItem item) => ContextMenu.Items.Add(item);

        private PointShape ToWorld(Point screen) => new PointShape(
            _center.X + (screen.X - ScreenWidth / 2) * METERS_PER_PIXEL, _center.Y - (screen.Y - ScreenHeight / 2) * METERS_PER_PIXEL);

        private void TrackMouse(Point screen)
        {
            var world = ToWorld(screen);
            var wgs = new TPointShape(world.X, world.Y, MapSRS).Project(MapSRS, 4326);
            MouseWgsX = wgs.X;
            MouseWgsY = wgs.Y;
        }
    }
}
