/*
 * Provides the abstract view-model base for playlist items, wrapping a Playitem and the zone it
 * belongs to. Changes are reported in two ways: PropertyChanged for bindings and ItemDataChanged,
 * whose arguments name the changed data and say whether the editor has to reload. Static helpers
 * turn files into Playitems by extension, limited to the allowed item types. They gather every
 * rejected file into one combined warning, and they choose the concrete wrapper subclass for a
 * Playitem. Subclasses override the virtual capability, preview and default-setting members; the
 * base versions give fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System.ComponentModel;
using ZennoLix.Panda.Controls;

namespace ZenreVik.UI.Utility.Adapter
{
    /// <summary>
    /// Tells ItemDataChanged listeners which data changed and whether the editor needs reloading.
    /// </summary>
    public class ItemDataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 被修改的資料名稱
        /// </summary>
        public string DataName;
        /// <summary>
        /// 是否需要重新載入編輯器
        /// </summary>
        public bool ReloadEditor;

        public ItemDataChangedEventArgs(string name, bool reloadEditor)
        {
            DataName = name;
            ReloadEditor = reloadEditor;
        }
    }

    public delegate void ItemDataChangedEventHandler(object sender, ItemDataChangedEventArgs e);

    public abstract class WrapPlayitem : INotifyPropertyChanged
    {
        #region 實作 INotifyPropertyChanged 之必須元件
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public event ItemDataChangedEventHandler ItemDataChanged;

        /// <summary>
        /// Callers that leave out reloadEditor ask for an editor reload.
        /// </summary>
        protected void OnItemDataChanged(string name, bool reloadEditor = true)
        {
            if (ItemDataChanged != null)
                ItemDataChanged(this, new ItemDataChangedEventArgs(name, reloadEditor));
        }

        /// <summary>
        /// Zone identifier given at construction. ShowLEDColorOption uses it to leave the "ticker"
        /// zone out.
        /// </summary>
        protected string _zoneID = string.Empty;

        protected WrapPlayitem(Playitem item, string zoneID)
        {
            _zoneID = zoneID;
            Item = item;
            // Subscribes to the item so that LED colour changes made on the Playitem itself reach
            // this wrapper's listeners.
            Item.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
        }

        ~WrapPlayitem()
        {
            // A new delegate for the same target and method counts as equal, so this removes the
            // handler added in the constructor.
            Item.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LEDColorText is passed on, compared without case. It is reported under the
            // wrapper's own name, LEDColor, without an editor reload.
            if (string.IsNullOrEmpty(e.PropertyName) == false && e.PropertyName.Equals("LEDColorText", StringComparison.OrdinalIgnoreCase)) {
                OnPropertyChanged("LEDColor");
                OnItemDataChanged("LEDColor", false);
            }
        }

        /// <summary>
        /// 取得縮圖
        /// </summary>
        public abstract BitmapImage Thumbnail { get; }

        public abstract WrapPlayitem Clone();

        #region LEDColor

        /// <summary>
        /// The colour is kept on the item as text. The getter parses it with BrushConverter, and
        /// the as-cast gives null when the result is not a SolidColorBrush.
        /// </summary>
        public virtual System.Windows.Media.Brush LEDColor {
            get {
                return new System.Windows.Media.BrushConverter().ConvertFromString(Item.LEDColorText) as SolidColorBrush;
            }
            set {
                // Converts the brush back to text and compares the text, so an equal colour writes
                // nothing and raises nothing.
                var newBrushTextForLEDColor = new System.Windows.Media.BrushConverter().ConvertToString(value);
                if (Item.LEDColorText != newBrushTextForLEDColor) {
                    Item.LEDColorText = newBrushTextForLEDColor;
                    OnPropertyChanged("LEDColor");
                    OnItemDataChanged("LEDColor", false);
                }
            }
        }

        /// <summary>
        /// Makes bindings read ShowLEDColorOption again after the current playlist's LED settings
        /// change.
        /// </summary>
        public virtual void UpdateLEDStatus()
        {
            OnPropertyChanged("ShowLEDColorOption");
        }

        public virtual bool ShowLEDColorOption {
            get {
                // True only when a playlist is open, LED is enabled on it, its LED mode is
                // ByContent, and this item is not in the ticker zone.
                return (ManagerService.EditInfoManager.CurrentPlaylist != null &&
                        ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable &&
                        ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent &&
                        _zoneID.Equals("ticker", StringComparison.OrdinalIgnoreCase) == false);
            }
        }

        #endregion

        #region 檢核屬性設定

        public virtual bool IsSettingValid
        {
            get { return true; }
        }

        #endregion

        // 檔案是否存在
        public bool IsContentExist
        {
            get
            {
                // FilePath is parsed as a URI and its local path is checked on disk. Items that
                // are not file items always count as present.
                if (Item is FilePlayitem)
                {
                    Uri uri = new Uri((Item as FilePlayitem).FilePath);
                    return File.Exists(uri.LocalPath);
                }
                else
                {
                    return true;
                }
            }
        }
        private Playitem m_item;
        public Playitem Item
        {
            get { return m_item; }
            private set { m_item = value; }
        }

        
        public bool IsShown
        {
            get
            {
                // A default image item reads as not shown; every other item reads as shown.
                if(m_item is ImagePlayitem)
                {
                    ImagePlayitem item = m_item as ImagePlayitem;
                    if (item.IsDefault)
                        return false;
                }
                return true;
            }
        }


        #region IsSelected

        private bool _isSelected = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != IsSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion


        /// <summary>
        /// 是否可以用全螢幕播放
        /// </summary>
        public virtual bool CanEditFillOption
        {
            get { return false; }
        }

        /// <summary>
        /// Object Fit 選項
        /// </summary>
        public virtual FillOption FillOption
        {
            get { return FillOption.Strech; }
        }

        /// <summary>
        /// 利用 Windows 程式開啟
        /// </summary>
        public virtual bool CanOpenedByWindowsProgram
        {
            get { return false; }
        }

        /// <summary>
        /// 執行開檔動作
        /// </summary>
        public virtual void OpenByWindowsProgram()
        {
        }

        #region 預覽

        public virtual System.Windows.Media.Color PreviewBackgroundColor
        {
            get { return System.Windows.Media.Colors.Black; }
        }

        public virtual Uri PreviewThumbnail
        {
            get
            {
                if (Item is FilePlayitem)
                {
                    FilePlayitem item = Item as FilePlayitem;
                    // The file path itself serves as the preview URI.
                    return new Uri(item.FilePath);
                }
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Picks the wrapper subclass that matches the runtime Playitem type. Any unlisted type
        /// throws NotImplementedException.
        /// </summary>
        public static WrapPlayitem GenerateWrapPlayitem(Playitem item, string zoneID)
        {
            WrapPlayitem instance = null;

            if (item is ImagePlayitem)
                instance = new WrapImagePlayitem(item as ImagePlayitem, zoneID);
            else if (item is VideoPlayitem)
                instance = new WrapVideoPlayitem(item as VideoPlayitem, zoneID);
            else if (item is VideoinPlayitem)
                instance = new WrapVideoinPlayitem(item as VideoinPlayitem, zoneID);
            else if (item is PowerPointPlayitem)
                instance = new WrapPowerPointPlayitem(item as PowerPointPlayitem, zoneID);
            else if (item is WidgetPlayitem)
                instance = new WrapWidgetPlayitem(item as WidgetPlayitem, zoneID);
            else if (item is TickerPlayitem)
                instance = new WrapTickerPlayitem(item as TickerPlayitem, zoneID);
            else if (item is AudioPlayitem)
                instance = new WrapAudioPlayitem(item as AudioPlayitem, zoneID);
            else
                throw new NotImplementedException();

            return instance;
        }

        /// <summary>
        /// Gives a display name for a Playitem type: localized and lower-cased for image, video,
        /// video-in and ticker, fixed text for the other three. Any other type throws.
        /// </summary>
        public static string GetTypeName(Type type)
        {
            string name = string.Empty;

            if (type == typeof(ImagePlayitem))
                name = ManagerService.LangManager.Text("Header.Image").ToLower();
            else if (type == typeof(VideoPlayitem))
                name = ManagerService.LangManager.Text("Header.Video").ToLower();
            else if (type == typeof(VideoinPlayitem))
                name = ManagerService.LangManager.Text("Header.VideoIn").ToLower();
            else if (type == typeof(PowerPointPlayitem))
                name = "PowerPoint";
            else if (type == typeof(WidgetPlayitem))
                name = "widget";
            else if (type == typeof(TickerPlayitem))
                name = ManagerService.LangManager.Text("Header.TickerText").ToLower();
            else if (type == typeof(AudioPlayitem))
                name = "Audio";
            else
                throw new NotImplementedException();

            return name;
        }


        /// <summary>
        /// Runs the batch version on one file. It returns null when the file was rejected, and a
        /// warning has then already been shown.
        /// </summary>
        public static Playitem GeneratePlayitemByFile(string elementID, IEnumerable<Type> restrictTypes, string filename)
        {
            List<string> list = new List<string>();
            list.Add(filename);
            var items = GeneratePlayitemByFiles(elementID, restrictTypes, list);

            if (items.Count <= 0)
                return null;

            return items[0];
        }
        
        /// <summary>
        /// Each file is tested for name length, then classified by extension in a fixed order, and
        /// only the types in restrictTypes are accepted. Rejected files are grouped by reason into
        /// one message box shown after the loop. Only the accepted Playitems are returned, in input
        /// order.
        /// </summary>
        public static IList<Playitem> GeneratePlayitemByFiles(string elementID, IEnumerable<Type> restrictTypes, IEnumerable<string> files)
        {
            List<string> invalidFiles = new List<string>();
            List<string> disallowedVideoFiles = new List<string>();
            List<string> invalidPPTFiles = new List<string>();
            List<string> invalidWidgetFiles = new List<string>();
            List<string> longFileNameFiles = new List<string>();
            List<Playitem> items = new List<Playitem>();

            foreach (string filename in files)
            {
                // Only the file name part is measured, not the directory.
                if (Path.GetFileName(filename).Length > CommonAPIs.AvailableFileLength)
                {
                    longFileNameFiles.Add(filename);
                    continue;
                }

                // 判斷類型
                string ext = Path.GetExtension(filename).ToLower();
                // For example "Clip.MP4" gives "mp4", the form matched against the supported
                // extension lists.
                if (ext.StartsWith("."))
                    ext = ext.Substring(1);

                // The Uri constructor needs an absolute path; a relative one makes it throw.
                Uri fileUri = new Uri(filename);
                Playitem instance = null;

                // 判斷影像
                if (ImagePlayitem.SupportFileExtension.Contains(ext) && restrictTypes.Contains(typeof(ImagePlayitem)))
                {
                    ImagePlayitem item = new ImagePlayitem();
                    // Image, video and PowerPoint items store the file as an absolute URI. Widget,
                    // ticker and audio items store the local path.
                    item.FilePath = fileUri.AbsoluteUri;
                    instance = item;
                }
                else if (VideoPlayitem.SupportFileExtension.Contains(ext))
                {
                    if (restrictTypes.Contains(typeof(VideoPlayitem)))
                    {
                        VideoPlayitem item = new VideoPlayitem();
                        item.FilePath = fileUri.AbsoluteUri;
                        instance = item;
                    }
                    else
                    {
                        disallowedVideoFiles.Add(filename);
                    }
                }
                else if (PowerPointPlayitem.FileExtension.Contains(ext))
                {
                    if (restrictTypes.Contains(typeof(PowerPointPlayitem)))
                    {
                        PowerPointPlayitem item = new PowerPointPlayitem();
                        item.FilePath = fileUri.AbsoluteUri;
                        instance = item;
                    }
                    else
                    {
                        invalidPPTFiles.Add(filename);
                    }

                }
                else if (WidgetPlayitem.SupportFileExtension.Contains(ext) && restrictTypes.Contains(typeof(WidgetPlayitem)))
                {
                    WidgetPlayitem item = new WidgetPlayitem();
                    item.FilePath = fileUri.LocalPath;
                    // A widget file is accepted only if the item reports itself valid after its
                    // path is set.
                    if (item.IsValid)
                        instance = item;
                    else
                        invalidWidgetFiles.Add(filename);
                }
                else if (TickerPlayitem.SupportFileExtension.Contains(ext) && restrictTypes.Contains(typeof(TickerPlayitem)))
                {
                    TickerPlayitem item = new TickerPlayitem();
                    item.FilePath = fileUri.LocalPath;
                    instance = item;
                }
                else if (AudioPlayitem.SupportFileExtension.Contains(ext) && restrictTypes.Contains(typeof(AudioPlayitem)))
                {
                    AudioPlayitem item = new AudioPlayitem();
                    item.FilePath = fileUri.LocalPath;
                    instance = item;
                }
                else
                {
                    invalidFiles.Add(filename);
                }

                if (instance != null)
                {
                    // The wrapper is built only so that the subclass can apply its defaults for
                    // this element to the new item. Only the Playitem is kept.
                    WrapPlayitem wrapitem = GenerateWrapPlayitem(instance, elementID);
                    wrapitem._modify_default_setting(elementID);
                    items.Add(instance);
                }
            }

            // 給錯誤通知
            List<string> messages = new List<string>();
            // The first text is formatted with the length limit. The file list goes into the
            // FileNotAdd text, which is formatted on its own.
            if (longFileNameFiles.Count > 0)
                messages.Add(string.Format(ManagerService.LangManager.Text("Text.Warning.FileNameTooLong") + System.Environment.NewLine+System.Environment.NewLine, CommonAPIs.AvailableFileLength) + 
                             string.Format(ManagerService.LangManager.Text("Text.Warning.FileNotAdd"), _join_filename(longFileNameFiles)));

            if (disallowedVideoFiles.Count > 0)
                messages.Add(string.Format(ManagerService.LangManager.Text("Text.Warning.VideoMultiRegion") + System.Environment.NewLine + System.Environment.NewLine +
                                           ManagerService.LangManager.Text("Text.Warning.FileNotAdd"), _join_filename(disallowedVideoFiles)));

            if (invalidPPTFiles.Count > 0)
                messages.Add(string.Format(ManagerService.LangManager.Text("Text.Warning.PPTNotInstalled") + System.Environment.NewLine + System.Environment.NewLine +
                                                         ManagerService.LangManager.Text("Text.Warning.FileNotAdd"), _join_filename(invalidPPTFiles)));

            if (invalidWidgetFiles.Count > 0)
                messages.Add(string.Format(ManagerService.LangManager.Text("Text.Warning.InvalideWidget") + System.Environment.NewLine + System.Environment.NewLine+
                                                         ManagerService.LangManager.Text("Text.Warning.FileNotAdd"), _join_filename(invalidWidgetFiles)));

            if (invalidFiles.Count > 0)
                messages.Add(string.Format(ManagerService.LangManager.Text("Text.Warning.InvalidFile") + System.Environment.NewLine + System.Environment.NewLine +
                                                         ManagerService.LangManager.Text("Text.Warning.FileNotAdd"), _join_filename(invalidFiles)));

            // All reasons appear together in one box, separated by blank lines; nothing is shown
            // when every file was accepted.
            if (messages.Count > 0)
                MessageBox.Show(string.Join(Environment.NewLine + Environment.NewLine, messages));

            return items;
        }

        /// <summary>
        /// Builds a file dialog pattern: for example "png" and "jpg" give "*.png;*.jpg", and no
        /// extensions give an empty string.
        /// </summary>
        public static string GetOpenFileFilter(IEnumerable<string> extensions)
        {
            string filter = string.Empty;

            foreach (string extension in extensions)
            {
                if (filter.Length > 0)
                    filter += ";";
                filter += "*." + extension;
            }
            return filter;
        }

        /// <summary>
        /// Lists the file name part of each entry, separated by ", ": for example "C:\a\x.png" and
        /// "C:\b\y.mov" give "x.png, y.mov". Each entry is cast to string.
        /// </summary>
        private static string _join_filename(System.Collections.IEnumerable list)
        {
            string filename = string.Empty;
            foreach (string file in list)
            {
                if (filename != string.Empty)
                    filename += ", ";
                filename += Path.GetFileName(file);
            }
            return filename;
        }

        public virtual void CultureChange()
        {
        }

        /// <summary>
        /// The base copies only the LED colour, through the setter, which raises events only when
        /// the text changes.
        /// </summary>
        public virtual void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            this.LEDColor = itemNewSetting.LEDColor;
        }

        /// <summary>
        /// Hook that GeneratePlayitemByFiles calls on each new item, with the element id as the
        /// zone. The base does nothing.
        /// </summary>
        protected virtual void _modify_default_setting(string elementID) { }
    }
}
