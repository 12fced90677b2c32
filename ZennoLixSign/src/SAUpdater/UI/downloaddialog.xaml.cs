/*
 * Drives an update prompt window that is its own binding source and reports the user's choice
 * through UserActionUpdated. Create fills in the localized prompt, version, feature text and
 * title. The Do Update handler then switches the window into a download view whose Percentage
 * other code can update. Settable properties raise PropertyChanged so bound controls refresh.
 * Skip, Cancel and Close each close the window before raising the event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SAUpdater.MUI;

namespace SAUpdater.UI
{
    /// <summary>
    /// DownloadDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void UserActionHandler(object sender, UserActionUpdateEventArgs doUpdate);
        public event UserActionHandler UserActionUpdated;


        public DownloadDialog()
        {
            this.InitializeComponent();
            // Makes this window the binding source, so bindings by property name resolve against
            // TitleText, MainText and the other properties below.
            this.DataContext = this;
        }

        /// <summary>
        /// The object initializer runs after the constructor, so each setter raises PropertyChanged
        /// with DataContext already set. A productName of "App" gives the title "App updater".
        /// </summary>
        public static DownloadDialog Create(string productName, string newVersionText, string newFeatureText)
        {
            return new DownloadDialog()
                        {
                            MainText = MUIHandler.GetMUIWording(Messages.UpdateFoundMessage),
                            Version = newVersionText,
                            Feature = newFeatureText,
                            TitleText = productName + " updater"
                        };
        }

        /// <summary>
        /// These labels have no backing field and no change notification; each read calls
        /// MUIHandler again, so they reflect the UI culture at the time a binding reads them.
        /// </summary>
        public string NewVersionText { get { return MUIHandler.GetMUIWording(Messages.NewVersion); } }
        public string CancelText { get { return MUIHandler.GetMUIWording(Messages.Cancel); } }
        public string DownloadText { get { return MUIHandler.GetMUIWording(Messages.Download); } }


        /// <summary>
        /// Backs TitleText despite its name; Create stores the product name with the " updater"
        /// suffix here.
        /// </summary>
        private string _productName = string.Empty;
        public string TitleText
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                OnPropertyChanged("TitleText");
            }
        }


        private string _mainText = string.Empty;
        public string MainText
        {
            get
            {
                return _mainText;
            }
            set
            {
                _mainText = value;
                OnPropertyChanged("MainText");
            }
        }

        private string _version = string.Empty;
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        private string _feature = string.Empty;
        public string Feature
        {
            get
            {
                return _feature;
            }
            set
            {
                _feature = value;
                OnPropertyChanged("Feature");
            }
        }

        private int _percentage;
        /// <summary>
        /// No range is enforced; any assigned integer is stored and announced as it is.
        /// </summary>
        public int Percentage
        {
            get
            {
                return _percentage;
            }
            set
            {
                _percentage = value;
                OnPropertyChanged("Percentage");
            }
        }

        private bool _showProgressbar;
        public bool ShowDownloadProgress
        {
            get
            {
                return _showProgressbar;
            }
            set
            {
                _showProgressbar = value;
                OnPropertyChanged("ShowDownloadProgress");
            }
        }


        /// <summary>
        /// The name string must match the property name exactly, or a binding to that property does
        /// not refresh.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The window stays open in this view, and DoUpdate is raised only after the switch, so a
        /// handler that starts a download finds the progress view already shown.
        /// </summary>
        private void btnDoUpdate_Click(object sender, RoutedEventArgs e)
        {
            ShowDownloadProgress = true;
            MainText = MUIHandler.GetMUIWording(Messages.UpdateWaitMessage);
            btnDoUpdate.Visibility = System.Windows.Visibility.Hidden;
            btnSkipUpdate.Visibility = System.Windows.Visibility.Hidden;
            
            btnCancelUpdate.Visibility = System.Windows.Visibility.Visible;

            if (this.UserActionUpdated != null)
            {
                this.UserActionUpdated.Invoke(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.DoUpdate));
            }
        }
        private void btnSkipUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Close runs before the event, so SkipUpdate handlers receive a sender whose window is
            // already closed.
            this.Close();

            if (this.UserActionUpdated != null)
            {
                this.UserActionUpdated.Invoke(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.SkipUpdate));
            }
        }

        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (this.UserActionUpdated != null)
            {
                this.UserActionUpdated.Invoke(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.CancelUpdate));
            }
        }

        /// <summary>
        /// Raises the same CancelUpdate as the Cancel button, so listeners cannot tell the two
        /// apart.
        /// </summary>
        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (this.UserActionUpdated != null)
            {
                this.UserActionUpdated.Invoke(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.CancelUpdate));
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held down, which is true inside this handler,
            // and moves the whole window with the mouse.
            DragMove();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void window_Main_StateChanged(object sender, EventArgs e)
        {
            // Undoes a maximize at once. Setting WindowState raises StateChanged again, but the
            // state is then Normal and the handler does nothing.
            if (WindowState.Maximized == WindowState)
            {
                WindowState = WindowState.Normal;
            }
        }
    }
}
