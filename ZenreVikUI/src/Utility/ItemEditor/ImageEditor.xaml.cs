/*
 * Implements a WPF editing panel for one image playitem, whose picture is drawn on rectImage by a
 * crop, stretch or fit brush. In crop mode, dragging pans the picture and the wheel or zoom
 * buttons scale it. Both keep two values in step: WholeImage, the full image's rectangle in
 * control pixels, and ImageViewbox, the crop brush's relative Viewbox. Any fill or viewbox change
 * sets ImageChanged, which makes CancelEnble false and raises CancelEnableChanged; save, cancel
 * and file, widget or video-in requests go out through EditorEvent. Bitmaps are decoded at widths
 * derived from the rendered size, and the inactivity monitor's Elapsed re-decodes the crop brush
 * on the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using UserInactivityMonitoring;
using System.Windows.Threading;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using Microsoft.Win32;
using ZennoLix.Sign.UI.Controls;

namespace ZenreVik.UI.Utility.ItemEditor {
    /// <summary>
    /// ImageEditor.xaml 的互動邏輯
    /// </summary>
    public partial class ImageEditor : UserControl, INotifyPropertyChanged, IModalControl, IItemEditor {
        /// <summary>
        /// Assigned to the inactivity monitor's Interval in _Loaded; each viewbox change resets and
        /// enables the monitor, and its Elapsed handler re-decodes the crop brush.
        /// </summary>
        private const double INTERVAL_CHECK_TO_UPDATE_CROP_IMAGE_BRUSH = 1 * 1000;

        /// <summary>
        /// Passed as p to _getNewImageDimension, which scales by 1 + p: zoom in gives 0.95, so
        /// WholeImage grows by division (1000 px becomes about 1052.6) and the viewbox shrinks by
        /// multiplication (1.0 becomes 0.95); zoom out gives 1.05 and the reverse.
        /// </summary>
        private const double ZOOM_IN_TIMES = -0.05;
        private const double ZOOM_OUT_TIMES = 0.05;
        #region Member Variables
        /// <summary>
        /// The crop brush's Viewbox is the stored crop state: ImageViewbox reads and writes it, and
        /// the drag and zoom code treats it as fractions of the image, within 0 to 1 while the
        /// image covers the control.
        /// </summary>
        private ImageBrush  _cropImageBrush    = new ImageBrush { Stretch = Stretch.Uniform };
        private ImageBrush  _stretchImageBrush = new ImageBrush { Stretch = Stretch.Fill    };
        private ImageBrush  _fitImageBrush     = new ImageBrush { Stretch = Stretch.Uniform };

        /// <summary>
        /// Whole image in this control's coordinates; it reaches past the control's edges, with a
        /// negative Left, when zoomed in.
        /// </summary>
        private Rect        _rectWholeImage    = Rect.Empty;

        private Uri         _urifile;
        /// <summary>
        /// Native pixel size read in the UriFile setter; stays 0 x 0 if the read fails, and the
        /// decode helpers then skip their resolution cap.
        /// </summary>
        private System.Drawing.Size _resolution;
        /// <summary>
        /// Width in pixels each brush was last decoded at; starts at 0 and only grows, see
        /// _update_image_brush.
        /// </summary>
        private int         _cropDecode;
        private int         _stretchDecode;
        private int         _fitDecode;

        /// <summary>
        /// Last pointer position during a drag; (0,0) stands for none yet, so the first move after
        /// a press only records a point. _MouseLeftButtonUp resets it to (0,0).
        /// </summary>
        private Point       _ptPrevMousePosition = new Point();

        /// <summary>
        /// Dispatcher work queued by the last Elapsed; aborted if still pending when the next
        /// Elapsed arrives, so only one re-decode waits.
        /// </summary>
        private DispatcherOperation     _inactivity_operation;
        private IInactivityMonitor      _inactivityMonitor = MonitorCreator.CreateInstance(MonitorType.InputHook);

        /// <summary>
        /// Raw constructor flags; the EnableSmallerThanControl and EnableBiggerThanControl
        /// properties also read false for a default image.
        /// </summary>
        private bool        _enableSmallerThanControl, _enableBiggerThanControl;
        private bool        _support_change_fill_option = true;
        private bool        _isDefaultImage;
        private bool        _allowLEDControl;

        private bool        _supportwidget;
        private bool        _supportvideoin;

        private bool        _image_modified;

        private Drag_Mode                   _enumDragging;
        private enum Drag_Mode { NONE, IMAGE_BODY };
        private enum Zoom_In_Out_Mode { ZoomIn, ZoomOut };
        /// <summary>
        /// Starts as Crop, so the constructor's Fill assignment runs the setter's side effects only
        /// when the item uses another option.
        /// </summary>
        FillOption                          _filloption = ZennoLix.Sign.Model.Playloops.FillOption.Crop;

        private ZennoLix.Sign.Model.Playloops.ImagePlayitem _imageItem;
        private string _zoneID = string.Empty;


        #endregion

#region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            if(null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
#endregion
#region Public Interface
        public event EventHandler CancelEnableChanged;
        /// <summary>
        /// True only while no drag is active and nothing has changed; CancelEnableChanged comes
        /// from the ImageChanged setter, not from drag-mode changes.
        /// </summary>
        public bool CancelEnble {
            get { return DragMode == Drag_Mode.NONE && (false == ImageChanged); }
        }

        public void Hint() {
            // FindResource throws if the key cannot be found; Begin needs the resource to be a
            // Storyboard.
            Storyboard storyBoard = FindResource("highlightButtonAnimation") as Storyboard;
            storyBoard.Begin();
        }
        public void ResetUICapture() {
            // Captures the mouse for this control and its subtree, as ImageViewbox and
            // _MouseLeftButtonDown do, so input keeps reaching the editor while the pointer is
            // outside it.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        public event EventHandler<ItemEditorEventArgs> EditorEvent;

        /// <summary>
        /// Only notifies; the host decides what each event type does.
        /// </summary>
        void _send_event(ItemEditorEvent etype) {
            if(EditorEvent != null)
                EditorEvent(this, new ItemEditorEventArgs() {
                    EventType = etype
                });
        }

#endregion
        /// <summary>
        /// The setters used here have side effects: Fill and ImageViewbox set ImageChanged to true,
        /// and ImageViewbox also enables the monitor and captures the mouse. Fill cannot yet swap
        /// brushes, since rectImage is null until InitializeComponent; _Loaded applies the brush.
        /// </summary>
        public ImageEditor(ZennoLix.Sign.Model.Playloops.ImagePlayitem imageItem, Rect rectWholeImage, Rect rectViewbox, bool enableBiggerThanControl, bool enableSmallerThanControl, string zoneID) {
            _imageItem      = imageItem;
            UriFile         = new Uri(_imageItem.FilePath);
            Fill            = _imageItem.FillOption;
            IsDefaultImage  = _imageItem.IsDefault;

            // The zoom code treats Width and Height as the control bounds when comparing
            // WholeImage edges.
            Width       = rectWholeImage.Width;
            WholeImage  = rectWholeImage;
            ImageViewbox= rectViewbox;

            EnableBiggerThanControl     = enableBiggerThanControl;
            EnableSmallerThanControl    = enableSmallerThanControl;
            // Must follow the Fill and ImageViewbox assignments, whose setters set it to true.
            ImageChanged                = false;
            _zoneID = zoneID;

            // LED tinting is allowed only for LED-enabled playlists in ByContent mode, and never in
            // the "logo" zone.
            AllowLEDControl = ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable &&
                              ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == ZennoLix.Sign.Model.LEDMode.ByContent &&
                              !_zoneID.Equals("logo", StringComparison.OrdinalIgnoreCase);

            InitializeComponent();

        }

        /// <summary>
        /// Same rule as in the constructor, but using the enable flag and mode carried by the
        /// playlist's update event.
        /// </summary>
        private void CurrentPlaylist_LEDSettingUpdated(object sender, ZennoLix.Sign.Model.LEDSettingUpdateEventArgs args) {
            AllowLEDControl = args.IsEnabled &&
                              args.CurrentLEDMode == ZennoLix.Sign.Model.LEDMode.ByContent &&
                              !_zoneID.Equals("logo", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Handlers attached here are detached in _Unloaded. The brush is applied now because
        /// rectImage was null when the constructor set Fill, and the three notifications refresh
        /// bindings for state set before loading.
        /// </summary>
        void _Loaded(object sender, RoutedEventArgs e) {
            // link property
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated += CurrentPlaylist_LEDSettingUpdated;
            _imageItem.PropertyChanged += _imageItem_PropertyChanged;

            _inactivityMonitor.Interval = INTERVAL_CHECK_TO_UPDATE_CROP_IMAGE_BRUSH;
            _inactivityMonitor.Elapsed += _inactivityMonitor_Elapsed;

            _switch_image_brush();
            OnPropertyChanged("ImageChanged");
            OnPropertyChanged("IsEnableZoonIn");
            OnPropertyChanged("IsEnableZoonOut");
        }
        /// <summary>
        /// LEDColor is computed from the item's LEDColorText on each read, so a change of that text
        /// is passed on as a LEDColor change.
        /// </summary>
        void _imageItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName.Equals("LEDColorText", StringComparison.OrdinalIgnoreCase)) {
                OnPropertyChanged("LEDColor");
            }
        }
        /// <summary>
        /// Reverses _Loaded, disposes the monitor and drops all three brushes; afterwards
        /// ImageViewbox reads Rect.Empty and ignores writes. GC.WaitForPendingFinalizers blocks
        /// until queued finalizers have run.
        /// </summary>
        void _Unloaded(object sender, RoutedEventArgs e) {
            // unlink property
            ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated -= CurrentPlaylist_LEDSettingUpdated;
            _imageItem.PropertyChanged -= _imageItem_PropertyChanged;

            _inactivityMonitor.Enabled = false; _inactivityMonitor.Elapsed -= _inactivityMonitor_Elapsed; _inactivityMonitor.Dispose(); _inactivityMonitor = null;

            rectImage.Fill = null;
            _cropImageBrush = null;
            _stretchImageBrush = null;
            _fitImageBrush = null;
            GC.WaitForPendingFinalizers();
        }

        public Rect WholeImage {
            get { return _rectWholeImage; }
            private set { _rectWholeImage = value; }
        }

        /// <summary>
        /// This flag and IsSupportVideoin raise a notification on every set, even for an unchanged
        /// value; this code does not read them itself.
        /// </summary>
        public bool IsSupportWidget {
            get { return _supportwidget; }
            set {
                _supportwidget   = value;
                OnPropertyChanged("IsSupportWidget");
            }
        }
        public bool IsSupportVideoin {
            get { return _supportvideoin; }
            set {
                _supportvideoin = value;
                OnPropertyChanged("IsSupportVideoin");
            }
        }

        public bool IsSupportChangeFillOption {
            // Reads false for a default image whatever was set.
            get { return _support_change_fill_option && (!IsDefaultImage); }
            set {
                _support_change_fill_option = value;
                OnPropertyChanged("IsSupportChangeFillOption");
            }
        }

        /// <summary>
        /// Acts only on a real change, then raises its own notification and CancelEnableChanged,
        /// because CancelEnble depends on it. Only the Fill and ImageViewbox setters set it true,
        /// and only the constructor sets it false, so once set it stays set.
        /// </summary>
        public bool ImageChanged {
            get { return _image_modified; }
            private set {
                if(_image_modified != value) {
                    _image_modified = value;
                    OnPropertyChanged("ImageChanged");
                    if(CancelEnableChanged != null)
                        CancelEnableChanged(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Dry-runs one zoom step about CentralPoint through _getNewImageDimension; true when that
        /// step would be accepted. The ImageViewbox setter and _Loaded raise the notifications for
        /// both.
        /// </summary>
        public bool IsEnableZoonIn { get { return _is_enable_zoon_in_out(Zoom_In_Out_Mode.ZoomIn); } }
        public bool IsEnableZoonOut { get { return _is_enable_zoon_in_out(Zoom_In_Out_Mode.ZoomOut); } }

        /// <summary>
        /// A new value marks the image changed and puts the matching brush on rectImage.
        /// </summary>
        public FillOption Fill {
            get { return _filloption; }
            set {
                if(_filloption != value) {
                    _filloption = value;
                    ImageChanged = true;
                    _switch_image_brush();
                }
            }
        }

        /// <summary>
        /// Smaller lets WholeImage shrink below the control and pan inside it; Bigger lets it
        /// exceed the control. With both false, as for a default image, drag offsets never apply
        /// and zoom steps pass only at the control's own size.
        /// </summary>
        bool EnableSmallerThanControl { get { return _enableSmallerThanControl && !IsDefaultImage; } 
                                        set { _enableSmallerThanControl = value; } }
        bool EnableBiggerThanControl { get { return _enableBiggerThanControl && !IsDefaultImage; }
                                        set { _enableBiggerThanControl = value; } }
        public bool IsDefaultImage { get { return _isDefaultImage; }
        set {
            if (_isDefaultImage != value) {
                _isDefaultImage = value;
                OnPropertyChanged("IsDefaultImage");
            }
        }
    }
        public Brush LEDColor {
            get {
                // Parses LEDColorText on every read; the as cast yields null for a brush that is
                // not a SolidColorBrush.
                return new BrushConverter().ConvertFromString(_imageItem.LEDColorText) as SolidColorBrush;
            }
            set {
                // Writes back only a different text; if the item then raises PropertyChanged for
                // LEDColorText, _imageItem_PropertyChanged turns it into a LEDColor notification.
                string text = new BrushConverter().ConvertToString(value);
                if (_imageItem.LEDColorText != text) {
                    _imageItem.LEDColorText = text;
                }
            }
        }
        public bool AllowLEDControl {
            get { return _allowLEDControl; }
            set {
                if(_allowLEDControl != value) {
                    _allowLEDControl = value;
                    OnPropertyChanged("AllowLEDControl");
                }
            }
        }


        Drag_Mode DragMode {
            get { return _enumDragging; }
            set {
                if(_enumDragging != value) {
                    _enumDragging = value;
                    OnPropertyChanged("DragMode");
                }
            }
        }
        void _MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Starts a drag only in Crop mode, with no drag running and the press inside
            // WholeImage. Capture keeps moves and the release arriving when the pointer leaves the
            // control.
            if(DragMode == Drag_Mode.NONE && Fill == FillOption.Crop) {
                if(WholeImage.Contains(e.GetPosition(this))) {
                    Mouse.Capture(this, CaptureMode.SubTree);
                    DragMode = Drag_Mode.IMAGE_BODY;
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Pans by turning pointer movement in pixels into viewbox fractions, dividing by
        /// WholeImage.Width. Example: whole width 2000, viewbox Left 0.25 and Width 0.5, pointer
        /// 100 px right: newLeft = 0.25 - 100/2000 = 0.20, and WholeImage moves (0.25 - 0.20) *
        /// 2000 = 100 px right, so the picture follows the pointer.
        /// </summary>
        void _MouseMove(object sender, MouseEventArgs e) {
            if(DragMode != Drag_Mode.IMAGE_BODY) return;

            Point ptMousePosition = e.GetPosition(this);
            if(ptMousePosition != _ptPrevMousePosition) {
                // Skips the first move after a press, when no previous point is stored.
                if(0 != _ptPrevMousePosition.X || 0 != _ptPrevMousePosition.Y) {
                    double xdiff = ptMousePosition.X - _ptPrevMousePosition.X; 
                    double ydiff = ptMousePosition.Y - _ptPrevMousePosition.Y;

                    double newLeft = ImageViewbox.Left - xdiff / WholeImage.Width;
                    double newTop = ImageViewbox.Top  - ydiff / WholeImage.Height;

                    // When the image must cover the control, the viewbox stays inside the image:
                    // Left within 0 to 1 - Width, e.g. 0 to 0.5 for Width 0.5.
                    if(!EnableSmallerThanControl) {
                        newLeft = Math.Min(1 - ImageViewbox.Width, Math.Max(0.0, newLeft));
                        newTop  = Math.Min(1 - ImageViewbox.Height, Math.Max(0.0, newTop));
                    }

                    if(newLeft != ImageViewbox.Left || newTop != ImageViewbox.Top) {
                        Point ptViewbox = ImageViewbox.TopLeft;
                        Rect rectWholeImage = new Rect(WholeImage.TopLeft, WholeImage.Size);

                        // An axis moves when the image may exceed the control, or when the viewbox
                        // is wider than the image (Width above 1) and the new Left lies between 1
                        // - Width and 0, which keeps a smaller image wholly inside the control.
                        if(EnableBiggerThanControl || 
                            ((newLeft < 0) && (newLeft > (-1 * (ImageViewbox.Width - 1))))) {
                            rectWholeImage.Offset((ImageViewbox.Left - newLeft) * WholeImage.Width, 0);
                            ptViewbox.X = newLeft;
                        }
                        if(EnableBiggerThanControl || 
                            ((newTop < 0) && (newTop > (-1 * (ImageViewbox.Height - 1))))) {
                            rectWholeImage.Offset(0, (ImageViewbox.Top - newTop) * WholeImage.Height);
                            ptViewbox.Y = newTop;
                        }
                        
                        // Written together, so WholeImage and the brush Viewbox describe the same
                        // placement; the ImageViewbox setter then marks the change.
                        this.WholeImage = rectWholeImage;
                        this.ImageViewbox = new Rect(ptViewbox, ImageViewbox.Size);

                    }
                }
            }

            // Stored even when clamped or unchanged, so the next difference is measured from here.
            _ptPrevMousePosition = ptMousePosition;
            e.Handled = true;
        }
        /// <summary>
        /// Ends the drag and clears the stored point. Capture is released only when nothing has
        /// changed; otherwise it stays, and btnSave_Click and btnCancel_Click release it.
        /// </summary>
        void _MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            DragMode = Drag_Mode.NONE;
            _ptPrevMousePosition.X = 0;
            _ptPrevMousePosition.Y = 0;
            if(!ImageChanged)
                Mouse.Capture(null);
            e.Handled = true;
        }

        void btnSave_Click(object sender, RoutedEventArgs e) {
            Mouse.Capture(null);
            _send_event(ItemEditorEvent.Save);
        }

        void btnCancel_Click(object sender, RoutedEventArgs e) {
            Mouse.Capture(null);
            _send_event(ItemEditorEvent.Cancel);
        }

        void _MouseWheel(object sender, MouseWheelEventArgs e) {
            // Positive Delta zooms in and negative zooms out, anchored at the pointer; ignored
            // during a drag.
            if(DragMode == Drag_Mode.NONE && e.Delta != 0) {
                _setViewboxDimension(e.GetPosition(this), e.Delta > 0 ? ZOOM_IN_TIMES : ZOOM_OUT_TIMES);
            }
        }

        void btnZoomIn_Click(object sender, RoutedEventArgs e) {
            // The zoom buttons anchor the step at CentralPoint.
            _setViewboxDimension(CentralPoint, ZOOM_IN_TIMES);
        }

        void btnZoomOut_Click(object sender, RoutedEventArgs e) {
            _setViewboxDimension(CentralPoint, ZOOM_OUT_TIMES);
        }

        Point CentralPoint {
            get {
                // Half the visible image span in pixels, image width times viewbox width. Example:
                // a 2000 px image with viewbox Width 0.5 gives X = 500, the middle of a 1000 px
                // control covered by the image.
                return new Point(WholeImage.Width * ImageViewbox.Width / 2, WholeImage.Height * ImageViewbox.Height / 2);
            }
        }

        private void btnSelectImage_Click(object sender, RoutedEventArgs e) {
            _send_event(ItemEditorEvent.SelectFile);
        }
        void _setViewboxDimension(Point ptCentral, double p) {
            Rect newWholeImage, newViewbox;
            // Applies the new pair only when the step is accepted; otherwise nothing changes.
            if(_getNewImageDimension(ptCentral, p, out newWholeImage, out newViewbox)) {
                WholeImage = newWholeImage;
                ImageViewbox = newViewbox;
            }
        }

        /// <summary>
        /// Scales WholeImage about ptCentral by 1 / (1 + p), keeping that point fixed. Returns
        /// false, with the outputs left at the current values, when either rectangle is empty or
        /// the result breaks the size rules; otherwise it shifts the image back to the control
        /// edges and derives the matching viewbox.
        /// </summary>
        bool _getNewImageDimension(Point ptCentral, double p, out Rect out_rectWholeImage, out Rect out_rectViewbox) {
            out_rectWholeImage = WholeImage;
            out_rectViewbox = ImageViewbox;

            if(WholeImage == Rect.Empty || ImageViewbox == Rect.Empty) return false;

            Rect rectOldViewbox = ImageViewbox;

            double zoonProportion = 1 + p;

            // Zoom out only: an image edge flush with a control edge becomes the anchor on that
            // axis, so shrinking keeps that edge in place.
            if(p > 0) {
                if(0 == WholeImage.Left) ptCentral.X = 0;
                if(WholeImage.Right == Width) ptCentral.X = Width;
                if(0 == WholeImage.Top) ptCentral.Y = 0;
                if(WholeImage.Bottom == Height) ptCentral.Y = Height;

                // Each margin is the distance from anchor to image edge over the distance from
                // anchor to control edge; above 1 means that image edge lies outside the control.
                double leftMargin   = (ptCentral.X != 0)   ? ((ptCentral.X - WholeImage.Left)  / ptCentral.X) : 0;
                double rightMargin  = (Width != ptCentral.X) ? ((WholeImage.Right - ptCentral.X) / (Width - ptCentral.X)) : 0;
                double topMargin    = (ptCentral.Y != 0)   ? ((ptCentral.Y - WholeImage.Top)  / ptCentral.Y) : 0;
                double bottomMargin = (Height != ptCentral.Y)? ((WholeImage.Bottom - ptCentral.Y) / (Height - ptCentral.Y)) : 0;

                // to prevent image detached from control 
                if(WholeImage.Left != 0 && leftMargin > 1)
                    zoonProportion = Math.Min(zoonProportion, leftMargin);
                // A cap lands its edge exactly on the control edge: with Width 1000, anchor X 500
                // and Left -10, leftMargin is 510 / 500 = 1.02, the scale drops from 1.05 to 1.02,
                // and the new Left is (-10 - 500) / 1.02 + 500 = 0.
                if(WholeImage.Right != Width && rightMargin > 1)
                    zoonProportion = Math.Min(zoonProportion, rightMargin);
                if(WholeImage.Top != 0 && topMargin > 1)
                    zoonProportion = Math.Min(zoonProportion, topMargin);
                if(WholeImage.Bottom != Height && bottomMargin > 1)
                    zoonProportion = Math.Min(zoonProportion, bottomMargin);
            }
            // Keeps ptCentral fixed. Example: control and image 1000 px wide, Left 0, anchor 500,
            // zoom in at 0.95: new Left (0 - 500) / 0.95 + 500 = -26.3 and new width 1052.6.
            out_rectWholeImage = new Rect((WholeImage.Left - ptCentral.X) / zoonProportion + ptCentral.X,
                                       (WholeImage.Top - ptCentral.Y) / zoonProportion + ptCentral.Y,
                                       WholeImage.Width / zoonProportion, WholeImage.Height / zoonProportion);

            // An image that must cover the control may not become narrower or shorter than it, and
            // one that may not exceed it may not grow wider or taller.
            if(!EnableSmallerThanControl && (out_rectWholeImage.Width < Width ||
                                             out_rectWholeImage.Height < Height)) {
                return false;

            }

            if(!EnableBiggerThanControl && (out_rectWholeImage.Width > Width ||
                                            out_rectWholeImage.Height > Height)) {
                return false;
            }

            // Scaling about an off-centre point can move an edge inside the control; these offsets
            // push the edges back out so the image covers it.
            if(!EnableSmallerThanControl) {
                if(out_rectWholeImage.Left > 0.0)
                    out_rectWholeImage.Offset(-out_rectWholeImage.Left, 0);
                if(out_rectWholeImage.Right < Width)
                    out_rectWholeImage.Offset(Width - out_rectWholeImage.Right, 0);
                if(out_rectWholeImage.Top > 0.0)
                    out_rectWholeImage.Offset(0, -out_rectWholeImage.Top);
                if(out_rectWholeImage.Bottom < Height)
                    out_rectWholeImage.Offset(0, Height - out_rectWholeImage.Bottom);
            }
            // These offsets pull edges back inside when the image may not exceed the control.
            if(!EnableBiggerThanControl) {
                if(out_rectWholeImage.Left < 0.0)
                    out_rectWholeImage.Offset(-out_rectWholeImage.Left, 0);
                if(out_rectWholeImage.Right > Width)
                    out_rectWholeImage.Offset(Width - out_rectWholeImage.Right, 0);
                if(out_rectWholeImage.Top < 0.0)
                    out_rectWholeImage.Offset(0, -out_rectWholeImage.Top);
                if(out_rectWholeImage.Bottom > Height)
                    out_rectWholeImage.Offset(0, Height - out_rectWholeImage.Bottom);
            }

            // Left and Top are the fraction of the image hidden before the control's edge; Width
            // and Height scale inversely to WholeImage, keeping the visible pixel span. Example
            // continued: 26.3 / 1052.6 = 0.025 and Width 1.0 * 0.95 = 0.95.
            out_rectViewbox = new Rect(-out_rectWholeImage.Left / out_rectWholeImage.Width, 
                                        -out_rectWholeImage.Top / out_rectWholeImage.Height, 
                                        rectOldViewbox.Width * zoonProportion, 
                                        rectOldViewbox.Height * zoonProportion);
            return true;
        }

        Rect ImageViewbox {
            // Reads Rect.Empty and ignores writes once _Unloaded has cleared the crop brush.
            get {
                if (_cropImageBrush == null) {
                    return Rect.Empty;
                }
                return _cropImageBrush.Viewbox; 
            }
            set {
                if(_cropImageBrush != null) {
                    if(_cropImageBrush.Viewbox != value) {
                        _cropImageBrush.Viewbox = value;
                        // Resets and re-enables the monitor; its Elapsed handler re-decodes the
                        // crop brush for the new viewbox width.
                        _inactivityMonitor.Reset(); _inactivityMonitor.Enabled = true;
                        OnPropertyChanged("ImageChanged");
                        OnPropertyChanged("IsEnableZoonIn");
                        OnPropertyChanged("IsEnableZoonOut");
                        ImageChanged = true;
                        // Recaptures the mouse, so input keeps reaching the editor while changes
                        // are pending.
                        Mouse.Capture(this, CaptureMode.SubTree);
                    }
                }
            }
        }

        Uri UriFile {
            get { return _urifile; }
            // Also reads the native resolution; if GetImageResolution reports failure the previous
            // ImageResolution is kept.
            set {
                _urifile = value;
                System.Drawing.Size res;
                if(CommonAPIs.GetImageResolution(_urifile, out res))
                    ImageResolution = res;
            }
        }

        System.Drawing.Size ImageResolution { get { return _resolution; } set { _resolution = value; } }

        int CropImageDecodePixel { 
            set {
                _update_image_brush(ref _cropImageBrush, ref _cropDecode, value);
            } 
        }

        int StretchImageDecodePixel {
            set {
                _update_image_brush(ref _stretchImageBrush, ref _stretchDecode, value);
            } 
        }

        int FitImageDecodePixel {
            set {
                _update_image_brush(ref _fitImageBrush, ref _fitDecode, value);
            } 
        }

        /// <summary>
        /// Reloads the bitmap only when a larger decode width is requested, keeping the sharpest
        /// decode so far. Example: after 800, a request for 600 keeps 800 and one for 1200 reloads
        /// at 1200; a request of 0 never loads.
        /// </summary>
        void _update_image_brush(ref ImageBrush imgBrush, ref int decode, int newDecode) {
            if(decode < newDecode) {
                decode = newDecode;
                imgBrush.ImageSource = CommonAPIs.GetBitmapImage(UriFile, decode);
            }
        }

        bool _is_enable_zoon_in_out (Zoom_In_Out_Mode mode) {
            // False without a trial when either rectangle is empty, as after _Unloaded cleared the
            // crop brush.
            if(Rect.Empty == WholeImage || Rect.Empty == ImageViewbox)
                return false;
            Rect newWholeImage, newViewbox;
            return _getNewImageDimension(CentralPoint, mode == Zoom_In_Out_Mode.ZoomIn ? ZOOM_IN_TIMES : ZOOM_OUT_TIMES, out newWholeImage, out newViewbox);
        }

        void _switch_image_brush() {
            // Does nothing before InitializeComponent creates rectImage; a Fill value outside the
            // three cases leaves the current brush.
            if(null != rectImage) {
                switch(Fill) {
                    case FillOption.Fit:
                        rectImage.Fill = _fitImageBrush;
                        break;
                    case FillOption.Strech:
                        rectImage.Fill = _stretchImageBrush;
                        break;
                    case FillOption.Crop:
                        rectImage.Fill = _cropImageBrush;
                        break;
                    default:
                        break;
                }
            }
        }

        private void AddSpecialItemButton_AddVideoinEvent(object sender) {
            _send_event(ItemEditorEvent.AddVideoin);
        }

        private void AddSpecialItemButton_SelectWidgetEvent(object sender) {
            _send_event(ItemEditorEvent.SelectWidget);
        }

        private void rectImage_MouseEnter(object sender, MouseEventArgs e) {
            // SizeAll appears only in Crop mode, the one mode where a press starts a drag.
            // Mouse.OverrideCursor applies application-wide, so leaving clears it.
            switch (Fill) {
                case FillOption.Crop:
                    Mouse.OverrideCursor = Cursors.SizeAll;
                    break;
                default:
                    Mouse.OverrideCursor = null;
                    break;
            }
        }

        private void rectImage_MouseLeave(object sender, MouseEventArgs e) {
            Mouse.OverrideCursor = null;
        }

        private void rectImage_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Recomputes all three decode widths from the new rendered size; each brush reloads
            // only if its width grew.
            CropImageDecodePixel = _get_crop_decode_pixel(ImageViewbox.Width);
            StretchImageDecodePixel = _get_stretch_decode_pixel();
            FitImageDecodePixel = _get_fit_decode_pixel();
        }

        int _get_crop_decode_pixel(double viewboxWidth) {
            // Only the viewbox fraction is on screen, so the rendered width is divided by the
            // viewbox width and capped at the native width when known. Example: 1000 px rendered,
            // viewbox Width 0.5, native 1600: 2000 capped to 1600. Returns 0, which loads nothing,
            // for a zero viewbox width or no rectImage.
            if(0 == viewboxWidth || null == rectImage) return 0;

            int width = (int)(rectImage.ActualWidth / viewboxWidth);
            if(ImageResolution.Width != 0)
                width = Math.Min(width, ImageResolution.Width);

            return width;
        }

        int _get_stretch_decode_pixel() {
            if(null == rectImage) return 0;

            // Stretch spans the rendered width, capped at the native width when known.
            int width = (int)(rectImage.ActualWidth);
            if(ImageResolution.Width != 0)
                width = Math.Min(width, ImageResolution.Width);

            return width;
        }

        int _get_fit_decode_pixel() {
            if(null == rectImage) return 0;

            // Uses the larger rendered side, capped at the larger native side unless the
            // resolution is 0 x 0. Example: 800 x 600 rendered, 4000 x 3000 native gives 800.
            int width = (int)Math.Max(rectImage.ActualWidth, rectImage.ActualHeight);
            if(!ImageResolution.IsEmpty)
                width = Math.Min(width, Math.Max(ImageResolution.Width, ImageResolution.Height));

            return width;
        }

        void _inactivityMonitor_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // Turns the monitor off until the next viewbox change re-enables it, drops any
            // still-pending earlier request, then queues the re-decode on the control's
            // Dispatcher, the thread owning the brush and rectImage; a NullReferenceException
            // inside that callback is swallowed.
            _inactivityMonitor.Enabled = false;
            if(null != _inactivity_operation)
                if(_inactivity_operation.Status == DispatcherOperationStatus.Pending)
                    _inactivity_operation.Abort();

            _inactivity_operation = this.Dispatcher.BeginInvoke(new Action(() => {
                try {
                    CropImageDecodePixel = _get_crop_decode_pixel(ImageViewbox.Width);
                } catch(NullReferenceException) { }
            }));
        }

    }
}
