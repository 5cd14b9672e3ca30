/*
 * ThemesPlugin is a MEF-exported plugin that connects the theme window, the search window and the
 * themes model to the host ribbon and event bus. Once composition has filled its imports, it
 * registers for map metadata events, hooks the model's POI event, attaches window commands to menu
 * items, and binds toggle buttons to window visibility. When a map metadata event arrives, it
 * copies the known fields into a MapDetailInfo and shows it in the theme window on that window's
 * dispatcher. When the model creates a POI, it raises a new-route event for other plugins.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.LORRAVEX.Plugins;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using NLog;


namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    [Export]
    public class ThemesPlugin : SinglePlugin
    {
        /// <summary>
        /// Name of the event raised each time the model reports a created POI.
        /// </summary>
        private const string PUBLISHED_MESSAGE_NEW_ROUTE = "cz.welnevel.lorravex.plugins.routing:newRoute";
        /// <summary>
        /// Registered in OnImportsSatisfied and matched in NotifyEvent.
        /// </summary>
        private const string MAP_METADATA = "WELNEVEL.LORRAVEX.Plugins.MapCatalogPlugin:MapMetadata";
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// All three imported fields start as null and are set by composition before
        /// OnImportsSatisfied runs.
        /// </summary>
        [Import]
        private ThemeWindow _themeWindow = null;

        [Import]
        private ThemesSearchWindow _themeSearchWindow = null;

        [Import]
        private ThemesModel _model = null;

        public ThemesPlugin() : base() { }

        public override string Title
        {
            get { return TH.Localise(TH.THEME_WIN_TITLE); }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        /// <summary>
        /// Performs plugin initialisation after all imports have been completed.
        /// An example of plugin initialisation is the subscription to event and menu related stuff.
        /// </summary>
        public override void OnImportsSatisfied()
        {
            // If a menu control is missing or has another type, an as-cast yields null and the
            // next member access throws. That exception is logged here and rethrown, so
            // composition still sees the failure.
            try
            {
                _eventManager.RegisterEvent(this, MAP_METADATA);
                _model.OnPoiCreated += _model_OnPoiCreated;
                ImportRibbonApplictionMenuItem importMenuItem = MenuControl.GetMenuControl(typeof(ImportRibbonApplictionMenuItem)) as ImportRibbonApplictionMenuItem;
                importMenuItem.ImportMenuItem.Command = _themeWindow.ImportCurrentThemeCmd;
                ExportRibbonApplictionMenuItem exportMenuItem = MenuControl.GetMenuControl(typeof(ExportRibbonApplictionMenuItem)) as ExportRibbonApplictionMenuItem;
                exportMenuItem.ExportMenuItem.Command = _themeWindow.ExportCurrentThemeCmd;
                ShowSearchWindowToggle openSearchWindowToggle = MenuControl.GetMenuControl(typeof(ShowSearchWindowToggle)) as ShowSearchWindowToggle;
                RibbonToggleButton rbSearchWindow = openSearchWindowToggle.Control as RibbonToggleButton;
                rbSearchWindow.Command = _themeSearchWindow.ToggleWindowVisibleCommand;
                // A two-way binding that updates on PropertyChanged keeps the toggle's checked
                // state and the window's IsWindowVisible matched in both directions.
                rbSearchWindow.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsWindowVisible") { Source = _themeSearchWindow, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                ShowThemesWindowToggle openThemeWindowToggle = MenuControl.GetMenuControl(typeof(ShowThemesWindowToggle)) as ShowThemesWindowToggle;
                RibbonToggleButton rbThemeWindow = openThemeWindowToggle.Control as RibbonToggleButton;
                rbThemeWindow.Command = _themeWindow.ToggleWindowVisibleCommand;
                rbThemeWindow.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsWindowVisible") { Source = _themeWindow, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
            catch (Exception e)
            {
                logger.ErrorException(null, e);
                throw;
            }
        }

        public override void NotifyEvent(IPluginInfo sender, PluginEvent e)
        {

            logger.Trace("Start");
            // Only MapMetadata is handled; any other event just passes through the trace calls.
            if (e.Name == MAP_METADATA)
            {
                logger.Trace("case WELNEVEL.LORRAVEX.Plugins.MapCatalogPlugin:MapMetadata");
                MapDetailInfo mapDetailInfo = new MapDetailInfo ();
                
                // Each key is optional, and a missing one leaves that MapDetailInfo property at
                // its default. The scale casts unbox, so they need a boxed double: 5000.0 works,
                // but a boxed int 5000 throws InvalidCastException.
                if (e.Data.ContainsKey("mapKey"))
                {
                    mapDetailInfo.MapKey = e.Data["mapKey"].ToString();
                }
                if (e.Data.ContainsKey("currentScale"))
                {
                    mapDetailInfo.CurrentScale = (double)e.Data["currentScale"];
                }
                if (e.Data.ContainsKey("referenceScale"))
                {
                    mapDetailInfo.ReferenceScale = (double)e.Data["referenceScale"];
                }
                if (e.Data.ContainsKey("mapDatasetName"))
                {
                    mapDetailInfo.MapName = e.Data["mapDatasetName"].ToString();
                }

                // BeginInvoke queues ShowMapDetail on the thread that owns the theme window and
                // returns at once. The window is touched only from its own thread, and the caller
                // does not wait for the display.
                _themeWindow.Dispatcher.BeginInvoke(new System.Action(() => _themeWindow.ShowMapDetail (mapDetailInfo)));
             
            }

            logger.Trace("Start");
        }

        /// <summary>
        /// Hooked in OnImportsSatisfied. Each POI creation becomes one PluginEvent with no added
        /// data, raised through the event manager.
        /// </summary>
        private void _model_OnPoiCreated(object sender, EventArgs e)
        {
            PluginEvent pe = new PluginEvent(PUBLISHED_MESSAGE_NEW_ROUTE);
            _eventManager.RaiseEvent(this, pe);

        }
    }
}
