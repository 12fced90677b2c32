using System;
using System.Linq;
using System.Windows;
using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Edits the presentation's background-music playloop (TemplateManager.BackgroundMusicID):
    /// add audio files, delete and reorder them. Every change goes to the manager at once.
    /// </summary>
    public partial class BgmSettingDialog : Window, IDisposable
    {
        readonly WrapPlayloop _playloop;

        public BgmSettingDialog()
        {
            _playloop = new WrapPlayloop(ManagerService.TemplateManager.BackgroundMusicID, false);
            DataContext = _playloop;
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = true,
                Filter = "Media Files |" + WrapPlayitem.GetOpenFileFilter(_playloop.SupportFileExtension)
            };
            if (dlg.ShowDialog(this) == true)
                _playloop.AppendFiles(dlg.FileNames);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var selected = _playloop.SelectedItems.ToList();
            if (selected.Count > 0)
                _playloop.RemoveItems(selected);
        }

        public void Dispose()
        {
            _playloop.Dispose();
        }
    }
}
