/*
 * This panel lets the user edit one play loop. It takes a WrapPlayloop from the edit manager's
 * current element and uses it as its DataContext, so the list box can add, delete and configure
 * play items. Loading attaches the handlers for the add buttons, background music, playlist
 * updates and LED settings. Unloading detaches the same handlers and clears the view model.
 * Deletes from buttons and menu items all go through a synthesized Delete key-down on the list
 * box, so one handler confirms and removes. Selection changes store the selected index in the
 * template manager, and UpdateContent reads it back to scroll to that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ZennoLix.Sign.Model;
using ZenreVik.UI.Utility.Adapter;
using ZennoLix.Sign.Model.Playloops;
using System.IO;
using ZennoLix.Sign.UI.Controls;

namespace ZenreVik.UI.Utility.OptionPanel
{
    /// <summary>
    /// OptionPanel_Detail_Playloop.xaml 的互動邏輯
    /// </summary>
    public partial class OptionPanel_Detail_Playloop : UserControl, IOptionPanel_Detail
    {
        public OptionPanel_Detail_Playloop()
        {
            InitializeComponent();
        }

        #region IOptionPanel_Detail Members

        string IOptionPanel_Detail.Title { get { return ManagerService.LangManager.Text("Header.OptionPanelPlayloop.Title"); } }
        void IOptionPanel_Detail.UpdateContent()
        {
            // Assigning through the PlayloopViewModel property moves the PlayloopChangedEvent
            // subscription from the previous loop to this one. If the current element is not a
            // WrapPlayloop, the DataContext ends up null and nothing further is done.
            this.PlayloopViewModel = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            if (this.PlayloopViewModel == null)
                return;

            // update preview index
            int previewIndex = ManagerService.TemplateManager.GetCurrPreviewIndex(this.PlayloopViewModel.PlayloopID);
            // Index 0 or a negative result (for example -1) skips scrolling. A positive index is
            // used directly on Items, so it must be below Items.Count.
            if (previewIndex > 0)
            {
                // 顯示本次編輯的那一頁
                _listbox.ScrollIntoView(this.PlayloopViewModel.Items[previewIndex]);
            }            
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // These subscriptions pair one-to-one with the removals in UserControl_Unloaded.
            // Adding a subscription here without removing it there would keep this control
            // reachable from long-lived managers.
            btnAddSpecial.SelectWidgetEvent += new AddSpecialItemButton.SelectWidgetEventHandler(btnAddWidget_Click);
            btnAddSpecial.AddVideoinEvent += new AddSpecialItemButton.AddVideoinEventHandler(btnAddVideoin_Click);
            
            ManagerService.TemplateManager.BgmEnableChangedEvent += new ZennoLix.Sign.Manager.BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.EditInfoManager.PlaylistUpdated += new EventHandler(EditInfoManager_PlaylistUpdated);
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated += new ZennoLix.Sign.Model.Playlist.LEDSettingUpdateEventHandler(CurrentPlaylist_LEDSettingUpdated);
            // Assigning the same loop again is a no-op in the setter, so loading after
            // UpdateContent does not subscribe to PlayloopChangedEvent twice.
            this.PlayloopViewModel = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
        }

        private void CurrentPlaylist_LEDSettingUpdated(object sender, ZennoLix.Sign.Model.LEDSettingUpdateEventArgs args)
        {
            // The handler dereferences PlayloopViewModel. It is detached in Unloaded before the
            // view model is set to null.
            foreach (WrapPlayitem item in this.PlayloopViewModel.Items)
            {
                item.UpdateLEDStatus();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a freshly created delegate works because delegate equality compares the
            // target object and the method, not the instance.
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated -= new ZennoLix.Sign.Model.Playlist.LEDSettingUpdateEventHandler(CurrentPlaylist_LEDSettingUpdated);

            btnAddSpecial.SelectWidgetEvent -= new AddSpecialItemButton.SelectWidgetEventHandler(btnAddWidget_Click);
            btnAddSpecial.AddVideoinEvent -= new AddSpecialItemButton.AddVideoinEventHandler(btnAddVideoin_Click);

            ManagerService.TemplateManager.BgmEnableChangedEvent -= new ZennoLix.Sign.Manager.BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.EditInfoManager.PlaylistUpdated -= new EventHandler(EditInfoManager_PlaylistUpdated);
            // Clearing through the setter also detaches PlayloopChangedEvent and sets DataContext
            // to null.
            this.PlayloopViewModel = null;
        }

        void TemplateManager_BgmEnableChangedEvent(string strID)
        {
            this.PlayloopViewModel.Reload();
        }
        void EditInfoManager_PlaylistUpdated(object sender, EventArgs e)
        {
            // Reload is queued on this control's Dispatcher at Normal priority. It therefore runs
            // on the UI thread after the raiser's call returns, not inline inside it.
            this.Dispatcher.BeginInvoke((Action)(delegate()
            {
                PlayloopViewModel.Reload();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        void _playloopViewModel_PlayloopChangedEvent(WrapPlayloop.PlayloopChangedEventArgs e)
        {
            // Only the first added item is scrolled into view. Focusing the list box lets a
            // following Delete key press reach _listbox_KeyDown.
            if (e.AddedItems.Count > 0)
            {
                // 顯示剛剛加入的那一項
                _listbox.ScrollIntoView(e.AddedItems[0]);

                // 程式剛剛自動加入一項時, 自動獲取焦點, 以便按下 Delete 鍵時能夠刪除
                _listbox.Focus();
            }
        }



        #endregion IOptionPanel_Detail Members

        /// <summary>
        /// The DataContext itself is the view model; there is no separate field. The getter yields
        /// null whenever the DataContext is anything other than a WrapPlayloop.
        /// </summary>
        private WrapPlayloop PlayloopViewModel
        {
            get { return this.DataContext as WrapPlayloop; }
            set
            {
                // Returning on the same instance prevents attaching PlayloopChangedEvent a second
                // time.
                if (this.DataContext == value)
                    return;

                // free old resource
                if (this.DataContext != null && this.DataContext is WrapPlayloop)
                {
                    // The handler is detached before DataContext is cleared, because the getter
                    // used here reads DataContext.
                    this.PlayloopViewModel.PlayloopChangedEvent -= new WrapPlayloop.PlayloopChangedEventHandler(_playloopViewModel_PlayloopChangedEvent);
                    this.DataContext = null;
                }

                // update resource
                if (value != null)
                {
                    this.DataContext = value;
                    // DataContext is set first so the getter returns the new loop when
                    // subscribing.
                    this.PlayloopViewModel.PlayloopChangedEvent += new WrapPlayloop.PlayloopChangedEventHandler(_playloopViewModel_PlayloopChangedEvent);
                }
            }
        }

        private void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            string fileFilter = string.Empty;
            // Ordinary templates, or no playlist at all, take their extensions from the loop's
            // SupportFileExtension. Special templates are limited to the fixed list that follows.
            if (ManagerService.EditInfoManager.CurrentPlaylist == null ||
                ManagerService.EditInfoManager.CurrentPlaylist.TemplateSpecialType == ZennoLix.Sign.Model.TemplateSpecialType.None)
            {
                fileFilter = "Media Files |" + WrapPlayitem.GetOpenFileFilter(this.PlayloopViewModel.SupportFileExtension);
            }
            else
            {
                fileFilter = "Media Files (MP3, MPEG-1, DivX, JPEG) | " 
                    + "*.mp3" + ";"
                    + "*.mpg" + ";"
                    + "*.mpeg" + ";"
                    + "*.avi" + ";"
                    + "*.divx" + ";"
                    + "*.jpg" + ";"
                    + "*.jpeg" + ";";
            }
            // CheckFileExists is false, so the chosen names are passed to AppendFiles without the
            // dialog confirming that the files exist.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = true,
                CheckFileExists = false,
                Filter = fileFilter
            };
            // ShowDialog returns a nullable bool. Only an explicit true appends the files; Cancel
            // gives false.
            if (dlg.ShowDialog(Application.Current.MainWindow) == true)
            {
                this.PlayloopViewModel.AppendFiles(dlg.FileNames);
            }
        }
        private void btnAddVideoin_Click(object sender)
        {
            // A video-in item has no file, so it is appended directly without a dialog.
            this.PlayloopViewModel.AppendPlayitem(new VideoinPlayitem());
        }
        private void btnAddWidget_Click(object sender)
        {
            // The dialog opens in the "widget" subfolder of the internal content directory and
            // only lists widget extensions.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = true,
                InitialDirectory = System.IO.Path.Combine(ManagerService.Settings.InternalContentDir, "widget"),
                Filter = "Widget Files |" + WrapPlayitem.GetOpenFileFilter(WidgetPlayitem.SupportFileExtension)
            };

            if (dlg.ShowDialog(Application.Current.MainWindow) == true)
            {
                this.PlayloopViewModel.AppendFiles(dlg.FileNames);
            }
        }
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // Each row's settings button inherits that row's WrapPlayitem as its DataContext.
            WrapPlayitem item = ((Button)sender).DataContext as WrapPlayitem;
            if (item == null)
                throw new InvalidOperationException("Invalid DataContext");

            // Clicking on an unselected row replaces the selection with that row alone. Clicking
            // on a row that is already selected keeps the whole multi-selection, so the settings
            // apply to every selected item.
            if (item.IsSelected == false)
            {
                foreach (WrapPlayitem subItem in this.PlayloopViewModel.SelectedItems)
                {
                    subItem.IsSelected = false;
                }
                item.IsSelected = true;
             }

            _set_selected_playitem();
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            WrapPlayitem item = ((Button)sender).DataContext as WrapPlayitem;
            if (item == null)
                throw new InvalidOperationException("Invalid DataContext");

            // Same selection rule as the settings button: an unselected row becomes the only
            // target, while a selected row deletes the whole current selection.
            if (item.IsSelected == false)
            {
                foreach (WrapPlayitem subItem in this.PlayloopViewModel.SelectedItems)
                {
                    subItem.IsSelected = false;
                }
                item.IsSelected = true;
            }

            this._raise_listbox_keydown_delete();
        }
        /** <summary> 執行刪除動作 </summary> */
        private void _raise_listbox_keydown_delete()
        {
            // A KeyDown for Delete with timestamp 0 is raised on the list box. It is routed to
            // _listbox_KeyDown, which performs the confirmation and removal.
            this._listbox.RaiseEvent(new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice,
                                                                           PresentationSource.FromVisual(this._listbox),
                                                                           0, Key.Delete)
                                     {
                                         RoutedEvent = Keyboard.KeyDownEvent
                                     });
        }

        private void _listbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    IEnumerable<WrapPlayitem> selectedItems = this.PlayloopViewModel.SelectedItems;
                    // An empty selection returns without showing the confirmation box.
                    if (selectedItems.Count() <= 0)
                        return;

                    // Items are removed only when the user answers Yes.
                    if (this._confirmDeleteItem(selectedItems.Count()) == false)
                        return;

                    this.PlayloopViewModel.RemoveItems(selectedItems);
                    break;
            }
        }

        private bool _confirmDeleteItem(int count)
        {
            // The selected-item count is passed as the format argument of the localized warning
            // text.
            string msg = string.Format(ManagerService.LangManager.Text("Text.Warning.DeleteItem"), count);
            return MessageBoxResult.Yes == ZennoLix.Panda.Controls.MessageBox.Show(msg, MessageBoxButton.YesNo, MessageBoxImage.None);
        }

        /// <summary>
        /// Holds the last selection seen by _listbox_SelectionChanged. It filters out repeated
        /// events for the same item and tells the first selection apart from later ones. It is not
        /// reset when the selection becomes null.
        /// </summary>
        object m_selectedItem = null;
        /// <summary> 所選項目變更時 </summary>
        private void _listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._listbox.SelectedItem != null)
            {
                if (this.m_selectedItem == this._listbox.SelectedItem) // 同一個 SelectedItem, 不用再變更
                    return;
                // The first selection after creation is not stored. For example, selecting item 3
                // first stores nothing; selecting item 5 next calls
                // SetCurrPreviewIndex(PlayloopID, 5).
                bool hadPreviousSelection = this.m_selectedItem != null;
                this.m_selectedItem = this._listbox.SelectedItem;
                if (hadPreviousSelection) // 第一次啟動設定, 不用回記憶
                {
                    int stepID = this._listbox.Items.IndexOf(this._listbox.SelectedItem);
                    ManagerService.TemplateManager.SetCurrPreviewIndex(PlayloopViewModel.PlayloopID, stepID);
                }
            }
        }

        /// <summary>
        /// Backing delegate for TitleChanged, raised by CultureChanged.
        /// </summary>
        private EventHandler m_titleChanged;

        public event EventHandler TitleChanged
        {
            // This is a lock-free add. CompareExchange installs the combined delegate only if the
            // field still equals the snapshot; otherwise the loop retries with the newer value, so
            // concurrent adds are not lost.
            add
            {
                EventHandler initialHandler = this.m_titleChanged;
                EventHandler comparand;
                do
                {
                    comparand = initialHandler;
                    initialHandler = System.Threading.Interlocked.CompareExchange(ref this.m_titleChanged, (EventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (initialHandler != comparand);
            }
            remove
            {
                EventHandler initialHandler = this.m_titleChanged;
                EventHandler comparand;
                do
                {
                    comparand = initialHandler;
                    // The same retry loop as add, using Delegate.Remove. Removing a handler that
                    // is not present leaves the field unchanged.
                    initialHandler = System.Threading.Interlocked.CompareExchange(ref this.m_titleChanged, (EventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (initialHandler != comparand);
            }
        }
        public void CultureChanged()
        {
            // Copying the field to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = this.m_titleChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void _listBoxItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            _set_selected_playitem();
        }
        private void _set_selected_playitem()
        {
            // Settings are opened for every selected item together, not only for the row that was
            // clicked.
            this.PlayloopViewModel.EditPlayitemSetting(this.PlayloopViewModel.SelectedItems);
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            _raise_listbox_keydown_delete();
        }
        private void MenuItemOption_Click(object sender, RoutedEventArgs e)
        {
            _set_selected_playitem();
        }
        private void MenuItemOpen_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the row item under the context menu.
            WrapPlayitem item = ((Control)sender).DataContext as WrapPlayitem;
            item.OpenByWindowsProgram();
        }
        private void MenuPlayitem_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            if ( menu == null )
            {
                return;
            }

            foreach (MenuItem item in menu.Items)
            {
                string header = item.Header as string;
                // The Open entry is found by comparing its header with the localized text. A
                // header that is not a string never matches.
                if (header == ManagerService.LangManager.Text("Header.Menu.Open"))
                {
                    // The entry starts hidden. It is shown only when at most one item is selected
                    // and that item exists and can be opened; with zero selected, FirstOrDefault
                    // gives null, so the entry stays hidden.
                    item.Visibility = Visibility.Collapsed;

                    var selectedItems = PlayloopViewModel.SelectedItems;
                    if (selectedItems.Count() <= 1)
                    {
                        var selectedItem = selectedItems.FirstOrDefault();
                        if (selectedItem != null && selectedItem.CanOpenedByWindowsProgram)
                        {                            
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
    }
}
