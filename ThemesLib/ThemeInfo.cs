namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>An installed theme: a folder &lt;ShortName&gt; holding &lt;ShortName&gt;.mdb and its pages.</summary>
    public class ThemeInfo
    {
        public string ShortName { get; set; }
        public string Folder { get; set; }
        public string Title { get; set; }
        public bool IsActiveForSearch { get; set; } = true;
    }
}
