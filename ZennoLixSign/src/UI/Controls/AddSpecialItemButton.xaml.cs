/*
 * A user control whose button opens a context menu below itself. The two menu actions raise
 * SelectWidgetEvent or AddVideoinEvent, passing the control as sender, and leave the work to the
 * subscriber. Dependency properties carry whether each action is supported and the label text for
 * each. The click handler makes the control the menu's DataContext, so bindings inside the menu
 * can reach these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// Interaction logic for AddSpecialItemButton.xaml
    /// </summary>
    public partial class AddSpecialItemButton : UserControl
    {
        public bool IsSupportWidget
        {
            get { return (bool)GetValue(IsSupportWidgetProperty); }
            set { SetValue(IsSupportWidgetProperty, value); }
        }

        public bool IsSupportVideoin
        {
            get { return (bool)GetValue(IsSupportVideoinProperty); }
            set { SetValue(IsSupportVideoinProperty, value); }
        }

        public string menuTextWidget
        {
            get { return (string)GetValue(menuTextWidgetProperty); }
            set { SetValue(menuTextWidgetProperty, value); }
        }

        public string menuTextVideoin
        {
            get { return (string)GetValue(menuTextVideoinProperty); }
            set { SetValue(menuTextVideoinProperty, value); }
        }

        /// <summary>
        /// Subscribers get only the sender; no other data travels with the event.
        /// </summary>
        public delegate void SelectWidgetEventHandler(object sender);
        public event SelectWidgetEventHandler SelectWidgetEvent;

        public delegate void AddVideoinEventHandler(object sender);
        public event AddVideoinEventHandler AddVideoinEvent;

        public AddSpecialItemButton()
        {
            InitializeComponent();
        }

        #region Dependency Property
        /// <summary>
        /// Both actions default to supported (true) until a host sets otherwise.
        /// </summary>
        public static readonly DependencyProperty IsSupportWidgetProperty = DependencyProperty.Register("IsSupportWidget", typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));
        public static readonly DependencyProperty IsSupportVideoinProperty = DependencyProperty.Register("IsSupportVideoin", typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));

        /// <summary>
        /// The default label is "Widget"; hosts can override it, for example for another language.
        /// </summary>
        public static readonly DependencyProperty menuTextWidgetProperty =
            DependencyProperty.Register("menuTextWidget", typeof(string), typeof(AddSpecialItemButton),
            new PropertyMetadata("Widget"));

        /// <summary>
        /// The default label is "A/V input".
        /// </summary>
        public static readonly DependencyProperty menuTextVideoinProperty =
            DependencyProperty.Register("menuTextVideoin", typeof(string), typeof(AddSpecialItemButton),
            new PropertyMetadata("A/V input"));

        #endregion

        private void btnAddSpecial_Click(object sender, RoutedEventArgs e)
        {
            // A context menu is not part of the control's visual tree, so it does not inherit the
            // control's DataContext. The DataContext is set here on every click.
            btnAddSpecial.ContextMenu.DataContext = this;
            // Target and placement are set before IsOpen so that the menu opens attached to the
            // bottom edge of the button.
            btnAddSpecial.ContextMenu.PlacementTarget = btnAddSpecial;
            btnAddSpecial.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btnAddSpecial.ContextMenu.IsOpen = true;
            return;
        }

        private void btnSelectWidget_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers, the click does nothing.
            if (SelectWidgetEvent != null)
                SelectWidgetEvent(this);
        }

        private void btnAddVideoin_Click(object sender, RoutedEventArgs e)
        {
            if (AddVideoinEvent != null)
                AddVideoinEvent(this);
        }
    }
}
