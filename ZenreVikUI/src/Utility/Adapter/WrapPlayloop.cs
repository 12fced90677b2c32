/*
 * Keeps an observable list of WrapPlayitem wrappers for one playloop in step with the template
 * manager, and lets the UI append, replace, remove and reorder items by file, by playitem or by
 * drag and drop. Items are read from ManagerService.TemplateManager on construction and on Reload.
 * After each list change, _update_playloop_to_manager rebuilds a Playloop from the wrappers and
 * writes it back with a reconciled preview index, and PlayloopChangedEvent then reports the added
 * and removed wrappers. The supported item types fetched by _init_support_type drive file
 * filtering, the widget and video-in flags and the type summary text. Before new items go in, an
 * oversized video can raise a warning dialog and items needing settings open the settings dialog;
 * either dialog can cancel the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Drawing;

using GongSolutions.Wpf.DragDrop;
using System.Windows;

using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace ZenreVik.UI.Utility.Adapter
{
    public class WrapPlayloop : INotifyPropertyChanged, IDropTarget, IDisposable
    {
        #region Fields

        /// <summary>
        /// Zone identifier that keys every TemplateManager call; it is set once by the constructor.
        /// </summary>
        public string PlayloopID
        {
            get { return _zoneID; }
            private set { _zoneID = value; }
        }
        private string _zoneID = string.Empty;

        /// <summary>
        /// When true, files added through _append_files end up selected; existing items are
        /// deselected either way.
        /// </summary>
        private bool SelectAppendItem
        {
            get { return _selectAppendItem; }
            set { _selectAppendItem = value; }
        }
        private bool _selectAppendItem = true;

        /// <summary>
        /// Fetched from the template manager on every read; IsAcceptableFile compares entries
        /// against lower-cased extensions with the dot removed.
        /// </summary>
        public IEnumerable<string> SupportFileExtension
        {
            get
            {
                return ManagerService.TemplateManager.GetPlayloopSupportFileExtension(PlayloopID);
            }
        }

        /// <summary>
        /// Joins the display names of the supported types with ", " and skips types whose name is
        /// empty; it returns "None" when no types are supported. For names "A", "" and "B" the
        /// result is "A, B".
        /// </summary>
        public string SupportItemTypes
        {
            get
            {
                if (_supportTypes.Count == 0) return "None";
                string str = string.Empty;
                foreach (Type item in _supportTypes)
                {
                    string itemType = WrapPlayitem.GetTypeName(item);
                    if (itemType == string.Empty) continue;
                    if (str != string.Empty)
                        str += ", ";
                    str += itemType;
                }
                return str;
            }
        }

        /// <summary>
        /// Widgets count as supported only for templates with no special type, even when the zone
        /// lists WidgetPlayitem.
        /// </summary>
        public bool IsSupportWidget
        {
            get { 
                return _supportTypes.Contains(typeof(WidgetPlayitem)) && 
                    _templateSpecialType == TemplateSpecialType.None; }
        }

        /// <summary>
        /// Same rule as IsSupportWidget, applied to VideoinPlayitem.
        /// </summary>
        public bool IsSupportVideoin
        {
            get { 
                return _supportTypes.Contains(typeof(VideoinPlayitem)) &&
                    _templateSpecialType == TemplateSpecialType.None; }
        }

        public ObservableCollection<WrapPlayitem> Items
        {
            get { return _items; }
        }
        private ObservableCollection<WrapPlayitem> _items =
            new ObservableCollection<WrapPlayitem>();

        /// <summary>
        /// Builds a new list on each read, so callers get a snapshot that later selection changes
        /// do not alter.
        /// </summary>
        public IEnumerable<WrapPlayitem> SelectedItems
        {
            get
            {
                List<WrapPlayitem> selected = Items.Where(w => w.IsSelected).ToList();
                return selected;
            }
        }

        /// <summary>
        /// Refreshed by _init_support_type; it is the default restriction for ReplacePlayitem,
        /// AppendFiles and GenerateWrapPlayitem when none is passed.
        /// </summary>
        private List<Type> _supportTypes = new List<Type>();

        /// <summary>
        /// Read from the current presentation at construction only, and left as None when there is
        /// no presentation. It is passed to the manager both in the type lookup and in SetPlayloop.
        /// </summary>
        private TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;
        #endregion

        /// <summary>
        /// The special type is read first because _init_support_type needs it; items load before
        /// the supported types are fetched.
        /// </summary>
        public WrapPlayloop(string zoneId, bool selectAppendItem = true)
        {
            PlayloopID = zoneId;
            SelectAppendItem = selectAppendItem;
            if (ManagerService.EditInfoManager.CurrentPresentation != null)
            {
                _templateSpecialType = ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType;
            }
            _init_items();
            _init_support_type();
        }


        #region Interfaces

        #endregion

        #region Public APIs

        /// <summary>
        /// Discards the current wrappers and rebuilds them and the supported types from the
        /// manager, as the constructor does; the special type is not re-read.
        /// </summary>
        public void Reload()
        {
            _init_items();
            _init_support_type();
        }

        /// <summary>
        /// Raises SupportItemTypes so the type text is rebuilt, then lets each item refresh its own
        /// culture-dependent text.
        /// </summary>
        public void CultureChanged()
        {
            OnPropertyChanged("SupportItemTypes");

            foreach (WrapPlayitem witem in Items)
            {
                witem.CultureChange();
            }
        }

        public bool ReplacePlayitem(int index, string file)
        {
            return ReplacePlayitem(index, file, this._supportTypes);
        }

        /// <summary>
        /// Builds one playitem from the file under restrictTypes and swaps it into the given slot.
        /// Returns false when index is past the end, when the file yields no playitem, or when the
        /// Playitem overload declines.
        /// </summary>
        public bool ReplacePlayitem(int index, string file, IEnumerable<Type> restrictTypes)
        {
            if (index >= this.Items.Count)
                return false;

            List<string> files = new List<string>();
            files.Add(file);

            var items = _create_item_by_files(restrictTypes, files);
            if (items.Count <= 0)
                return false;
            return ReplacePlayitem(index, items[0]);
        }

        /// <summary>
        /// Only VideoPlayitem instances are checked, and anything else passes. With no current
        /// presentation a video is refused, and a video whose resolution cannot be read is
        /// accepted. A video outside the limits is accepted only if the user picks Continue (dialog
        /// result true); closing the dialog or choosing Ignore returns false.
        /// </summary>
        private bool _isVideoAvailable(Playitem item)
        {
            if (item is VideoPlayitem)
            {
                VideoPlayitem videoPlayitem = item as VideoPlayitem;
                if (videoPlayitem != null)
                {
                    if (ManagerService.EditInfoManager.CurrentPresentation == null)
                    {
                        return false;
                    }
                    string tipAffectList = string.Empty;
                    System.Drawing.Size videoResolution;
                    if (CommonAPIs.GetVideoResolution(videoPlayitem.FilePath, out videoResolution))
                    {
                        if (_isVideoResolutionAvailable(videoResolution.Width, videoResolution.Height))
                            return true;

                        // Builds a one-entry list in the same format the multi-file overload uses.
                        tipAffectList = new Uri(videoPlayitem.FilePath).LocalPath + " (" + videoResolution.Width + " * " + videoResolution.Height + ")\r\n";

                        string tipMessage = "The resolution of following video(s) are larger than 1080p and is not recommended for this presentation." +
                            "\r\n\r\n" + tipAffectList +
                            "\r\nChoose 'Continue' to add the video(s) anyway or 'Ignore' to ignore the video(s)";

                        var resultDialog = new WarningDialog(tipMessage, ManagerService.LangManager.Text("Text.Global.Continue"), "Ignore"); ;

                        var result = resultDialog.ShowDialog();
                        if (result == null || result == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Limits apply only to presentations under 2000 by 1100 in landscape or 1100 by 2000 in
        /// portrait; other presentations accept any video. Within those presentations a landscape
        /// or square video may be at most 2500 by 1400, and a portrait one 1400 by 2500. For a
        /// 1920x1080 presentation a 3840x2160 video fails because 3840 &gt; 2500; for a 3840x2160
        /// presentation the same video passes. CurrentPresentation must be non-null.
        /// </summary>
        bool _isVideoResolutionAvailable(int videoWidth, int videoHeight)
        {
            var size = ManagerService.EditInfoManager.CurrentPresentation.Resolution;
            bool isPresentationPortrait = size.Width < size.Height;
            bool isVideoPortrait = videoWidth < videoHeight;

            if ((isPresentationPortrait && size.Width < 1100 && size.Height < 2000) || (!isPresentationPortrait && size.Width < 2000 && size.Height < 1100))
            {
                if (isVideoPortrait)
                {
                    if (videoWidth > 1400 || videoHeight > 2500)
                    {
                        return false;
                    }
                }
                else
                {
                    if (videoWidth > 2500 || videoHeight > 1400)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Filters chosen or dropped paths, converting each to a local path through Uri. Paths with
        /// non-video extensions, and videos whose resolution cannot be read, pass through. Videos
        /// outside the limits are collected and named together in one warning. Continue returns the
        /// input sequence unchanged, oversized videos included; any other result returns only the
        /// passing paths. For a.mp4 (too large) and b.png, Ignore yields just b.png.
        /// </summary>
        private IEnumerable<string> _isVideoAvailable(IEnumerable<string> filePaths)
        {
            List<string> files = new List<string>();
            List<string> affectedFiles = new List<string>();
            string tipAffectedFilesList = string.Empty;
            foreach (var file in filePaths)
            {
                var filepath = new Uri(file).LocalPath;
                // Lower-cased with the dot trimmed so it matches the form used in
                // VideoPlayitem.SupportFileExtension.
                var ext = Path.GetExtension(filepath).TrimStart('.').ToLower();
                if (VideoPlayitem.SupportFileExtension.Contains(ext))
                {
                    System.Drawing.Size videoResolution;
                    if (CommonAPIs.GetVideoResolution(filepath, out videoResolution))
                    {
                        if (_isVideoResolutionAvailable(videoResolution.Width, videoResolution.Height))
                        {
                            files.Add(filepath);
                        }
                        else
                        {
                            tipAffectedFilesList += filepath + " (" + videoResolution.Width + " * " + videoResolution.Height + ")\r\n";
                            affectedFiles.Add(filepath);
                        }
                    }
                    else
                    {
                        files.Add(filepath);
                    }
                }
                else
                {
                    files.Add(filepath);
                }
            }

            if (affectedFiles.Count > 0)
            {
                string tipMessage = "The resolution of following video(s) are larger than 1080p and is not recommended for this presentation." +
                            "\r\n\r\n" + tipAffectedFilesList +
                            "\r\nChoose 'Continue' to add the video(s) anyway or 'Ignore' to ignore the video(s)";

                var resultDialog = new WarningDialog(tipMessage, ManagerService.LangManager.Text("Text.Global.Continue"), "Ignore"); ;

                var result = resultDialog.ShowDialog();
                if (result == true)
                {
                    return filePaths;
                }
                return files;
            }
            else
            {
                return files;
            }

        }

        /// <summary>
        /// The video check may show a dialog before the index is validated, and the settings dialog
        /// runs before the list is touched. Declining either one therefore leaves Items unchanged.
        /// </summary>
        public bool ReplacePlayitem(int index, Playitem item)
        {
            if (!_isVideoAvailable(item))
                return false;

            if (index >= this.Items.Count)
                return false;

            var wpitem = WrapPlayitem.GenerateWrapPlayitem(item, this._zoneID);
            if (wpitem == null)
                return false;

            var list = new List<WrapPlayitem>();
            list.Add(wpitem);
            if (!_confirm_playitem_setting(list))
                return false;


            // The new wrapper takes over the old item's selection and every other item is
            // deselected, so at most the replaced slot stays selected.
            for (int i = 0; i < Items.Count; i++)
            {
                if (i == index)
                    wpitem.IsSelected = Items[index].IsSelected;
                else
                    Items[i].IsSelected = false;
            }
            List<WrapPlayitem> addedItems = new List<WrapPlayitem>();
            List<WrapPlayitem> removedItems = new List<WrapPlayitem>();
            addedItems.Add(wpitem);
            // Captured before removal because Items[index] refers to the new wrapper afterwards.
            removedItems.Add(Items[index]);

            // Removing and then inserting at the same index keeps the position and moves the event
            // handlers from the old wrapper to the new one.
            _remove_playitem(Items[index]);
            _insert_playitem(index, wpitem);
            _update_playloop_to_manager();

            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(removedItems, addedItems));
            }

            return true;
        }

        /// <summary>
        /// True when at least one path has a supported extension; the comparison lower-cases the
        /// extension and drops its leading dot. Null or empty input gives false.
        /// </summary>
        public bool IsAcceptableFile(IEnumerable<string> files)
        {
            if (files == null) return false;

            var extensions = SupportFileExtension;
            return files.Any(item =>
            {
                var extension = Path.GetExtension(item).ToLower();
                if (extension.StartsWith(".")) extension = extension.Substring(1);

                return (extension != null && extensions.Contains(extension));
            });
        }

        /// <summary>
        /// Adds an already built playitem without the video check, the settings dialog or any
        /// selection change. It then syncs the manager and raises the event with no removed items.
        /// Null input is ignored.
        /// </summary>
        public void AppendPlayitem(Playitem item)
        {
            if (item == null)
                return;

            var wpitem = WrapPlayitem.GenerateWrapPlayitem(item, this._zoneID);
            _add_playitem(wpitem);

            List<WrapPlayitem> list = new List<WrapPlayitem>();
            list.Add(wpitem);

            _update_playloop_to_manager();
            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(
                    new List<WrapPlayitem>(), list));
            }
        }

        /// <summary>
        /// Oversized videos are filtered or confirmed first; the remaining paths are checked
        /// against the default supported types.
        /// </summary>
        public bool AppendFiles(IEnumerable<string> files)
        {
            var validFiles = _isVideoAvailable(files);
            return _append_files(this._supportTypes, validFiles);
        }

        public bool AppendFiles(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            var validFiles = _isVideoAvailable(files);
            return _append_files(restrictTypes, validFiles);
        }

        /// <summary>
        /// Removes from the highest index down, so the positions of items still pending do not
        /// shift. An empty sequence returns without syncing or raising the event.
        /// </summary>
        public void RemoveItems(IEnumerable<WrapPlayitem> items)
        {
            if (items.Count() == 0)
                return;

            var sorter = items.OrderByDescending(p => Items.IndexOf(p));
            foreach (var item in sorter)
            {
                _remove_playitem(item);
            }
            _update_playloop_to_manager();
            if (PlayloopChangedEvent != null)
            {
                PlayloopChangedEvent(new PlayloopChangedEventArgs(
                    items.ToList(), new List<WrapPlayitem>()));
            }
        }
        /// <summary>
        /// Returns false only when the dialog result is false; a null result counts as success.
        /// </summary>
        public bool EditPlayitemSetting(IEnumerable<WrapPlayitem> listItemsToSetting)
        {
            return _show_setting_dialog(listItemsToSetting);
        }

        public bool GenerateWrapPlayitem(ref WrapPlayitem witem, string filename)
        {
            return GenerateWrapPlayitem(ref witem, this._supportTypes, filename);
        }

        /// <summary>
        /// Creates a wrapper for one file without adding it to Items. witem is set to null and
        /// false is returned when no playitem can be built under restrictTypes.
        /// </summary>
        public bool GenerateWrapPlayitem(ref WrapPlayitem witem, IEnumerable<Type> restrictTypes, string filename)
        {
            List<string> files = new List<string>();
            files.Add(filename);

            var items = _create_item_by_files(restrictTypes, files);
            witem = (items.Count > 0) ? WrapPlayitem.GenerateWrapPlayitem(items[0], this._zoneID) : null;

            return (witem != null);
        }

        /// <summary>
        /// Returns false, leaving Items unchanged, for no files, no allowed types, nothing that
        /// converts to a wrapper, or a declined settings dialog. Otherwise existing items are
        /// deselected and the new ones appended with the SelectAppendItem selection. The manager is
        /// then updated and the event raised with only added items.
        /// </summary>
        bool _append_files(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            if (files.Count() <= 0 || restrictTypes.Count() <= 0)
                return false;

            var items = _create_item_by_files(restrictTypes, files);
            var addedWPL = new List<WrapPlayitem>();
            foreach (var item in items)
            {
                var wp = WrapPlayitem.GenerateWrapPlayitem(item, _zoneID);
                if (wp != null)
                    addedWPL.Add(wp);
            }

            if (addedWPL.Count > 0)
            {
                if (!_confirm_playitem_setting(addedWPL))
                    return false;

                foreach (var witem in this._items)
                    witem.IsSelected = false;

                foreach (var part in addedWPL)
                {
                    part.IsSelected = this.SelectAppendItem;
                    _add_playitem(part);
                }
                _update_playloop_to_manager();
                if (PlayloopChangedEvent != null)
                {
                    PlayloopChangedEvent(new PlayloopChangedEventArgs(
                        new List<WrapPlayitem>(), addedWPL));
                }
                return true;
            }
            return false;
        }

        IList<Playitem> _create_item_by_files(IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            return WrapPlayitem.GeneratePlayitemByFiles(this.PlayloopID,
                                                        restrictTypes,
                                                        files);
        }

        /// <summary>
        /// Modal, owned by the application's main window. Only an explicit false result counts as
        /// cancel, so null is treated as accepted.
        /// </summary>
        bool _show_setting_dialog(IEnumerable<WrapPlayitem> listItemsToSetting)
        {
            PlayItemsSettingDialog settingDialog = new PlayItemsSettingDialog();
            settingDialog.Items = listItemsToSetting;
            settingDialog.Owner = Application.Current.MainWindow;
            var result = settingDialog.ShowDialog();
            if (result == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the wrappers and detaches their data-change handlers, so edits no longer reach
        /// the manager.
        /// </summary>
        public void Dispose()
        {
            _clear_playitems();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Re-fetches the supported types and notifies every property derived from them, so
        /// bindings refresh after Reload.
        /// </summary>
        void _init_support_type()
        {
            _supportTypes = ManagerService.TemplateManager.GetSupportedPlayloopItemType(PlayloopID,
                                                                                        _templateSpecialType);
            OnPropertyChanged("SupportItemTypes");
            OnPropertyChanged("IsSupportWidget");
            OnPropertyChanged("IsSupportVideoin");
            OnPropertyChanged("SupportFileExtension");
        }

        /// <summary>
        /// Rebuilds wrappers from the manager's stored playloop; an empty ID or a missing playloop
        /// leaves the list empty. Wrappers that cannot be generated are skipped, and the manager's
        /// preview index selects the item at that position.
        /// </summary>
        void _init_items()
        {
            _clear_playitems();

            if (string.IsNullOrEmpty(this.PlayloopID))
                return;

            var playloop = ManagerService.TemplateManager.GetPlayloop(PlayloopID);
            int currentIndex = ManagerService.TemplateManager.GetCurrPreviewIndex(PlayloopID);

            if (playloop == null)
                return;

            foreach (Playitem item in playloop.Items)
            {
                var witem = WrapPlayitem.GenerateWrapPlayitem(item, this._zoneID);
                if (witem != null)
                {
                    _add_playitem(witem);
                }
            }
            if (currentIndex >= 0)
            {
                Items[currentIndex].IsSelected = true;
            }
        }

        /// <summary>
        /// Each wrapper in Items is subscribed, so selection changes refresh SelectedItems and data
        /// edits are pushed to the manager.
        /// </summary>
        void _add_playitem(WrapPlayitem item)
        {
            item.PropertyChanged += WrapPlayitem_PropertyChanged;
            item.ItemDataChanged += WrapPlayitem_ItemDataChanged;
            _items.Add(item);
        }

        /// <summary>
        /// Unsubscribes before removing, so a removed wrapper no longer writes into this playloop.
        /// </summary>
        void _remove_playitem(WrapPlayitem item)
        {
            item.PropertyChanged -= WrapPlayitem_PropertyChanged;
            item.ItemDataChanged -= WrapPlayitem_ItemDataChanged;
            _items.Remove(item);
        }

        void _insert_playitem(int index, WrapPlayitem item)
        {
            item.PropertyChanged += WrapPlayitem_PropertyChanged;
            item.ItemDataChanged += WrapPlayitem_ItemDataChanged;
            _items.Insert(index, item);
        }

        void _clear_playitems()
        {
            foreach (var item in _items)
            {
                item.ItemDataChanged -= WrapPlayitem_ItemDataChanged;
            }
            _items.Clear();
        }


        /// <summary>
        /// Only IsSelected changes matter here; they invalidate the SelectedItems snapshot.
        /// </summary>
        void WrapPlayitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Writes the edited item back at its current position. The index is looked up on every
        /// event because reordering moves wrappers. Wrappers no longer in Items are ignored.
        /// </summary>
        void WrapPlayitem_ItemDataChanged(object sender, ItemDataChangedEventArgs e)
        {
            var sendobj = sender as WrapPlayitem;
            if (sendobj != null)
            {
                var index = Items.IndexOf(sendobj);
                if (index >= 0)
                {
                    ManagerService.TemplateManager.SetPlayloopItem(PlayloopID, index, sendobj.Item, e.ReloadEditor);
                }
            }
        }

        /// <summary>
        /// Items with invalid settings, and every widget item whatever its validity, are collected
        /// for one settings dialog. With none collected it returns true without a dialog; otherwise
        /// the dialog result decides.
        /// </summary>
        bool _confirm_playitem_setting(IEnumerable<WrapPlayitem> listNewItem)
        {
            List<WrapPlayitem> list_item = new List<WrapPlayitem>();
            foreach (var item in listNewItem)
            {
                if (!item.IsSettingValid)
                {
                    list_item.Add(item);
                }
                else if (item is WrapWidgetPlayitem)
                {
                    list_item.Add(item);
                }
            }

            return (list_item.Count <= 0) || _show_setting_dialog(list_item);
        }

        /// <summary>
        /// Replaces the manager's copy of the playloop with the current wrapper order after
        /// reconciling the preview index. An index past the end falls back to 0 and selects the
        /// first item. If the item at the index is not selected, the first selected item's index is
        /// used, or -1 when none is selected. A negative index, or an empty list, is passed on as
        /// it is. Example: index 4 with three items becomes 0.
        /// </summary>
        void _update_playloop_to_manager()
        {
            var playloop = new Playloop();
            foreach (var item in this.Items)
            {
                playloop.Items.Add(item.Item);
            }

            int currentIndex = ManagerService.TemplateManager.GetCurrPreviewIndex(PlayloopID);
            if (Items.Count > 0 && currentIndex >= 0)
            {
                if (currentIndex >= Items.Count)
                {
                    Items[0].IsSelected = true;
                    currentIndex = 0;
                }
                else if (!Items[currentIndex].IsSelected)
                    currentIndex = Items.IndexOf(SelectedItems.FirstOrDefault());
            }

            ManagerService.TemplateManager.SetPlayloop(PlayloopID, playloop, currentIndex, _templateSpecialType);
            // Raised here because the reconciliation may have changed the selection.
            OnPropertyChanged("SelectedItems");
        }

        #endregion


        #region Interfaces

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Copies both lists so handlers see a fixed set. The constructor takes removed items
        /// before added ones.
        /// </summary>
        public class PlayloopChangedEventArgs : EventArgs
        {
            public IList<WrapPlayitem> AddedItems { get; private set; }
            public IList<WrapPlayitem> RemovedItems { get; private set; }

            public PlayloopChangedEventArgs(IList<WrapPlayitem> removedItems, IList<WrapPlayitem> addedItems)
            {
                AddedItems = new List<WrapPlayitem>();
                RemovedItems = new List<WrapPlayitem>();
                foreach (var item in addedItems)
                {
                    AddedItems.Add(item);
                }
                foreach (var item in removedItems)
                {
                    RemovedItems.Add(item);
                }
            }
        }

        public delegate void PlayloopChangedEventHandler(PlayloopChangedEventArgs e);
        /// <summary>
        /// Raised after the manager is updated; a reorder reports both lists empty.
        /// </summary>
        public event PlayloopChangedEventHandler PlayloopChangedEvent;

        #endregion

        #region IDropTarget Members

        /// <summary>
        /// The library's default handler is tried first, which covers reordering within the list.
        /// Only when it rejects the drag are the dropped files checked, and Copy with a file
        /// adorner is shown if any file is acceptable.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var dropHandler = GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler;
            dropHandler.DragOver(dropInfo);

            if (dropInfo.Effects == DragDropEffects.None)
            {
                var dataObject = dropInfo.Data as DataObject;
                if (dataObject != null)
                {
                    List<string> files = dataObject.GetFileDropList().Cast<string>().ToList();
                    dropInfo.Effects = IsAcceptableFile(files)
                        ? DragDropEffects.Copy : DragDropEffects.None;
                    if (dropInfo.Effects == System.Windows.DragDropEffects.Copy)
                    {
                        dropInfo.DropTargetAdorner = DropTargetAdorners.DropFile;
                    }
                }
            }
        }

        /// <summary>
        /// With no DragInfo the data came from outside the library's drag, so dropped file paths
        /// are appended through the video and type checks. Otherwise only drags whose source
        /// control is this target are handled, as a reorder.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo == null)
            {
                var dataObject = dropInfo.Data as DataObject;
                if (dataObject != null)
                {
                    List<string> files =
                        dataObject.GetFileDropList().Cast<string>().ToList();
                    AppendFiles(files);
                }
            }
            else
            {
                if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
                {
                    int insertIndex = dropInfo.InsertIndex;
                    var enumerable = GongSolutions.Wpf.DragDrop.DefaultDropHandler.ExtractData(dropInfo.Data);
                    List<WrapPlayitem> srcList = new List<WrapPlayitem>();
                    foreach (WrapPlayitem item in enumerable)
                    {
                        srcList.Add(item);
                    }
                    // Dropping a single item just before or just after its own slot leaves the
                    // order unchanged, so nothing is done.
                    if (srcList.Count == 1)
                    {
                        var index = Items.IndexOf(srcList[0]);
                        if ((index == insertIndex) || (index == insertIndex - 1))
                            return;
                    }
                    // Items are moved in their current order so they land together, still in that
                    // order. Each is removed first, and when it sat before the target, the target
                    // shifts down by one. Example: moving A in [A,B,C,D] to insert index 3 removes
                    // it, lowers the index to 2 and yields [B,C,A,D].
                    var sorter = srcList.OrderBy(item => Items.IndexOf(item));
                    foreach (var item in sorter)
                    {
                        var srcIndex = Items.IndexOf(item);
                        if (srcIndex != -1)
                        {
                            // Items is changed directly, which keeps the handlers attached because
                            // the same wrapper is reinserted.
                            Items.RemoveAt(srcIndex);
                            if (srcIndex < insertIndex)
                                insertIndex--;
                            Items.Insert(insertIndex++, item);
                        }
                    }
                    _update_playloop_to_manager();
                    if (PlayloopChangedEvent != null)
                    {
                        PlayloopChangedEvent(
                            new PlayloopChangedEventArgs(
                                new List<WrapPlayitem>(), new List<WrapPlayitem>()));
                    }


                }
            }
        }

        #endregion
    }
}
