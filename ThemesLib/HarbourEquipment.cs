using System.ComponentModel;
using System.IO;
using System.Linq;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesLib
{
    /// <summary>A harbour facility: a column of HAVNELISTE, shown by its pictogram.</summary>
    public class HarbourFeature : INotifyPropertyChanged
    {
        private bool _isActive;

        public string Name { get; set; }
        public string Icon { get; set; }

        /// <summary>Whether the harbour search keeps only harbours with this facility.</summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; PropertyChanged.Raise(() => IsActive); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>The harbour facilities, one per pictogram image in the pictogram folder.</summary>
    public class HarbourEquipment
    {
        private static readonly string[] IMAGE_EXTENSIONS = { ".png", ".gif", ".jpg", ".jpeg", ".bmp", ".ico" };

        public HarbourEquipment(string pictograFolder)
        {
            Features = Directory.Exists(pictograFolder)
                ? Directory.GetFiles(pictograFolder)
                    .Where(f => IMAGE_EXTENSIONS.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f)
                    .Select(f => new HarbourFeature { Name = Path.GetFileNameWithoutExtension(f), Icon = f })
                    .ToArray()
                : new HarbourFeature[0];
        }

        public HarbourFeature[] Features { get; }

        /// <summary>The select list of the facility columns of HAVNELISTE (alias h).</summary>
        public string CreateFields() => string.Join(", ", Features.Select(f => "h.[" + f.Name + "]"));

        /// <summary>A row filter fragment that keeps the harbours having every active facility.</summary>
        public string CreateWhereClause() => string.Concat(Features.Where(f => f.IsActive).Select(f => " and [" + f.Name + "] = true"));

        public void ActivateAllFeatures() => SetAll(true);

        public void DeactivateAllFeatures() => SetAll(false);

        private void SetAll(bool isActive)
        {
            foreach (var feature in Features)
                feature.IsActive = isActive;
        }
    }
}
