// Stand-in for the host application's waypoint database (WELNEVEL.LORRAVEX.LorravexDb): waypoints
// and points of interest, kept in memory and shared by every LorravexDAO.
using System.Collections.Generic;
using System.Linq;
using WELNEVEL.LORRAVEX.Commons;
using WELNEVEL.MapSuiteEx;

namespace WELNEVEL.LORRAVEX.LorravexDb
{
    public enum WaypointTypeEnum { eWaypoint, ePoi }

    public class Waypoint
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int SRS { get; set; }
        public WaypointTypeEnum WaypointType { get; set; }
        public bool IsShared { get; set; }
        public bool IsPoi => WaypointType == WaypointTypeEnum.ePoi;

        /// <summary>Metres from the last search pivot, set by CalcSearchProximity.</summary>
        public double SearchDistance { get; set; }

        public void CalcSearchProximity(Coordinate pivot)
        {
            var wgs = new TPointShape(X, Y, SRS).Project(SRS, 4326);
            SearchDistance = new Coordinate(wgs.X, wgs.Y).Distance(pivot);
        }
    }
}

namespace WELNEVEL.LORRAVEX.LorravexDb.DataAccess
{
    public class LorravexDAO
    {
        private static readonly List<Waypoint> _waypoints = new List<Waypoint>();

        public IEnumerable<Waypoint> GetPois()
        {
            lock (_waypoints) return _waypoints.Where(w => w.IsPoi).ToList();
        }

        /// <summary>Shared waypoints whose name or description starts with the text, or holds it anywhere.</summary>
        public IEnumerable<Waypoint> GetSharedWaypointsByNameOrDescription(string text, bool contains)
        {
            bool Matches(string s) => s != null && (contains ? s.IndexOf(text, System.StringComparison.CurrentCultureIgnoreCase) >= 0
                                                            : s.StartsWith(text, System.StringComparison.CurrentCultureIgnoreCase));
            lock (_waypoints) return _waypoints.Where(w => w.IsShared && (Matches(w.Name) || Matches(w.Description))).ToList();
        }

        public Waypoint FindWaypointById(int id)
        {
            lock (_waypoints) return _waypoints.FirstOrDefault(w => w.Id == id);
        }

        /// <summary>Stores the waypoint under a new id.</summary>
        public void AddWaypoint(Waypoint waypoint, bool commit)
        {
            lock (_waypoints)
            {
                waypoint.Id = _waypoints.Count == 0 ? 1 : _waypoints.Max(w => w.Id) + 1;
                _waypoints.Add(waypoint);
            }
        }
    }
}
