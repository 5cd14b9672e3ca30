namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// The metadata of a map, as the map catalogue publishes it.
    /// </summary>
    public class MapDetailInfo
    {
        public string MapKey { get; set; }
        public string MapName { get; set; }
        public double CurrentScale { get; set; }
        public double ReferenceScale { get; set; }
    }
}
