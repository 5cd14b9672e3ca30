// The example host: plays the host application's part, and no more, to start the Themes plug-in.
// Usage: ThemesExample <themes base folder>  (the folder that holds Themes, gtheme and guibasics)
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.LORRAVEX.Commons;
using WELNEVEL.LORRAVEX.Plugins.ThemesPlugin;

namespace ThemesExample
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY") == null)
                Environment.SetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ThemesExample"));
            var app = new Application();
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ThemesPlugin).Assembly), new AssemblyCatalog(typeof(IMapView).Assembly)));

            var properties = container.GetExportedValue<ThemesPluginProperties>();
            properties.UseDefaultBaseDir = false;
            properties.CustomThemesBaseDirectory = Path.GetFullPath(args[0]);
            container.GetExportedValue<ThemesPlugin>();
            properties.RaiseUpdated();

            var ribbon = new Ribbon { ApplicationMenu = new RibbonApplicationMenu() };
            var group = new RibbonGroup { Header = "Map" };
            ribbon.Items.Add(new RibbonTab { Header = "Sailing", Items = { group } });
            var menuControls = typeof(ThemesPlugin).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MenuControl)))
                .Select(MenuControl.GetMenuControl).OrderBy(m => m.Registration.Index);
            foreach (var menuControl in menuControls)
            {
                if (menuControl.Registration.MenuType == MenuControlType.ApplicationMenuItem)
                    ribbon.ApplicationMenu.Items.Add(menuControl.Control);
                else
                    group.Items.Add(menuControl.Control);
            }

            var controlManager = container.GetExportedValue<IControlManager>();
            var themeWindow = container.GetExportedValue<ThemeWindow>();
            var searchWindow = container.GetExportedValue<ThemesSearchWindow>();
            controlManager.ChangeWindowVisibility(themeWindow, true);
            controlManager.ChangeWindowVisibility(searchWindow, true);
            themeWindow.Width = searchWindow.Width = 360;

            var layout = new DockPanel();
            DockPanel.SetDock(ribbon, Dock.Top);
            DockPanel.SetDock(themeWindow, Dock.Left);
            DockPanel.SetDock(searchWindow, Dock.Right);
            foreach (var element in new UIElement[] { ribbon, themeWindow, searchWindow, (UIElement)container.GetExportedValue<IMapView>() })
                layout.Children.Add(element);
            app.Run(new Window { Title = "Themes example host", Width = 1280, Height = 800, Content = layout });
        }
    }
}
