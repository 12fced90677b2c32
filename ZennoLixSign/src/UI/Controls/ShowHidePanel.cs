/*
 * Shows or hides a content area below a toggle button, with ShowDetail as the one state. Both
 * dependency properties call _update on change. _update copies ShowDetail into the toggle and the
 * presenter's visibility, and OpenPanelContent into the presenter. The toggle's own clicks set
 * ShowDetail, so code, bindings and the button stay in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// A side panel whose content (OpenPanelContent) is shown while ShowDetail is true; a toggle
    /// button at its top opens and closes it.
    /// </summary>
    public class ShowHidePanel : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding learns when the toggle opens or closes the panel.
        /// </summary>
        public static readonly DependencyProperty ShowDetailProperty = DependencyProperty.Register(
            "ShowDetail", typeof(bool), typeof(ShowHidePanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _on_changed));

        public static readonly DependencyProperty OpenPanelContentProperty = DependencyProperty.Register(
            "OpenPanelContent", typeof(FrameworkElement), typeof(ShowHidePanel), new PropertyMetadata(null, _on_changed));

        private readonly ToggleButton _toggle = new ToggleButton { Content = "\u2261" };
        private readonly ContentPresenter _presenter = new ContentPresenter();

        public ShowHidePanel()
        {
            // A click sets ShowDetail. Its callback then sets IsChecked to the value it already
            // has, which raises no second Checked or Unchecked.
            _toggle.Checked += (s, e) => ShowDetail = true;
            _toggle.Unchecked += (s, e) => ShowDetail = false;
            var dock = new DockPanel();
            DockPanel.SetDock(_toggle, Dock.Top);
            dock.Children.Add(_toggle);
            dock.Children.Add(_presenter);
            Content = dock;
            // Applies the defaults before any property changes: unchecked and collapsed.
            _update();
        }

        public bool ShowDetail
        {
            get { return (bool)GetValue(ShowDetailProperty); }
            set { SetValue(ShowDetailProperty, value); }
        }

        public FrameworkElement OpenPanelContent
        {
            get { return (FrameworkElement)GetValue(OpenPanelContentProperty); }
            set { SetValue(OpenPanelContentProperty, value); }
        }

        private static void _on_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShowHidePanel)d)._update();
        }

        private void _update()
        {
            _toggle.IsChecked = ShowDetail;
            _presenter.Content = OpenPanelContent;
            // Collapsed takes no space, so only the toggle is left.
            _presenter.Visibility = ShowDetail ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
