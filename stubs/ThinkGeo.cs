// Stand-in for ThinkGeo Map Suite (ThinkGeo.MapSuite.Core), a map engine that is not to be had here.
// Plain: it keeps features in layers and answers the nearest-feature query, and draws nothing.
// These types touch no WPF, so that they load under Mono.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    public enum GeographyUnit { Meter }
    public enum DistanceUnit { Meter }
    public enum PointSymbolType { Square }
    /// <summary>
    /// This enum has only two values, whereas Map Suite's ApplyUntilZoomLevel runs from Level01 to
    /// Level20.
    /// </summary>
    public enum ApplyUntilZoomLevel { Level11, Level20 }

    public abstract class BaseShape
    {
        /// <summary>Distance from (x, y) to the shape, in the shape's own units.</summary>
        internal abstract double DistanceTo(double x, double y);
        internal abstract BaseShape Projected(Projection projection);
    }

    public struct Vertex
    {
        public Vertex(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class PointShape : BaseShape
    {
        public PointShape(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }

        internal override double DistanceTo(double x, double y) => Math.Sqrt((X - x) * (X - x) + (Y - y) * (Y - y));
        internal override BaseShape Projected(Projection projection)
        {
            var v = projection.ConvertToExternalProjection(X, Y);
            return new PointShape(v.X, v.Y);
        }
    }

    /// <summary>A shape given by its vertices: a line, or the outer ring of an area.</summary>
    public abstract class VertexShape : BaseShape
    {
        protected VertexShape(IEnumerable<Vertex> vertices) { Vertices = new Collection<Vertex>(vertices.ToList()); }
        public Collection<Vertex> Vertices { get; }

        protected IEnumerable<Vertex> ProjectedVertices(Projection projection) => Vertices.Select(v => projection.ConvertToExternalProjection(v.X, v.Y));

        /// <summary>Nearest distance from (x, y) to the segments between the vertices; closed joins the last to the first.</summary>
        protected double SegmentsDistance(bool closed, double x, double y)
        {
            if (Vertices.Count == 1) return new PointShape(Vertices[0].X, Vertices[0].Y).DistanceTo(x, y);
            double best = double.PositiveInfinity;
            int segments = closed ? Vertices.Count : Vertices.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                Vertex a = Vertices[i], b = Vertices[(i + 1) % Vertices.Count];
                double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
                double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / len));
                best = Math.Min(best, new PointShape(a.X + t * dx, a.Y + t * dy).DistanceTo(x, y));
            }
            return best;
        }
    }

    public class LineShape : VertexShape
    {
        public LineShape(IEnumerable<Vertex> vertices) : base(vertices) { }

        internal override double DistanceTo(double x, double y) => SegmentsDistance(false, x, y);
        internal override BaseShape Projected(Projection projection) => new LineShape(ProjectedVertices(projection));
    }

    /// <summary>An area: its outer ring only.</summary>
    public class PolygonShape : VertexShape
    {
        public PolygonShape(IEnumerable<Vertex> vertices) : base(vertices) { }

        internal override double DistanceTo(double x, double y) => Contains(x, y) ? 0 : SegmentsDistance(true, x, y);
        internal override BaseShape Projected(Projection projection) => new PolygonShape(ProjectedVertices(projection));

        private bool Contains(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                Vertex a = Vertices[i], b = Vertices[j];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }

    public class RectangleShape
    {
        /// <summary>
        /// Only the width and height are kept from the corners given, unlike Map Suite's
        /// RectangleShape, which also keeps the corner points.
        /// </summary>
        public RectangleShape(double minX, double maxY, double maxX, double minY)
        {
            Width = maxX - minX;
            Height = maxY - minY;
        }
        public double Width { get; }
        public double Height { get; }
    }

    public class Feature
    {
        public Feature(BaseShape shape) { Shape = shape; }
        public BaseShape Shape { get; }
        public Dictionary<string, string> ColumnValues { get; } = new Dictionary<string, string>();
    }

    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName) { ColumnName = columnName; }
        public string ColumnName { get; }
    }

    /// <summary>Features kept in order. Their keys are not kept: nothing here looks a feature up by its key.</summary>
    public class GeoCollection<T> : Collection<T>
    {
        public void Add(string key, T item) => Add(item);
    }

    /// <summary>A conversion from the features' internal SRS to the map's (external) SRS.</summary>
    public abstract class Projection
    {
        public bool IsOpen { get; private set; }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
        public abstract Vertex ConvertToExternalProjection(double x, double y);
    }

    public class FeatureSource
    {
        public bool IsInTransaction { get; private set; }
        public Projection Projection { get; set; }
        /// <summary>
        /// These methods only flip the flag. There is no transaction buffer here, so committing
        /// changes no features, whereas Map Suite's commit applies the buffered edits.
        /// </summary>
        public void BeginTransaction() { IsInTransaction = true; }
        public void CommitTransaction() { IsInTransaction = false; }
    }

    public abstract class GeoCanvas { }
    public class SimpleCandidate { }

    public abstract class Layer
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; private set; }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
        protected virtual void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers) { }
    }

    public class InMemoryFeatureLayer : Layer
    {
        public InMemoryFeatureLayer() { QueryTools = new QueryTools(this); }
        public FeatureSource FeatureSource { get; } = new FeatureSource();
        public ZoomLevelSet ZoomLevelSet { get; } = new ZoomLevelSet();
        public QueryTools QueryTools { get; }
        public Collection<FeatureSourceColumn> Columns { get; } = new Collection<FeatureSourceColumn>();
        public GeoCollection<Feature> InternalFeatures { get; } = new GeoCollection<Feature>();
    }

    public class QueryTools
    {
        private readonly InMemoryFeatureLayer _layer;
        internal QueryTools(InMemoryFeatureLayer layer) { _layer = layer; }

        /// <summary>
        /// The features nearest to the target (in the map's SRS, through the source's open
        /// projection), nearest first, at most maxItemsToFind, none farther than searchRadius;
        /// each carries only the returning columns.
        /// </summary>
        public Collection<Feature> GetFeaturesNearestTo(PointShape targetShape, GeographyUnit unitOfData, int maxItemsToFind,
            IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius)
        {
            var projection = _layer.FeatureSource.Projection;
            var found = from f in _layer.InternalFeatures
                        let shape = projection != null && projection.IsOpen ? f.Shape.Projected(projection) : f.Shape
                        let distance = shape.DistanceTo(targetShape.X, targetShape.Y)
                        where distance <= searchRadius
                        orderby distance
                        select f;
            var result = new Collection<Feature>();
            foreach (var f in found.Take(maxItemsToFind))
            {
                var copy = new Feature(f.Shape);
                foreach (var column in returningColumnNames.Where(f.ColumnValues.ContainsKey))
                    copy.ColumnValues.Add(column, f.ColumnValues[column]);
                result.Add(copy);
            }
            return result;
        }
    }

    public class ZoomLevel
    {
        public Collection<Style> CustomStyles { get; } = new Collection<Style>();
        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }
    }

    /// <summary>
    /// This set holds only zoom levels 01 and 12, where Map Suite's ZoomLevelSet holds ZoomLevel01
    /// to ZoomLevel20.
    /// </summary>
    public class ZoomLevelSet
    {
        public ZoomLevel ZoomLevel01 { get; } = new ZoomLevel();
        public ZoomLevel ZoomLevel12 { get; } = new ZoomLevel();
    }

    public struct GeoColor
    {
        public GeoColor(int alpha, int red, int green, int blue) { A = alpha; R = red; G = green; B = blue; }
        public int A { get; }
        public int R { get; }
        public int G { get; }
        public int B { get; }
        public static GeoColor FromArgb(int alpha, GeoColor color) => new GeoColor(alpha, color.R, color.G, color.B);

        public static class StandardColors
        {
            public static GeoColor Black => new GeoColor(255, 0, 0, 0);
            public static GeoColor Maroon => new GeoColor(255, 128, 0, 0);
            public static GeoColor Green => new GeoColor(255, 0, 128, 0);
            public static GeoColor Olive => new GeoColor(255, 128, 128, 0);
            public static GeoColor Navy => new GeoColor(255, 0, 0, 128);
            public static GeoColor Purple => new GeoColor(255, 128, 0, 128);
            public static GeoColor Teal => new GeoColor(255, 0, 128, 128);
            public static GeoColor Gray => new GeoColor(255, 128, 128, 128);
            public static GeoColor Silver => new GeoColor(255, 192, 192, 192);
            public static GeoColor Red => new GeoColor(255, 255, 0, 0);
            public static GeoColor Lime => new GeoColor(255, 0, 255, 0);
            public static GeoColor Yellow => new GeoColor(255, 255, 255, 0);
            public static GeoColor Blue => new GeoColor(255, 0, 0, 255);
            public static GeoColor Fuchsia => new GeoColor(255, 255, 0, 255);
            public static GeoColor Magenta => Fuchsia;
            public static GeoColor Aqua => new GeoColor(255, 0, 255, 255);
            public static GeoColor White => new GeoColor(255, 255, 255, 255);
        }
    }

    /// <summary>
    /// The arguments are dropped. GeoPen, GeoSolidBrush, GeoImage, ValueItem and the styles below
    /// keep none of what they are given, unlike Map Suite, where these types hold their colours,
    /// widths, images and values.
    /// </summary>
    public class GeoPen
    {
        public GeoPen(GeoColor color) { }
        public GeoPen(GeoColor color, float width) { }
    }

    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color) { }
    }

    public class GeoImage
    {
        public GeoImage(string pathFilename) { }
    }

    public abstract class Style { }

    public class PointStyle : Style
    {
        public PointStyle(GeoImage image) { }
        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, GeoPen symbolPen, int symbolSize) { }
    }

    public class LineStyle : Style
    {
        public LineStyle(GeoPen outerPen, GeoPen innerPen) { }
    }

    public class AreaStyle : Style
    {
        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush) { }
    }

    public class ValueItem
    {
        public ValueItem(string value, Style style) { }
    }

    public class ValueStyle : Style
    {
        public string ColumnName { get; set; }
        public Collection<ValueItem> ValueItems { get; } = new Collection<ValueItem>();
    }

    public struct ScreenPointF
    {
        public ScreenPointF(float x, float y) { X = x; Y = y; }
        public float X { get; }
        public float Y { get; }
    }

    public static class ExtentHelper
    {
        /// <summary>The world length between two screen points of a view of the extent on a screen of that size.</summary>
        public static double GetWorldDistanceBetweenTwoScreenPoints(RectangleShape worldExtent, ScreenPointF screenPoint1, ScreenPointF screenPoint2,
            float screenWidth, float screenHeight, GeographyUnit worldExtentUnit, DistanceUnit distanceUnit)
        {
            double dx = (screenPoint2.X - screenPoint1.X) * worldExtent.Width / screenWidth;
            double dy = (screenPoint2.Y - screenPoint1.Y) * worldExtent.Height / screenHeight;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
