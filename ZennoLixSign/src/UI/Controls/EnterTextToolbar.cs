/*
 * Builds a text entry row in code: a TextBox bound two-way to this control's Text, and an OK
 * button. Clicking OK or pressing Enter raises the bubbling BtnOKClick from this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// A text box with an OK button. OK, or Enter in the box, raises BtnOKClick; the handler reads
    /// Text (or Password, the same entered text).
    /// </summary>
    public class EnterTextToolbar : UserControl
    {
        /// <summary>
        /// Two-way by default, and starts empty.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EnterTextToolbar),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent BtnOKClickEvent = EventManager.RegisterRoutedEvent(
            "BtnOKClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EnterTextToolbar));

        public EnterTextToolbar()
        {
            var box = new TextBox { MinWidth = 120 };
            // PropertyChanged pushes every keystroke into Text. With the TextBox default of
            // LostFocus, Text would still hold the old value when Enter is pressed while the box
            // has focus.
            box.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Text")
            {
                Source = this,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });
            // Only Enter raises the event; other keys type as usual.
            box.KeyDown += (s, e) => { if (e.Key == Key.Enter) _raise_ok(); };
            var ok = new Button { Content = "OK", MinWidth = 40, Margin = new Thickness(4, 0, 0, 0) };
            ok.Click += (s, e) => _raise_ok();

            var dock = new DockPanel();
            // The button is docked right and added first, so the box, added last, fills the rest
            // of the width.
            DockPanel.SetDock(ok, Dock.Right);
            dock.Children.Add(ok);
            dock.Children.Add(box);
            Content = dock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Password
        {
            // Returns the same string as Text; nothing is masked.
            get { return Text; }
        }

        public event RoutedEventHandler BtnOKClick
        {
            add { AddHandler(BtnOKClickEvent, value); }
            remove { RemoveHandler(BtnOKClickEvent, value); }
        }

        private void _raise_ok()
        {
            RaiseEvent(new RoutedEventArgs(BtnOKClickEvent, this));
        }
    }
}
