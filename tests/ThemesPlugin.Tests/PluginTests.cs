/*
 * Tests the browsing history and its page cache, the feature layer that turns a theme's
 * registrations into searchable features, and the translation keys. Each theme is built by
 * TestThemes in a folder of its own, so no test sees another's files.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.LORRAVEX.Plugins.ThemesLib;
using WELNEVEL.LORRAVEX.Plugins.ThemesPlugin;
using Xunit;

namespace ThemesPlugin.Tests
{
    public class ThemeHistoryTests
    {
        /// <summary>
        /// Every history entry is a Document action on theme fish; only the document and the theme
        /// type vary.
        /// </summary>
        private static ThemeHistoryAction Page(string document, ThemeType type = ThemeType.Europos) =>
            new ThemeHistoryAction { Type = ThemeHistoryAction.ActionType.Document, Theme = "fish", Document = document, ThemeType = type };

        [Fact]
        public void BackAndForward_WalkThroughThePagesSeen()
        {
            var history = new ThemeHistory();
            Assert.Null(history.Current());
            Assert.False(history.CanRefresh);
            foreach (var document in new[] { "a.htm", "b.htm", "c.htm" })
                history.AddThemeHistoryItem(Page(document));

            Assert.False(history.CanForward);
            // From c, Back gives b and then a. On the first page Back returns a again instead of
            // failing, and at the end Forward likewise stays on c.
            Assert.Equal("b.htm", history.Back().Document);
            Assert.Equal("a.htm", history.Back().Document);
            Assert.False(history.CanBack);
            Assert.Equal("a.htm", history.Back().Document);
            Assert.Equal("b.htm", history.Forward().Document);
            Assert.Equal("c.htm", history.Forward().Document);
            Assert.Equal("c.htm", history.Forward().Document);
            Assert.True(history.CanRefresh);
        }

        [Fact]
        public void APageAddedAfterGoingBack_DropsTheForwardPages()
        {
            var history = new ThemeHistory();
            foreach (var document in new[] { "a.htm", "b.htm", "c.htm" })
                history.AddThemeHistoryItem(Page(document));
            history.Back();
            history.Back();

            // Going back twice from c leaves a as current, so adding d drops b and c, and the
            // history becomes a, d.
            history.AddThemeHistoryItem(Page("d.htm"));

            Assert.Equal("d.htm", history.Current().Document);
            Assert.False(history.CanForward);
            Assert.Equal("a.htm", history.Back().Document);
        }

        [Fact]
        public void TheCache_KeepsTheNewestTenPagesOfEachThemeType()
        {
            var history = new ThemeHistory();
            // Eleven pages of one theme type are added, so page 0, the oldest, is dropped and
            // pages 1 to 10 stay. The same document under Kadastras misses, because each type is
            // cached separately.
            for (int i = 0; i < 11; i++)
                history.AddPageToCache(Page(i + ".htm"), "page " + i);

            Assert.Null(history.GetPageFromCache(Page("0.htm")));
            Assert.Equal("page 1", history.GetPageFromCache(Page("1.htm")));
            Assert.Equal("page 10", history.GetPageFromCache(Page("10.htm")));
            Assert.Null(history.GetPageFromCache(Page("10.htm", ThemeType.Kadastras)));
        }
    }

    public class ThemeFeatureLayerTests
    {
        private static Theme LoadTheme(string name)
        {
            var folder = TestThemes.CreateTheme(TestThemes.NewFolder(), name);
            return new Theme(folder, "unused", 23032, new ThemeInfo { ShortName = name, Folder = folder });
        }

        /// <summary>
        /// Gives the regid of each feature found within the distance, nearest first.
        /// </summary>
        private static string[] RegidsNear(ThemeFeatureLayer layer, double x, double y, double distance) =>
            layer.GetFeaturesNearestTo(new PointShape(x, y), distance).Select(f => f.ColumnValues["regid"]).ToArray();

        [Fact]
        public void AClickNearARegistration_FindsIt()
        {
            var layer = new ThemeFeatureLayer();

            layer.LoadLayerContent(LoadTheme("fish"));

            Assert.Equal(new[] { "1" }, RegidsNear(layer, 1010, 1010, 20));
            Assert.Equal(new[] { "2" }, RegidsNear(layer, 1000, 10, 20));
            Assert.Equal(new[] { "3" }, RegidsNear(layer, 5500, 5500, 20));
            Assert.Equal(new[] { "3" }, RegidsNear(layer, 6010, 5500, 20));
            Assert.Empty(RegidsNear(layer, 3000, 3000, 20));
            Assert.False(layer.IsOpen);
        }

        [Fact]
        public void LoadingAnotherTheme_ReplacesTheFeatures()
        {
            var layer = new ThemeFeatureLayer();
            layer.LoadLayerContent(LoadTheme("fish"));
            var other = LoadTheme("wrecks");
            // The first row is removed before loading, so the layer reads the registration table
            // at load time. Only two features remain, and none of fish's, such as the one near
            // 1000,1000, is left over.
            other.RegTable.Rows.RemoveAt(0);

            layer.LoadLayerContent(other);

            Assert.Equal(2, layer.InternalFeatures.Count);
            Assert.Empty(RegidsNear(layer, 1000, 1000, 20));
        }
    }

    public class TranslationTests
    {
        [Fact]
        public void Localise_GivesTheTextOfTheKey()
        {
            Assert.Equal("Themes", TH.Localise(TH.THEME_WIN_TITLE));
            // Placeholders {0} and {1} stay in the text, to be filled in by formatting.
            Assert.Equal("Error 404: the registration {0} does not exist in the theme {1}.", TH.Localise(TH.E_404_REG));
        }

        [Fact]
        public void EveryKey_NamesAResourceEntry()
        {
            var keys = typeof(TH).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (string)f.GetValue(null)).ToList();

            // The count pins the number of public static keys in TH, so adding or removing a key
            // means changing 68 here.
            Assert.Equal(68, keys.Count);
            // The key is passed as the failure message, so a failing entry names itself.
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(TH.Localise(key)), key));
        }
    }
}
