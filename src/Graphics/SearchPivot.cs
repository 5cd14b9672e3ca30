using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.Graphics
{
    /// <summary>
    /// The flag that marks the centre of a spatial search on the map, with a button that closes
    /// it. It tells of its visibility (IsVisible) and of each move (Position).
    /// </summary>
    public class SearchPivot : UserControl, INotifyPropertyChanged
    {
        private bool _isVisible;

        public SearchPivot(ICommand close)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri("/ThemesPlugin;component/icons/1327503675_Flag1RightGreen2.png", UriKind.Relative)),
                Stretch = Stretch.None
            });
            panel.Children.Add(new Button { Content = "x", Command = close, VerticalAlignment = VerticalAlignment.Top });
            Content = panel;
        }

        /// <summary>
        /// Whether the pivot is shown on the map.
        /// </summary>
        public new bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                Visibility = value ? Visibility.Visible : Visibility.Hidden;
                this.Raise(() => IsVisible);
            }
        }

        /// <summary>
        /// Whether the user may drag the pivot to another position.
        /// </summary>
        public bool IsDraggingEnabled { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == MapCanvas.PositionProperty)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Position"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
