using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin.Graphics
{
    /// <summary>
    /// A ring that blinks at a map position to point it out.
    /// </summary>
    public class Highlighter : ContentControl
    {
        public Highlighter()
        {
            Content = new Ellipse { Width = 24, Height = 24, Stroke = Brushes.Red, StrokeThickness = 3 };
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Shows the ring, blinks it three times and hides it again.
        /// </summary>
        public void Flash()
        {
            var blink = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(400)) { RepeatBehavior = new RepeatBehavior(3) };
            blink.Completed += (s, e) => Visibility = Visibility.Hidden;
            Visibility = Visibility.Visible;
            BeginAnimation(OpacityProperty, blink);
        }
    }
}
