using System;
using System.Data;
using System.Data.Odbc;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>
    /// Reads a theme database through ODBC. The connection string, with {0} for the file, is the
    /// THEMES_MDB_ODBC environment variable, else the Access driver's.
    /// </summary>
    public class LoaderMDB
    {
        private const string DEFAULT_CONNECTION = "Driver={Microsoft Access Driver (*.mdb)};Dbq={0};";
        private readonly string _mdbFile;

        public LoaderMDB(string mdbFile)
        {
            _mdbFile = mdbFile;
        }

        private OdbcConnection Connect()
        {
            var connection = Environment.GetEnvironmentVariable("THEMES_MDB_ODBC") ?? DEFAULT_CONNECTION;
            return new OdbcConnection(connection.Replace("{0}", _mdbFile));
        }

        /// <summary>All columns of the table, in the order of the column.</summary>
        public DataTable LoadDataTable(string table, string orderColumn)
        {
            return LoadData("SELECT * FROM " + table + " ORDER BY " + orderColumn, table).Tables[table];
        }

        /// <summary>The result of the query as the table tableName of a new DataSet.</summary>
        public DataSet LoadData(string sql, string tableName, params object[] parameters)
        {
            var dataSet = new DataSet();
            using (var connection = Connect())
            using (var adapter = new OdbcDataAdapter(sql, connection))
            {
                foreach (var value in parameters)
                    adapter.SelectCommand.Parameters.AddWithValue("?", value);
                adapter.Fill(dataSet, tableName);
            }
            return dataSet;
        }

        /// <summary>Adds the reg rows of this file (regid, name, x, y) to all, with thmName set to the theme's name.</summary>
        public DataTable FillSimpleDataTable(DataTable all, string themeName)
        {
            var reg = LoadData("SELECT regid, name, x, y FROM reg", "reg").Tables["reg"];
            reg.Columns.Add("thmName", typeof(string));
            foreach (DataRow row in reg.Rows)
                row["thmName"] = themeName;
            all.Merge(reg);
            return all;
        }
    }
}
