using System.IO;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    public static class IconPathConverter
    {
        /// <summary>The path of a registration's icon file, which lies in its theme's folder.</summary>
        public static string CreateImagePath(string themeFolder, string icon) => Path.Combine(themeFolder, icon);
    }
}
