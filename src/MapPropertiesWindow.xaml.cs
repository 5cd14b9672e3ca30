using System.Windows;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// The detail dialog of a map: its name, its current and reference scale, and its page from
    /// the global theme folder, whose links reach the plug-in through the script helper.
    /// </summary>
    public partial class MapPropertiesWindow : Window
    {
        public MapPropertiesWindow(MapDetailInfo info, string themesBaseDirectory, CssType css, ThemeScriptObjectHelper scriptObjectHelper)
        {
            InitializeComponent();
            Title = TH.Localise(TH.MAP_PROPERTIES_WIN_TITLE);
            mapName.Text = info.MapName;
            scales.Text = string.Format("1:{0:N0} (1:{1:N0})", info.CurrentScale, info.ReferenceScale);
            webBrowser.ObjectForScripting = scriptObjectHelper;
            string page = new MapPropertiesPageProducer(themesBaseDirectory, css).HandlePage(info.MapKey);
            if (string.IsNullOrWhiteSpace(page))
            {
                page = CustomPageProducer.ConvertSpecialCharactersToHTML(
                    string.Format("<HTML><BODY><B>" + TH.Localise(TH.E_404_MAP_DETAIL) + "</B></BODY></HTML>", info.MapKey));
            }
            webBrowser.NavigateToString(page);
        }
    }
}
