/*
 * Code-behind for a closable user control. It exposes a PlaceLabel dependency property and a
 * command property, and its close handler hides the control.
 */
using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// Interaction logic for Needle.xaml
    /// </summary>
    public partial class Needle : UserControl
    {
        #region properties

        /// <summary>
        /// Plain CLR property without change notification, so a binding that has already read it
        /// does not see later assignments.
        /// </summary>
        public ICommand CreatePoiCmd { get; set; }

        #endregion
        public Needle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null, and AffectsRender makes each new value trigger a re-render.
        /// </summary>
        public static readonly DependencyProperty PlaceLabelProperty = DependencyProperty.Register(
            "PlaceLabel", typeof(string), typeof(Needle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public string PlaceLabel
        {
            get { return (string)GetValue(PlaceLabelProperty); }
            set { SetValue(PlaceLabelProperty, value); }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so the control keeps its layout space while invisible.
            Visibility = Visibility.Hidden;
        }
    }
}
