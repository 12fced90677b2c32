/*
 * Builds, entirely in code, a fixed-width tool window that stacks a message, a progress bar and a
 * Cancel button. The constructor is private, so callers go through Create, which sets the owner
 * and placement; showing and closing the dialog stay with the caller. An optional count-down uses
 * a one-second DispatcherTimer that lowers _secondsLeft and rewrites the text, and it stops at
 * zero or when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// A small modal window with a message and a progress bar, closed by its creator when the work ends.
    /// With a count-down the seconds left are shown after the message.
    /// </summary>
    public class ProgressDialog : Window
    {
        readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        readonly ProgressBar _bar = new ProgressBar { Height = 16, Minimum = 0, Maximum = 100 };
        /// <summary>
        /// IsCancel makes the Esc key press this button, so Esc also closes the dialog.
        /// </summary>
        readonly Button _cancel = new Button { Content = "Cancel", IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0), MinWidth = 75 };
        readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        readonly string _message;
        int _secondsLeft;

        ProgressDialog(string message, int downCountSeconds)
        {
            _message = message ?? string.Empty;
            _secondsLeft = downCountSeconds;

            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            // The width is fixed at 360 while the height grows with the wrapped message text.
            SizeToContent = SizeToContent.Height;
            Width = 360;
            ShowInTaskbar = false;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_text);
            panel.Children.Add(_bar);
            panel.Children.Add(_cancel);
            Content = panel;

            _cancel.Click += (s, e) => Close();
            _timer.Tick += (s, e) =>
            {
                // Trace with 3 seconds: the text opens as "msg (3)", then shows (2) and (1) on the
                // next ticks; on the third tick the count reaches 0, the timer stops, and the
                // plain message is shown.
                if (--_secondsLeft <= 0)
                    _timer.Stop();
                _show_text();
            };
            // Stopping the timer here prevents ticks from continuing to rewrite the text after the
            // window is gone.
            Closed += (s, e) => _timer.Stop();

            _show_text();
            // A count of zero or less never starts the timer, and only the plain message is shown.
            if (_secondsLeft > 0)
                _timer.Start();
        }

        /// <summary>A dialog over owner, centred on it.</summary>
        public static ProgressDialog Create(Window owner, string message, int downCountSeconds)
        {
            var dialog = new ProgressDialog(message, downCountSeconds);
            // An owner that is null or not yet loaded is not attached, and the dialog centres on
            // the screen instead.
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return dialog;
        }

        public bool IsProgressBarIndeterminate
        {
            get { return _bar.IsIndeterminate; }
            set { _bar.IsIndeterminate = value; }
        }

        public bool CancalButtonVisibility
        {
            get { return _cancel.Visibility == Visibility.Visible; }
            // False collapses the button so it takes up no space in the stack.
            set { _cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        void _show_text()
        {
            // Example: message "Uploading" with 5 seconds left shows "Uploading (5)".
            _text.Text = _secondsLeft > 0 ? string.Format("{0} ({1})", _message, _secondsLeft) : _message;
        }
    }
}
