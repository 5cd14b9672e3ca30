/*
 * Names five search scopes, valued from zero in declared order.
 */
namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    public enum SearchScopeEnum
    {
        PlaceNamesSearch,
        ActiveThemeSearch,
        AllThemesSearch,
        PoiSearch,
        HarbourSearch
    }
}
