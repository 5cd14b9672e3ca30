using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>Finds the installed themes, and exports and imports a theme as a zip file.</summary>
    public static class ThemeReader
    {
        private const string HOME_PAGE = "index.htm";

        /// <summary>
        /// One ThemeInfo per folder that holds &lt;name&gt;.mdb, in the shared and the user's theme
        /// folders; a user theme replaces a shared one of the same name.
        /// </summary>
        public static List<ThemeInfo> LoadThemeInfos(string themesDir, string userThemesDir, Encoding encoding)
        {
            var themes = new Dictionary<string, ThemeInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var dir in new[] { themesDir, userThemesDir }.Where(Directory.Exists))
            {
                foreach (var folder in Directory.GetDirectories(dir))
                {
                    var name = Path.GetFileName(folder);
                    if (File.Exists(Path.Combine(folder, name + ".mdb")))
                        themes[name] = new ThemeInfo { ShortName = name, Folder = folder, Title = ReadTitle(folder, encoding) ?? name };
                }
            }
            return themes.Values.OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        private static string ReadTitle(string folder, Encoding encoding)
        {
            var homePage = Path.Combine(folder, HOME_PAGE);
            if (!File.Exists(homePage))
                return null;
            var match = Regex.Match(File.ReadAllText(homePage, encoding), "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var title = match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : "";
            return title.Length > 0 ? title : null;
        }

        /// <summary>Zips the theme's folder under its name.</summary>
        public static void ExportTheme(ThemeInfo themeInfo, string zipFile)
        {
            File.Delete(zipFile);
            ZipFile.CreateFromDirectory(themeInfo.Folder, zipFile, CompressionLevel.Optimal, true);
        }

        /// <summary>Whether the theme in the zip file is already a folder of dir; installedThemeName is its name.</summary>
        public static bool ImportedThemeExist(string zipFile, string dir, ref string installedThemeName)
        {
            installedThemeName = ThemeNameOf(zipFile);
            return Directory.Exists(Path.Combine(dir, installedThemeName));
        }

        /// <summary>Unpacks the theme in the zip file into dir, replacing its old folder.</summary>
        public static void ImportTheme(string zipFile, string dir)
        {
            var name = ThemeNameOf(zipFile);
            var themeFolder = Path.Combine(dir, name);
            if (Directory.Exists(themeFolder))
                Directory.Delete(themeFolder, true);
            using (var zip = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0 && EntryPath(e).StartsWith(name + "/", StringComparison.OrdinalIgnoreCase)))
                {
                    var file = Path.Combine(dir, EntryPath(entry));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    entry.ExtractToFile(file, true);
                }
            }
        }

        private static string EntryPath(ZipArchiveEntry entry) => entry.FullName.Replace('\\', '/');

        /// <summary>The name of the theme folder in the zip file: the folder &lt;name&gt; that holds &lt;name&gt;.mdb.</summary>
        private static string ThemeNameOf(string zipFile)
        {
            using (var zip = ZipFile.OpenRead(zipFile))
            {
                foreach (var parts in zip.Entries.Select(e => EntryPath(e).Split('/')))
                {
                    if (parts.Length == 2 && parts[1].Equals(parts[0] + ".mdb", StringComparison.OrdinalIgnoreCase))
                        return parts[0];
                }
            }
            throw new InvalidDataException("The zip file " + zipFile + " holds no theme folder.");
        }
    }
}
