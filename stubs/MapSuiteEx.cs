// Stand-in for the maker's map library (WELNEVEL.MapSuiteEx): points that know their SRS, and
// cached projections between SRSs. The projections do the real work through ProjNET.
using System.Collections.Generic;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ThinkGeo.MapSuite.Core;
using Projection = ThinkGeo.MapSuite.Core.Projection;
using WELNEVEL.Framework.Rawe;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>A point with the SRS (EPSG code) it is given in.</summary>
    public class TPointShape : PointShape
    {
        public TPointShape(double x, double y, int srs) : base(x, y) { SRS = srs; }
        public int SRS { get; set; }

        /// <summary>A copy of this point projected from one SRS to another.</summary>
        public TPointShape Project(int fromSrs, int toSrs)
        {
            var v = Singleton<CachedProjection>.Instance.GetProjection(fromSrs, toSrs).ConvertToExternalProjection(X, Y);
            return new TPointShape(v.X, v.Y, toSrs);
        }
    }

    /// <summary>One projection per pair of SRSs, made on first use.</summary>
    public class CachedProjection
    {
        /// <summary>The SRSs this library knows, as WKT.</summary>
        private static readonly Dictionary<int, string> WKT = new Dictionary<int, string>
        {
            [4326] = GeographicCoordinateSystem.WGS84.WKT,
            [23032] = "PROJCS[\"ED50 / UTM zone 32N\",GEOGCS[\"ED50\",DATUM[\"European_Datum_1950\",SPHEROID[\"International 1924\",6378388,297],TOWGS84[-87,-98,-121,0,0,0,0]],"
                    + "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],"
                    + "PARAMETER[\"central_meridian\",9],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],"
                    + "UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"23032\"]]",
        };

        private readonly Dictionary<(int, int), Projection> _projections = new Dictionary<(int, int), Projection>();

        public Projection GetProjection(int fromSrs, int toSrs)
        {
            lock (_projections)
            {
                if (!_projections.TryGetValue((fromSrs, toSrs), out var projection))
                    _projections[(fromSrs, toSrs)] = projection = new ProjNetProjection(fromSrs, toSrs);
                return projection;
            }
        }

        private class ProjNetProjection : Projection
        {
            private readonly MathTransform _transform;

            public ProjNetProjection(int fromSrs, int toSrs)
            {
                var factory = new CoordinateSystemFactory();
                _transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                    factory.CreateFromWkt(WKT[fromSrs]), factory.CreateFromWkt(WKT[toSrs])).MathTransform;
            }

            public override Vertex ConvertToExternalProjection(double x, double y)
            {
                var (px, py) = _transform.Transform(x, y);
                return new Vertex(px, py);
            }
        }
    }
}

namespace WELNEVEL.MapSuiteEx.ProjectionExtensions
{
    public static class ProjectionExtensions
    {
        /// <summary>Projects the point in place from one SRS to another.</summary>
        public static void ProjectMe(this PointShape point, int fromSrs, int toSrs)
        {
            var v = Singleton<CachedProjection>.Instance.GetProjection(fromSrs, toSrs).ConvertToExternalProjection(point.X, point.Y);
            point.X = v.X;
            point.Y = v.Y;
        }
    }
}
