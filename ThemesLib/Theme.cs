using System;
using System.Data;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>The application's visual theme has changed to Theme.</summary>
    public class ThemeChangedEventArgs : EventArgs
    {
        public ThemeType Theme { get; set; }
    }

    /// <summary>
    /// A loaded theme: its registrations (table reg of &lt;folder&gt;/&lt;ShortName&gt;.mdb) and the
    /// vertices of its lines and areas (tables line and area: regid, seq, x, y).
    /// </summary>
    public class Theme
    {
        /// <summary>Raised when the application's visual theme type changes.</summary>
        public static event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>The host tells of the application's new visual theme type: raises ThemeChanged.</summary>
        public static void ChangeTheme(ThemeType theme) => ThemeChanged?.Invoke(null, new ThemeChangedEventArgs { Theme = theme });

        private readonly LoaderMDB _loader;

        public Theme(string folder, string themesBaseDirectory, int defaultSrs, ThemeInfo themeInfo)
        {
            ThemeInfo = themeInfo;
            SRS = defaultSrs;
            _loader = new LoaderMDB(Path.Combine(folder, themeInfo.ShortName + ".mdb"));
            RegTable = _loader.LoadDataTable("reg", "regid");
        }

        public ThemeInfo ThemeInfo { get; }
        public int SRS { get; }
        public DataTable RegTable { get; }

        public LineShape GetLineShape(int regid) => new LineShape(LoadVertices("line", regid));

        public PolygonShape GetAreaShape(int regid) => new PolygonShape(LoadVertices("area", regid));

        private Vertex[] LoadVertices(string table, int regid)
        {
            var rows = _loader.LoadData("SELECT x, y FROM " + table + " WHERE regid = ? ORDER BY seq", table, regid).Tables[table];
            return rows.Rows.Cast<DataRow>().Select(r => new Vertex(Convert.ToDouble(r["x"]), Convert.ToDouble(r["y"]))).ToArray();
        }
    }
}
