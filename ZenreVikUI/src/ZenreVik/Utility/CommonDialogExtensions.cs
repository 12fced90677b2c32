/*
 * Lets WinForms common dialogs open modally over a WPF window by wrapping that window's native
 * handle as the dialog owner.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ZenreVik.Utility
{
    public static class CommonDialogExtensions
    {
        public static DialogResult ShowDialog(this CommonDialog dialog, Window parent)
        {
            return dialog.ShowDialog(new Wpf32Window(parent));
        }
    }

    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; private set; }

        public Wpf32Window(Window wpfWindow)
        {
            // The handle is read once; if the window has no native window yet, WindowInteropHelper
            // returns IntPtr.Zero.
            Handle = new WindowInteropHelper(wpfWindow).Handle;
        }
    }
}
