using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>The stylesheet of a page: B/gtheme/normal.css or B/gtheme/kadastras.css.</summary>
    public enum CssType { Normal, Kadastras }

    /// <summary>
    /// The base of the theme window's page producers. Every page carries the stylesheet inline and
    /// the script through which its links reach ThemeScriptObjectHelper.
    /// </summary>
    public class CustomPageProducer
    {
        private const int DEFAULT_ENCODING = 28591;

        private const string SCRIPT = @"<script type=""text/javascript"">
function setLocationHash(hash) { window.location.hash = hash; }
function browseReg(regid) { window.external.InvokeFromJSBrowseReg(regid); }
function browseDocument(theme, doc, global) { window.external.InvokeFromJSBrowseDocument(theme, doc, global); }
function shellOpen(url) { window.external.InvokeFromJSShellOpen(url); }
function geo(params) { window.external.InvokeFromJSGeo(params); }
</script>";

        private readonly string _themesBaseDirectory;
        private readonly CssType _css;

        protected CustomPageProducer(string themesBaseDirectory, CssType css)
        {
            _themesBaseDirectory = themesBaseDirectory;
            _css = css;
        }

        /// <summary>The page, or null where its source is missing.</summary>
        public string HTMLDoc { get; protected set; }

        protected string GlobalThemeFolder => Path.Combine(_themesBaseDirectory, "gtheme");

        /// <summary>Every character above 127 as a numeric entity.</summary>
        public static string ConvertSpecialCharactersToHTML(string text)
        {
            var html = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c > 127)
                    html.Append("&#").Append((int)c).Append(';');
                else
                    html.Append(c);
            }
            return html.ToString();
        }

        /// <summary>The encoding of a theme's files; 0 is the default, ISO 8859-1.</summary>
        protected static Encoding ThemeEncoding(int codePage) => Encoding.GetEncoding(codePage == 0 ? DEFAULT_ENCODING : codePage);

        /// <summary>The document read in the encoding, or null where it is missing.</summary>
        protected static string ReadDocument(string file, Encoding encoding) => File.Exists(file) ? File.ReadAllText(file, encoding) : null;

        /// <summary>Puts the stylesheet and the script into the page's head, and makes it plain ASCII.</summary>
        protected string Decorate(string html)
        {
            var css = Path.Combine(GlobalThemeFolder, _css.ToString().ToLowerInvariant() + ".css");
            var head = (File.Exists(css) ? "<style type=\"text/css\">" + File.ReadAllText(css) + "</style>" : "") + SCRIPT;
            int end = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            html = end >= 0 ? html.Insert(end, head) : "<head>" + head + "</head>" + html;
            return ConvertSpecialCharactersToHTML(html);
        }

        protected static string Encode(object value) => WebUtility.HtmlEncode(Convert.ToString(value));
    }

    /// <summary>
    /// A document of the theme (of the global theme folder when global); where it holds
    /// &lt;!--REGLIST--&gt;, the list of the theme's registrations stands there.
    /// </summary>
    public class RegistrationListPageProducer : CustomPageProducer
    {
        private const string REGLIST = "<!--REGLIST-->";

        public RegistrationListPageProducer(Theme theme, string documentPath, int encoding, bool global, CssType css, string themesBaseDirectory)
            : base(themesBaseDirectory, css)
        {
            var folder = global ? GlobalThemeFolder : theme.ThemeInfo.Folder;
            var document = ReadDocument(Path.Combine(folder, documentPath), ThemeEncoding(encoding));
            if (document == null)
                return;
            if (theme != null && document.Contains(REGLIST))
                document = document.Replace(REGLIST, RegistrationList(theme));
            HTMLDoc = Decorate(document);
        }

        private static string RegistrationList(Theme theme)
        {
            var links = theme.RegTable.Rows.Cast<DataRow>()
                .OrderBy(r => Convert.ToString(r["name"]), StringComparer.CurrentCultureIgnoreCase)
                .Select(r => "<li><a href=\"javascript:browseReg(" + Convert.ToInt32(r["regid"]) + ")\">" + Encode(r["name"]) + "</a></li>");
            return "<ul>" + string.Concat(links) + "</ul>";
        }
    }

    /// <summary>The page of one registration: its name and a table of its other non-empty fields.</summary>
    public class RegistrationPageProducer : CustomPageProducer
    {
        public RegistrationPageProducer(Theme theme, int regid, int encoding, CssType css, string themesBaseDirectory)
            : base(themesBaseDirectory, css)
        {
            var row = theme.RegTable.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["regid"]) == regid);
            if (row == null)
                return;
            var fields = theme.RegTable.Columns.Cast<DataColumn>()
                .Where(c => c.ColumnName != "name" && !string.IsNullOrWhiteSpace(Convert.ToString(row[c])))
                .Select(c => "<tr><th>" + Encode(c.ColumnName) + "</th><td>" + Encode(row[c]) + "</td></tr>");
            HTMLDoc = Decorate("<html><head><title>" + Encode(row["name"]) + "</title></head><body><h1>" + Encode(row["name"])
                               + "</h1><table>" + string.Concat(fields) + "</table></body></html>");
        }
    }

    /// <summary>The detail page of a map: B/gtheme/maps/&lt;mapKey&gt;.htm.</summary>
    public class MapPropertiesPageProducer : CustomPageProducer
    {
        public MapPropertiesPageProducer(string themesBaseDirectory, CssType css) : base(themesBaseDirectory, css) { }

        public string HandlePage(string mapKey)
        {
            var document = ReadDocument(Path.Combine(GlobalThemeFolder, "maps", mapKey + ".htm"), ThemeEncoding(0));
            return HTMLDoc = document == null ? null : Decorate(document);
        }
    }
}
