/*
 * A dialog that collects a destination folder and a password for export. ShowDialog returns true
 * on OK and false on Cancel. The folder is held in a dependency property, and the window is its
 * own DataContext so markup can bind to it.
 */
namespace ZenreVik.UI.Utility
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class ExportToUsbDialog : Window
    {
        #region DependencyProperties
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath", typeof(string), typeof(ExportToUsbDialog), new UIPropertyMetadata(""));
        #endregion

        #region CTOR
        public ExportToUsbDialog()
        {
            InitializeComponent();
            this.DataContext = this;       // For binding IsEnabled property.
        }
        #endregion

        #region Custom APIs

        #region User Event Handlers
        private void btn_SelectDesitnationPath_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            // Opens the folder browser at the current path. A cancelled browse leaves the path
            // unchanged.
            dlg.SelectedPath = this.SelectedPath;
            if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
            {
                this.SelectedPath = dlg.SelectedPath;
            }
        }
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region CLR Properties
        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        public string Password
        {
            // Read from the password box each time it is asked for; the dialog stores no copy.
            get { return this.pb_Passwd.Password; }
        }
        #endregion

        #endregion
    }
}
