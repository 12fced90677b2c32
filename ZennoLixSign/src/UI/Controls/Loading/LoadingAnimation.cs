/*
 * Draws a dashed ring and spins it by animating a RotateTransform. The animation starts and stops
 * as the control's visibility changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ZennoLix.Sign.UI.Controls.Loading.LoadingControl.Control
{
    /// <summary>
    /// A spinning ring shown while something loads; it turns only while visible.
    /// </summary>
    public class LoadingAnimation : UserControl
    {
        /// <summary>
        /// Centre 16,16 is the middle of the 32 by 32 ellipse, so the ring turns in place.
        /// </summary>
        private readonly RotateTransform _rotate = new RotateTransform(0, 16, 16);

        public LoadingAnimation()
        {
            // Dashes of 4 and gaps of 2 stroke widths make the turning visible.
            Content = new Ellipse
            {
                Width = 32,
                Height = 32,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransform = _rotate
            };
            IsVisibleChanged += (s, e) =>
            {
                var spin = (bool)e.NewValue
                    ? new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever }
                    : null;
                // A null animation removes the running one and the angle returns to 0, so nothing
                // runs while hidden.
                _rotate.BeginAnimation(RotateTransform.AngleProperty, spin);
            };
        }
    }
}
