/*
 * Tests the page producers against a theme named fish and a gtheme folder. That folder holds both
 * stylesheets, a global help page and the document of map M1. The cases cover which stylesheet is
 * inlined for each CssType, where a global document and a map document are read from, which fields
 * a registration page shows, that a missing source gives null, and how characters outside ASCII
 * are escaped.
 */
using System.IO;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using Xunit;

namespace ThemesPlugin.Tests
{
    public class PageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and files.
        /// </summary>
        private readonly string _base = TestThemes.NewFolder();
        private readonly Theme _theme;

        public PageTests()
        {
            var folder = TestThemes.CreateTheme(Path.Combine(_base, "Themes"), "fish", "Fishing grounds");
            _theme = new Theme(folder, _base, 23032, new ThemeInfo { ShortName = "fish", Folder = folder });
            // One call creates gtheme and its maps subfolder, and Parent then gives the path of
            // gtheme itself.
            var gtheme = Directory.CreateDirectory(Path.Combine(_base, "gtheme", "maps")).Parent.FullName;
            File.WriteAllText(Path.Combine(gtheme, "normal.css"), "body { color: navy; }");
            File.WriteAllText(Path.Combine(gtheme, "kadastras.css"), "body { color: brown; }");
            File.WriteAllText(Path.Combine(gtheme, "help.htm"), "<html><body>Global help</body></html>");
            File.WriteAllText(Path.Combine(gtheme, "maps", "M1.htm"), "<html><head></head><body>Map M1</body></html>");
        }

        [Fact]
        public void TheIndexPage_ListsTheRegistrationsWithStylesheetAndScript()
        {
            var page = new RegistrationListPageProducer(_theme, "index.htm", 0, false, CssType.Normal, _base).HTMLDoc;

            Assert.Contains("<title>Fishing grounds</title><style type=\"text/css\">body { color: navy; }</style>", page);
            Assert.Contains("function setLocationHash(hash)", page);
            Assert.Contains("window.external.InvokeFromJSBrowseReg(regid)", page);
            Assert.Contains("window.external.InvokeFromJSBrowseDocument(theme, doc, global)", page);
            Assert.Contains("<li><a href=\"javascript:browseReg(3)\">Area</a></li><li><a href=\"javascript:browseReg(2)\">Line</a></li>", page);
            // Names are escaped as well: Æ and ø come out as &#198; and &#248;.
            Assert.Contains("<li><a href=\"javascript:browseReg(1)\">&#198;bel&#248; havn</a></li>", page);
            Assert.DoesNotContain("<!--REGLIST-->", page);
        }

        [Fact]
        public void AGlobalDocument_IsReadFromTheGlobalThemeFolder()
        {
            var page = new RegistrationListPageProducer(_theme, "help.htm", 0, true, CssType.Kadastras, _base).HTMLDoc;

            // With the global flag set, the document is read from gtheme rather than from the
            // theme. The Kadastras type inlines kadastras.css in a head placed before the
            // document.
            Assert.StartsWith("<head><style type=\"text/css\">body { color: brown; }</style>", page);
            Assert.EndsWith("</head><html><body>Global help</body></html>", page);
        }

        [Fact]
        public void ARegistrationPage_ShowsItsNameAndItsNonEmptyFields()
        {
            var page = new RegistrationPageProducer(_theme, 1, 0, CssType.Normal, _base).HTMLDoc;

            Assert.Contains("<h1>&#198;bel&#248; havn</h1>", page);
            Assert.Contains("<tr><th>regid</th><td>1</td></tr>", page);
            Assert.Contains("<tr><th>info</th><td>Diesel</td></tr>", page);
            Assert.DoesNotContain("<th>name</th>", page);
            // Registration 2 shows no info row, so an empty field is left out of the table.
            Assert.DoesNotContain("<th>info</th>", new RegistrationPageProducer(_theme, 2, 0, CssType.Normal, _base).HTMLDoc);
        }

        [Fact]
        public void AMapDetailPage_IsTheMapsDocument()
        {
            var page = new MapPropertiesPageProducer(_base, CssType.Normal).HandlePage("M1");

            // The stylesheet and a script are inserted right after the map document's own head
            // tag.
            Assert.StartsWith("<html><head><style type=\"text/css\">body { color: navy; }</style><script", page);
            Assert.EndsWith("</head><body>Map M1</body></html>", page);
        }

        [Fact]
        public void AMissingSource_GivesNoPage()
        {
            Assert.Null(new RegistrationListPageProducer(_theme, "missing.htm", 0, false, CssType.Normal, _base).HTMLDoc);
            Assert.Null(new RegistrationPageProducer(_theme, 99, 0, CssType.Normal, _base).HTMLDoc);
            // M2 has no document in gtheme/maps, and the theme has no registration 99.
            Assert.Null(new MapPropertiesPageProducer(_base, CssType.Normal).HandlePage("M2"));
        }

        [Fact]
        public void SpecialCharacters_BecomeNumericEntities()
        {
            // Each character above 127 becomes its decimal code point: 230, 248, 229 and 8364. The
            // &lt; already present is left as it is and is not escaped a second time.
            Assert.Equal("&#230;&#248;&#229; &lt; &#8364;", CustomPageProducer.ConvertSpecialCharactersToHTML("æøå &lt; €"));
        }
    }
}
