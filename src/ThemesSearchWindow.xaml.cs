/*
 * Backs the theme search panel: a WPF user control that binds to itself and exposes the imported
 * ThemesModel and a set of relay commands to its XAML. Commands and event handlers change the
 * model (theme and feature activation, search text) and then call SetFilter. When the model's
 * SearchScope changes, the window points SearchDataView at the matching data view, clears the
 * current row and row filter, and re-announces the model so the bindings reload. Selecting a grid
 * row either selects the matching feature in a theme, centres the map on a POI or places a needle
 * for a place name through the imported MapVisualizer, while visibility is driven through the
 * imported IControlManager.
 */
using System;
using System.Data;
using System.ComponentModel;
using NLog;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.MapSuiteEx;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using WELNEVEL.SystemEx.WPF;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// Interaction logic for ThemesSearchWindow.xaml
    /// </summary>
    [Export]
    public partial class ThemesSearchWindow : UserControl, IPluginWindow, INotifyPropertyChanged, IPartImportsSatisfiedNotification
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        [Import]
        private MapVisualizer _mapVisualizer;

        [Import]
        private ThemesModel _themesModel;

        /// <summary>
        /// The setter raises a change only for a different reference, so code that changed the
        /// model in place sets it to null and back; that raises two notifications and makes the
        /// bindings re-read what is still the same object.
        /// </summary>
        public ThemesModel ThemesModel
        {
            get => _themesModel;
            set
            {
                if (_themesModel != value)
                {
                    _themesModel = value;
                    this.Raise(() => ThemesModel);
                }
            }
        }

        public MapVisualizer MapVisualizer
        {
            get => _mapVisualizer;
            set => _mapVisualizer = value;
        }

        [Import]
        private IControlManager _controlManager;
        private ICommand _activateThemeSearchCmd;
        private ICommand _harbourThemeSearchCmd;
        private ICommand _selectAllFeaturesCmd;
        private ICommand _deselectAllFeaturesCmd;
        private ICommand _selectAllThemesCmd;
        private ICommand _deselectAllThemesCmd;
        private ICommand _clearSpatialSearchCmd;
        private ICommand _clearSearchCmd;
        [Import]
        private ThemesPluginProperties _properties = null;
        private ICommand _toggleWindowVisibleCommand;
        private bool isWindowVisible;

        public ICommand ActivateThemeSearchCmd
        {
            // Each command is created on first read and cached, so bindings always get the same
            // instance.
            get { return _activateThemeSearchCmd ?? (_activateThemeSearchCmd = new RelayCommand((param) => ActivateThemeSearchCmdImpl(param))); }
        }

        private void ActivateThemeSearchCmdImpl(object param)
        {
            // Themes are reloaded before the null-and-back swap so the refreshed bindings see the
            // new data; the current filter is then applied again.
            ThemesModel.LoadAllThemes();
            var tmpModel = ThemesModel;
            ThemesModel = null;
            ThemesModel = tmpModel;
            ThemesModel.SetFilter(); 
        }

        private void SelectAllFeaturesCmdImpl(object param)
        {
            ThemesModel.HarbourEquipment.ActivateAllFeatures();
            ThemesModel.SetFilter();
        }

        private void DeselectAllFeaturesCmdImpl(object param)
        {
            ThemesModel.HarbourEquipment.DeactivateAllFeatures();
            ThemesModel.SetFilter();
        }

        private void SelectAllThemesCmdImpl(object param)
        {
            // The search flags are changed first so that the reload which follows sees them;
            // DeselectAllThemesCmdImpl does the same with false.
            ThemesModel.SetAllThemeInfoActiveForSearch(true);
            ThemesModel.LoadAllThemes();
            var tmpModel = ThemesModel;
            ThemesModel = null;
            ThemesModel = tmpModel;
            ThemesModel.SetFilter();
        }

        private void DeselectAllThemesCmdImpl(object param)
        {
            ThemesModel.SetAllThemeInfoActiveForSearch(false);
            ThemesModel.LoadAllThemes();
            var tmpModel = ThemesModel;
            ThemesModel = null;
            ThemesModel = tmpModel;
            ThemesModel.SetFilter();
        }

        public ICommand HarbourThemeSearchCmd
        {
            get
            {
                return _harbourThemeSearchCmd ?? (_harbourThemeSearchCmd = new RelayCommand((param) => ThemesModel.SetFilter()));
            }
        }

        public ICommand SelectAllFeaturesCmd
        {
            get { return _selectAllFeaturesCmd ?? (_selectAllFeaturesCmd = new RelayCommand((param) => SelectAllFeaturesCmdImpl(param))); }
        }
        
        public ICommand DeselectAllFeaturesCmd
        {
            get { return _deselectAllFeaturesCmd ?? (_deselectAllFeaturesCmd = new RelayCommand((param) => DeselectAllFeaturesCmdImpl(param))); }
        }
        
        public ICommand SelectAllThemesCmd
        {
            get { return _selectAllThemesCmd ?? (_selectAllThemesCmd = new RelayCommand((param) => SelectAllThemesCmdImpl(param))); }
        }

        public ICommand DeselectAllThemesCmd
        {
            get { return _deselectAllThemesCmd ?? (_deselectAllThemesCmd = new RelayCommand((param) => DeselectAllThemesCmdImpl(param))); }
        }

        public ICommand ClearSpatialSearchCmd
        {
            // Hides the pivot used for proximity search; the search text and filter are not
            // touched.
            get { return _clearSpatialSearchCmd ?? (_clearSpatialSearchCmd = new RelayCommand((param) => _mapVisualizer.HideSearchPivot())); }
        }

        public ICommand ClearSearchCmd
        {
            // Clears only the model's SearchText; SetFilter is not called from this command.
            get { return _clearSearchCmd ?? (_clearSearchCmd = new RelayCommand((param) => ThemesModel.SearchText = string.Empty)); }
        }

        public ThemesSearchWindow()
        {
            InitializeComponent();
            // Title is bound to the Value of a translation object, so it follows the localized
            // SEARCH_WIN_TITLE text instead of holding a fixed string.
            this.SetBinding(TitleProperty, new Binding("Value")
            {
                Source = new TranslationData("SEARCH_WIN_TITLE", typeof(TH))
            });

            // The control is its own DataContext, which is why ThemesModel, MapVisualizer and the
            // commands are public properties.
            this.DataContext = this;
        }

        public ICommand ToggleWindowVisibleCommand
        {
            get
            {
                return _toggleWindowVisibleCommand ?? (_toggleWindowVisibleCommand = new RelayCommand(param => {
                    // Hides the window through the control manager; IsWindowVisible is not set
                    // here.
                    _controlManager.ChangeWindowVisibility(this, false);
                }));
            }
        }

        public void OnImportsSatisfied()
        {
            try
            {
                // Subscribing here and not in the constructor is required, because imported fields
                // are set only after construction.
                ThemesModel.PropertyChanged += ThemeModel_PropertyChanged;
                // The model is imported after the XAML bindings were made, so they are told of it.
                this.Raise(() => ThemesModel);
            }
            catch (Exception ex)
            {
                // Logged and then rethrown, so a failure still surfaces to the caller of
                // OnImportsSatisfied.
                logger.ErrorException(null, ex);
                throw;
            }
        }

        /// <summary>
        /// Отслеживает изменения в поиске и в связи с этим меняет DataView для поиска
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThemeModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only SearchScope changes are handled; all other model notifications are ignored.
            if (e.PropertyName == "SearchScope")
            {
                if (this.ThemesModel.SearchScope == SearchScopeEnum.PlaceNamesSearch)
                {
                    this.ThemesModel.SearchDataView = this.ThemesModel.GlobalPlacenamesDataView;
                }
                else if (this.ThemesModel.SearchScope == SearchScopeEnum.ActiveThemeSearch)
                {
                    // A new view of the active theme's RegTable is built on each switch to this
                    // scope, so it reflects whichever theme is active at that moment.
                    this.ThemesModel.ActiveThemeSearchDataView = this.ThemesModel.ActiveTheme.RegTable.AsDataView();
                    this.ThemesModel.SearchDataView = this.ThemesModel.ActiveThemeSearchDataView;
                }
                else if (this.ThemesModel.SearchScope == SearchScopeEnum.AllThemesSearch)
                {
                    // All themes are loaded the first time this scope is chosen; later switches
                    // reuse the existing view.
                    if (_themesModel.AllThemesDataView == null)
                    {
                        this.ThemesModel.LoadAllThemes();
                    }
                    this.ThemesModel.SearchDataView = this.ThemesModel.AllThemesDataView;
                }
                else if (_themesModel.SearchScope == SearchScopeEnum.PoiSearch)
                {

                }
                else if ( _themesModel.SearchScope == SearchScopeEnum.HarbourSearch)
                {
                    this.ThemesModel.SearchDataView = this.ThemesModel.HavneListDataView;
                }

                // With proximity search on, distances are recomputed for the newly chosen view.
                if (this.ThemesModel.IsSearchProximityActive == true)
                    this.ThemesModel.CalcDistanceFromPivot();
    
                // The old row and any row filter belong to the previous scope's view, so both are
                // reset before the bindings are refreshed.
                this.ThemesModel.CurrentRow = null;
                if (this.ThemesModel.SearchDataView != null)
                    this.ThemesModel.SearchDataView.RowFilter = null;
                
                var tmpModel = ThemesModel;
                ThemesModel = null;
                ThemesModel = tmpModel;
            }
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marked handled so the routed event does not bubble to parent elements; the null
            // check below is needed because the model arrives by import after construction and is
            // set to null during the refresh swaps.
            e.Handled = true;
            if (this.ThemesModel != null)
            {
                this.ThemesModel.SetFilter();
            }          
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.ThemesModel.SetFilter();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The POI scope reads CurrentPoi instead of CurrentRow and only recentres the map.
            if (this.ThemesModel.SearchScope == SearchScopeEnum.PoiSearch)
            {
                if (this.ThemesModel.CurrentPoi != null)
                {
                    //Zoom to POI
                    var pt = new TPointShape(this.ThemesModel.CurrentPoi.X, this.ThemesModel.CurrentPoi.Y,this.ThemesModel.CurrentPoi.SRS );
                    _mapVisualizer.CenterAt(pt);
                }
            }
            else
            {
                if (this.ThemesModel.CurrentRow != null)
                {
                    // regid is read before the scope is checked, so the rows of every row-based
                    // view, place names included, are expected to carry that column.
                    int currentRowRegID = Convert.ToInt32(this.ThemesModel.CurrentRow["regid"]);

                    if (this.ThemesModel.SearchScope == SearchScopeEnum.AllThemesSearch)
                    {
                        // The theme named in the row's thmName column is activated first, with
                        // selectionChangedHandlerEnabled set to false; only then is the feature
                        // selected by its regid in that theme.
                        this.ThemesModel.SelectActiveThemeByName(Convert.ToString(this.ThemesModel.CurrentRow["thmName"]), selectionChangedHandlerEnabled: false);
                        this.ThemesModel.SelectRow(currentRowRegID, true);
                    }
                    else if (this.ThemesModel.SearchScope == SearchScopeEnum.ActiveThemeSearch)
                    {
                        this.ThemesModel.SelectRow(currentRowRegID, true);
                    }
                    else if (this.ThemesModel.SearchScope == SearchScopeEnum.HarbourSearch)
                    {
                        if (this.ThemesModel.CurrentRow != null)
                        {
                            // Harbour rows are selected in the theme named "info", so that theme
                            // is activated before the row is selected.
                            this.ThemesModel.SelectActiveThemeByName("info", selectionChangedHandlerEnabled: false);
                            this.ThemesModel.SelectRow(currentRowRegID, true);
                        }
                    }
                    else
                    {
                        // Any other scope, here the place-name search, carries coordinates instead
                        // of a regid link; they are read in the DefaultThemeSRS setting and shown
                        // as a needle labelled with the name and the localized C_PLACENAMES text.
                        double x = Convert.ToDouble(this.ThemesModel.CurrentRow["x"]);
                        double y = Convert.ToDouble(this.ThemesModel.CurrentRow["y"]);
                        string title = Convert.ToString(this.ThemesModel.CurrentRow["name"]);

                        _mapVisualizer.SetNeedle(x, y, _properties.DefaultThemeSRS, title,
                            ATranslator<TH>.Localise("C_PLACENAMES"));
                    }
                }
                else
                {
                    // No current row means the selection was cleared, so the needle is removed.
                    _mapVisualizer.HideNeedle();
                }
                
            }
        }



        #region Register-controll MethImplementations
        public string Description
        {
            get
            {
                return "Search in themes and POI";
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set
            {
                SetValue(TitleProperty, value);
                this.Raise(() => Title);
            }
        }

        /// <summary>
        /// Registered with Inherits, so child elements can read the title through property
        /// inheritance.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ThemesSearchWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public System.Windows.Media.Imaging.BitmapSource Icon
        {
            get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(IconProperty); }
            private set
            {
                SetValue(IconProperty, value);
                this.Raise(() => Icon);
            }
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(ThemesSearchWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public bool CanUserClose
        {
            get
            {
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
        /// Only stores and announces the flag; showing and hiding go through ShowWindow and
        /// ToggleWindowVisibleCommand.
        /// </summary>
        public bool IsWindowVisible
        {
            get
            {
                return isWindowVisible;
            }
            set
            {
                isWindowVisible = value;
                this.Raise(() => IsWindowVisible);
            }
        }
        #endregion

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion 

        private void ProximityIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts from the map's search pivot, and SetSearchPivot is called only when
            // the drop reports Move; any other result skips it.
            DataObject dragData = new DataObject(DataFormats.Text, "1");
            var drgEff = DragDrop.DoDragDrop(_mapVisualizer.SearchPivot, dragData, DragDropEffects.Move);
            if (drgEff == DragDropEffects.Move) //If dragging results in a Move
            {
                _mapVisualizer.SetSearchPivot();
            }
        }

        public void ShowWindow()
        {
            // Asks the control manager to show the panel; ToggleWindowVisibleCommand uses the same
            // manager to hide it.
            _controlManager.ChangeWindowVisibility(this, true);
        }
    }
}
