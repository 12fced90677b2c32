/*
 * Provides a WPF window base class the user cannot move. Once the native handle exists, a message
 * hook swallows the system move command, so title-bar drags and the system menu's Move item do
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace ZennoLix.Sign.Utility.DataValidator
{
    public class NonDraggableWindow : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE       = 0xF010;

        public NonDraggableWindow() : base()
        {
            // The hook needs an HWND, which only exists from SourceInitialized onward, so it
            // cannot be added in the constructor.
            SourceInitialized += new EventHandler(Window1_SourceInitialized);
        }

        void Window1_SourceInitialized(object sender, EventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            HwndSource hs = HwndSource.FromHwnd(wih.Handle);
            hs.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The system uses the low four bits of wParam, so they are masked off; a
                    // title-bar drag sends 0xF012, which masks to SC_MOVE.
                    int command = wParam.ToInt32() & 0xfff0;
                    // Marking the message handled keeps WPF and default window processing from
                    // starting the move.
                    if (command == SC_MOVE)
                        handled = true;
                    break;
                default:
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
