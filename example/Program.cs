// The example host: plays the host application's part, and no more, to start the Themes plug-in.
// Usage: ThemesExample <themes base folder> [map key]  (the folder that holds Themes, gtheme and guibasics)
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.LORRAVEX.Commons;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using WELNEVEL.LORRAVEX.Plugins.ThemesPlugin;

namespace ThemesExample
{
    /// <summary>
    /// Composes the plug-in with MEF, lays out its menu controls, its two windows and the map view
    /// in one window, and runs WPF until that window closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment for the Application and for every window and
        /// control built below.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The variable is set only when it is absent, so a value already in the environment at
            // start is kept. The default is a ThemesExample folder under the user's local
            // application data.
            if (Environment.GetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY") == null)
                Environment.SetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ThemesExample"));
            // Application.Current exists from here on, before any part is composed or any control
            // is built.
            var app = new Application();
            // The container sees only the plug-in's assembly and the assembly that exports
            // IMapView, so every part asked for below must come from one of these two.
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ThemesPlugin).Assembly), new AssemblyCatalog(typeof(IMapView).Assembly)));

            // The settings are changed before the plug-in is created and announced after it.
            // args[0] is required: with no arguments this throws IndexOutOfRangeException. A
            // relative folder is made absolute against the current directory.
            var properties = container.GetExportedValue<ThemesPluginProperties>();
            properties.UseDefaultBaseDir = false;
            properties.CustomThemesBaseDirectory = Path.GetFullPath(args[0]);
            // This asks for the plug-in only so that the container creates it; the instance is not
            // kept.
            container.GetExportedValue<ThemesPlugin>();
            properties.RaiseUpdated();

            var ribbon = new Ribbon { ApplicationMenu = new RibbonApplicationMenu() };
            var group = new RibbonGroup { Header = "Map" };
            ribbon.Items.Add(new RibbonTab { Header = "Sailing", Items = { group } });
            // Every MenuControl subclass in the plug-in's assembly becomes one control, and the
            // controls are placed in ascending Registration.Index.
            var menuControls = typeof(ThemesPlugin).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MenuControl)))
                .Select(MenuControl.GetMenuControl).OrderBy(m => m.Registration.Index);
            foreach (var menuControl in menuControls)
            {
                // Application menu items go to the ribbon's application menu; every other type
                // goes into the Map group.
                if (menuControl.Registration.MenuType == MenuControlType.ApplicationMenuItem)
                    ribbon.ApplicationMenu.Items.Add(menuControl.Control);
                else
                    group.Items.Add(menuControl.Control);
            }
            // The application's part: its visual theme.
            var kadastras = new RibbonCheckBox { Label = "Kadastras" };
            // Neither handler runs until the box is first toggled, so the theme is left unchanged
            // at start.
            kadastras.Checked += (s, e) => Theme.ChangeTheme(ThemeType.Kadastras);
            kadastras.Unchecked += (s, e) => Theme.ChangeTheme(ThemeType.Europos);
            group.Items.Add(kadastras);

            var controlManager = container.GetExportedValue<IControlManager>();
            var themeWindow = container.GetExportedValue<ThemeWindow>();
            var searchWindow = container.GetExportedValue<ThemesSearchWindow>();
            controlManager.ChangeWindowVisibility(themeWindow, true);
            controlManager.ChangeWindowVisibility(searchWindow, true);
            // The chained assignment gives both windows a width of 360.
            themeWindow.Width = searchWindow.Width = 360;

            // A DockPanel gives its last child the space that is left. The map view is added last,
            // so it fills the centre between the ribbon at the top and the two windows at the
            // sides.
            var layout = new DockPanel();
            DockPanel.SetDock(ribbon, Dock.Top);
            DockPanel.SetDock(themeWindow, Dock.Left);
            DockPanel.SetDock(searchWindow, Dock.Right);
            var mapView = container.GetExportedValue<IMapView>();
            // The map properties item is added only when a map key is given as the second
            // argument.
            if (args.Length > 1)
            {
                // The map catalogue's part: it publishes the metadata of the map given by its key.
                var mapProperties = new MenuItem { Header = "Map properties" };
                mapProperties.Click += (s, e) =>
                {
                    // A new event is built on each click. The key and the dataset name both take
                    // args[1], and both scales are 50000 as a double.
                    var metadata = new PluginEvent("WELNEVEL.LORRAVEX.Plugins.MapCatalogPlugin:MapMetadata");
                    metadata.Data["mapKey"] = metadata.Data["mapDatasetName"] = args[1];
                    metadata.Data["currentScale"] = metadata.Data["referenceScale"] = 50000d;
                    container.GetExportedValue<IEventManager>().RaiseEvent(null, metadata);
                };
                mapView.AddContextMenuItem(mapProperties);
            }
            // The cast needs the exported IMapView to be a UIElement; otherwise it throws
            // InvalidCastException.
            foreach (var element in new UIElement[] { ribbon, themeWindow, searchWindow, (UIElement)mapView })
                layout.Children.Add(element);
            // Run blocks until this window closes.
            app.Run(new Window { Title = "Themes example host", Width = 1280, Height = 800, Content = layout });
        }
    }
}
