/*
 * Builds the matching import entry, a RibbonApplicationMenuItem, and registers it as an
 * application menu item. Its Header and ToolTip are bound to the Value of TranslationData sources
 * keyed RB_IMPORT_CURRENT_THEME and RB_IMPORT_CURRENT_THEME_TT. The item is kept in ImportMenuItem
 * and then returned.
 */
using System.ComponentModel.Composition;
using WELNEVEL.Framework.Rawe.Core;
using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Data;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using Application = System.Windows.Application;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    public class ImportRibbonApplictionMenuItem : MenuControl
    {
        /// <summary>
        /// Stays null until GetRegistrationControl runs, and is replaced by a new item on each
        /// call.
        /// </summary>
        public RibbonApplicationMenuItem ImportMenuItem { get; set; }

        protected override FrameworkElement GetRegistrationControl()
        {
            ImportMenuItem = new RibbonApplicationMenuItem();
            ImportMenuItem.SetBinding(RibbonApplicationMenuItem.HeaderProperty, new Binding("Value") { Source = new TranslationData("RB_IMPORT_CURRENT_THEME", typeof(TH)) });
            ImportMenuItem.SetBinding(RibbonApplicationMenuItem.ToolTipProperty, new Binding("Value") { Source = new TranslationData("RB_IMPORT_CURRENT_THEME_TT", typeof(TH)) });

            return ImportMenuItem;
        }

        protected override MenuControlRegistration GetRegistration()
        {
            // Only MenuType is set, so Index and Path keep MenuControlRegistration's defaults.
            return new MenuControlRegistration
            {
                MenuType = MenuControlType.ApplicationMenuItem
            };
        }
    }
}
