/*
 * Lets the user choose a media file for the ticker item bound to the clicked button, and stores
 * the chosen path on that item only when its extension is in the ticker's supported list.
 */
using ZenreVik.UI.Utility.Adapter;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for PlayitemSetting.xaml
    /// </summary>
    public partial class PlayitemSetting : UserControl
    {
        public PlayitemSetting()
        {
            InitializeComponent();
        }

        private void btnTickerFile_Click(object sender, RoutedEventArgs e)
        {
            WrapTickerPlayitem wrapper = (sender as Button).DataContext as WrapTickerPlayitem;
            // Buttons whose DataContext is not a ticker wrapper do nothing.
            if (wrapper == null) return;

            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "Media Files|" + WrapPlayitem.GetOpenFileFilter(ZennoLix.Sign.Model.Playloops.TickerPlayitem.SupportFileExtension);
            bool? ret = fileDialog.ShowDialog(Application.Current.MainWindow);
            if (ret == false) return;

            string filePath = fileDialog.FileName;
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            // For example "C:\x\Clip.MP4" gives ".mp4", then "mp4"; a name without an extension
            // gives "" and is ignored.
            if (ext.StartsWith("."))
            {
                ext = ext.Substring(1).ToLower();

                // The dialog filter only guides selection, so the extension is checked again
                // before the path is assigned.
                if (ZennoLix.Sign.Model.Playloops.TickerPlayitem.SupportFileExtension.Contains(ext))
                {
                    wrapper.FilePath = filePath;
                }
            }
        }
    }
}
