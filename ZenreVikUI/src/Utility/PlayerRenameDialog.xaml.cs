/*
 * Rename window whose OK and Cancel handlers only set DialogResult to true or false and close; it
 * stores no name of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for PlayerRenameDialog.xaml
    /// </summary>
    public partial class PlayerRenameDialog : Window
    {
        public PlayerRenameDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// WPF throws if DialogResult is set on a window not opened with ShowDialog.
        /// </summary>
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
    }
}
