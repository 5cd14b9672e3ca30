/*
 * Draws and manages the theme plugin's map graphics: a feature layer for the model's active theme,
 * a needle marking a chosen place, a flashing highlighter and a draggable pivot for spatial
 * searches. After MEF fills the imports, OnImportsSatisfied builds the three overlay graphics,
 * subscribes to model and map events and adds a context menu entry. Model changes reload the layer
 * or show and hide it. Map clicks near a theme feature select that feature's region in the model,
 * and pivot moves reach the model through a one-shot timer. Points carry their own SRS and are
 * projected to the map's SRS before centering.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.Framework.Rawe;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.MapSuiteEx;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.LORRAVEX.Commons;
using WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.Graphics;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using WELNEVEL.SystemEx.WPF;
using Timer = System.Timers.Timer;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
  [Export]
  public class MapVisualizer : INotifyPropertyChanged, IPartImportsSatisfiedNotification
  {
     #region Fields ------------------------------------------------------------
     private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

     /// <summary>
     /// Key under which the theme layer is registered with the map view; LoadThemeLayer adds the
     /// layer under it, Refresh redraws by it and UpdateProjection looks the layer up by it.
     /// </summary>
     const string ACTIVE_THEME_LAYER_KEY = "WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.ThemeLayer";

     /// <summary>
     /// Click radius for feature picking, in screen pixels; MapView_MapClick turns it into a world
     /// distance at the current zoom.
     /// </summary>
     const int SEARCH_TOLERANCE_SCREEN = 4; // pixels

     private Needle _needle;
     private Highlighter _highlighter;
     private SearchPivot _searchPivot;
     /// <summary>
     /// One-shot timer that delays sending a dragged pivot's position to the model.
     /// </summary>
     private Timer _pivotPositionChangeTimer;
     

     /// <summary>
     /// Created on the first LoadThemeLayer call and reused for every later theme; null until then,
     /// which Refresh and the click handler check for.
     /// </summary>
     ThemeFeatureLayer _activeThemeLayer = null;
     /// <summary>
     /// When true, SetNeedle centers the map on the new needle position; MapView_MapClick clears it
     /// while a region is being selected.
     /// </summary>
     bool _centerMapToNeedle = true;
     #endregion

     #region Imports -----------------------------------------------------------
     #region LORRAVEX -----------------------
     [Import]
     IMapView _mapView = null;
     #endregion

     #region MODEL -----------------------
     [Import]
     ThemesModel _model = null;
     #endregion

     #region VIEWS -----------------------
     [Import]
     ThemeWindow _window;

     [Import]
     ThemesSearchWindow _searchWindow;
     #endregion
     #endregion Imports --------------------------------------------------------
     
     #region Constructor -------------------------------------------------------
     public MapVisualizer()
     {
        // Interval 200 ms with AutoReset off, so each enabling raises Elapsed once;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
        _pivotPositionChangeTimer = new Timer();
        _pivotPositionChangeTimer.Elapsed += 
           new ElapsedEventHandler(_pivotPositionChangeTimer_Elapsed);
        _pivotPositionChangeTimer.Interval = 200;
        _pivotPositionChangeTimer.AutoReset = false;
     }

     ~MapVisualizer()
     {
     }
     #endregion Constructor ----------------------------------------------------
     
     #region Public Methods ----------------------------------------------------
     /// <summary>
     /// Called by MEF once all imports are set. Initialize runs first so the needle, highlighter
     /// and pivot exist before any model or click event can reach them. The ribbon visibility check
     /// box is bound two-way to the model's IsThemeLayerVisible. Errors are logged and rethrown, so
     /// a failure here still fails the composition.
     /// </summary>
     public void OnImportsSatisfied()
     {
        try
        {
           Initialize();

           _model.PropertyChanged += Model_PropertyChanged;

           _mapView.MapClick += MapView_MapClick;

           (MenuControl.GetMenuControl(typeof(ThemesVisibilityMenuBtn)).Control 
              as System.Windows.Controls.Ribbon.RibbonCheckBox)
                 .SetBinding(ToggleButton.IsCheckedProperty,
                    new Binding("IsThemeLayerVisible") { Source = _model,
                                                         Mode = BindingMode.TwoWay });
                                                         
           var itm = new MenuItem(); 
           itm.Header = "Place search pivot";
           itm.ToolTip = "Place spatial search pivot";           
           itm.Command = new RelayCommand((p) => SetSearchPivot());
           itm.Icon = new Image() { 
              Source = new BitmapImage(
                 new Uri("/ThemesPlugin;component/icons/1327503675_Flag1RightGreen2.png", 
                 UriKind.Relative)), 
              Stretch = Stretch.None };
              
           // These bindings replace the fixed header and tooltip set above with localized text
           // looked up by key.
           itm.SetBinding(MenuItem.HeaderProperty, 
              new Binding("Value") { Source = new TranslationData("C_PLACE_PIVOT_MENU_ITEM", typeof(TH))});

           itm.SetBinding(MenuItem.ToolTipProperty, 
              new Binding("Value") { Source = new TranslationData("TT_PLACE_PIVOT_MENU_ITEM", typeof(TH))});
              
           _mapView.AddContextMenuItem(itm);
        }
        catch (Exception e)
        {
           logger.ErrorException(null, e);                 
           throw;
        }        
     }

     
     /// <summary>
     ///  Pivot for spatial searches
     /// </summary>
     public SearchPivot SearchPivot
     {
        get
        {
           return _searchPivot;
        }
        set
        {
           // Initialize sets the field directly, so only assignments through this setter raise
           // PropertyChanged.
           _searchPivot = value;
           NotifyPropertyChangedExtensions.Raise(PropertyChanged, () => SearchPivot);
        }
     }


     /// <summary>
     /// Initialize the overlay
     /// </summary>
     public void Initialize()
     {
        // Without a map view, nothing is created and no SRS handler is subscribed.
        if (_mapView == null)
           return;


        _needle = new Needle();
        _needle.Visibility = Visibility.Hidden;
        // BottomCenter anchors the graphic's bottom middle at its map position, so the needle's
        // tip marks the point.
        _needle.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.BottomCenter);
        _needle.CreatePoiCmd = new RelayCommand((param) => CreatePoi());

        _highlighter = new Highlighter();
        _highlighter.Visibility = Visibility.Hidden;
        _highlighter.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.BottomCenter);
        
        // The pivot receives the command that hides it and stops the model's pivot coordinate.
        _searchPivot = new SearchPivot(new RelayCommand((p) => HideSearchPivot()));
        _searchPivot.Visibility = Visibility.Hidden;
        _searchPivot.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.BottomCenter);
        _searchPivot.IsDraggingEnabled = true;
        _searchPivot.Cursor = Cursors.Hand;
        // Position and visibility changes of the pivot are forwarded to the model through this
        // handler.
        _searchPivot.PropertyChanged += searchPivot_PropertyChanged;
        
        _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(_needle);
        _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(_highlighter);
        _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(_searchPivot);

        // When the map SRS changes, the theme layer's projection is rebuilt.
        _mapView.MapSRSChanged += MapView_MapSRSChanged;
     }


     public void Refresh()
     {
        // Does nothing before the first theme has been loaded.
        if ((_mapView != null) && (_activeThemeLayer != null))
        {
           _mapView.Refresh(ACTIVE_THEME_LAYER_KEY);
        }
     }
     
     
     public void CenterAt(TPointShape p)
     {
        _mapView.CenterAt(p);
        this.HighligthAtPoint(p);
     }
     

     /// <summary>
     /// Load the stored theme layers as a content container
     /// </summary>
     public void LoadThemeLayer()
     {
        // The layer is created and registered under the key only once; later themes reuse it and
        // only replace its styles and content.
        if (_activeThemeLayer == null)
        {
           _activeThemeLayer = new ThemeFeatureLayer();           
           _mapView.AddLayer(ACTIVE_THEME_LAYER_KEY, _activeThemeLayer);
        }

        try
        {
           // Styles come from the active theme and its folder, and content from the theme itself;
           // a failure in either is logged and not rethrown.
           _activeThemeLayer.SetLayerStyles(_model.ActiveTheme, _model.ActiveThemeInfo.Folder);

           _activeThemeLayer.LoadLayerContent(_model.ActiveTheme);
        }
        catch (Exception e)
        {
           logger.ErrorException(null, e);
        }
        
        // The projection is set after loading, so it follows the SRS of the newly active theme. It
        // also runs when loading failed, and the layer still follows the model's visibility.
        UpdateProjection();

        _activeThemeLayer.IsVisible = _model.IsThemeLayerVisible;
        Refresh();
     }
     
     /// <summary>
     /// Set the needle to specified coordintes
     /// </summary>
     /// <param name="x">latitude</param>
     /// <param name="y">longitude</param>
     /// <param name="srs">srid</param>
     /// <param name="label">Needle label</param>
     /// <param name="toolTip">tooltip text</param>
     public void SetNeedle(double x, double y, int srs, string label, string toolTip)
     {
        // The point keeps the given SRS; CenterAtPoint projects it for the map, and the needle's
        // position is given the point in its own SRS.
        TPointShape p = 
           new TPointShape(x, y, srs);     //  New position
        
        // MapView_MapClick leaves this false while it selects a region; the needle still moves,
        // but the map does not recenter.
        if (_centerMapToNeedle)
           CenterAtPoint(p);
        
        _needle.SetValue(MapCanvas.PositionProperty, p);          
        _needle.PlaceLabel = label;
        _needle.ToolTip = toolTip;        
        _needle.Visibility = Visibility.Visible;
     }

     /// <summary>
     /// Positions the needle at the center of the map
     /// </summary>
     public void CenterAtNeedle()
     {
        // Does nothing if the needle was never set or is hidden.
        if (_needle != null && _needle.Visibility == Visibility.Visible)
        {
           TPointShape p = (TPointShape)_needle.GetValue(MapCanvas.PositionProperty);
           CenterAtPoint(p);
        }
     }

     public void CenterAtPoint(TPointShape pnt)
     {
        // Projects from the point's own SRS to the current map SRS before centering, so a point
        // tagged 4326 is converted to whatever SRS the map uses.
        _mapView.CenterAt(pnt.Project(pnt.SRS, _mapView.MapSRS));
     }
     
     /// <summary>
     ///  Blink a highlighter at the specified point
     /// </summary>
     /// <param name="pnt"></param>
     public void HighligthAtPoint(TPointShape pnt)
     {    
        // Centers on the point first, then places the highlighter there and starts its flash.
        CenterAtPoint(pnt);

        _highlighter.SetValue(MapCanvas.PositionProperty, pnt);
        _highlighter.Visibility = Visibility.Hidden;
        _highlighter.Flash();
     }

     /// <summary>
     /// Hide the needle
     /// </summary>
     public void HideNeedle()
     {
        _needle.Visibility = Visibility.Hidden;
     }

     /// <summary>
     ///  Places the pivot for spatial searching based on the wgs84 mouse
     ///  
     /// </summary>
     public void SetSearchPivot()
     {
        // Uses the current WGS84 mouse position, so the point is tagged with SRS 4326.
        TPointShape p =
           new TPointShape(_mapView.MouseWgsX, _mapView.MouseWgsY, 4326);     //  New position
        
        _searchPivot.SetValue(MapCanvas.PositionProperty, p);
        _searchPivot.IsVisible = true;
        // The model gets the raw longitude and latitude, not the point object. The search window
        // is then shown.
        _model.SetSearchPivotCoordinate(_mapView.MouseWgsX, _mapView.MouseWgsY);

        _searchWindow.ShowWindow();
     }
     
     /// <summary>
     ///  Hides the pivot 
     /// </summary>
     public void HideSearchPivot()
     {
        _searchPivot.IsVisible = false;
        _model.StopSearchPivotCoordinate();
     }
     #endregion Public Methods -------------------------------------------------

     #region Private Methods ---------------------------------------------------
     private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
     {         
        // A null ActiveThemeInfo is ignored, which leaves the previous layer in place.
        if (e.PropertyName == "ActiveThemeInfo")
        {
           if (_model.ActiveThemeInfo != null)
              LoadThemeLayer();
        }
        else
        {          
           if (e.PropertyName == "IsThemeLayerVisible")
           {              
              // Refresh runs only when the layer's visibility actually differs, so a repeated
              // notification does not redraw the map.
              if (_activeThemeLayer != null && _activeThemeLayer.IsVisible != _model.IsThemeLayerVisible)
              {
                 _activeThemeLayer.IsVisible = _model.IsThemeLayerVisible;
                 Refresh();
              }
           }
        }
     }
     
     private void searchPivot_PropertyChanged(object sender, PropertyChangedEventArgs e)
     {
        if (e.PropertyName == "Position")
        {
           // _searchPivot.PositionChanged does not work probably due to mapclick.handled
           _pivotPositionChangeTimer.Enabled = true;
        }
        else
        {
           if (e.PropertyName == "IsVisible")
           {
              // However the pivot gets hidden, the model's pivot coordinate is stopped.
              if (!_searchPivot.IsVisible)
                 _model.StopSearchPivotCoordinate();          
           }
        }
     }

     void _pivotPositionChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
     {
        // Elapsed runs off the UI thread, so the pivot's dependency property is read through its
        // dispatcher at background priority. The position read is whatever the pivot holds when
        // the queued action runs.
        _searchPivot.Dispatcher.BeginInvoke(
           System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
           {
              Object pos = _searchPivot.GetValue(MapCanvas.PositionProperty);
              if (pos != null)
              {
                 TPointShape p = pos as TPointShape;     
                 // X and Y are passed in the point's own SRS, without projection.
                 _model.SetSearchPivotCoordinate(p.X, p.Y);               
              }
           }));
         
        _pivotPositionChangeTimer.Enabled = false;
     }

    
     private void MapView_MapSRSChanged(object sender, EventArgs e)
     {
        UpdateProjection();
     }
           

     private void MapView_MapClick(object sender, MapClickEventArgs e)
     {
        // Clicks are ignored while the model is inactive, while the theme layer is hidden, or
        // during a zoom action.
        if (!_model.IsActive || 
            !_model.IsThemeLayerVisible || 
            _mapView.MapControl.MapAction == MapActionType.ZoomIn ||
            _mapView.MapControl.MapAction == MapActionType.ZoomOut)
           return;

        if (_activeThemeLayer != null)
        {           
           
           ScreenPointF ULScreenPoint = new ScreenPointF(0, 0);
           ScreenPointF LRScreenPoint = new ScreenPointF(SEARCH_TOLERANCE_SCREEN,
                                                         SEARCH_TOLERANCE_SCREEN);

           // World distance across a 4 by 4 pixel square at the current extent, about 5.7 pixels
           // along its diagonal; at 10 m per pixel that is roughly 57 m.
           double searchTolerance = ExtentHelper.GetWorldDistanceBetweenTwoScreenPoints(_mapView.CurrentExtent,
              ULScreenPoint, LRScreenPoint, _mapView.ScreenWidth, _mapView.ScreenHeight, 
                 GeographyUnit.Meter, DistanceUnit.Meter);

           Collection<Feature> outFeatures;
           try
           {
              // A failed lookup is logged, and the click is left unhandled.
              outFeatures = _activeThemeLayer.GetFeaturesNearestTo(e.WorldLocation, searchTolerance);
           } 
           catch (Exception x)
           {
              logger.ErrorException(null, x);
              return;
           }

           if (outFeatures.Count > 0)
           {

              // Only the first returned feature is used. Its regid column must hold integer text,
              // or int.Parse throws out of this handler.
              int regionId = int.Parse(outFeatures[0].ColumnValues["regid"]);
              
              // We do not want to auto center to needle when selecting set 
              // this flag to false
              _centerMapToNeedle = false;

              // The finally block restores centering even when selection or showing the window
              // throws.
              try
              {
                 _model.SelectRow(regionId, true);
                 _window.ShowWindow();
              }
              finally
              {
                 _centerMapToNeedle = true;
              }
              
              // The click is marked handled only when a feature was hit; otherwise the event stays
              // unhandled.
              e.Handled = true;
           }
        }
     }

     void UpdateProjection()
     {
        // Without an active theme the source SRS is unknown, so nothing changes.
        if (_model.ActiveTheme != null)
        {
           // The layer is found through the map view by key rather than through the field; before
           // the first load the lookup yields null, and the method does nothing.
           var l = _mapView.FindLayer(ACTIVE_THEME_LAYER_KEY) as ThemeFeatureLayer;    

           if (l != null)
           {
              // The projection converts from the theme's SRS to the map's SRS and comes from a
              // shared cache, so it is opened only if it is not already open.
              l.FeatureSource.Projection = Singleton<CachedProjection>.Instance.GetProjection(
                 _model.ActiveTheme.SRS, _mapView.MapSRS);

              if (!l.FeatureSource.Projection.IsOpen)
                 l.FeatureSource.Projection.Open();
           }
        }
     }

     public event PropertyChangedEventHandler PropertyChanged;

     private void CreatePoi()
     {
        // The needle's stored point is converted to SRS 4326 before the model creates the POI; the
        // place label is passed for both text arguments.
        TPointShape p = (TPointShape)_needle.GetValue(MapCanvas.PositionProperty);
        p.ProjectMe(p.SRS, 4326);
        p.SRS = 4326;
        _model.CreatePoi(p, _needle.PlaceLabel, _needle.PlaceLabel);
     }
     #endregion Private Methods ------------------------------------------------
  }
}
