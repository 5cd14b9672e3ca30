using System;
using System.Data.Odbc;
using System.IO;
using System.Text;

namespace ThemesPlugin.Tests
{
    /// <summary>
    /// Theme folders for the tests: a themes base folder B with B/Themes/&lt;name&gt;/&lt;name&gt;.mdb
    /// (SQLite files, read through the SQLite ODBC driver) and its pages.
    /// </summary>
    internal static class TestThemes
    {
        public const string ODBC = "Driver={SQLite3};Database={0}";

        static TestThemes()
        {
            if (Environment.GetEnvironmentVariable("THEMES_MDB_ODBC") == null)
                Environment.SetEnvironmentVariable("THEMES_MDB_ODBC", ODBC);
        }

        /// <summary>A new empty folder.</summary>
        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "themes-tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Runs the statements on the database file, which is made when missing.</summary>
        public static void Execute(string mdbFile, params string[] statements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mdbFile));
            using (var connection = new OdbcConnection(Environment.GetEnvironmentVariable("THEMES_MDB_ODBC").Replace("{0}", mdbFile)))
            {
                connection.Open();
                foreach (var sql in statements)
                    using (var command = new OdbcCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The theme folder dir/name with a point (regid 1, "Æbelø havn"), a line (2, "Line") and an
        /// area (3, "Area"), and an index.htm titled title that lists the registrations.
        /// </summary>
        public static string CreateTheme(string dir, string name, string title = null)
        {
            var folder = Path.Combine(dir, name);
            Execute(Path.Combine(folder, name + ".mdb"),
                "CREATE TABLE reg (regid INTEGER, name TEXT, x DOUBLE, y DOUBLE, icon TEXT, color INTEGER, geotype TEXT, info TEXT)",
                "INSERT INTO reg VALUES (1, 'Æbelø havn', 1000, 1000, 'harbour.png', 2, 'P', 'Diesel')",
                "INSERT INTO reg VALUES (2, 'Line', 0, 0, 'line.png', 3, 'L', '')",
                "INSERT INTO reg VALUES (3, 'Area', 0, 0, 'area.png', 3, 'A', NULL)",
                "CREATE TABLE line (regid INTEGER, seq INTEGER, x DOUBLE, y DOUBLE)",
                "INSERT INTO line VALUES (2, 2, 2000, 0)", "INSERT INTO line VALUES (2, 1, 0, 0)", "INSERT INTO line VALUES (2, 3, 2000, 500)",
                "CREATE TABLE area (regid INTEGER, seq INTEGER, x DOUBLE, y DOUBLE)",
                "INSERT INTO area VALUES (3, 1, 5000, 5000)", "INSERT INTO area VALUES (3, 2, 6000, 5000)",
                "INSERT INTO area VALUES (3, 3, 6000, 6000)", "INSERT INTO area VALUES (3, 4, 5000, 6000)");
            if (title != null)
                File.WriteAllText(Path.Combine(folder, "index.htm"),
                    "<html><head><title>" + title + "</title></head><body><!--REGLIST--></body></html>", Encoding.GetEncoding(28591));
            return folder;
        }
    }
}
