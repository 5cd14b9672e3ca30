/*
 * TH serves this plugin's localised strings: it points a resx translation provider at the
 * Resources type and defines the lookup keys as string constants. ThemesPlugin passes these
 * constants to the static TH.Localise, for example to build its Title. Each key's value is the
 * exact resource entry name. Renaming a constant is harmless, but changing its string breaks the
 * lookup unless the resx entry changes with it.
 */
using System.Windows;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// TH gives itself as the type argument to ATranslator, and ThemesPlugin relies on this when it
    /// calls the static TH.Localise without an instance.
    /// </summary>
    public class TH : WELNEVEL.SystemEx.Localization.ATranslator<WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.TH>
    {
        public override string Resource
        {
            get
            {
                // Yields the namespace of the runtime type, here
                // "WELNEVEL.LORRAVEX.Plugins.ThemesPlugin". Moving TH or a subclass to another
                // namespace changes this value.
                return GetType().Namespace;
            }
        }

        public override WELNEVEL.SystemEx.Localization.ITranslationProvider Provider
        {
            get
            {
                // No provider is cached here. Every read of Provider builds a fresh
                // ResxTranslationProvider bound to the Resources type.
                return new WELNEVEL.SystemEx.Localization.ResxTranslationProvider(typeof(WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.Resources));
            }
        }

        
        /// <summary>
        /// THEME_WIN_TITLE also feeds ThemesPlugin.Title.
        /// </summary>
        public const string THEME_WIN_TITLE = "THEME_WIN_TITLE";
        public const string SEARCH_WIN_TITLE = "SEARCH_WIN_TITLE";

        /// <summary>
        /// From here on, a key ending in _D is paired with the key of the same stem.
        /// </summary>
        public const string START_THEME = "START_THEME";
        public const string START_THEME_D = "START_THEME_D";

        /// <summary>
        /// The constant name differs from its value. Lookups use the value "THEMES_BASE_DIR", not
        /// the identifier.
        /// </summary>
        public const string THEME_BASEDIR = "THEMES_BASE_DIR";
        public const string THEME_BASEDIR_D = "THEMES_BASE_DIR_D";

        public const string THEME_FILE_ENCODING_CODE = "THEME_FILE_ENCODING_CODE";
        public const string THEME_FILE_ENCODING_CODE_D = "THEME_FILE_ENCODING_CODE_D";

        /// <summary>
        /// Unlike the keys around it, this one has no _D partner.
        /// </summary>
        public const string DEAFULT_THEME_SRS    = "DEAFULT_THEME_SRS";

        /// <summary>
        /// Here too the identifier and the key differ. Resources must hold "THM_BASE_DIR_REG" and
        /// "THM_BASE_DIR_REG_D".
        /// </summary>
        public const string USE_THM_BASEDIR_DEF   = "THM_BASE_DIR_REG";
        public const string USE_THM_BASEDIR_DEF_D = "THM_BASE_DIR_REG_D";

        public const string C_MILJOESTATION = "C_MILJOESTATION";

        /// <summary>
        /// Each RB_ key has a partner with the _TT suffix.
        /// </summary>
        public const string RB_THEMES_VISIBILITY = "RB_THEMES_VISIBILITY";
        public const string RB_THEMES_VISIBILITY_TT = "RB_THEMES_VISIBILITY_TT";
        public const string RB_EXPORT_CURRENT_THEME = "RB_EXPORT_CURRENT_THEME";
        public const string RB_EXPORT_CURRENT_THEME_TT = "RB_EXPORT_CURRENT_THEME_TT";
        public const string RB_IMPORT_CURRENT_THEME = "RB_IMPORT_CURRENT_THEME";
        public const string RB_IMPORT_CURRENT_THEME_TT = "RB_IMPORT_CURRENT_THEME_TT";
        public const string RB_EXPORT_IMPORT = "RB_EXPORT_IMPORT";
        public const string RB_EXPORT_IMPORT_TT = "RB_EXPORT_IMPORT_TT";

        // web browser
        public const string T_THEME_INDEX_PAGE = "T_THEME_INDEX_PAGE";
        public const string T_THEME_NAVIGATE_BACK = "T_THEME_NAVIGATE_BACK";
        public const string T_THEME_NAVIGATE_FORWARD = "T_THEME_NAVIGATE_FORWARD";
        public const string T_THEME_REFRESH = "T_THEME_REFRESH";
        /// <summary>
        /// The E_ keys select error texts: three variants for status 404 and one for 500.
        /// </summary>
        public const string E_404_REG = "E_404_REG";
        public const string E_404_DOCUMENT = "E_404_DOCUMENT";
        public const string E_404_MAP_DETAIL = "E_404_MAP_DETAIL";
        public const string E_500 = "E_500";

        // ThemesPlugin
        public const string L_THEMES = "L_THEMES";
        public const string TT_THEMES = "TT_THEMES";

        // ThemesSearchWindow
        public const string T_SEARCH_PROXIMITY        = "T_SEARCH_PROXIMITY";

        /// <summary>
        /// Search window strings; T_SEARCH_PROXIMITY above also belongs to this group.
        /// </summary>
        public const string T_DRAG_SEARCH_PILOT       = "T_DRAG_SEARCH_PILOT";

        public const string C_PLACENAMES    = "C_PLACENAMES";

        public const string C_POI    = "C_POI";

        public const string C_ALL_THEME    = "C_ALL_THEME";

        public const string C_HARBOURS      = "C_HARBOURS";

        public const string T_CLEAR_SPATIAL_SEARCH    = "T_CLEAR_SPATIAL_SEARCH";

        public const string T_SEARCH_WATERMARK= "T_SEARCH_WATERMARK";

        public const string C_CLEAR_SPATIAL_SEARCH= "C_CLEAR_SPATIAL_SEARCH";

        public const string L_SEARCH  = "L_SEARCH";
        public const string TT_SEARCH = "TT_SEARCH";


        /// <summary>
        /// Menu item captions used in pairs, one to select everything and one to deselect it.
        /// </summary>
        public const string C_SELECT_ALL_MENU_ITEM = "C_SELECT_ALL_MENU_ITEM"; 
        public const string C_DESELECT_ALL_MENU_ITEM = "C_DESELECT_ALL_MENU_ITEM";

        // Legends
        public const string C_NAME          = "C_NAME";
        /// <summary>
        /// Legend column captions; C_NAME above belongs to the same set.
        /// </summary>
        public const string C_ICON          = "C_ICON";
        public const string C_DESCRIPTION   = "C_DESCRIPTION";
        public const string C_MID           = "C_MID";
        public const string C_PREFIX        = "C_PREFIX";

        // other filter
        public const string C_FILTERED_TO_DIST = "C_FILTERED_TO_DIST";
        /// <summary>
        /// Spatial filter strings, following C_FILTERED_TO_DIST.
        /// </summary>
        public const string T_SP_SEARCH_HERE = "T_SP_SEARCH_HERE";
        public const string T_CLOSE         = "T_CLOSE";

        public const string C_THM_EXPAND = "C_THM_EXPAND";
        public const string C_HARB_EXPAND = "C_HARB_EXPAND";

        // Export / Import
        public const string EXPORT_ZIP_FILE_WIN_TITLE = "EXPORT_ZIP_FILE_WIN_TITLE";
        /// <summary>
        /// Export and import file dialog keys. The title and filter keys sit next to the error keys
        /// below.
        /// </summary>
        public const string EXPORT_ZIP_FILE_FILTER = "EXPORT_ZIP_FILE_FILTER";
        public const string IMPORT_ZIP_FILE_WIN_TITLE = "IMPORT_ZIP_FILE_WIN_TITLE";

        /// <summary>
        /// Import prompts come in MSG and CAPTION pairs, one pair for a shared theme and one for a
        /// user theme.
        /// </summary>
        public const string IMPORT_REPLACE_SHARE_THEME_MSG  = "IMPORT_REPLACE_SHARE_THEME_MSG";
        public const string IMPORT_REPLACE_SHARE_THEME_CAPTION = "IMPORT_REPLACE_SHARE_THEME_CAPTION";
        public const string IMPORT_REPLACE_USER_THEME_MSG = "IMPORT_REPLACE_USER_THEME_MSG";
        public const string IMPORT_REPLACE_USER_THEME_CAPTION = "IMPORT_REPLACE_USER_THEME_CAPTION";
        public const string IMPORT_ZIP_FILE_ERROR = "IMPORT_ZIP_FILE_ERROR";
        public const string IMPORT_ZIP_FILE_ERROR_CAPTION = "IMPORT_ZIP_FILE_ERROR_CAPTION";
        /// <summary>
        /// Besides its message and caption, an import error has a separate QUESTION text; an export
        /// error has only a message and caption.
        /// </summary>
        public const string IMPORT_ZIP_FILE_ERROR_QUESTION = "IMPORT_ZIP_FILE_ERROR_QUESTION";
        public const string EXPORT_ZIP_FILE_ERROR = "EXPORT_ZIP_FILE_ERROR";
        public const string EXPORT_ZIP_FILE_ERROR_CAPTION = "EXPORT_ZIP_FILE_ERROR_CAPTION";


        public const string C_PLACE_PIVOT_MENU_ITEM = "C_PLACE_PIVOT_MENU_ITEM";
        public const string TT_PLACE_PIVOT_MENU_ITEM = "TT_PLACE_PIVOT_MENU_ITEM";

        /// <summary>
        /// Title key for the map properties window.
        /// </summary>
        public const string MAP_PROPERTIES_WIN_TITLE = "MAP_PROPERTIES_WIN_TITLE";

        
        
    }
}
