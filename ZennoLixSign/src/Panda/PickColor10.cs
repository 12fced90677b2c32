using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// A drop-down of named colours (the template themes): each item shows a swatch and its name.
    /// A transparent or empty colour shows an empty swatch.
    /// </summary>
    public class PickColor10 : ComboBox
    {
        public static readonly RoutedEvent ColorSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "ColorSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PickColor10));

        public PickColor10()
        {
            SelectionChanged += (s, e) => RaiseEvent(new RoutedEventArgs(ColorSelectionChangedEvent, this));
        }

        public event RoutedEventHandler ColorSelectionChanged
        {
            add { AddHandler(ColorSelectionChangedEvent, value); }
            remove { RemoveHandler(ColorSelectionChangedEvent, value); }
        }

        /// <summary>The name of the chosen colour; setting a name no item has clears the choice.</summary>
        public string SelectedItemName
        {
            get
            {
                var item = SelectedItem as ComboBoxItem;
                return item != null ? item.Tag as string : null;
            }
            set
            {
                SelectedItem = Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == value);
            }
        }

        /// <summary>Replaces the items with one per name/colour pair.</summary>
        public void CreateDynamicItems(Dictionary<string, System.Drawing.Color> colors)
        {
            Items.Clear();

            foreach (var pair in colors)
            {
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                var c = pair.Value;
                panel.Children.Add(new Rectangle
                {
                    Width = 14,
                    Height = 14,
                    Margin = new Thickness(0, 0, 4, 0),
                    Stroke = Brushes.Gray,
                    Fill = new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B))
                });
                panel.Children.Add(new TextBlock { Text = pair.Key });

                Items.Add(new ComboBoxItem { Content = panel, Tag = pair.Key });
            }
        }
    }
}
