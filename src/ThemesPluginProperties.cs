/*
 * Holds the themes plugin's settings and turns them into file-system locations. The base directory
 * comes either from the user's custom setting or from a registry value under HKEY_LOCAL_MACHINE.
 * Every path property (themes folder, place-name database, info database, pictogram folder) is
 * rebuilt from that base on each read, so changing CustomThemesBaseDirectory or UseDefaultBaseDir
 * takes effect at once, and each read may query the registry again. The class is exported through
 * MEF and receives its plugin info by import, while static helpers map a palette index or a
 * default role to a map color.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NLog;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    [Export]
    public class ThemesPluginProperties : APluginProperties<ThemesPluginProperties>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger(); 

        /// <summary>
        /// Filled in by MEF composition with the ThemesPlugin export; until then GetPluginInfo
        /// returns null.
        /// </summary>
        [Import(typeof(ThemesPlugin))]
        private IPluginInfo _pluginInfo = null;

        private const string THEMES_SUBDIR = "Themes";
        private const string GUIBASICS_SUBDIR = "guibasics";
        private const string DEFAULT_PLACENAME_MDB = "stednavn.mdb";

        private const string DEFAULT_THEME_NAME = "Info";

        /// <summary>
        /// Used only when a 32-bit process runs on a 64-bit OS, where the 32-bit view of
        /// HKEY_LOCAL_MACHINE\Software lies under Wow6432Node; THM_REG_NAME is used in every other
        /// case.
        /// </summary>
        private const string THM_REG_NAME_6432 = @"Software\Wow6432Node\T-Mapy\Lorravex\Themes\";
        private const string THM_REG_NAME = @"Software\T-Mapy\Lorravex\Themes\";
        private const string THM_REG_KEY = "Path";

        private string _activeThemeName;
        public const int DEFAULT_THEME_SRS = 23032;
        public const int DEFAULT_THEME_FILE_ENCODING_CODE = 28591;

        /// <summary>
        /// UseDefaultBaseDir starts as true, so the registry location wins over any custom
        /// directory until the user turns that option off.
        /// </summary>
        public ThemesPluginProperties() :base()
        {
            DefaultThemeSRS = DEFAULT_THEME_SRS;
            ActiveThemeName = DEFAULT_THEME_NAME;
            ThemeFileEncoding = DEFAULT_THEME_FILE_ENCODING_CODE;
            // default to true
            UseDefaultBaseDir = true;
        }

        public override IPluginInfo GetPluginInfo()
        {
            return _pluginInfo;
        }

        public override UserControl GetControl()
        {
            return null;
        }

        [Browsable(false)]
        public string ActiveThemeName 
        {
          get { return _activeThemeName; }
          set { _activeThemeName = value; }
        }

        private int _defaultThemeSRS;
        /// <summary>
        /// The Category strings "1" and "2" group the browsable settings in a property grid;
        /// members marked Browsable(false) are computed or internal and stay hidden there.
        /// </summary>
        [Category("2")]
        [LocalizedDescription("DEAFULT_THEME_SRS", typeof(TH))]
        [LocalizedDisplayName("DEAFULT_THEME_SRS", typeof(TH))]
        public int DefaultThemeSRS
        {
            get => _defaultThemeSRS;
            set => _defaultThemeSRS = value;
        }

        [Browsable(false)]
        public string ThemesDirectory
        {
            get
            {
                return GetThemesDir();
            }
        }

        [Browsable(false)]
        public string ThemesBaseDirectory
        {
            get
            {
                return GetBaseThemesDir();
            }
        }

        private string _customThemesBaseDirectory;
        [Category("1")]
        [LocalizedDescription("THEMES_BASE_DIR_D", typeof(TH))]
        [LocalizedDisplayName("THEMES_BASE_DIR", typeof(TH))]
        public string CustomThemesBaseDirectory
        {
            get => _customThemesBaseDirectory;
            set => _customThemesBaseDirectory = value;
        }

        private bool _useDefaultBaseDir;
        [LocalizedDisplayName("THM_BASE_DIR_REG", typeof(TH))]
        [LocalizedDescription("THM_BASE_DIR_REG_D", typeof(TH))]
        [Category("1")]
        public bool UseDefaultBaseDir
        {
            get => _useDefaultBaseDir;
            set => _useDefaultBaseDir = value;
        }

        [Browsable(false)]
        public string PlaceNamesMdbFileName
        {
            get
            {
                return GetPlaceNameMdbFileName();
            }
        }

        [Browsable(false)]
        public string LorravexInfoMdbFileName
        {
            get
            {
                return GetLorravexInfoMdbFileName();
            }
        }

        [Browsable(false)]
        public string LorravexInfoPictogra
        {
            get
            {
                return GetLorravexInfoPictogra();
            }
        }

        private int _themeFileEncoding;
        [Browsable(false)]
        public int ThemeFileEncoding
        {
            get => _themeFileEncoding;
            set => _themeFileEncoding = value;
        }


        /// <summary>
        /// Gets themes dir from registry
        /// </summary>
        /// <returns></returns>
        private string GetDefaultThemesBaseDir()
        {
            // Stays empty when the key or its Path value is missing or the read fails; paths are
            // then combined onto an empty base, so ThemesDirectory becomes the relative path
            // "Themes".
            string retVal = string.Empty;

            try
            {
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    // we are running on 32 bit application on 64 bit system
                    // need to read 6432 node
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(THM_REG_NAME_6432))
                    {
                        // A missing key, or a key that has no Path value, leaves the empty string.
                        if (key != null)
                            retVal = (string)key.GetValue(THM_REG_KEY, string.Empty);
                    }
                }
                else
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(THM_REG_NAME))
                    {
                        if (key != null)
                            retVal = (string)key.GetValue(THM_REG_KEY, string.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                // Any registry error is only logged as a warning, so the path properties still
                // return a value.
                logger.WarnException("Exception in reading themes location from registry", e);
            }

            return retVal;
        }

        private string GetBaseThemesDir()
        {
            // The custom directory is used only when it holds non-whitespace text and
            // UseDefaultBaseDir is false; e.g. custom "D:\Maps" with UseDefaultBaseDir true still
            // yields the registry value.
            return !string.IsNullOrWhiteSpace(CustomThemesBaseDirectory) && !UseDefaultBaseDir ?
            CustomThemesBaseDirectory :
            GetDefaultThemesBaseDir();
        }

        private string GetThemesDir()
        {
            return Path.Combine(ThemesBaseDirectory, THEMES_SUBDIR);
        }

        /// <summary>
        /// Example: base "C:\Data" gives "C:\Data\guibasics\stednavn.mdb"; this folder sits beside
        /// the Themes folder, not inside it as the info files do.
        /// </summary>
        private string GetPlaceNameMdbFileName()
        {
            var basicsDir = Path.Combine(ThemesBaseDirectory, GUIBASICS_SUBDIR);
            return Path.Combine(basicsDir, DEFAULT_PLACENAME_MDB);
        }

        /// <summary>
        /// Example: base "C:\Data" gives "C:\Data\Themes\info\info.mdb". GetLorravexInfoPictogra
        /// points at the pictogra folder next to it.
        /// </summary>
        private string GetLorravexInfoMdbFileName()
        {
            var infoDir = Path.Combine(GetThemesDir(), @"info");
            return Path.Combine(infoDir, @"info.mdb");
        }

        private string GetLorravexInfoPictogra()
        {
            var infoDir = Path.Combine(GetThemesDir(), @"info");
            return Path.Combine(infoDir, @"pictogra");
        }

        #region Colors

        /// <summary>
        /// Fifteen-entry palette; indices 0 to 14 map to these colors in order.
        /// </summary>
        private static readonly GeoColor[] DLS_COLORS = {
            GeoColor.StandardColors.Black,
            GeoColor.StandardColors.Maroon,
            GeoColor.StandardColors.Green,
            GeoColor.StandardColors.Olive,
            GeoColor.StandardColors.Purple,
            GeoColor.StandardColors.Teal,
            GeoColor.StandardColors.Gray,
            GeoColor.StandardColors.Silver,
            GeoColor.StandardColors.Red,
            GeoColor.StandardColors.Lime,
            GeoColor.StandardColors.Yellow,
            GeoColor.StandardColors.Blue,
            GeoColor.StandardColors.Fuchsia,
            GeoColor.StandardColors.Aqua,
            GeoColor.StandardColors.White
        };

        /// <summary>
        /// No range check is made, so an index outside 0..14 throws IndexOutOfRangeException;
        /// callers need to pass a value in range.
        /// </summary>
        public static GeoColor GetColorFromIndex(int i)
        {
            return DLS_COLORS[i];
        }

        public static GeoColor GetDefault_REG_COLOR()
        {
            return GeoColor.StandardColors.Navy;
        }

        public static GeoColor GetDefault_LINE_REG_COLOR()
        {
            return GeoColor.StandardColors.Red;
        }
        #endregion Colors
    }
}
