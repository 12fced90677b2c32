/*
 * A dialog that returns a ticker mode. OK and Cancel close it with true or false in DialogResult.
 * TickerMode is a plain get/set property with no change notification.
 */
using System.Windows;
using System.Windows.Controls;
using ADAPTER = ZenreVik.UI.Utility.Adapter;
using ZennoLix.Sign.Model;
using drawing = System.Drawing;
// ---------------------------------------------------------------------------
namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for TickerModeDialog.xaml
    /// </summary>
    public partial class TickerModeDialog : Window
    {
        TickerMode _mode;

        public TickerModeDialog()
        {
            InitializeComponent();
        }

        #region IOkCancelDialogBehavior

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
        #endregion IOkCancelDialogBehavior

        #region Property
        /// <summary>
        /// Nothing in this class assigns _mode, so it changes only through this setter.
        /// </summary>
        public TickerMode TickerMode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        #endregion
    }
}
