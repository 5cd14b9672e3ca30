/*
 * Registers a ribbon check box for theme visibility at Index 4 of the
 * SailingTab/MapLayersVisibilityGroup path. Its label and tooltip are bound to the Value of
 * TranslationData sources keyed RB_THEMES_VISIBILITY and RB_THEMES_VISIBILITY_TT. GetRegistration
 * supplies the placement and GetRegistrationControl builds the control.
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
    public class ThemesVisibilityMenuBtn : MenuControl
    {
        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Path = "SailingTab/MapLayersVisibilityGroup",
                Index = 4,
                MenuType = MenuControlType.RibbonItem
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            // The margin indents the check box 6 units from the left and leaves the other three
            // sides at zero.
            var cb = new RibbonCheckBox()
                {
                    Margin = new Thickness(6, 0, 0, 0)
                };
            cb.SetBinding(RibbonCheckBox.LabelProperty, new Binding("Value")
            {
                Source = new TranslationData("RB_THEMES_VISIBILITY", typeof(TH))
            });
            cb.SetBinding(RibbonCheckBox.ToolTipProperty, new Binding("Value")
            {
                Source = new TranslationData("RB_THEMES_VISIBILITY_TT", typeof(TH))
            });
            // A new check box is created on each call, and nothing in this class keeps a reference
            // to it.
            return cb;
        }
    }
}
