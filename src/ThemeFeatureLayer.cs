/*
 * Keeps a hidden in-memory map layer of a theme's reg rows and chooses how they are drawn.
 * LoadLayerContent turns each row of the theme's RegTable into a point, line or area feature that
 * carries its regid, icon and color values. SetLayerStyles reads the same table to build colored
 * squares for zoom levels 1–11 and icons for 12–20. Drawing, reloading, clearing and
 * nearest-feature queries all take the same lock, so a draw never sees a half-rebuilt feature set.
 * Each mutating method opens the layer if needed, commits a transaction and closes the layer again
 * in a finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// ThemeFeature layerini reg
    /// tablosundan yükler ve temaya ait tüm icon, çizgi vb. stillerini eþleþtirir
    /// </summary>
    internal class ThemeFeatureLayer : InMemoryFeatureLayer
    {
        /// <summary>
        /// lock
        /// </summary>
        private volatile object _locker = new object();
        /// <summary>
        /// Constructor
        /// </summary>
        public ThemeFeatureLayer()
        {
            // The layer stays hidden until a caller turns it on. The layer is opened only long
            // enough to declare the three columns that every feature fills and that the
            // ValueStyles key on.
            this.IsVisible = false;
            Open();
            Columns.Add(new FeatureSourceColumn("icon"));
            Columns.Add(new FeatureSourceColumn("color"));
            Columns.Add(new FeatureSourceColumn("regid"));
            Close();
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Shares the lock with LoadLayerContent and Clear, so drawing waits until a reload or
            // clear has finished.
            lock (_locker)
            {
                base.DrawCore(canvas, labelsInAllLayers);
            }
        }

        /// <summary>
        /// Temanýn reg tablosundaki tüm shapeleri yükler
        /// </summary>
        /// <param name="theme"></param>
        internal void LoadLayerContent(Theme theme)
        {
            lock (_locker)
            {
                try
                {
                    // Both guards let the method run whether or not an earlier call left the layer
                    // open or a transaction pending.
                    if (!IsOpen)
                        Open();
                    if (!FeatureSource.IsInTransaction)
                        FeatureSource.BeginTransaction();
                    // Old features are dropped first, so the layer holds exactly the rows read
                    // below and none from a previous theme.
                    InternalFeatures.Clear();

                    using (var drx = theme.RegTable.CreateDataReader())
                    {
                        // The do/while walks every result set of the reader, not only the first.
                        do
                        {
                            while (drx.Read())
                            {
                                // x and y are read for every row but are used only for rows that
                                // become points.
                                var x = Convert.ToDouble(drx["x"]);
                                var y = Convert.ToDouble(drx["y"]);
                                var regid = Convert.ToString(drx["regid"]);
                                var geotype = Convert.ToString(drx["geotype"]);
                                BaseShape shape;

                                // Matching is case-insensitive: "L" or "l" asks the theme for a
                                // line shape and "A" or "a" for an area shape, both looked up by
                                // regid. Any other code, including an empty one, becomes a point
                                // at (x, y). For L and A rows, int.Parse throws if regid is not
                                // numeric.
                                if (geotype.Equals("L", StringComparison.OrdinalIgnoreCase))
                                {
                                    shape = theme.GetLineShape(int.Parse(regid));
                                }
                                else if (geotype.Equals("A", StringComparison.OrdinalIgnoreCase))
                                {
                                    shape = theme.GetAreaShape(int.Parse(regid));
                                }
                                else
                                {
                                    shape = new PointShape(x, y);
                                }

                                var feature = new Feature(shape);
                                feature.ColumnValues.Add("regid", regid);
                                feature.ColumnValues.Add("icon", Convert.ToString(drx["icon"]));
                                feature.ColumnValues.Add("color", Convert.ToString(drx["color"]));

                                // regid is the feature's key in the collection and is also stored
                                // as a column, so nearest-feature queries can return it.
                                InternalFeatures.Add(regid, feature);
                            }
                        } while (drx.NextResult());
                    }
                    FeatureSource.CommitTransaction();
                }
                finally
                {
                    // Close runs even when a row fails to convert, so the layer is never left
                    // open.
                    Close();
                }
            }
        }

        /// <summary>
        /// Layereri theman gelen stillere göre günceller
        /// </summary>
        /// <param name="theme"></param>
        internal void SetLayerStyles(Theme theme, string themeFolder)
        {
            Style pointStyleIcon;

            // Groups the rows by icon name, so each distinct name appears once.
            var iconset = (from r in theme.RegTable.AsEnumerable()
                           group r by r.Field<string>("icon") into g
                           select new { icon = g.Key });

            // Several icons use a ValueStyle that picks the image from the feature's "icon"
            // column. A single icon uses one PointStyle. An empty table falls back to a 5-pixel
            // square in the default reg color with a black outline.
            if (iconset.ToList().Count > 1)
            {
                //more than one icon detected so use ValueStyle
                var iconstyle = new ValueStyle();
                iconstyle.ColumnName = "icon";

                //create style for each icon | ex: hydrant-3-32
                //add it to the ValueItems of style
                foreach (var i in iconset)
                {
                    string iconpath = IconPathConverter.CreateImagePath(themeFolder, i.icon);
                    iconstyle.ValueItems.Add(new ValueItem(i.icon,
                        new PointStyle(new GeoImage(iconpath))));
                }
                pointStyleIcon = iconstyle;
            }
            else
            {
                //only one icon is used
                var i = iconset.FirstOrDefault();
                if (i != null)
                {
                    string iconName = i.icon;
                    string iconpath = IconPathConverter.CreateImagePath(themeFolder, iconName);
                    pointStyleIcon = new PointStyle(new GeoImage(iconpath));
                }
                else
                {
                    pointStyleIcon = new PointStyle(PointSymbolType.Square,
                        new GeoSolidBrush(GeoColor.FromArgb(200, ThemesPluginProperties.GetDefault_REG_COLOR())),
                        new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.Black)), 5);
                }
            }

            // The color column's runtime type picks the grouping: Int32 is used as is, Double is
            // cast to int (which drops the fraction, so 3.7 becomes 3), and Byte is widened. Any
            // other type is read as Int16. The result is always a set of distinct int color
            // indexes.
            var colorset = theme.RegTable.Columns["color"].DataType.Name.Equals("Int32") ? (
                                from r in theme.RegTable.AsEnumerable()
                                group r by r.Field<System.Int32>("color") into g
                                select g.Key) : theme.RegTable.Columns["color"].DataType.Name.Equals("Double") ?
                                    (from r in theme.RegTable.AsEnumerable()
                                     group r by r.Field<System.Double>("color") into g
                                     select (int)g.Key) : theme.RegTable.Columns["color"].DataType.Name.Equals("Byte") ? (
                                         from r in theme.RegTable.AsEnumerable()
                                         group r by r.Field<System.Byte>("color") into g
                                         select (int)g.Key) : (
                                                 from r in theme.RegTable.AsEnumerable()
                                                 group r by r.Field<System.Int16>("color") into g
                                                 select (int)g.Key);


            Style pointStyleColor;
            if (colorset.ToList().Count > 1)
            {
                //more than one color detected so use ValueStyle
                var colorstyle = new ValueStyle();
                colorstyle.ColumnName = "color";

                //create style for each color index
                //add it to the ValueItems of style
                foreach (var c in colorset)
                {
                    // The key is the index as text, because the ValueStyle compares it with the
                    // feature's "color" column, which holds Convert.ToString of the database
                    // value.
                    colorstyle.ValueItems.Add(new ValueItem(c.ToString(),
                        new PointStyle(PointSymbolType.Square,
                            new GeoSolidBrush(GeoColor.FromArgb(200, ThemesPluginProperties.GetColorFromIndex(c))),
                            new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.Black)), 5)));
                }
                pointStyleColor = colorstyle;
            }
            else
            {
                //only one color is used
                int? colorIdx = colorset.Select(c => (int?)c).FirstOrDefault();
                var regColor = colorIdx.HasValue ? ThemesPluginProperties.GetColorFromIndex(colorIdx.Value) : ThemesPluginProperties.GetDefault_REG_COLOR();
                pointStyleColor = new PointStyle(PointSymbolType.Square,
                    new GeoSolidBrush(GeoColor.FromArgb(200, regColor)),
                    new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.Black)), 5);
            }


            var linePen = new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.Red), 3f);
            // One red 3-pixel pen serves as both the outer and inner pen of the line style.
            var sharedlineStyle = new LineStyle(linePen, linePen);
            var shapeAreaStyle = new AreaStyle(
                        new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.Red), 1f),
                        new GeoSolidBrush(GeoColor.FromArgb(60, GeoColor.StandardColors.Magenta))
                    );
            // The first call adds three styles to each range. Later calls overwrite slots 0 to 2
            // in place, which relies on the first call having added exactly those three.
            if (this.ZoomLevelSet.ZoomLevel01.CustomStyles.Count == 0)
            {
                this.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(pointStyleColor);
                this.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(sharedlineStyle);
                this.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(shapeAreaStyle);
                this.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level11;

                // From level 12 up, points are drawn with their icons instead of colored squares.
                // Lines and areas look the same at every zoom level.
                this.ZoomLevelSet.ZoomLevel12.CustomStyles.Add(pointStyleIcon);
                this.ZoomLevelSet.ZoomLevel12.CustomStyles.Add(sharedlineStyle);
                this.ZoomLevelSet.ZoomLevel12.CustomStyles.Add(shapeAreaStyle);
                this.ZoomLevelSet.ZoomLevel12.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            }
            else
            {
                this.ZoomLevelSet.ZoomLevel01.CustomStyles[0] = pointStyleColor;
                this.ZoomLevelSet.ZoomLevel01.CustomStyles[1] = sharedlineStyle;
                this.ZoomLevelSet.ZoomLevel01.CustomStyles[2] = shapeAreaStyle;
                this.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level11;

                this.ZoomLevelSet.ZoomLevel12.CustomStyles[0] = pointStyleIcon;
                this.ZoomLevelSet.ZoomLevel12.CustomStyles[1] = sharedlineStyle;
                this.ZoomLevelSet.ZoomLevel12.CustomStyles[2] = shapeAreaStyle;
                this.ZoomLevelSet.ZoomLevel12.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            }
        }
        /// <summary>
        /// Featurelarý temizle
        /// </summary>
        internal void Clear()
        {
            lock (_locker)
            {
                try
                {
                    if (!IsOpen)
                        Open();
                    if (!FeatureSource.IsInTransaction)
                        FeatureSource.BeginTransaction();
                    // Empties the layer under the same lock and open/transaction pattern as
                    // LoadLayerContent.
                    InternalFeatures.Clear();
                    FeatureSource.CommitTransaction();
                }
                finally
                {
                    Close();
                }
            }
        }

        internal Collection<Feature> GetFeaturesNearestTo(PointShape queryPos, double searchDist)
        {
            Collection<Feature> features = null;
            lock (_locker)
            {
                try
                {
                    Open();
                    // Returns at most one feature, the one nearest the point within searchDist
                    // meters, and fetches only its regid column. Map and distance units are both
                    // taken as meters.
                    features = QueryTools.GetFeaturesNearestTo(queryPos, GeographyUnit.Meter, 1, new[] { "regid" }, searchDist, DistanceUnit.Meter);
                }
                finally
                {
                    Close();
                }
            }
            // Stays null only if the query throws, in which case the exception propagates after
            // Close.
            return features;
        }
    }
}
