/*
 * Exercises the themes library against real files. Each test builds throwaway folders and
 * databases through TestThemes, then drives ThemeReader, Theme, LoaderMDB and HarbourEquipment and
 * checks what they return. ThemeListTests covers finding theme folders and the rule that a user
 * theme overrides a shared one. ThemeDataTests covers reading registrations, shapes, place names
 * and harbour facilities, and ThemeImportExportTests covers the zip round trip. Every test works
 * in fresh folders of its own, so tests share no state and can run in any order.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using Xunit;

namespace ThemesPlugin.Tests
{
    /// <summary>
    /// Checks how theme folders are discovered and how a user folder overrides the shared one.
    /// </summary>
    public class ThemeListTests
    {
        /// <summary>
        /// The encoding handed to LoadThemeInfos for reading theme files; the import test passes
        /// the same code page.
        /// </summary>
        private static readonly Encoding ANSI = Encoding.GetEncoding(28591);

        [Fact]
        public void LoadThemeInfosFindsEachFolderWithItsDatabase()
        {
            var themes = TestThemes.NewFolder();
            TestThemes.CreateTheme(themes, "fish", "Fishing grounds");
            TestThemes.CreateTheme(themes, "wrecks");
            // A folder with no database in it, which the listing is expected to skip.
            Directory.CreateDirectory(Path.Combine(themes, "gtheme"));

            // The user folder does not exist, yet the listing must still succeed and return only
            // the shared themes.
            var infos = ThemeReader.LoadThemeInfos(themes, Path.Combine(themes, "missing"), ANSI);

            Assert.Equal(new[] { "fish", "wrecks" }, infos.Select(t => t.ShortName));
            // "wrecks" was created without a title, so its title falls back to its short name.
            Assert.Equal(new[] { "Fishing grounds", "wrecks" }, infos.Select(t => t.Title));
            Assert.Equal(Path.Combine(themes, "fish"), infos[0].Folder);
            Assert.True(infos.All(t => t.IsActiveForSearch));
        }

        [Fact]
        public void AUserThemeReplacesTheSharedThemeOfItsName()
        {
            string shared = TestThemes.NewFolder(), user = TestThemes.NewFolder();
            TestThemes.CreateTheme(shared, "fish", "Shared fish");
            // The names differ only in case, so the match ignores case; the user copy wins and
            // keeps its own casing in Folder.
            TestThemes.CreateTheme(user, "Fish", "My fish");

            var info = Assert.Single(ThemeReader.LoadThemeInfos(shared, user, ANSI));

            Assert.Equal("My fish", info.Title);
            Assert.Equal(Path.Combine(user, "Fish"), info.Folder);
        }
    }

    /// <summary>
    /// Checks reading data out of theme and info databases.
    /// </summary>
    public class ThemeDataTests
    {
        [Fact]
        public void ATheme_LoadsItsRegistrationsAndTheShapesOfItsLinesAndAreas()
        {
            var folder = TestThemes.CreateTheme(TestThemes.NewFolder(), "fish");

            // Of the constructor arguments, the asserts only check that the SRS is kept as passed.
            var theme = new Theme(folder, "unused", 23032, new ThemeInfo { ShortName = "fish", Folder = folder });

            Assert.Equal(23032, theme.SRS);
            // The theme from CreateTheme holds three registrations in this order: a point whose
            // name has non-ASCII letters, a line and an area, told apart by the geotype column.
            Assert.Equal(new[] { "Æbelø havn", "Line", "Area" }, theme.RegTable.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Contains("geotype", theme.RegTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // GetLineShape(2) traces (0,0), then (2000,0), then (2000,500).
            Assert.Equal(new[] { 0.0, 2000, 2000 }, theme.GetLineShape(2).Vertices.Select(v => v.X));
            Assert.Equal(new[] { 0.0, 0, 500 }, theme.GetLineShape(2).Vertices.Select(v => v.Y));
            Assert.Equal(4, theme.GetAreaShape(3).Vertices.Count);
            // Asking the point registration for a line shape gives an empty shape, not an error.
            Assert.Empty(theme.GetLineShape(1).Vertices);
        }

        [Fact]
        public void PlaceNames_LoadInTheOrderOfTheirNames()
        {
            var mdb = Path.Combine(TestThemes.NewFolder(), "stednavn.mdb");
            TestThemes.Execute(mdb, "CREATE TABLE reg (regid INTEGER, name TEXT, x DOUBLE, y DOUBLE)",
                "INSERT INTO reg VALUES (1, 'Skagen', 1, 2)", "INSERT INTO reg VALUES (2, 'Aarhus', 3, 4)");

            // The second argument is the sort column. The rows went in as Skagen then Aarhus, yet
            // Aarhus comes first, and its x of 3 shows whole rows move with the sort.
            var table = new LoaderMDB(mdb).LoadDataTable("reg", "name");

            Assert.Equal("reg", table.TableName);
            Assert.Equal(new[] { "Aarhus", "Skagen" }, table.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(3.0, table.Rows[0]["x"]);
        }

        [Fact]
        public void AllThemes_MergeTheirRegistrationsWithTheThemeName()
        {
            var themes = TestThemes.NewFolder();
            var all = new DataTable("all");
            foreach (var name in new[] { "fish", "wrecks" })
                all = new LoaderMDB(Path.Combine(TestThemes.CreateTheme(themes, name), name + ".mdb")).FillSimpleDataTable(all, name);

            Assert.Equal(6, all.Rows.Count);
            Assert.Equal(new[] { "regid", "name", "x", "y", "thmName" }, all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "fish", "wrecks" }, all.Rows.Cast<DataRow>().Select(r => (string)r["thmName"]).Distinct());
        }

        [Fact]
        public void HarbourList_KeepsOnlyTheHarboursWithTheChosenFacilities()
        {
            var info = Path.Combine(TestThemes.NewFolder(), "info");
            var pictogra = Directory.CreateDirectory(Path.Combine(info, "pictogra")).FullName;
            // Facilities come from the image files in pictogra. readme.txt is left out, the
            // extension is dropped, and the names must match the BIT columns of HAVNELISTE.
            foreach (var file in new[] { "DIESEL.png", "VAND.gif", "readme.txt" })
                File.WriteAllText(Path.Combine(pictogra, file), "");
            // Skagen is stored padded with spaces; trim(navn) in the query strips them, so the
            // view returns "Skagen".
            TestThemes.Execute(Path.Combine(info, "info.mdb"),
                "CREATE TABLE HAVNELISTE (HAVNE_ID INTEGER, navn TEXT, DIESEL BIT, VAND BIT)",
                "INSERT INTO HAVNELISTE VALUES (10, ' Skagen ', 1, 1)", "INSERT INTO HAVNELISTE VALUES (11, 'Anholt', 0, 1)",
                "CREATE TABLE reg (regid INTEGER, HAVNE_ID INTEGER, x DOUBLE, y DOUBLE, icon TEXT)",
                "INSERT INTO reg VALUES (1, 10, 5, 6, 'h.png')", "INSERT INTO reg VALUES (2, 11, 7, 8, 'h.png')");
            var equipment = new HarbourEquipment(pictogra);

            // The query of ThemesModel.LoadHavnelist, and the row filter of ThemesModel.SetFilter.
            string sql = "SELECT reg.x, reg.y, reg.icon, regid, trim(navn) as name,\"info\" as thmName, " + equipment.CreateFields()
                         + " FROM HAVNELISTE as h , reg as reg WHERE h.HAVNE_ID = reg.HAVNE_ID ";
            var table = new LoaderMDB(Path.Combine(info, "info.mdb")).LoadData(sql, "HAVNELISTE").Tables["HAVNELISTE"];
            var view = new DataView(table);
            Assert.Equal(new[] { "DIESEL", "VAND" }, equipment.Features.Select(f => f.Name));
            // With no facility chosen the where clause is empty, which is why each filter starts
            // with " 1 = 1 " so that it stays valid either way.
            Assert.Equal("", equipment.CreateWhereClause());

            equipment.Features[0].IsActive = true;
            // Only DIESEL is active, and Anholt has DIESEL 0, so it drops out.
            view.RowFilter = " 1 = 1 " + equipment.CreateWhereClause();
            Assert.Equal(new[] { "Skagen" }, view.Cast<DataRowView>().Select(r => (string)r["name"]));
            Assert.Equal("info", view[0]["thmName"]);

            equipment.ActivateAllFeatures();
            Assert.True(equipment.Features.All(f => f.IsActive));
            equipment.DeactivateAllFeatures();
            // After deactivating everything, the empty clause lets both harbours back in.
            view.RowFilter = " 1 = 1 " + equipment.CreateWhereClause();
            Assert.Equal(2, view.Count);
        }
    }

    /// <summary>
    /// Checks exporting a theme to a zip and importing it back.
    /// </summary>
    public class ThemeImportExportTests
    {
        [Fact]
        public void AnExportedTheme_ImportsIntoTheUserThemes()
        {
            string shared = TestThemes.NewFolder(), user = TestThemes.NewFolder();
            var folder = TestThemes.CreateTheme(shared, "fish", "Fishing grounds");
            var zip = Path.Combine(TestThemes.NewFolder(), "fish.zip");
            ThemeReader.ExportTheme(new ThemeInfo { ShortName = "fish", Folder = folder }, zip);
            string name = null;

            // ImportedThemeExist reads the theme name from the zip into name and reports whether
            // that theme is already in the given folder: yes in shared, where it came from, but
            // not yet in user.
            Assert.True(ThemeReader.ImportedThemeExist(zip, shared, ref name));
            Assert.Equal("fish", name);
            Assert.False(ThemeReader.ImportedThemeExist(zip, user, ref name));

            ThemeReader.ImportTheme(zip, user);

            Assert.True(ThemeReader.ImportedThemeExist(zip, user, ref name));
            var imported = Assert.Single(ThemeReader.LoadThemeInfos(user, null, Encoding.GetEncoding(28591)));
            Assert.Equal("Fishing grounds", imported.Title);
            // The imported copy reads back with its title and all three registrations.
            Assert.Equal(3, new Theme(imported.Folder, user, 23032, imported).RegTable.Rows.Count);
        }

        [Fact]
        public void AnImport_ReplacesTheOldFolderOfTheTheme()
        {
            string user = TestThemes.NewFolder();
            var zip = Path.Combine(TestThemes.NewFolder(), "fish.zip");
            ThemeReader.ExportTheme(new ThemeInfo { ShortName = "fish", Folder = TestThemes.CreateTheme(TestThemes.NewFolder(), "fish") }, zip);
            // An older copy of the theme holding an extra file that the zip does not contain.
            var stale = Path.Combine(TestThemes.CreateTheme(user, "fish"), "stale.htm");
            File.WriteAllText(stale, "old");

            ThemeReader.ImportTheme(zip, user);

            // The stale file is gone, so an import replaces the whole folder rather than merging
            // into it.
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Path.Combine(user, "fish", "fish.mdb")));
        }

        [Fact]
        public void AZipWithoutAThemeFolder_IsRefused()
        {
            var source = TestThemes.NewFolder();
            File.WriteAllText(Path.Combine(source, "notes.txt"), "no theme");
            var zip = Path.Combine(TestThemes.NewFolder(), "notes.zip");
            // The zip holds only a loose file and no theme folder, so both the existence check and
            // the import must reject it with InvalidDataException.
            ZipFile.CreateFromDirectory(source, zip);
            string name = null;

            Assert.Throws<InvalidDataException>(() => ThemeReader.ImportedThemeExist(zip, source, ref name));
            Assert.Throws<InvalidDataException>(() => ThemeReader.ImportTheme(zip, source));
        }
    }
}
