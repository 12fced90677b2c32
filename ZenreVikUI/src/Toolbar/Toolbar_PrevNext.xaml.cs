/*
 * Provides a navigation toolbar that is its own binding source, exposing the shared GoToPrevPage
 * and GoToNextPage commands for XAML bindings. imgPrev_Click runs the previous-page command
 * directly. Information raises a change notification on every assignment, and culture changes need
 * no refresh here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZennoLix.Sign.Manager;

namespace ZenreVik.UI.Toolbar
{
    /// <summary>
    /// Toolbar_PrevNext.xaml 的互動邏輯
    /// </summary>
    public partial class Toolbar_PrevNext : System.Windows.Controls.UserControl, IToolbar,  INotifyPropertyChanged
    {
        public Toolbar_PrevNext()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        /// <summary>
        /// Showed on UI
        /// </summary>
        public ICommand PrevCommand
        {
            get
            {
                return Commands.GoToPrevPage;
            }
        }
        public ICommand NextCommand
        {
            get
            {
                return Commands.GoToNextPage;
            }
        }
        /// <summary>
        /// Runs the same command that PrevCommand exposes and passes this control as the command
        /// parameter.
        /// </summary>
        private void imgPrev_Click(object sender, RoutedEventArgs e)
        {
            ICommand command = Commands.GoToPrevPage;
            command.Execute(this);
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, eventArgs);
            }
        }

        #endregion
        #region IToolbar Members

        /// <summary>
        /// Nothing in this toolbar is built from language text, so there is nothing to refresh.
        /// </summary>
        public void CultureChanged()
        {
        }
        /// <summary>
        /// One cached args instance is reused for every Information notification instead of
        /// allocating a new one on each set.
        /// </summary>
        static readonly PropertyChangedEventArgs _informationEventArgs = new PropertyChangedEventArgs("Information");
        private string _information = String.Empty;
        public string Information
        {
            get
            {
                return _information;
            }
            // Notifies even when the new value equals the old one.
            set
            {
                _information = value;
                OnPropertyChanged(_informationEventArgs);
            }
        }

        #endregion
    }
}
