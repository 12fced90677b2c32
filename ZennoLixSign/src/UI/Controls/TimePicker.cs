/*
 * Keeps a TimeSpan Value in step with an hour and a minute combo box. A user pick writes Value
 * from the two selected indexes. Every change of Value, from a pick or from code, sets the indexes
 * back and raises ValueChange. The _updating flag stops those index changes from writing Value
 * again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Controls
{
    public class TimePickerValueChangeEventArgs : RoutedEventArgs
    {
        public TimePickerValueChangeEventArgs(RoutedEvent routedEvent, TimeSpan? newTime)
            : base(routedEvent)
        {
            NewTime = newTime;
        }

        /// <summary>
        /// Nullable, but the picker always fills it with the new time.
        /// </summary>
        public TimeSpan? NewTime { get; private set; }
    }

    /// <summary>
    /// Hour and minute picker: two combo boxes over HourValues and MinuteValues. Every change of
    /// Value, by the user or by code, raises ValueChange with the new time.
    /// </summary>
    public class TimePicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _on_value_changed));

        public static readonly RoutedEvent ValueChangeEvent = EventManager.RegisterRoutedEvent(
            "ValueChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimePicker));

        private readonly ComboBox _hour = new ComboBox();
        private readonly ComboBox _minute = new ComboBox();
        /// <summary>
        /// True while _on_value_changed sets the combo boxes.
        /// </summary>
        private bool _updating;

        public TimePicker()
        {
            // Items show two digits, so 5 becomes "05".
            _hour.ItemsSource = Enum.GetValues(typeof(HourValues)).Cast<int>().Select(h => h.ToString("00")).ToList();
            _minute.ItemsSource = Enum.GetValues(typeof(MinuteValues)).Cast<int>().Select(m => m.ToString("00")).ToList();
            // Set before the handlers are attached, so these first selections write no Value.
            _hour.SelectedIndex = 0;
            _minute.SelectedIndex = 0;
            _hour.SelectionChanged += _combo_SelectionChanged;
            _minute.SelectionChanged += _combo_SelectionChanged;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_hour);
            panel.Children.Add(new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) });
            panel.Children.Add(_minute);
            Content = panel;
        }

        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedEventHandler ValueChange
        {
            add { AddHandler(ValueChangeEvent, value); }
            remove { RemoveHandler(ValueChangeEvent, value); }
        }

        private void _combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is written while either box has no selection (index -1).
            if (_updating || _hour.SelectedIndex < 0 || _minute.SelectedIndex < 0) return;
            // The selected index, not the shown text, becomes the hour and the minute: indexes 9
            // and 30 give 09:30.
            Value = new TimeSpan(_hour.SelectedIndex, _minute.SelectedIndex, 0);
        }

        private static void _on_value_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            var time = (TimeSpan)e.NewValue;
            // Without the flag, setting 13:45 while 09:10 is shown would move the hour first and
            // write 13:10 back into Value.
            picker._updating = true;
            // Only the Hours and Minutes parts are shown; days and seconds are dropped.
            picker._hour.SelectedIndex = time.Hours;
            picker._minute.SelectedIndex = time.Minutes;
            picker._updating = false;
            // Raised on every actual change of Value, whoever made it.
            picker.RaiseEvent(new TimePickerValueChangeEventArgs(ValueChangeEvent, time));
        }
    }
}
