/*
 * Displays theme pages in an embedded web browser and keeps a back/forward history of what was
 * shown. Every navigation (home, back, forward, refresh, a theme choice or a registration row
 * choice) becomes a ThemeHistoryAction and goes through RunThemeHistoryAction. That method
 * switches the active theme if needed, takes the page from the history cache or builds it with a
 * page producer, and falls back to a localised error page before navigating the browser. The
 * `part` field carries a '#' fragment from RunThemeHistoryAction to webBrowser_LoadCompleted,
 * which hands it to page script once loading ends. MEF fills the imported members after
 * construction, and the current ThemeType, refreshed on Theme.ThemeChanged, picks the CSS variant
 * stamped onto each action.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NLog;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx.WPF;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using System.Windows.Navigation;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin

{
	[Export]
	public partial class ThemeWindow : UserControl, IPluginWindow, IPartImportsSatisfiedNotification, INotifyPropertyChanged
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Supplies the file encoding, themes base directory and remembered active theme name used
		/// by the page generators and the Loaded handler.
		/// </summary>
		[Import]
		private ThemesPluginProperties _properties = null;

		#region Navigation Command Members

		/// <summary>
		/// Backing fields for the command properties below; each getter creates its command on
		/// first access and reuses it afterwards.
		/// </summary>
		private ICommand _navigateBackCmd;
		private ICommand _navigateForwardCmd;
		private ICommand _navigateHomeCmd;
		private ICommand _refreshCmd;
		private ICommand _exportCurrentThemeCmd;
		private ICommand _importCurrentThemeCmd;
		private ICommand _toggleWindowVisibleCommand;
		#endregion
		
		#region MEF imports
		/// <summary>
		/// The history keeps both the navigation stack (Back, Forward, Current) and a page cache
		/// keyed by action.
		/// </summary>
		[Import]
		private ThemeHistory _history;
		[Import]
		private MapVisualizer _mapVisualizer;
		[Import]
		private ThemeScriptObjectHelper _scriptObjectHelper;
		[Import]
		private IControlManager _controlManager;
		#endregion

		#region Fields

		private bool isWindowVisible;
		/// <summary>
		/// Fragment waiting to be applied after the next page load; cleared whenever an error page
		/// is shown so a stale anchor is never applied.
		/// </summary>
		private string part = null;

		
		#endregion
		/// <summary>
		/// Kept in a field so UserControl_Loaded can remove this same delegate, making the load
		/// logic run only once.
		/// </summary>
		private RoutedEventHandler _userControlLoadedHandler;
		
		public ThemeWindow()
		{
			InitializeComponent();
			// Title follows the translation object's Value, so it changes with the interface
			// language rather than being set directly.
			this.SetBinding(TitleProperty, new Binding("Value") 
				{
					Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData("THEME_WIN_TITLE", typeof(TH))
				});
			
			// Europos is the starting type, which GetCssType maps to the Normal CSS until a
			// ThemeChanged event arrives.
			ThemeTypeEnum = ThemeType.Europos;
			Theme.ThemeChanged += Theme_ThemeChanged;
			
			// Binding context is the control itself, so the XAML binds straight to the commands
			// and ThemesModel.
			this.DataContext = this;
			this._userControlLoadedHandler = new RoutedEventHandler(UserControl_Loaded);
			this.Loaded += this._userControlLoadedHandler;
		}

		private void Theme_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			// The type is stored first because RefreshCmdImpl stamps it onto the current action
			// before rebuilding the page.
			this.ThemeTypeEnum = e.Theme;
			this.RefreshCmdImpl();
		}

		#region Public properties

		/// <summary>
		/// Null until MEF satisfies imports, which is why the command predicates check it for null.
		/// </summary>
		[Import]
		public ThemesModel ThemesModel
		{
			get;
			set;
		}

		public ThemeType ThemeTypeEnum
		{
			get; set;
		}

		#region Commands

		public ICommand NavigateHomeCmd
		{
			get
			{
				// Enabled only with an active model and theme, because NavigateHomeCmdImpl reads
				// ActiveTheme.ThemeInfo.ShortName.
				return _navigateHomeCmd ?? (_navigateHomeCmd = new RelayCommand(param => this.NavigateHomeCmdImpl(),
					param => this.ThemesModel != null && this.ThemesModel.IsActive && this.ThemesModel.ActiveTheme != null));
			}
		}

		public ICommand NavigateBackCmd
		{
			get
			{
				// Enablement comes entirely from the history's cursor position.
				return _navigateBackCmd ?? (_navigateBackCmd = new RelayCommand(param => this.NavigateBackCmdImpl(),
					param => _history.CanBack));
			}
		}

		public ICommand NavigateForwardCmd
		{
			get
			{
				return _navigateForwardCmd ?? (_navigateForwardCmd = new RelayCommand(param => this.NavigateForwardCmdImpl(),
					param => _history.CanForward));
			}
		}

		public ICommand PageRefreshCmd
		{
			get
			{
				return _refreshCmd ?? (_refreshCmd = new RelayCommand(param => { this.RefreshCmdImpl();},
					param => _history.CanRefresh));
			}
		}

		public ICommand ExportCurrentThemeCmd
		{
			get
			{
				// The command parameter is passed unchanged to the model's export.
				return _exportCurrentThemeCmd ?? (_exportCurrentThemeCmd = new RelayCommand(param => this.ThemesModel.ExportCurrentTheme(param),
					param => this.ThemesModel != null && this.ThemesModel.IsActive && this.ThemesModel.ActiveTheme != null));
			}
		}

		public ICommand ImportCurrentThemeCmd
		{
			get
			{
				// Unlike export, import needs only a model, not an active theme.
				return _importCurrentThemeCmd ?? (_importCurrentThemeCmd = new RelayCommand(param => this.ThemesModel.ImportCurrentTheme(param), 
					param => this.ThemesModel != null));
			}
		}

		public ICommand ToggleWindowVisibleCommand
		{
			get
			{
				return this._toggleWindowVisibleCommand ?? (_toggleWindowVisibleCommand = new RelayCommand(param =>
					{
						// Passing false hides the window; ShowWindow passes true to show it.
						this._controlManager.ChangeWindowVisibility(this, false);
					}, param => this.ThemesModel != null && this.ThemesModel.IsActive));
			}
		}

		#endregion
		
		#pragma warning disable 67
		
		#endregion

		#region Command implementations

		private void RefreshCmdImpl()
		{
			// Rebuilds the current entry without adding to history and without the cache, so the
			// page is regenerated with the current ThemeType.
			ThemeHistoryAction currentAction = _history.Current();
			if (currentAction != null)
			{
				currentAction.ThemeType = this.ThemeTypeEnum;
				RunThemeHistoryAction(currentAction, false, false, false);
			}
		}

		private void NavigateHomeCmdImpl()
		{
			// Home is the active theme's index.htm; it is added to history and may come from the
			// cache.
			ThemeHistoryAction homeAction = new ThemeHistoryAction {
				    Theme = this.ThemesModel.ActiveTheme.ThemeInfo.ShortName, 
				    Type = ThemeHistoryAction.ActionType.Document, 
				    Document = "index.htm", 
				    ThemeType = this.ThemeTypeEnum
				};
			this.RunThemeHistoryAction(homeAction, true, true, false);
			// After going home no registration is selected, so the map needle and selected row are
			// cleared too.
			_mapVisualizer.HideNeedle();
			this.ThemesModel.ActiveThemeSelectedRow = null;
		}

		private void NavigateBackCmdImpl()
		{
			// Back and Forward move the history cursor themselves, so the action is run with
			// addToHistory false to leave the stack as it is.
			ThemeHistoryAction backAction = _history.Back();
			if (backAction != null)
			{
				backAction.ThemeType = this.ThemeTypeEnum;
				this.RunThemeHistoryAction(backAction, false, true, false);	
			}
		}

		private void NavigateForwardCmdImpl()
		{
			ThemeHistoryAction forwardAction = _history.Forward();
			if (forwardAction != null)
			{
				forwardAction.ThemeType = this.ThemeTypeEnum;
				this.RunThemeHistoryAction(forwardAction, false, true, false);	
			}
		}

		

		#endregion

		
		#region IPluginWindow implementation and related

		public string Description
		{
			get
			{
				// Fixed text, unlike Title, which is localised.
				return "Themes window";
			}
		}

		// Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register("Title", typeof (string), typeof (ThemeWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
		public string Title
		{
			get { return (string) GetValue(TitleProperty); }
			private set
			{
				SetValue(TitleProperty, value); 
				// Raises PropertyChanged as well as setting the dependency property.
				PropertyChanged.Raise(() => Title);
			}
		}

		
		// Using a DependencyProperty as the backing store for Icon.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register("Icon", typeof (BitmapSource), typeof (ThemeWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
		public BitmapSource Icon
		{
			get { return (BitmapSource) GetValue(IconProperty); }
			private set
			{
				SetValue(IconProperty, value);
				PropertyChanged.Raise(() => Icon);
			}
		}

		public bool CanUserClose
		{
			get
			{
				// The window can always be closed and floated.
				return true;
			}
		}

		public bool CanFloat
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Shows, whether window is visible
		/// </summary>
		public bool IsWindowVisible
		{
			get { return this.isWindowVisible; }
			set
			{
				// Raises PropertyChanged on every set, even when the value is unchanged.
				isWindowVisible = value;
				PropertyChanged.Raise(() => IsWindowVisible);
			}
		}
		#endregion
		#region IPartImportsSatisfiedNotification
		/// <summary>
		/// Called when the imports of this object are satisfied.
		/// Sets the scripting object of the browser
		/// </summary>
		public void OnImportsSatisfied()
		{
			try
			{
				// Lets script in the displayed pages call into the helper object.
				webBrowser.ObjectForScripting = this._scriptObjectHelper;
				// ThemesModel is imported after the XAML bindings were made, so they are told of it.
				PropertyChanged.Raise(() => ThemesModel);
			}
			catch (Exception ex)
			{
				// Logged and rethrown so composition still fails.
				logger.ErrorException(null, ex);
				throw;
			}
		} 
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		private void Theme_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Runs only when a theme is active and the model allows selection handling; the new
			// theme opens at its index.htm.
			if (this.ThemesModel.ActiveTheme != null && this.ThemesModel.SelectionChangedHandlerEnabled)
			{
				ThemeHistoryAction themeAction = new ThemeHistoryAction
				    {
				    	Theme = this.ThemesModel.ActiveTheme.ThemeInfo.ShortName, 
				    	Type = ThemeHistoryAction.ActionType.Document, 
				    	Document = "index.htm", ThemeType = this.ThemeTypeEnum
				    };
				
				RunThemeHistoryAction(themeAction, true, true, false);
			}
		}

		private void ThemeRegItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.ThemesModel.ActiveThemeSelectedRow != null && this.ThemesModel.SelectionChangedHandlerEnabled)
			{
				// The row's regid column is converted to an int; a value that cannot be converted
				// throws here.
				int regId = Convert.ToInt32(this.ThemesModel.ActiveThemeSelectedRow["regid"]);
				
				ThemeHistoryAction registrationAction = new ThemeHistoryAction {
					    Theme = this.ThemesModel.ActiveTheme.ThemeInfo.ShortName, 
					    Type = ThemeHistoryAction.ActionType.Reg, 
					    RegId = regId, 
					    ThemeType = this.ThemeTypeEnum
					};
				
				RunThemeHistoryAction(registrationAction, true, true, false);
			}
			else
			{
				// With no selected row, or handling disabled, only the needle is hidden and no
				// page is shown.
				_mapVisualizer.HideNeedle();
				return;
			}
		}

		private string GenerateDocumentPage(string path, bool global)
		{
			// The global flag and the CSS variant are passed to the producer, which builds the
			// document HTML.
			RegistrationListPageProducer rlpp = new RegistrationListPageProducer(
				this.ThemesModel.ActiveTheme, path, _properties.ThemeFileEncoding, global, GetCssType(), _properties.ThemesBaseDirectory);
			return rlpp.HTMLDoc;
		}
		private CssType GetCssType()
		{
			CssType tt = CssType.Normal;
			// Europos gives Normal; every other ThemeType gives Kadastras.
			switch (this.ThemeTypeEnum)
			{
				case ThemeType.Europos:
					tt = CssType.Normal;
					break;
				default:
					tt = CssType.Kadastras;
					break;
			}
			return tt;
		}
		private string GenerateRegPage(int regid)
		{
			RegistrationPageProducer rpp = new RegistrationPageProducer(this.ThemesModel.ActiveTheme, regid, _properties.ThemeFileEncoding, GetCssType(), _properties.ThemesBaseDirectory);
			return rpp.HTMLDoc;
		}

		/// <summary>
		/// Does the action from runThemeHistoryAction parameter and updates object's state
		/// </summary>
		/// <param name="action">The action being performed</param>
		public void RunThemeHistoryAction(ThemeHistoryAction action, bool addToHistory, bool useCache, bool themeSelectionChangedHandlerEnabled)
		{
			string page;
			string documentName;
			try
			{
				// With an inactive model nothing is shown, cached or recorded.
				if (this.ThemesModel.IsActive)
				{
					page = null;
					// Resetting part stops a fragment from an earlier action carrying over to this
					// page.
					part = null;
					// The theme is switched only when names differ ignoring case, so an action for
					// "abc" leaves an active "ABC" selected.
					if (this.ThemesModel != null && this.ThemesModel.ActiveTheme != null && !(this.ThemesModel.ActiveTheme.ThemeInfo.ShortName.Equals(action.Theme, StringComparison.CurrentCultureIgnoreCase)))
					{
							this.ThemesModel.SelectActiveThemeByName(action.Theme, themeSelectionChangedHandlerEnabled);
					}
					
					switch (action.Type)
					{
						case ThemeHistoryAction.ActionType.Reg:
							// The row is selected only when it differs from the current one, so
							// the coordinates read below belong to this registration.
							if (this.ThemesModel.ActiveThemeSelectedRow == null || action.RegId != Convert.ToInt32(this.ThemesModel.ActiveThemeSelectedRow["regid"]))
							{
								this.ThemesModel.SelectRow(action.RegId, false);
							}
							
							// A null or whitespace cache result counts as a miss and the page is
							// generated.
							if (useCache) { page = _history.GetPageFromCache(action); }
							
							if (string.IsNullOrWhiteSpace(page))
							{
								page = GenerateRegPage(action.RegId);
							}
							
							if (string.IsNullOrWhiteSpace(page))
							{
								// The localised text receives {0} as the regid and {1} as the
								// theme name.
								page = string.Format("<HTML><BODY><B>" + TH.Localise("E_404_REG") + "</B></BODY></HTML>", action.RegId, action.Theme);
								page = CustomPageProducer.ConvertSpecialCharactersToHTML(page);
								logger.Warn(string.Format("Error 404: Reg with regid {0} does not exit in {1} theme.", action.RegId, action.Theme));
							}
							
							double x;
							double y;
							string regesterName;
							
							x = Convert.ToDouble(this.ThemesModel.ActiveThemeSelectedRow["x"]);
							y = Convert.ToDouble(this.ThemesModel.ActiveThemeSelectedRow["y"]);
							regesterName = Convert.ToString(this.ThemesModel.ActiveThemeSelectedRow["name"]);
							
							// The needle is placed in the theme's SRS and labelled with the
							// registration name and theme title.
							_mapVisualizer.SetNeedle(x, y, this.ThemesModel.ActiveTheme.SRS, regesterName, this.ThemesModel.ActiveThemeInfo.Title);
							break;
						case ThemeHistoryAction.ActionType.Document:
							documentName = action.Document;//htm file that has to be opened
							// For "page.htm#sec", documentName becomes "page.htm" and part becomes
							// "sec"; the cache lookup still uses the whole action.
							if (action.Document.Contains('#'))
							{
								var strs = action.Document.Split('#');
								documentName = strs[0];
								part = strs[1];
							}
							if (useCache) { page = _history.GetPageFromCache(action); }
							
							if (string.IsNullOrWhiteSpace(page))
							{
								bool globalBoolean = false;
								// Only an exact, case-sensitive "gtheme" makes the document
								// global.
								if(action.Theme.Equals("gtheme")) {
								    globalBoolean = true;
								}
								page = GenerateDocumentPage(documentName, globalBoolean);
							}
							
							if (string.IsNullOrWhiteSpace(page))
							{
								page = string.Format("<HTML><BODY><B>" + TH.Localise("E_404_DOCUMENT") + "</B></BODY></HTML>", action.Document, action.Theme);
								page = CustomPageProducer.ConvertSpecialCharactersToHTML(page);
								part = null;
									logger.Warn(string.Format("Error 404: Page with name {0} does not exit in {1} theme.", action.Document, action.Theme));
							}
							break;
						case ThemeHistoryAction.ActionType.MapDetail:
							if (useCache) { page = _history.GetPageFromCache(action); }
							
							if (string.IsNullOrWhiteSpace(page))
							{
								page = GenerateMapDetailPage(action.MapKey);
							}
							
							if (string.IsNullOrWhiteSpace(page))
							{
								page = string.Format("<HTML><BODY><B>" + TH.Localise("E_404_MAP_DETAIL") + "</B></BODY></HTML>", action.MapKey);
								page = CustomPageProducer.ConvertSpecialCharactersToHTML(page);
								part = null;
									logger.Warn(string.Format("Error 404: Map Detail page for map with MapKey {0} does not exit.", action.MapKey));
							}
							break;
						default:
							// An unknown action type leaves page null, so nothing below runs.
							page = null;
							break;
					}
					
					// Any non-empty page, 404 pages included, is recorded if requested, shown and
					// then cached under the action.
					if (!string.IsNullOrWhiteSpace(page))
					{
						if(addToHistory) { _history.AddThemeHistoryItem(action); }
						if (logger.IsDebugEnabled) { logger.Debug(_history.ToString()); }
						webBrowser.NavigateToString(page);
						_history.AddPageToCache(action, page);
					}
				}
			}
			catch (Exception ex)
			{
				// Error 500 page shows the action text and the exception, and is neither added to
				// history nor cached.
				page = string.Format("<HTML><BODY><B>" + TH.Localise("E_500") + "</B></BODY></HTML>", action.ToString(),ex);
				page = CustomPageProducer.ConvertSpecialCharactersToHTML(page);
				webBrowser.NavigateToString(page);
				part = null;
				logger.ErrorException(string.Format("Error 500: Internal ERROR in {0}", action.ToString()), ex);
			}
		}
		
		private string GenerateMapDetailPage(string mapKey)
		{
			// A new producer is built per call with the current CSS variant.
			MapPropertiesPageProducer mapProp = new MapPropertiesPageProducer(_properties.ThemesBaseDirectory, GetCssType());
			return mapProp.HandlePage(mapKey);
		}
		
		private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// With part "sec", the script function setLocationHash receives "#sec"; the field is
			// cleared first so the fragment is applied once.
			if (!string.IsNullOrWhiteSpace(this.part))
			{
				string pp = "#" + this.part;
				this.part = null;
				webBrowser.InvokeScript("setLocationHash", new object[] { pp }); 
			}
		}
		
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// On first load, the theme name saved in the properties is reselected, passing true
			// for the handler flag.
			if (_properties != null && this.ThemesModel != null && !string.IsNullOrWhiteSpace(_properties.ActiveThemeName))
			{
				this.ThemesModel.SelectActiveThemeByName(_properties.ActiveThemeName, true);
			}
			this.Loaded -= this._userControlLoadedHandler;
		}

		internal void ShowMapDetail(MapDetailInfo info)
		{
			logger.Trace("START");
			logger.Debug(string.Format("mapKey: {0}", info.MapKey));
    		if(ThemesModel.IsActive) 
    		{
				ThemeHistoryAction action = new ThemeHistoryAction {
					    MapKey = info.MapKey, 
					    ThemeType = this.ThemeTypeEnum, 
					    Type = ThemeHistoryAction.ActionType.MapDetail
					};
				
				// The dialog is modal and owned by the main window; the finally block closes it
				// even if ShowDialog throws.
				var dlg = new MapPropertiesWindow(info, _properties.ThemesBaseDirectory, GetCssType(), _scriptObjectHelper);
				
				try 
				{
					dlg.Owner = Application.Current.MainWindow;
					
					dlg.ShowDialog(); 
				}
				finally 
				{
					dlg.Close(); 
				}
    		} else
    			logger.Debug("Themes not available");
			logger.Trace("END");
		}

		internal void ShowWindow()
		{
			// Asks the control manager to make this window visible.
			_controlManager.ChangeWindowVisibility(this, true);
		}
	}
}
