/*
 * Pairs a WPF Slider with a text label behind an int dependency property, Value, that binds
 * two-way by default. Every value is coerced into 0..100 before it is stored. A stored change,
 * whether it comes from code, a binding or the slider, updates both the slider and the label and
 * raises the bubbling ValueChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>A volume slider from 0 to 100 in whole steps, with the value shown beside it.</summary>
    public class VolumeSlider : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int), typeof(VolumeSlider),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _on_value_changed, _coerce_value));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VolumeSlider));

        readonly Slider _slider = new Slider { Minimum = 0, Maximum = 100, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 120, VerticalAlignment = VerticalAlignment.Center };
        readonly TextBlock _text = new TextBlock { Width = 30, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

        public VolumeSlider()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_slider);
            panel.Children.Add(_text);
            Content = panel;

            // The label is set by hand because the change callback does not run for the default
            // value 0.
            _text.Text = "0";
            // Slider moves are rounded back into Value; for example, 42.6 becomes 43.
            _slider.ValueChanged += (s, e) => Value = (int)Math.Round(e.NewValue);
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        static object _coerce_value(DependencyObject d, object value)
        {
            // Examples: 150 becomes 100 and -5 becomes 0, so the slider and label never show a
            // value outside 0..100.
            return Math.Max(0, Math.Min(100, (int)value));
        }

        static void _on_value_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = (VolumeSlider)d;
            // Setting the slider fires its ValueChanged, which assigns the same number to Value
            // again; the change callback does not run again, so the loop ends there.
            v._slider.Value = (int)e.NewValue;
            v._text.Text = e.NewValue.ToString();
            v.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, v));
        }
    }
}
