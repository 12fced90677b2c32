using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenreVik.Utility
{
    /// <summary>
    /// Opens the common file dialogs shown over a window in a chosen view (large icons…). The window
    /// hands its messages to WndProc: when an owned dialog goes idle for the first time
    /// (WM_ENTERIDLE), the dialog's shell view is sent the view command.
    /// </summary>
    public class FileDialogExtender
    {
        /// <summary>The shell view's own command ids for its view modes.</summary>
        public enum DialogViewTypes
        {
            Large_Icons = 0x7029,
            List = 0x702B,
            Details = 0x702C
        }

        const int WM_ENTERIDLE = 0x0121;
        const int WM_COMMAND = 0x0111;
        const int MSGF_DIALOGBOX = 0;

        IntPtr _lastDialog = IntPtr.Zero;

        public bool Enabled { get; set; }

        public DialogViewTypes DialogViewType { get; set; } = DialogViewTypes.Large_Icons;

        public void WndProc(ref System.Windows.Forms.Message m, ref bool handled)
        {
            if (!Enabled || m.Msg != WM_ENTERIDLE || m.WParam.ToInt32() != MSGF_DIALOGBOX)
                return;

            IntPtr dialog = m.LParam;
            // each dialog is switched once, so the user may change the view afterwards
            if (dialog == _lastDialog)
                return;

            var className = new StringBuilder(64);
            GetClassName(dialog, className, className.Capacity);
            if (className.ToString() != "#32770")
                return;

            IntPtr view = FindWindowEx(dialog, IntPtr.Zero, "SHELLDLL_DefView", null);
            if (view == IntPtr.Zero)
                return;

            SendMessage(view, WM_COMMAND, (IntPtr)(int)DialogViewType, IntPtr.Zero);
            _lastDialog = dialog;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
