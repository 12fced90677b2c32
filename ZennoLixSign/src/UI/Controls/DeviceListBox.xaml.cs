/*
 * Wraps the inner list box _list of players and turns clicks in its rows into bubbling routed
 * events raised from this control. Devices and SelectedItem are dependency properties whose change
 * callbacks push the value into the list. The list's own selection changes flow back into
 * SelectedItem. The retry, cancel, status and password handlers take the row's Device from the
 * clicked element's DataContext and raise nothing when there is none.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ZennoLix.Sign.UI.Controls
{
    // Inside the namespace, so it is found before the namespace ZennoLix.Device.
    using Device = ZennoLix.Sign.UI.Utility.Device;

    /// <summary>
    /// A list of players (Device rows). Row actions are raised as routed events from this control:
    /// Remove/Rename/EnableRS232 with the clicked element (DataContext = the Device) as
    /// OriginalSource; StatusMouseDoubleClick, DeviceJobCancel and DeviceJobRetry with the Device
    /// itself as OriginalSource; EnterPasswordClick with the player id and the typed password.
    /// </summary>
    public partial class DeviceListBox : UserControl
    {
        /// <summary>
        /// Setting Devices, by binding or in code, replaces the list's ItemsSource with the new
        /// list.
        /// </summary>
        public static readonly DependencyProperty DevicesProperty = DependencyProperty.Register(
            "Devices", typeof(IList<Device>), typeof(DeviceListBox),
            new PropertyMetadata(null, (d, e) => ((DeviceListBox)d)._list.ItemsSource = (IList<Device>)e.NewValue));

        /// <summary>
        /// Two-way by default, so a plain binding also receives selections made in the list.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(Device), typeof(DeviceListBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DeviceListBox)d)._list.SelectedItem = e.NewValue));

        public static readonly RoutedEvent SelectionChangedEvent = _register("SelectionChanged");
        public static readonly RoutedEvent RemoveClickEvent = _register("RemoveClick");
        public static readonly RoutedEvent RenameClickEvent = _register("RenameClick");
        public static readonly RoutedEvent EnableRS232ClickEvent = _register("EnableRS232Click");
        public static readonly RoutedEvent StatusMouseDoubleClickEvent = _register("StatusMouseDoubleClick");
        public static readonly RoutedEvent EnterPasswordClickEvent = _register("EnterPasswordClick");
        public static readonly RoutedEvent DeviceJobCancelEvent = _register("DeviceJobCancel");
        public static readonly RoutedEvent DeviceJobRetryEvent = _register("DeviceJobRetry");

        /// <summary>
        /// Every event here bubbles and uses a plain RoutedEventHandler. The password event passes
        /// a derived args type that carries the id and the password.
        /// </summary>
        private static RoutedEvent _register(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        }

        public DeviceListBox()
        {
            InitializeComponent();
            // Without a Devices binding in the XAML, the list shows the DataContext's Devices.
            SetBinding(DevicesProperty, new Binding("Devices"));
        }

        public IList<Device> Devices
        {
            get { return (IList<Device>)GetValue(DevicesProperty); }
            set { SetValue(DevicesProperty, value); }
        }

        public Device SelectedItem
        {
            get { return (Device)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public List<Device> SelectedItems
        {
            // Builds a new list on each call. Every selected item must be a Device, or Cast throws
            // InvalidCastException.
            get { return _list.SelectedItems.Cast<Device>().ToList(); }
        }

        public void ScrollIntoView(object item)
        {
            _list.ScrollIntoView(item);
        }

        public event RoutedEventHandler SelectionChanged { add { AddHandler(SelectionChangedEvent, value); } remove { RemoveHandler(SelectionChangedEvent, value); } }
        public event RoutedEventHandler RemoveClick { add { AddHandler(RemoveClickEvent, value); } remove { RemoveHandler(RemoveClickEvent, value); } }
        public event RoutedEventHandler RenameClick { add { AddHandler(RenameClickEvent, value); } remove { RemoveHandler(RenameClickEvent, value); } }
        public event RoutedEventHandler EnableRS232Click { add { AddHandler(EnableRS232ClickEvent, value); } remove { RemoveHandler(EnableRS232ClickEvent, value); } }
        public event RoutedEventHandler StatusMouseDoubleClick { add { AddHandler(StatusMouseDoubleClickEvent, value); } remove { RemoveHandler(StatusMouseDoubleClickEvent, value); } }
        public event RoutedEventHandler EnterPasswordClick { add { AddHandler(EnterPasswordClickEvent, value); } remove { RemoveHandler(EnterPasswordClickEvent, value); } }
        public event RoutedEventHandler DeviceJobCancel { add { AddHandler(DeviceJobCancelEvent, value); } remove { RemoveHandler(DeviceJobCancelEvent, value); } }
        public event RoutedEventHandler DeviceJobRetry { add { AddHandler(DeviceJobRetryEvent, value); } remove { RemoveHandler(DeviceJobRetryEvent, value); } }

        private void _list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For a Device, the property callback writes the same item back to the list, which
            // changes nothing and raises no second selection change.
            SelectedItem = _list.SelectedItem as Device;
            // Marking the list's event handled stops it bubbling past this control. Outside
            // handlers see only this control's SelectionChanged, with this control as source.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        /// <summary>
        /// These three pass the clicked element, and handlers read the Device from its DataContext.
        /// </summary>
        private void _remove_Click(object sender, RoutedEventArgs e) { _raise(RemoveClickEvent, sender); }
        private void _rename_Click(object sender, RoutedEventArgs e) { _raise(RenameClickEvent, sender); }
        private void _enableRS232_Click(object sender, RoutedEventArgs e) { _raise(EnableRS232ClickEvent, sender); }
        /// <summary>
        /// These two pass the Device itself; a row without one raises nothing.
        /// </summary>
        private void _retry_Click(object sender, RoutedEventArgs e) { _raise(DeviceJobRetryEvent, _device_of(sender)); }
        private void _cancel_Click(object sender, RoutedEventArgs e) { _raise(DeviceJobCancelEvent, _device_of(sender)); }

        private void _status_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 for a double click; a single click (1) and a third click (3) raise
            // nothing.
            if (e.ClickCount == 2) _raise(StatusMouseDoubleClickEvent, _device_of(sender));
        }

        private void _enterPassword_Click(object sender, RoutedEventArgs e)
        {
            var device = _device_of(sender);
            // The button's Tag must hold the row's PasswordBox, or the cast throws.
            var box = (PasswordBox)((FrameworkElement)sender).Tag;
            // With no Device, the typed password stays in the box.
            if (device == null) return;
            RaiseEvent(new EnterPasswordClickRoutedEventArgs(EnterPasswordClickEvent, device.Uuid, box.Password));
            // Cleared after the event so the password does not stay in the row.
            box.Clear();
        }

        private static Device _device_of(object element)
        {
            var fe = element as FrameworkElement;
            // Gives null for anything that is not a FrameworkElement or whose DataContext is not a
            // Device.
            return fe == null ? null : fe.DataContext as Device;
        }

        private void _raise(RoutedEvent routedEvent, object originalSource)
        {
            // A null source means no Device was found, so nothing is raised.
            if (originalSource == null) return;
            RaiseEvent(new RoutedEventArgs(routedEvent, originalSource));
        }
    }
}
