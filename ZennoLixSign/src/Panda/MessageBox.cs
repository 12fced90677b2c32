/*
 * Routes message boxes through one place so that a WPF box is owned by the application's main
 * window whenever that window is visible. When no caption is passed, the box takes that window's
 * title. The four short Show overloads fill in defaults and hand off to the full one. ShowRetry
 * uses a Windows Forms box and maps its answer onto the local two-way enum.
 */
using System.Windows;
using WinForms = System.Windows.Forms;

namespace ZennoLix.Panda.Controls
{
    /// <summary>The answer of ShowRetry.</summary>
    public enum MessageBoxResult
    {
        None,
        Retry,
        Cancel
    }

    /// <summary>
    /// The program's message box: shown over the main window, with the product's title when no caption is given.
    /// </summary>
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string message)
        {
            return Show(message, null, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static System.Windows.MessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static System.Windows.MessageBoxResult Show(string message, MessageBoxButton button)
        {
            return Show(message, null, button, MessageBoxImage.None);
        }

        public static System.Windows.MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(message, null, button, icon);
        }

        public static System.Windows.MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Window owner = _owner();
            // With no visible main window, the caption falls back to an empty string rather than
            // null.
            caption = caption ?? _title(owner);

            // The owner overload is used only when a visible main window exists; otherwise the box
            // is shown without an owner.
            return owner != null
                ? System.Windows.MessageBox.Show(owner, message, caption, button, icon)
                : System.Windows.MessageBox.Show(message, caption, button, icon);
        }

        /// <summary>Retry / Cancel box, for a step that failed and may be tried again.</summary>
        public static MessageBoxResult ShowRetry(string message, string caption)
        {
            // The Windows Forms box is shown without an owner; the main window is consulted here
            // only for the default caption.
            var result = WinForms.MessageBox.Show(message, caption ?? _title(_owner()),
                WinForms.MessageBoxButtons.RetryCancel, WinForms.MessageBoxIcon.Warning);

            // Every answer other than Retry, including closing the box, comes back as Cancel, so
            // this method never returns None.
            return result == WinForms.DialogResult.Retry ? MessageBoxResult.Retry : MessageBoxResult.Cancel;
        }

        static Window _owner()
        {
            Application app = Application.Current;
            Window main = app != null ? app.MainWindow : null;
            // A main window that is hidden or not yet shown counts as having no owner.
            return main != null && main.IsVisible ? main : null;
        }

        static string _title(Window owner)
        {
            return owner != null ? owner.Title : string.Empty;
        }
    }
}
