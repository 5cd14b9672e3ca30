/*
 * Supplies a small-icon ribbon toggle button for the themes view and registers it as a ribbon item
 * under SailingTab/MapGroup. The registration values match ShowSearchWindowToggle, and only the
 * icon and translation keys differ.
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
    
    public class ShowThemesWindowToggle : MenuControl
    {
        protected override MenuControlRegistration GetRegistration()
        {
            // Index -1 and this Path are the same values the search toggle registers.
            return new MenuControlRegistration
            {
                Path = "SailingTab/MapGroup",
                Index = -1,
                MenuType = MenuControlType.RibbonItem
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            // The icon is layers16.png, loaded through a pack URI relative to the ThemesPlugin
            // assembly.
            var tb = new RibbonToggleButton()
            {
                SmallImageSource = new BitmapImage(new Uri(@"/ThemesPlugin;component/icons/layers16.png", UriKind.RelativeOrAbsolute))
            };
            // Label and ToolTip follow the Value of TranslationData sources keyed L_THEMES and
            // TT_THEMES.
            tb.SetBinding(RibbonToggleButton.LabelProperty, new Binding("Value")
            {
                Source = new TranslationData("L_THEMES", typeof(TH))
            });
            tb.SetBinding(RibbonToggleButton.ToolTipProperty, new Binding("Value")
            {
                Source = new TranslationData("TT_THEMES", typeof(TH))
            });
            return tb;
        }
    }
}
