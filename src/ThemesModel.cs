/*
 * Holds the state behind a themes window: the installed theme list, the active theme with its row
 * views, and the search settings. Views bind to all of this through change notifications.
 * Composition fills the properties object and window, and OnImportsSatisfied subscribes to the
 * properties' Updated event. Each update reloads themes, place names and the harbour list, then
 * may reselect the stored active theme. The class also listens to its own PropertyChanged: a new
 * ActiveThemeInfo loads that theme, and a new pivot or proximity recomputes distances and
 * reapplies the filter. SearchScope decides whether a search queries the POI store or sets a
 * RowFilter on SearchDataView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

using WELNEVEL.Framework.Rawe.Core;

using WELNEVEL.MapSuiteEx;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.LORRAVEX.Commons;
using WELNEVEL.LORRAVEX.BugReporter;
using WELNEVEL.LORRAVEX.LorravexDb;
using WELNEVEL.LORRAVEX.LorravexDb.DataAccess;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;

using NLog;

using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Localization;

using System.ComponentModel.Composition.Primitives;

using System.Data;



using System.Windows.Forms;


namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// Exported for composition. The imported fields below are filled only after construction, so
    /// they are still null inside the constructor.
    /// </summary>
    [Export]
    public class ThemesModel : INotifyPropertyChanged, IPartImportsSatisfiedNotification
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Raised by CreatePoi after the new waypoint is stored and before the POI list is
        /// refreshed.
        /// </summary>
        public event EventHandler OnPoiCreated;

        /// <summary>
        /// Starts as an empty list, so ThemeInfos.Count is 0 until the first successful theme load.
        /// </summary>
        private ObservableCollection<ThemeInfo> _themeInfos = new ObservableCollection<ThemeInfo>();
        public string GlobalThemeFolder
        {
            get { return Path.Combine(_properties.ThemesBaseDirectory, "gtheme"); }
        }

        /// <summary>
        /// SelectActiveThemeByName and SelectRow set this to the caller's value only while they
        /// assign the selection, then set it back to true. Code that handles the resulting change
        /// notification can read it during that assignment.
        /// </summary>
        public bool SelectionChangedHandlerEnabled { get; set; }

        public string ThemesDirectory { get { return _properties.ThemesDirectory; } }
        public ObservableCollection<ThemeInfo> ThemeInfos
        {
            get { return _themeInfos; }
            set
            {
                _themeInfos = value;
                PropertyChanged.Raise(() => ThemeInfos);
            }
        }
        public ThemeInfo ActiveThemeInfo
        {
            get { return _activeThemeInfo; }
            set
            {
                _activeThemeInfo = value;
                PropertyChanged.Raise(() => ActiveThemeInfo);
            }
        }
        /// <summary>
        /// The setter updates IsThemeActive first, so its notification fires before the one for
        /// ActiveTheme.
        /// </summary>
        public Theme ActiveTheme
        {
            get { return _activeTheme; }
            set
            {
                _activeTheme = value;
                IsThemeActive = value != null;
                PropertyChanged.Raise(() => ActiveTheme);
            }
        }
        public bool IsThemeLayerVisible
        {
            get { return _isThemeLayerVisible; }
            set 
            { 
                _isThemeLayerVisible = value;
                PropertyChanged.Raise(() => IsThemeLayerVisible);
            }
        }
        public bool IsActive
        {
            get { return _isActive; }
            set 
            { 
                _isActive = value;
                PropertyChanged.Raise(() => IsActive);
            }
        }

        public bool IsThemeActive
        {
            get { return _isThemeActive; }
            set 
            { 
                _isThemeActive = value;
                PropertyChanged.Raise(() => IsThemeActive);
            }
        }
        public DataView ActiveThemeDataView { get { return _activeThemeDataView; } set { _activeThemeDataView = value; PropertyChanged.Raise( () => ActiveThemeDataView);} }

        public DataView ActiveThemeSearchDataView { get { return _activeThemeSearchDataView; } set { _activeThemeSearchDataView = value; PropertyChanged.Raise( () => ActiveThemeSearchDataView);} }

        public DataView AllThemesDataView { get { return _allThemesDataView; } set { _allThemesDataView = value; PropertyChanged.Raise(() => AllThemesDataView);} }

        public ObservableCollection<Waypoint> HandledPois { get { return _handledPois; } set { _handledPois = value; PropertyChanged.Raise(() => HandledPois); } }

        public DataRowView ActiveThemeSelectedRow { get { return _activeThemeSelectedRow; } set { _activeThemeSelectedRow = value; PropertyChanged.Raise(() => ActiveThemeSelectedRow);} }
        /// <summary>
        /// These two setters raise no change notification, unlike the neighbouring properties.
        /// </summary>
        public DataView GlobalPlacenamesDataView { get { return _globalPlacenamesDataView; } set { _globalPlacenamesDataView = value; } }
        public DataView HavneListDataView { get { return _havnelistDataView; } set { _havnelistDataView = value;} }
        
        private string _poiFilter = null;
        private bool _isThemeLayerVisible = true;
        private bool _isActive = true;
        private bool _isThemeActive = false;
        /// <summary>
        /// ImgSourcePath is computed from the current row, so it is announced alongside CurrentRow.
        /// </summary>
        public DataRowView CurrentRow { get { return _currentRow; } set 
        {
            _currentRow = value;
            PropertyChanged.Raise(() => CurrentRow);
            PropertyChanged.Raise(() => ImgSourcePath);
        } }

        public Waypoint CurrentPoi { get { return _currentPoi; } set { _currentPoi = value; PropertyChanged.Raise( () => CurrentPoi); } }
        /// <summary>
        /// Gets and sets the search scope.
        /// </summary>
        public SearchScopeEnum SearchScope { 
            get { return _searchScope; }
            set 
            { 
                _searchScope = value;
                PropertyChanged.Raise(() => SearchScope); 
            } 
        }

        /// <summary>
        /// Gets and sets the Search DataView.
        /// </summary>
        public DataView SearchDataView
        {
            get { return _searchDataView; }
            set
            {
                _searchDataView = value;
                PropertyChanged.Raise(() => SearchDataView);
            }
        }

        /// <summary>
        /// Gets and sets SearchText Value.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                PropertyChanged.Raise(() => SearchText);
            }
        }
        /// <summary>
        /// The unit depends on GeneralProperties.BaseUnit; SearchProximityInMeter does the
        /// conversion.
        /// </summary>
        private int _searchProximity = 1;

        public int SearchProximity { get { return _searchProximity; } set { _searchProximity = value; PropertyChanged.Raise(() => SearchProximity); } }
        /// <summary>
        /// Gets the SearchProximity in meters.
        /// </summary>
        public int SearchProximityInMeter
        {
            get
            {
                // With no general properties, or a unit not handled below, the value is read as
                // kilometres.
                if (_generalProperties != null)
                {
                    switch (_generalProperties.BaseUnit)
                    {
                        // Both branches and the fallback turn the stored proximity into meters.
                        // A nautical mile is 1852 meters. Only the Miles branch uses a library
                        // conversion, and its result is rounded to whole meters.
                        case BaseUnits.NauticalMiles:
                            // For example, 2 nautical miles gives 3704 meters.
                            return _searchProximity*1852;

                        case BaseUnits.Miles:
                            return (int)Math.Round(DistanceConverter.MilesToMeters(_searchProximity));
                    }
                }
                // For example, a proximity of 5 gives 5000 meters.
                return _searchProximity * 1000;
            }
        }

        /// <summary>
        /// Read once when the model is constructed; later reads of the unit use this captured
        /// instance.
        /// </summary>
        private GeneralProperties _generalProperties = APluginProperties<GeneralProperties>.Instance;
        /// <summary>
        /// SetSearchPivotCoordinate changes this object in place rather than replacing it.
        /// </summary>
        private Coordinate _pivotCoordinate = new Coordinate() ;
        public Coordinate PivotCoordinate { get { return _pivotCoordinate; } set { _pivotCoordinate = value; PropertyChanged.Raise( () => PivotCoordinate); } }
        private bool _isSearchProximityActive = false;

        /// <summary>
        /// The setter raises no notification. CalcDistanceFromPivot turns the flag on and
        /// StopSearchPivotCoordinate turns it off.
        /// </summary>
        public bool IsSearchProximityActive { get { return _isSearchProximityActive; } set { _isSearchProximityActive = value; } }

        private HarbourEquipment _harbourtEquipment;
        public HarbourEquipment HarbourEquipment { get { return _harbourtEquipment; } set { _harbourtEquipment = value; PropertyChanged.Raise(() => HarbourEquipment);} }
        private bool _isPrefixSearch = true;
        public bool IsPrefixSearch { get { return _isPrefixSearch; } set { _isPrefixSearch = value; PropertyChanged.Raise( () => IsPrefixSearch); } }

        public string ImgSourcePath { get { return GetImgSourcePath(); } }
        /// <summary>
        /// Builds a themes folder under the expanded user-local directory placeholder. It is used
        /// both to load user themes and as the target of imports.
        /// </summary>
        public string GetUserThemePath {get{ return Path.Combine(StringExtensions.EvaluateEnvironmentVariables("$(APPLICATION_USERLOCAL_DIRECTORY)"), "themes");}}

        /// <summary>
        /// Filled by composition. OnImportsSatisfied attaches to its Updated event, which drives
        /// every later load.
        /// </summary>
        [Import] 
        private ThemesPluginProperties _properties = null;
        
        /// <summary>
        /// The own handler is attached first, so it also sees the IsActive change made here.
        /// IsActive stays false until a properties update finds at least one theme.
        /// </summary>
        public ThemesModel()
        {
            PropertyChanged += ThemesModel_PropertyChanged;
            SelectionChangedHandlerEnabled = true;
            IsActive = false;
        }

        /// <summary>
        /// Composition calls this once the imports are set. Only the subscription and the data
        /// access object are set up here; data loading waits for the first Updated event.
        /// Exceptions are logged and rethrown, so composition sees the failure.
        /// </summary>
        public void OnImportsSatisfied()
        {
            try
            {
                _properties.Updated += _properties_Updated;
                _dao = new LorravexDAO();
            }
            catch (Exception e)
            {
                logger.ErrorException(null, e);
                throw;
            }
        }

        /// <summary>
        /// Starts with the default encoding and uses the configured code page only when it is
        /// nonzero. An invalid code page is logged and the default is kept. It then reads the
        /// shared themes directory and the user theme path. AllThemesDataView is cleared so that
        /// LoadAllThemes must rebuild it against the new list.
        /// </summary>
        private void LoadInstaledThemes()
        {
            try
            {
                // the default encoding is ansi
                Encoding encoding = Encoding.GetEncoding(ThemesPluginProperties.DEFAULT_THEME_FILE_ENCODING_CODE);
                if (_properties.ThemeFileEncoding != 0)
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(_properties.ThemeFileEncoding);
                    }
                    catch (Exception e)
                    {
                        logger.ErrorException(null, e);
                    }
                }
                ThemeInfos = new ObservableCollection<ThemeInfo>(ThemeReader.LoadThemeInfos(_properties.ThemesDirectory, GetUserThemePath, encoding));
                AllThemesDataView = null;
            }
            catch (Exception e)
            {
                // A failed load is logged but not rethrown, so ThemeInfos keeps its previous
                // value, which is an empty list before the first successful load.
                logger.ErrorException(string.Format("LoadInstaledThemes {0} {1} encoding {2}", _properties.ThemesDirectory, GetUserThemePath, _properties.ThemeFileEncoding), e);
            }
        }
        /// <summary>
        /// Created in OnImportsSatisfied; every POI lookup, search and insert goes through it.
        /// </summary>
        LorravexDAO _dao;

        /// <summary>
        /// When the place-names file exists, loads its table, sorts it by name and makes it the
        /// current SearchDataView, then returns true. When the file is missing, only
        /// GlobalPlacenamesDataView is cleared and SearchDataView keeps whatever it held.
        /// </summary>
        private bool LoadPlacenames()
        {
            if (File.Exists(_properties.PlaceNamesMdbFileName))
            {
                LoaderMDB loader = new LoaderMDB(_properties.PlaceNamesMdbFileName);
                _placenamesTable = loader.LoadDataTable("reg", "name");
                GlobalPlacenamesDataView = _placenamesTable.AsDataView();
                GlobalPlacenamesDataView.Sort = "name";
                SearchDataView = GlobalPlacenamesDataView;
                return true;
            }
            else
            {
                logger.Error("PlaceNamesMdbFileName {0} not found", _properties.PlaceNamesMdbFileName);
                GlobalPlacenamesDataView = null;
                return false;
            }
        }

        /// <summary>
        /// Loads the list with places where diesel, oil (yse) and food and beverage is equipped.
        /// </summary>
        private void LoadHavnelist()
        {
            logger.Debug("start");
            // IsActive is set from the theme count just before this runs. With no themes, nothing
            // is loaded and HavneListDataView keeps its previous value.
            if (IsActive)
            {
                logger.Debug("active");
                if (File.Exists(_properties.LorravexInfoMdbFileName))
                {
                    // The same HarbourEquipment instance supplies the extra select columns here
                    // and the where clause that SetFilter adds for harbour searches.
                    HarbourEquipment = new HarbourEquipment(_properties.LorravexInfoPictogra);
                    string equipmentFields = HarbourEquipment.CreateFields();
                    // Joins the harbour list to reg on HAVNE_ID. The trimmed navn becomes the name
                    // column that the sort and the name filter use, and each row gets the literal
                    // thmName "info".
                    string sqlSelectHavnelist = "SELECT reg.x, reg.y, reg.icon, regid, trim(navn) as name,\"info\" as thmName, " + equipmentFields + " FROM HAVNELISTE as h , reg as reg WHERE h.HAVNE_ID = reg.HAVNE_ID ";
                    LoaderMDB loader = new LoaderMDB(_properties.LorravexInfoMdbFileName);
                    var dataSet = loader.LoadData(sqlSelectHavnelist, "HAVNELISTE");
                    _havnelistTable = dataSet.Tables["HAVNELISTE"];
                    HavneListDataView = _havnelistTable.AsDataView();
                    HavneListDataView.Sort = "name";
                }
                else
                {
                    logger.Error("LorravexInfoMdbFileName {0} not found", _properties.LorravexInfoMdbFileName);
                    HavneListDataView = null;
                }
            }
            logger.Debug("end");
        }



        /// <summary>
        /// Runs from the PropertyChanged handler whenever ActiveThemeInfo is set. It builds the
        /// Theme, exposes its reg table sorted by name, and stores the short name in the properties
        /// so the next update can reselect it. The selected row is cleared in both branches because
        /// it belonged to the previous view.
        /// </summary>
        private void LoadTheme()
        {
            if (_activeThemeInfo == null)
            {
                ActiveTheme = null;
                ActiveThemeDataView = null;
            }
            else
            {
                ActiveTheme = new Theme(_activeThemeInfo.Folder, 
                                        _properties.ThemesBaseDirectory, 
                                        _properties.DefaultThemeSRS, 
                                        _activeThemeInfo);
                ActiveThemeDataView = _activeTheme.RegTable.AsDataView();
                ActiveThemeDataView.Sort = "name";
                _properties.ActiveThemeName = ActiveTheme.ThemeInfo.ShortName;
            }
            ActiveThemeSelectedRow = null;
        }

        /// <summary>
        /// Returns null when there is no current row, no icon column or no active theme. Otherwise
        /// it joins the theme folder with the icon value, e.g. folder "themeA" and icon "a.png"
        /// give "themeA\a.png".
        /// </summary>
        private string GetImgSourcePath()
        {
            if (CurrentRow != null && CurrentRow.Row.Table.Columns.Contains("icon"))
            {
                // A DBNull icon converts to an empty string, and the path then resolves to the
                // theme folder itself.
                string icon = Convert.ToString(CurrentRow["icon"]);
                if (ActiveTheme == null)
                {
                    return null;
                }
                return Path.Combine(ActiveTheme.ThemeInfo.Folder, icon);
            }
            return null;
        }

        /// <summary>
        /// Filter all POIs with the SearchText if it is not empty otherwise it show all POIs.
        /// </summary>
        private void FilterPoiByName()
        {
            // Empty text lists every POI; any other text goes to the name-or-description search,
            // with the negation of IsPrefixSearch as its second argument.
            _poiFilter = SearchText;
            IEnumerable<Waypoint> pois = null;
            if (string.IsNullOrEmpty(SearchText))
            {
                pois = _dao.GetPois();
            }
            else
            {
                pois = _dao.GetSharedWaypointsByNameOrDescription(SearchText, !IsPrefixSearch);
            }
            if (_isSearchProximityActive)
            {
                // Uses the SearchDistance values set by CalcDistanceFromPivot. The comparison is
                // strict: with proximity 1 in kilometres the limit is 1000, so a POI at exactly
                // 1000 is left out.
                HandledPois = new ObservableCollection<Waypoint>(pois.Where(wpt => wpt.SearchDistance < SearchProximityInMeter));
            }
            else
            {
                HandledPois = new ObservableCollection<Waypoint>(pois);
            }
        }

        private void FilterPoiById(int numValue)
        {
            // A fresh empty list is published first, so the results are cleared even when no
            // waypoint matches. A waypoint that is found but is not a POI is also left out.
            HandledPois = new ObservableCollection<Waypoint>();
            Waypoint waypoint = _dao.FindWaypointById(numValue);
            if(waypoint != null && waypoint.IsPoi)
                HandledPois.Add(waypoint);
        }
        /// <summary>
        /// The order matters. Themes load first because IsActive comes from their count, and
        /// LoadHavnelist checks IsActive. LoadPlacenames also resets SearchDataView. The stored
        /// theme is reselected only once the window is loaded, with the selection flag passed as
        /// true.
        /// </summary>
        private void _properties_Updated(object sender, EventArgs e)
        {
            try
            {
                logger.Debug("start");
                LoadInstaledThemes();
                IsActive = ThemeInfos.Count > 0;
                LoadPlacenames();
                LoadHavnelist();
                if (IsActive && string.IsNullOrWhiteSpace(_properties.ActiveThemeName) == false && _window.IsLoaded)
                {
                    SelectActiveThemeByName(_properties.ActiveThemeName, true);
                }
                logger.Debug("end");
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }
        }

        /// <summary>
        /// Matches plain property-name strings, so renaming ActiveThemeInfo, PivotCoordinate or
        /// SearchProximity also requires changing these literals.
        /// </summary>
        void ThemesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveThemeInfo")
            {
                LoadTheme();
            }
            else if (e.PropertyName == "PivotCoordinate" || e.PropertyName == "SearchProximity")
            {
                // CalcDistanceFromPivot always switches proximity filtering on, so any pivot or
                // proximity change also activates the distance condition in SetFilter.
                CalcDistanceFromPivot();
                SetFilter();
            }
        }

        /// <summary>
        /// Merges the data of every theme flagged IsActiveForSearch into one table.
        /// FillSimpleDataTable receives the accumulated table and returns it. The file is ShortName
        /// plus ".mdb" in the theme folder, e.g. "harbours" gives "harbours.mdb".
        /// </summary>
        public void LoadAllThemes()
        {
            LoaderMDB loader;
            var allTable = new DataTable("all");
            // initial all
            foreach (var themeInfo in this.ThemeInfos)
            {
                if (themeInfo.IsActiveForSearch)
                {
                    string mdbFileName = themeInfo.ShortName + ".mdb";
                    string path = Path.Combine(themeInfo.Folder, mdbFileName);
                    loader = new LoaderMDB(path);
                    allTable = loader.FillSimpleDataTable(allTable, themeInfo.ShortName);
                }
            }
            AllThemesDataView = allTable.AsDataView();
            // If no theme was flagged, the table has no columns, and the name sort is applied only
            // when at least one row was loaded.
            if (allTable.Rows.Count > 0)
            {
                AllThemesDataView.Sort = "name";
            }
        }

        /// <summary>
        /// Select a theme by theme name
        /// </summary>
        /// <param name="themeName">theme name encode in ANSI and the theme map MDB file muss exist.</param>
        /// <param name="selectionChangedHandlerEnabled">Disable the selection changed handler</param>
        /// <returns>True if theme exist otherwise false</returns>
        public bool SelectActiveThemeByName(string themeName, bool selectionChangedHandlerEnabled)
        {
            // Matching is case-insensitive under the current culture. The method returns false
            // without reloading when no theme matches or when the match is already active.
            var theme = ThemeInfos.FirstOrDefault(t => t.ShortName.Equals(themeName, StringComparison.CurrentCultureIgnoreCase));
            if (theme == null)
            {
                return false;
            }
            if (ActiveThemeInfo != null && ActiveThemeInfo.ShortName.Equals(themeName, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            // Assigning ActiveThemeInfo synchronously raises the notification that runs LoadTheme,
            // so the flag is in effect for the whole load. Afterwards it is reset to true whatever
            // was passed in.
            this.SelectionChangedHandlerEnabled = selectionChangedHandlerEnabled;
            ActiveThemeInfo = theme;
            this.SelectionChangedHandlerEnabled = true;
            return true;
        }

        /// <summary>
        /// Selects a row by regid.
        /// </summary>
        /// <param name="regid">regid is reg tabel column <code>regid</code>.</param>
        ///  <param name="selectionChangedHandlerEnabled">selectionChangedHandlerEnabled</param>
        public void SelectRow(int regid, bool selectionChangedHandlerEnabled)
        {
            // Scans the active theme view row by row, converting regid to int. The first match is
            // selected and the method returns. If nothing matches, the selection is cleared.
            // Nothing happens while the model is inactive.
            if (IsActive)
            {
                foreach (DataRowView dataRowView in ActiveThemeDataView)
                {
                    if (Convert.ToInt32(dataRowView["regid"]) == regid)
                    {
                        this.SelectionChangedHandlerEnabled = selectionChangedHandlerEnabled;
                        ActiveThemeSelectedRow = dataRowView;
                        this.SelectionChangedHandlerEnabled = true;
                        return;
                    }
                }
                ActiveThemeSelectedRow = null;
            }
        }

        /// <summary>
        /// Calcs the distance from pivot  for all POIs or if if <see cref="SearchText"/> is not emty all viewable earchdata. 
        /// </summary>
        public void CalcDistanceFromPivot()
        {
            // In POI scope, each POI gets a search distance from the pivot. In any other scope, an
            // integer proximity column is added once, and every row of the underlying table is
            // visited, not only the rows the current filter shows.
            if (_searchScope == SearchScopeEnum.PoiSearch)
            {
                foreach (var poi in _dao.GetPois())
                {
                    poi.CalcSearchProximity(PivotCoordinate);
                }
            }
            else
            {
                if (SearchDataView != null)
                {
                    if (SearchDataView.Table.Columns.Contains("proximity") == false)
                    {
                        SearchDataView.Table.Columns.Add("proximity", typeof(Int32));
                    }
                    foreach (DataRow row in SearchDataView.Table.Rows)
                    {
                        var x = Convert.ToDouble(row["x"]);
                        var y = Convert.ToDouble(row["y"]);
                        // Each row's x/y is taken to be in the active theme's SRS and is projected
                        // to EPSG 4326 before the distance is measured.
                        TPointShape pntIutm = new TPointShape(x, y, ActiveTheme.SRS);
                        pntIutm.ProjectMe(pntIutm.SRS, 4326);
                        Coordinate coord = new Coordinate(pntIutm.X, pntIutm.Y);
                        // The distance is truncated to an int, e.g. 1234.9 is stored as 1234.
                        row["proximity"] = (int)coord.Distance(PivotCoordinate);
                    }
                }
            }
            // From here on, SetFilter and FilterPoiByName add the proximity condition until
            // StopSearchPivotCoordinate clears the flag.
            _isSearchProximityActive = true;
        }       

        public void SetFilter()
        {
            try
            {
                // POI scope never touches SearchDataView; it rebuilds HandledPois instead.
                if (SearchScope == SearchScopeEnum.PoiSearch)
                {
                    FilterPoi();
                    return;
                }
                else
                {
                    // When there is no text, no proximity and no harbour scope, nothing needs
                    // filtering, so the filter is removed.
                    if (string.IsNullOrWhiteSpace(SearchText) && _isSearchProximityActive == false && SearchScope != SearchScopeEnum.HarbourSearch)
                    {
                        if(SearchDataView != null)
                            SearchDataView.RowFilter = null;
                        return;
                    }
                    // The always-true start lets every later clause begin with " and ". For
                    // example, a prefix search for "Ab" with a 2 km proximity becomes " 1 = 1  and
                    // name like 'Ab%' and proximity < 2000".
                    string rowFilter = " 1 = 1 ";
                    if (SearchScope == SearchScopeEnum.HarbourSearch)
                    {
                        rowFilter += HarbourEquipment.CreateWhereClause();
                    }
                    if(string.IsNullOrWhiteSpace(SearchText) == false)
                    {
                        string format = IsPrefixSearch ? " and name like '{0}%'" : " and name like '%{0}%'";
                        rowFilter += string.Format(format, EscapeLikeValue(SearchText));
                    }
                    if (_isSearchProximityActive)
                    {
                        if (SearchDataView != null && SearchDataView.Table.Columns.Contains("proximity"))
                        {
                            // Added only when the proximity column exists, which means
                            // CalcDistanceFromPivot has already run on this view's table.
                            rowFilter += string.Format(" and proximity < {0}", SearchProximityInMeter);
                        }
                    }
                    
                    if(SearchDataView != null)
                    {
                        SearchDataView.RowFilter = rowFilter;
                    }
                }
            }
            catch (Exception e)
            {
                // Any error, such as an invalid filter expression, is logged and swallowed, and
                // the previous RowFilter stays in place.
                logger.ErrorException(null, e);
            }
        }

        /// <summary>
        /// Prepares text for a quoted LIKE pattern in a DataView expression. The wildcards and
        /// brackets are wrapped in brackets so they match literally, and single quotes are doubled.
        /// For example, "O'Neil 50%" becomes "O''Neil 50[%]". Callers pass only non-blank text.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            var escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        public void FilterPoi()
        {
            int numValue;
            // Text that parses as an integer is treated as a waypoint id, e.g. "42" looks up
            // waypoint 42. Anything else, including null or empty text, goes to the name search.
            if (int.TryParse(SearchText, out numValue))
            {
                FilterPoiById(numValue);
            }
            else
            {
                FilterPoiByName();
            }
        }

        ///<summary>
        ///Creates a new POI item at the given position.
        ///</summary>
        ///<param name="pnt"></param>
        public void CreatePoi(TPointShape pnt, string description, string name)
        {
            // The new waypoint is a shared POI placed at the point's coordinates and SRS.
            Waypoint poi = new Waypoint { X = pnt.X, 
                                          Y = pnt.Y, 
                                          WaypointType = WaypointTypeEnum.ePoi, 
                                          IsShared = true, 
                                          Description = description, 
                                          Name = name,
                                          SRS=pnt.SRS
                                        };
            _dao.AddWaypoint(poi, true);
            
            if(OnPoiCreated != null)
                OnPoiCreated(this, new EventArgs());
            // The list is refreshed with the current search text and proximity settings, so the
            // new POI appears only if it passes them.
            FilterPoiByName();
        }

        /// <summary>
        /// Only sets the flag on each theme; LoadAllThemes must run again before the merged view
        /// reflects it.
        /// </summary>
        internal void SetAllThemeInfoActiveForSearch(bool isActiveForSearch)
        {
            if (IsActive)
            {
                foreach (var themeInfo in ThemeInfos)
                {
                    themeInfo.IsActiveForSearch = isActiveForSearch;
                }
            }
        }

        internal void SetSearchPivotCoordinate(double x, double y)
        {
            // x becomes longitude and y latitude. The object is changed in place, so the property
            // setter does not run and the notification is raised by hand. That notification makes
            // the own handler recompute distances and reapply the filter.
            PivotCoordinate.Longitude = x;
            PivotCoordinate.Latitude = y;
            PropertyChanged.Raise( () => PivotCoordinate);
        }

        internal void StopSearchPivotCoordinate()
        {
            // The filter is reapplied without the distance condition. In POI scope, the POI search
            // reruns.
            _isSearchProximityActive = false;
            SetFilter();
        }

        Waypoint _currentPoi;
        ThemeInfo _activeThemeInfo;
        Theme _activeTheme;
        DataView _activeThemeDataView;
        DataView _activeThemeSearchDataView;
        DataRowView _activeThemeSelectedRow;
        ObservableCollection<Waypoint> _handledPois;
        DataView _allThemesDataView;
        DataView _globalPlacenamesDataView;
        DataView _searchDataView;
        private DataTable _placenamesTable;
        DataView _havnelistDataView;
        private DataTable _havnelistTable;
        DataRowView _currentRow;
        private SearchScopeEnum _searchScope;
        private string _searchText;        


        /// <summary>
        /// Filled by composition; in this class it is read only for IsLoaded before the stored
        /// theme is reselected.
        /// </summary>
        [Import]
        private ThemeWindow _window;

        /// <summary>
        /// Proposes the active theme's short name with a .zip default, and writes the archive only
        /// when the dialog returns true. Failures are shown in a message box and logged as a
        /// warning, not rethrown.
        /// </summary>
        public void ExportCurrentTheme(object param)
        {
            try
            {
                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    Title = ATranslator<TH>.Localise("EXPORT_ZIP_FILE_WIN_TITLE"),
                    FileName = ActiveTheme.ThemeInfo.ShortName,
                    DefaultExt = ".zip",
                    Filter = ATranslator<TH>.Localise("EXPORT_ZIP_FILE_FILTER")
                };

                var dr = sfd.ShowDialog();
                // The dialog returns a nullable bool, and GetValueOrDefault is true only for an
                // explicit confirmation.
                if (dr.GetValueOrDefault() && dr.HasValue)
                {
                    var eksportFile = sfd.FileName;
                    ThemeReader.ExportTheme(ActiveTheme.ThemeInfo, eksportFile);
                }
            }
            catch (Exception e)
            {
                var msg = string.Format(ATranslator<TH>.Localise("EXPORT_ZIP_FILE_ERROR"), e.Message);
                MessageBox.Show(msg, ATranslator<TH>.Localise("EXPORT_ZIP_FILE_ERROR_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                logger.WarnException("Export current theme failed", e);
            }
        }

        public void ImportCurrentTheme(object param)
        {
            // Starts as an empty string so the error message below always has a file value, even
            // if the dialog itself fails.
            var zipFile = "";
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog
                {
                    Title = ATranslator<TH>.Localise("IMPORT_ZIP_FILE_WIN_TITLE"),
                    Filter = ATranslator<TH>.Localise("EXPORT_ZIP_FILE_FILTER")
                };

                var dr = ofd.ShowDialog();
                if (dr.GetValueOrDefault() && dr.HasValue)
                {
                    zipFile = ofd.FileName;
                    var replace = true;
                    string installedThemeName = null;
                    // If a theme from the archive already exists in the shared themes directory,
                    // the user is asked to confirm replacing it, and its name fills the caption
                    // through the ref argument.
                    if (ThemeReader.ImportedThemeExist(zipFile, this._properties.ThemesDirectory, ref installedThemeName))
                    {
                        DialogResult result2 = MessageBox.Show(ATranslator<TH>.Localise("IMPORT_REPLACE_SHARE_THEME_MSG"),
                                                       string.Format(ATranslator<TH>.Localise("IMPORT_REPLACE_SHARE_THEME_CAPTION"), installedThemeName),
                                                       MessageBoxButtons.OKCancel,
                                                       MessageBoxIcon.Exclamation);
                        replace = result2 == DialogResult.OK;
                    }
                    if (replace)
                    {
                        // The same check is repeated for the user theme path. A cancel at either
                        // prompt stops the import.
                        if (ThemeReader.ImportedThemeExist(zipFile, this.GetUserThemePath, ref installedThemeName))
                        {
                            DialogResult result2 = MessageBox.Show(ATranslator<TH>.Localise("IMPORT_REPLACE_USER_THEME_MSG"),
                                                           string.Format(ATranslator<TH>.Localise("IMPORT_REPLACE_USER_THEME_CAPTION"), installedThemeName),
                                                           MessageBoxButtons.OKCancel,
                                                           MessageBoxIcon.Exclamation);
                            replace = result2 == DialogResult.OK;
                        }
                    }
                    if (replace)
                    {
                        // Imports always go to the user theme path. The theme list is then
                        // reloaded, which also clears AllThemesDataView.
                        ThemeReader.ImportTheme(zipFile, this.GetUserThemePath);
                        LoadInstaledThemes();
                    }
                    
                    
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc.Message);
                logger.TraceException(exc.Message, exc);
                var msg = string.Format(ATranslator<TH>.Localise("IMPORT_ZIP_FILE_ERROR"), zipFile, exc.Message);
                msg += "\n\n" + ATranslator<TH>.Localise("IMPORT_ZIP_FILE_ERROR_QUESTION");
                logger.WarnException( string.Format("Import theme failed for file {0}", zipFile), exc);
                // The error message asks whether to send a report. Yes sends one with the license
                // code (or the exception message if that cannot be read), the error text and the
                // archive name, using connection settings from GeneralProperties.
                var dr = MessageBox.Show(msg, ATranslator<TH>.Localise("IMPORT_ZIP_FILE_ERROR_CAPTION"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Hand);
                if (dr == DialogResult.Yes)
                {
                    string licenseCode = "?";
                    if (zipFile == null) return;
                    try
                    {
                        var licenseManager = WELNEVEL.LORRAVEX.Commons.LicenseManager.Instance;
                        licenseCode = licenseManager.LicenseCode;
                    }
                    catch (Exception e)
                    {
                        licenseCode = e.Message;
                    }
                    var redmineUri = APluginProperties<GeneralProperties>.Instance.RedmineUri;
                    var redmineProjectIdentifier = APluginProperties<GeneralProperties>.Instance.RedmineProjectIdentifier;
                    var redmineCrashReporter = APluginProperties<GeneralProperties>.Instance.RedmineCrashReporter;
                    var passwd = APluginProperties<GeneralProperties>.Instance.RedminePasswd;

                    Reporter.SendReport(redmineUri, redmineProjectIdentifier, redmineCrashReporter, passwd, licenseCode, exc.Message, zipFile, false);

                }
            }
   
        }

        /// <summary>
        /// Raised through the Raise extension with a property selector; the handler attached in the
        /// constructor reacts to the names it compares.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
