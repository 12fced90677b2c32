/*
 * A reusable OK/Cancel button pair that turns the clicks of its inner buttons into bubbling routed
 * events. Any ancestor element can handle OKClick or CancelClick without wiring to the buttons
 * themselves. The OKIsEnabled dependency property lets a host set or bind whether OK is enabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for OKCancel.xaml
    /// </summary>
    public partial class OKCancel : UserControl
    {
        /// <summary>
        /// Registered with a default of true, so the value reads true until a host sets or binds
        /// it.
        /// </summary>
        public static readonly DependencyProperty OKIsEnabledProperty
            = DependencyProperty.Register("OKIsEnabled", typeof(bool), typeof(OKCancel), new PropertyMetadata(true));

        public bool OKIsEnabled
        {
            get { return (bool)GetValue(OKIsEnabledProperty); }
            set { SetValue(OKIsEnabledProperty, value); }
        }

        /// <summary>
        /// Bubbles from this control up the element tree, so a containing window or panel can catch
        /// it with an attached handler.
        /// </summary>
        public static readonly RoutedEvent OkClickEvent =
            EventManager.RegisterRoutedEvent(
            "OKClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OKCancel));

        // Provide CLR accessors for the event
        public event RoutedEventHandler OkClick
        {
            add { AddHandler(OkClickEvent, value); }
            remove { RemoveHandler(OkClickEvent, value); }
        }

        public static readonly RoutedEvent CancelClickEvent =
            EventManager.RegisterRoutedEvent(
            "CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OKCancel));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        public OKCancel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RaiseEvent on this control makes the OKCancel control the event source, not the inner
        /// button, so listeners never see the button itself.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OkClickEvent));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }
    }
}
