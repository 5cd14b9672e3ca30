/*
 * Supplies a small-icon ribbon toggle button for the search view and registers it as a ribbon item
 * under the SailingTab/MapGroup path. GetRegistration gives the placement. GetRegistrationControl
 * builds the button and binds its Label and ToolTip to TranslationData sources keyed L_SEARCH and
 * TT_SEARCH.
 */
using WELNEVEL.Framework.Rawe.Core;
using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Data;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using Application = System.Windows.Application;
using System.Windows.Media.Imaging;
using System;


namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    
    public class ShowSearchWindowToggle : MenuControl
    {
        protected override MenuControlRegistration GetRegistration()
        {
            // Path and Index -1 are the same values that ShowThemesWindowToggle registers.
            return new MenuControlRegistration
            {
                Path = "SailingTab/MapGroup",
                Index = -1,
                MenuType = MenuControlType.RibbonItem
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            // The pack URI names layers_search16.png inside the ThemesPlugin assembly, and
            // RelativeOrAbsolute accepts this leading-slash relative form.
            var tb = new RibbonToggleButton()
            {
                SmallImageSource = new BitmapImage(new Uri(@"/ThemesPlugin;component/icons/layers_search16.png", UriKind.RelativeOrAbsolute))
            };
            tb.SetBinding(RibbonToggleButton.LabelProperty, new Binding("Value")
            {
                Source = new TranslationData("L_SEARCH", typeof(TH))
            });
            tb.SetBinding(RibbonToggleButton.ToolTipProperty, new Binding("Value")
            {
                Source = new TranslationData("TT_SEARCH", typeof(TH))
            });
            return tb;
        }
    }
}
