using System;
using ZenreVik.UI;
using ZenreVik.UI.Utility.ItemEditor;

namespace ZenreVik
{
    /// <summary>
    /// Which page the main window shows, and the editor (if any) that holds the rest of the window
    /// locked until it is closed.
    /// </summary>
    public sealed class ViewManager
    {
        static readonly ViewManager g_Instance = new ViewManager();

        enumPage _currentPage = enumPage.PAGE_MAIN;
        IModalControl _modalControl;

        ViewManager()
        {
        }

        public static ViewManager Instatnce
        {
            get { return g_Instance; }
        }

        public event EventHandler CurrentPageChanged;

        public event EventHandler IsWaitingModalControlChanged;

        public enumPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (_currentPage == value)
                    return;

                _currentPage = value;
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Setting an editor locks the window; null unlocks it.</summary>
        public IModalControl ModalControl
        {
            get { return _modalControl; }
            set
            {
                bool waiting = IsWaitingModalControl;
                _modalControl = value;

                if (waiting != IsWaitingModalControl)
                    IsWaitingModalControlChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsWaitingModalControl
        {
            get { return _modalControl != null; }
        }

        /// <summary>The program starts on the main page with nothing locked.</summary>
        public void Startup()
        {
            ModalControl = null;
            CurrentPage = enumPage.PAGE_MAIN;
        }

        public void Close()
        {
            ModalControl = null;
        }
    }
}
