/*
 * Chooses a DataGrid template for a ThemesModel by its SearchScope, drawing on five template
 * properties. A null item, or a scope outside the five handled cases, falls back to
 * ActiveThemeSearchDataGridTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    public class SourceDataTemplateSelector : DataTemplateSelector
    {
        #region Property

        public DataTemplate ActiveThemeSearchDataGridTemplate { get; set; }
        public DataTemplate PlacenameSearchDataGridTemplate { get; set; }
        public DataTemplate AllSearchDataGridTemplate { get; set; }
        public DataTemplate PoiSearchDataGridTemplate { get; set; }
        public DataTemplate HarbourSearchDataGridTemplate { get; set; }

        #endregion

        #region Method

        /// <summary>
        /// Returns whichever template property matches, and a property that was never set yields
        /// null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                // A non-null item that is not a ThemesModel makes this cast throw
                // InvalidCastException.
                var model = (ThemesModel)item;

                switch (model.SearchScope)
                {
                    case SearchScopeEnum.PlaceNamesSearch:
                        return PlacenameSearchDataGridTemplate;

                    case SearchScopeEnum.ActiveThemeSearch:
                        return ActiveThemeSearchDataGridTemplate;

                    case SearchScopeEnum.AllThemesSearch:
                        return AllSearchDataGridTemplate;

                    case SearchScopeEnum.PoiSearch:
                        return PoiSearchDataGridTemplate;

                    case SearchScopeEnum.HarbourSearch:
                        return HarbourSearchDataGridTemplate;
                }
            }

            // Reached for a null item or an unmatched SearchScope value.
            return ActiveThemeSearchDataGridTemplate;
        }

        #endregion
    }
}
