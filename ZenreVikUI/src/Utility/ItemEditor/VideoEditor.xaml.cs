/*
 * Edits one video or PowerPoint playlist item inside a zone, wrapping a WrapPlayitem supplied by
 * the host. The constructor copies the thumbnail path and fill option from the item and decides
 * whether LED control is offered. User actions such as choosing a file, double-clicking, adding
 * video input, selecting a widget or changing the fill are not handled here: they are reported to
 * the host as EditorEvent with an ItemEditorEvent type. This_Loaded subscribes to the current
 * playlist's LED setting updates and to the item's property changes, and This_Unloaded removes
 * both. The preview image and stretch are computed on each read from the stored path and fill.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Sign.Utility;
using System.IO;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Model;

namespace ZenreVik.UI.Utility.ItemEditor
{
    /// <summary>
    /// VideoEditor.xaml 的互動邏輯
    /// </summary>
    public partial class VideoEditor : System.Windows.Controls.UserControl, IItemEditor, INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region INotifyPropertyChanged 成員

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IItemEditor 成員
        public event EventHandler<ItemEditorEventArgs> EditorEvent;

        /// <summary>
        /// Every user action in this editor reaches the host through this method; when EditorEvent
        /// has no subscribers the action is dropped.
        /// </summary>
        private void _send_event(ItemEditorEvent etype)
        {
            if (EditorEvent != null)
            {
                EditorEvent(this, new ItemEditorEventArgs { EventType = etype });
            }
        }
        /// <summary>
        /// Both special-add handlers ignore the sender and only tell the host which action was
        /// asked for.
        /// </summary>
        private void btnAddSpecial_AddVideoinEvent(object sender)
        {
            _send_event(ItemEditorEvent.AddVideoin);
        }

        private void btnAddSpecial_SelectWidgetEvent(object sender)
        {
            _send_event(ItemEditorEvent.SelectWidget);
        }

        #endregion

        private bool _allowLEDControl = false;
        private ZenreVik.UI.Utility.Adapter.WrapPlayitem _wrapItem;
        private Uri m_filepath;
        private FillOption m_fill;
        private string _zoneID = string.Empty;
        private bool _supportwidget = false;
        private bool _supportvideoin = false;
        private bool _isSupportChangeFillOption = true;
        public VideoEditor(ZenreVik.UI.Utility.Adapter.WrapPlayitem wrapItem, string zoneID)
        {
            // Fields and properties are filled before InitializeComponent, so the bindings created
            // there read values that are already set up.
            this.DataContext = this;

            _wrapItem = wrapItem;
            // Only the local path of the thumbnail is kept; PreviewImage and IsShowPPTIcon both
            // work from it.
            m_filepath = new Uri(_wrapItem.PreviewThumbnail.LocalPath);
            // A local copy of the fill option: the Fill setter changes only this copy and then
            // asks the host to save.
            m_fill = _wrapItem.FillOption;
            this.IsSupportChangeFillOption = _wrapItem.CanEditFillOption;

            this.Background = new SolidColorBrush(_wrapItem.PreviewBackgroundColor);
            _zoneID = zoneID;
            // LED control is offered only when the playlist has LED enabled, its mode is
            // ByContent, and the zone is not "ticker" (case-insensitive). The same rule is
            // repeated in CurrentPlaylist_LEDSettingUpdated, and the two must stay in step.
            this.AllowLEDControl = ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable &
                ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent &
                !_zoneID.Equals("ticker", StringComparison.OrdinalIgnoreCase);

            InitializeComponent();
        }
        #region btnSelectFile_Click
        /// <summary>
        /// File selection is left to the host.
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            _send_event(ItemEditorEvent.SelectFile);
        }
        #endregion
        #region Properties Binding

        /// <summary>
        /// Files whose extension IsShowPPTIcon recognises get the generic file thumbnail; all other
        /// files get a video thumbnail. Both are fetched again on every read.
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                if (this.IsShowPPTIcon)
                {
                    return (CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(m_filepath)));
                }
                return (CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetVideoThumbnail(m_filepath)));
            }
        }
        /// <summary>
        /// Strech maps to Stretch.Fill, which fills the area and ignores the aspect ratio. Fit and
        /// any other value map to Stretch.Uniform, which keeps the aspect ratio.
        /// </summary>
        public Stretch PreviewStrech
        {
            get
            {
                switch (m_fill)
                {
                    case FillOption.Strech:
                        {
                            return Stretch.Fill;
                        }
                    case FillOption.Fit:
                        {
                            return Stretch.Uniform;
                        }
                    default:
                        {
                            return Stretch.Uniform;
                        }
                }
            }
        }
        /// <summary>
        /// The colour lives on the wrapped item, so the setter writes through to it. Changes made
        /// elsewhere come back through _wrapItem_PropertyChanged.
        /// </summary>
        public Brush LEDColor
        {
            get
            {
                return _wrapItem.LEDColor;
            }
            set
            {
                _wrapItem.LEDColor = value;
                OnPropertyChanged("LEDColor");
            }
        }
        /// <summary>
        /// Notifies only on a real change, so repeated LED updates that give the same result raise
        /// nothing.
        /// </summary>
        public bool AllowLEDControl
        {
            get
            {
                return _allowLEDControl;
            }
            set
            {
                if (_allowLEDControl != value)
                {
                    _allowLEDControl = value;
                    OnPropertyChanged("AllowLEDControl");
                }
            }
        }
        /// <summary>
        /// Setting the current value again does nothing. Changing from Fit to Strech refreshes
        /// PreviewStrech and sends exactly one Save event.
        /// </summary>
        public FillOption Fill
        {
            get
            {
                return m_fill;
            }
            set
            {
                if (m_fill != value)
                {
                    m_fill = value;
                    OnPropertyChanged("PreviewStrech");
                    _send_event(ItemEditorEvent.Save);
                }
            }
        }
        public bool IsSupportChangeFillOption
        {
            get
            {
                return _isSupportChangeFillOption;
            }
            set
            {
                _isSupportChangeFillOption = value;
                OnPropertyChanged("IsSupportChangeFillOption");
            }
        }
        /// <summary>
        /// Strips the leading dot before the lookup: "deck.pptx" gives ".pptx" and then "pptx",
        /// which is checked against PowerPointPlayitem.SupportFileExtension. A file without an
        /// extension is looked up as an empty string.
        /// </summary>
        public bool IsShowPPTIcon
        {
            get
            {
                FileInfo file_info = new FileInfo(m_filepath.LocalPath);
                string extension = file_info.Extension;
                if (extension.Length > 0 && extension[0] == '.')
                {
                    extension = extension.Remove(0, 1);
                }
                if (PowerPointPlayitem.SupportFileExtension.Contains(extension))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Only stores the flag and notifies; this editor never sets it itself.
        /// </summary>
        public bool IsSupportWidget
        {
            get
            {
                return _supportwidget;
            }
            set
            {
                _supportwidget = value;
                OnPropertyChanged("IsSupportWidget");
            }
        }
        public bool IsSupportVideoin
        {
            get
            {
                return _supportvideoin;
            }
            set
            {
                _supportvideoin = value;
                OnPropertyChanged("IsSupportVideoin");
            }
        }
        #endregion

        #region Controls
        /// <summary>
        /// Double-clicks are passed to the host without any handling here.
        /// </summary>
        private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _send_event(ItemEditorEvent.DoubleClick);
        }

        private void This_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; //Prevent the event from propagating to the parent element.
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Paired with This_Unloaded, which removes both handlers using equal delegates.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated += new Playlist.LEDSettingUpdateEventHandler(CurrentPlaylist_LEDSettingUpdated);
            _wrapItem.PropertyChanged += new PropertyChangedEventHandler(_wrapItem_PropertyChanged);
        }

        /// <summary>
        /// Forwards only LEDColor, matched case-insensitively, and re-raises it under the item's
        /// own spelling of the name so that the LEDColor binding re-reads the wrapped value.
        /// </summary>
        void _wrapItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName.Equals("LEDColor", StringComparison.OrdinalIgnoreCase))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }
        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated -= new Playlist.LEDSettingUpdateEventHandler(CurrentPlaylist_LEDSettingUpdated);
            _wrapItem.PropertyChanged -= new PropertyChangedEventHandler(_wrapItem_PropertyChanged);
        }

        /// <summary>
        /// Uses the enabled flag and mode carried by the event together with the zone rule from the
        /// constructor. The non-short-circuit &amp; evaluates all three operands, and on bools it
        /// gives the same result as &amp;&amp;.
        /// </summary>
        void CurrentPlaylist_LEDSettingUpdated(object sender, LEDSettingUpdateEventArgs args)
        {
            this.AllowLEDControl = args.IsEnabled & args.CurrentLEDMode == LEDMode.ByContent & !_zoneID.Equals("ticker", StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
