/*
 * Builds a ribbon application-menu entry for exporting the current theme and registers it as an
 * application menu item. GetRegistrationControl creates the item, binds its Header and ToolTip to
 * TranslationData sources, stores it in ExportMenuItem and returns it. GetRegistration supplies
 * the placement.
 */
using System;
using System.ComponentModel.Composition;
using WELNEVEL.Framework.Rawe.Core;
using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Data;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using Application = System.Windows.Application;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    public class ExportRibbonApplictionMenuItem : MenuControl
    {
        /// <summary>
        /// Holds the item from the latest GetRegistrationControl call and stays null until that
        /// call runs.
        /// </summary>
        public RibbonApplicationMenuItem ExportMenuItem { get; set; }

        protected override FrameworkElement GetRegistrationControl()
        {
            ExportMenuItem = new RibbonApplicationMenuItem();
            // Header and ToolTip read the Value property of TranslationData objects keyed
            // RB_EXPORT_CURRENT_THEME and RB_EXPORT_CURRENT_THEME_TT.
            ExportMenuItem.SetBinding(RibbonApplicationMenuItem.HeaderProperty, new Binding("Value") { Source = new TranslationData("RB_EXPORT_CURRENT_THEME", typeof(TH)) });
            ExportMenuItem.SetBinding(RibbonApplicationMenuItem.ToolTipProperty, new Binding("Value") { Source = new TranslationData("RB_EXPORT_CURRENT_THEME_TT", typeof(TH)) });

            return ExportMenuItem;
        }

        protected override MenuControlRegistration GetRegistration()
        {
            // Index is int.MaxValue, the largest int, whereas the import entry leaves Index unset.
            return new MenuControlRegistration
            {
                Index = int.MaxValue,
                MenuType = MenuControlType.ApplicationMenuItem
            };
        }
    }
}
