/*
 * Defines the media items a play loop holds and the loop itself, with XML persistence through
 * GenericSerializer. Playitem supplies change notification and a shallow Clone; each concrete item
 * adds its own settings, and the video and audio items read duration or title from the media file
 * through the Windows shell on first access and cache them. WidgetPlayitem listens to its own
 * FilePath changes to load a WidgetFile, then keeps two preference stores in step: clones of the
 * widget's preferences, and a dictionary of user values that overrides them. Playloop serializes
 * its item list with every concrete Playitem type found by reflection in the assembly, and
 * ReadonlyPlayloop exposes a loop without its setters.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using Microsoft.WindowsAPICodePack.Shell;
    using ZennoLix.Sign.Translator.Item;
    using System.Drawing;

    /// <summary>
    /// 表示多媒體呈現的項目 (Poster, Video, Audio, PowerPoint, Slider)
    /// </summary>
    public abstract class Playitem : INotifyPropertyChanged
    {
        #region - Members -
        /// <summary>
        /// Stored as an ARGB hex string so it serializes as text.
        /// </summary>
        private string _ledColorText = "#FFFF0000";
        #endregion

        #region - Events -
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public Playitem()
        {
        }

        #region - Methods -
        /// <summary>
        /// 建立目前項目的複本
        /// </summary>
        /// <returns>複本</returns>
        public virtual Playitem Clone()
        {
            // MemberwiseClone copies every field, including the PropertyChanged delegate, so the
            // copy starts with the same subscribers, and reference-typed fields are shared rather
            // than duplicated; WidgetPlayitem overrides this and builds a fresh instance instead.
            Playitem item = (Playitem)this.MemberwiseClone();
            return item;
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate into a local first means a subscriber removed on another thread
            // between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region - Properties -
        /// <summary>
        /// LED 文字色彩
        /// </summary>
        [XmlElement("ledcolortext", typeof(System.String))]
        public string LEDColorText
        {
            get { return _ledColorText; }
            set
            {
                // Setters in this file raise PropertyChanged only when the value actually changes;
                // WidgetPlayitem depends on this so that it reloads its widget only on a real
                // FilePath change.
                if (_ledColorText != value)
                {
                    _ledColorText = value;
                    this.OnPropertyChanged("LEDColorText");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 表示會牽涉到檔案的多媒體呈現項目
    /// </summary>
    public abstract class FilePlayitem : Playitem
    {
        #region - Members -
        private string m_FilePath = string.Empty;
        private System.DateTime _filetime = DateTime.MinValue;
        #endregion

        #region - Properties -
        /// <summary>
        /// 檔案路徑
        /// </summary>
        [XmlElement("filepath", typeof(System.String), IsNullable = false)]
        public string FilePath
        {
            get { return m_FilePath; }
            set
            {
                if (m_FilePath != value)
                {
                    // Subclasses react to this notification; WidgetPlayitem reloads its widget
                    // file and preferences when it sees FilePath.
                    m_FilePath = value;
                    this.OnPropertyChanged("FilePath");
                }
            }
        }

        [XmlElement("filemodifytime", typeof(System.DateTime))]
        public DateTime FileModifyTime
        {
            get { return _filetime; }
            set
            {
                if (_filetime != value)
                {
                    _filetime = value;
                    OnPropertyChanged("FileModifyTime");
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// 圖片呈現項目
    /// </summary>
    public class ImagePlayitem : FilePlayitem
    {
        #region - Constants -
        private const int c_DefaultDuration = 7;            //預設播放7秒
        private const int c_NullDuration = -1;              //永遠&空值
        private const int c_NullWidth = -1;                 //空值
        private const TransitionType c_DefaultTransitionType = TransitionType.None;    // 預設轉場效果
        private const FillOption c_DefaultFillOption = FillOption.Crop;
        /// <summary>
        /// Listed in lower case without a leading dot.
        /// </summary>
        private static readonly string[] c_SupportFileExtension = new string[] { "jpg", "jpeg", "png" };
        #endregion

        #region - Properties -

        /// <summary>
        /// 此檔案是否為主機數位看版內建的檔案
        /// </summary>
        private bool m_isDefault = false;

        /// <summary>
        /// 取得支援的播放檔案副檔名
        /// </summary>
        public static string[] SupportFileExtension
        {
            get { return c_SupportFileExtension; }
        }

        /// <summary>
        /// 取得預設轉場類型
        /// </summary>
        public static TransitionType DefaultTransitionType
        {
            get { return c_DefaultTransitionType; }
        }

        /// <summary>
        /// 取得預設呈現填充選項的預設值
        /// </summary>
        public static FillOption DefaultFillOption
        {
            get { return c_DefaultFillOption; }
        }

        /// <summary>
        /// 呈現填充選項
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return _FillOption; }
            set
            {
                if (_FillOption != value)
                {
                    _FillOption = value;
                    this.OnPropertyChanged("FillOption");
                }
            }
        }

        /// <summary>
        /// 呈現長度 (秒)
        /// </summary>
        [XmlElement("duration", typeof(System.Int32))]
        public int Duration
        {
            get { return m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    // Any negative value collapses to c_NullDuration: assigning -5 stores -1,
                    // while 0 and positive values are stored unchanged.
                    m_Duration = (value < 0) ? c_NullDuration : value;
                    this.OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// 此檔案是否為主機數位看版內建的檔案
        /// </summary>
        [XmlElement("default", typeof(System.Boolean))]
        public bool IsDefault
        {
            get { return m_isDefault; }
            set
            {
                if (m_isDefault != value)
                {
                    m_isDefault = value;
                    this.OnPropertyChanged("IsDefault");
                }
            }
        }

        [XmlElement("transitionType", typeof(TransitionType))]
        public TransitionType TransitionType
        {
            get { return m_TransitionType; }
            set
            {
                if (m_TransitionType != value)
                {
                    m_TransitionType = value;
                    this.OnPropertyChanged("TransitionType");
                }
            }
        }

        private TransitionType m_TransitionType;

        /// <summary>
        /// 寬度
        /// </summary>
        [XmlElement("width", typeof(System.Int32))]
        public int Width
        {
            get { return m_Width; }
            set
            {
                if (m_Width != value)
                {
                    // No range check here, unlike Duration; the starting value is -1 from
                    // c_NullWidth.
                    m_Width = value;
                    this.OnPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// 左上角的位置
        /// </summary>
        [XmlElement("lefttop", typeof(System.Drawing.Point))]
        public Point LeftTop
        {
            get { return m_ptLeftTop; }
            set
            {
                if (m_ptLeftTop != value)
                {
                    m_ptLeftTop = value;
                    this.OnPropertyChanged("LeftTop");
                }
            }
        }
        #endregion

        #region - Members -
        /// <summary>
        /// These initial values apply to new items and also to deserialized ones whose XML omits
        /// the element, because XmlSerializer builds the object through its constructor first.
        /// </summary>
        private FillOption _FillOption = c_DefaultFillOption;
        private int m_Duration = c_DefaultDuration;
        private int m_Width = c_NullWidth;
        private Point m_ptLeftTop = new Point(0, 0);
        #endregion
    }

    /// <summary>
    /// 影片呈現項目
    /// </summary>
    public class VideoPlayitem : FilePlayitem
    {
        #region - Constants -
        private static readonly string[] c_SupportFileExtension = new string[] { "mpg", "mpeg", "avi", "wmv", "divx", "mov", "mp4", "xvid" };
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        #endregion

        #region - Members -
        /// <summary>
        /// Null until Duration is first read; afterwards it holds the cached result, including the
        /// 0 stored on failure.
        /// </summary>
        private int? m_duration = null;
        private FillOption m_FillOption;
        #endregion

        #region - Properties -
        /// <summary>
        /// 取得支援的播放檔案副檔名
        /// </summary>
        public static string[] SupportFileExtension
        {
            get { return c_SupportFileExtension; }
        }
        /// <summary>
        /// 取得預設播放項目的呈現填充選項的預設值
        /// </summary>
        public static FillOption DefaultFillOption
        {
            get { return c_DefaultFillOption; }
        }
        /// <summary>
        /// 播放項目的呈現填充選項
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    this.OnPropertyChanged("FillOption");
                }
            }
        }
        /// <summary>
        /// 呈現長度
        /// </summary>
        public int Duration
        {
            // With only a getter, Duration is skipped by XmlSerializer; after loading, it is
            // recomputed from the file.
            get
            {
                // The shell lookup runs once per instance; nothing in this class resets the cache
                // when FilePath changes.
                if (!m_duration.HasValue)
                {
                    try
                    {
                        // FilePath must be an absolute path or a file URI; new Uri throws for an
                        // empty or relative path, and the catch below turns that into a duration
                        // of 0.
                        using (ShellFile file = ShellFile.FromFilePath(new Uri(FilePath).LocalPath))
                        {
							// The shell reports media duration in 100-nanosecond units, so
							// dividing by 10,000,000 gives whole seconds, truncated: 1,234,567,890
							// units becomes 123. A missing value makes .Value throw, which also
							// ends in 0.
							m_duration = Convert.ToInt32(file.Properties.System.Media.Duration.Value / 10000000);
                            }
                    }
                    catch
                    {
                        m_duration = 0;
                    }
                }
                return m_duration.Value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Unlike the other items this one holds no file path; its Duration is a stored setting
    /// defaulting to 300 seconds, with the same rule that turns negative values into -1.
    /// </summary>
    public class VideoinPlayitem : Playitem
    {
        #region - Constant -
        private const int c_DefaultDuration = 300;          //預設播放300秒
        private const int c_NullDuration = -1;              //永遠&空值
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        #endregion

        #region - Properties -
        public static FillOption DefaultFillOption
        {
            get { return c_DefaultFillOption; }
        }
        /// <summary>
        /// 呈現長度
        /// </summary>
        [XmlElement("duration", typeof(System.Int32))]
        public int Duration
        {
            get { return m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    m_Duration = (value < 0) ? c_NullDuration : value;
                    this.OnPropertyChanged("Duration");
                }
            }
        }
        /// <summary>
        /// 呈現填充選項
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    this.OnPropertyChanged("FillOption");
                }
            }
        }
        #endregion

        #region - Members -
        private int m_Duration = c_DefaultDuration;
        private FillOption m_FillOption;
        #endregion
    }

    /// <summary>
    /// 音樂呈現項目
    /// </summary>
    public class AudioPlayitem : FilePlayitem
    {
        #region - Constants -
        private static readonly string[] c_SupportFileExtension = new string[] { "mp3" };
        #endregion

        #region - Variables -
        /// <summary>
        /// Null means not yet looked up; Title fills it on first read.
        /// </summary>
        private string m_title = null;
        private int? m_duration = null;
        #endregion

        #region - Properties -
        /// <summary>
        /// 取得支援的播放檔案副檔名
        /// </summary>
        public static string[] SupportFileExtension
        {
            get { return c_SupportFileExtension; }
        }

        public string Title
        {
            get
            {
                // A shell title that comes back null leaves m_title null, so the lookup repeats on
                // the next read; a failure stores an empty string and stops further lookups.
                if (m_title == null)
                {
                    try
                    {
                        using (ShellFile file = ShellFile.FromFilePath(new Uri(FilePath).LocalPath))
                        {
                            m_title = file.Properties.System.Title.Value;
                        }
                    }
                    catch
                    {
                        m_title = string.Empty;
                    }
                }
                return m_title;
            }
        }

        /// <summary>
        /// Same shell lookup and seconds conversion as VideoPlayitem.Duration, cached in m_duration
        /// and 0 on any failure; it is get-only, so it is not serialized.
        /// </summary>
        public int Duration
        {
            get
            {
                if (!m_duration.HasValue)
                {
                    try
                    {
                        using (ShellFile file = ShellFile.FromFilePath(new Uri(FilePath).LocalPath))
                        {
							m_duration = Convert.ToInt32(file.Properties.System.Media.Duration.Value / 10000000);
                        }
                    }
                    catch
                    {
                        m_duration = 0;
                    }
                }
                return m_duration.Value;
            }
        }

        #endregion
    }

    /// <summary>
    /// 簡報呈現項目
    /// </summary>
    public class PowerPointPlayitem : FilePlayitem
    {
        #region - Constants -
        private const FillOption c_DefaultFillOption = FillOption.Fit;
        private const int c_DefaultDuration = 7;            //預設播放7秒
        private const int c_NullDuration = -1;              //永遠&空值
        private const string c_PowerPointExtension = "ppt";
        private const string c_PowerPointExtension2007 = "pptx";
        #endregion

        #region - Properties -

        /// <summary>
        /// Built on each read from what PowerPointTranslateHelper reports: empty when PowerPoint is
        /// not installed, only ppt when pptx is not supported, and both otherwise.
        /// </summary>
        public static string[] SupportFileExtension
        {
            get
            {
                List<string> exts = new List<string>();
                if (PowerPointTranslateHelper.IsPowerpointInstalled)
                {
                    exts.Add(c_PowerPointExtension);
                    if (PowerPointTranslateHelper.IsSupportExtensionPPTX)
                    {
                        exts.Add(c_PowerPointExtension2007);
                    }
                }
                return exts.ToArray();
            }
        }

        /// <summary>
        /// Unlike SupportFileExtension, this always lists both extensions, whatever is installed.
        /// </summary>
        public static string[] FileExtension
        {
            get
            {
                return new List<string>()
				{
					c_PowerPointExtension, 
					c_PowerPointExtension2007 
				}.ToArray();
            }
        }

        /// <summary>
        /// 取得預設播放項目的呈現填充選項的預設值
        /// </summary>
        public static FillOption DefaultFillOption
        {
            get { return c_DefaultFillOption; }
        }

        /// <summary>
        /// 播放項目的呈現填充選項
        /// </summary>
        [XmlElement("fillOption", typeof(FillOption))]
        public FillOption FillOption
        {
            get { return m_FillOption; }
            set
            {
                if (m_FillOption != value)
                {
                    m_FillOption = value;
                    this.OnPropertyChanged("FillOption");
                }
            }
        }

        /// <summary>
        /// 呈現長度 (秒)
        /// </summary>
        [XmlElement("duration", typeof(System.Int32))]
        public int Duration
        {
            get { return m_Duration; }
            set
            {
                if (m_Duration != value)
                {
                    m_Duration = (value < 0) ? c_NullDuration : value;
                    this.OnPropertyChanged("Duration");
                }
            }
        }
        #endregion

        #region - Members -
        private int m_Duration = c_DefaultDuration;

        private FillOption m_FillOption;
        #endregion
    }

    /// <summary>
    /// WidgetPlayItem
    /// </summary>
    public class WidgetPlayitem : FilePlayitem
    {
        #region - Constants -
        private const int c_DefaultDuration = 30;            //預設播放30秒
        private const int c_NullDuration = -1;              //永遠&空值
        private static readonly string[] c_SupportFileExtension = new string[] { "wgt" };
        #endregion

        #region - Properties -
        /// <summary>
        /// 取得支援的播放檔案副檔名
        /// </summary>
        public static string[] SupportFileExtension
        {
            get { return c_SupportFileExtension; }
        }
        #endregion

        #region - Members -
        /// <summary>
        /// Null until FilePath names an existing file that WidgetFile can load; Name, IsValid and
        /// IconPath each fall back when it is null.
        /// </summary>
        private WidgetFile _widgetfile;
        private int _duration = c_DefaultDuration;

        /// <summary>
        /// 儲存使用者設定值的內容 
        /// </summary>
        private Dictionary<string, string> _preferencesValue = new Dictionary<string, string>();

        /// <summary>
        /// 儲存Preferences的參數
        /// </summary>
        private List<PreferenceInfo> _OriginalPreferences = new List<PreferenceInfo>();
        #endregion

        #region - Constructors -
        public WidgetPlayitem()
        {
            // Subscribing to its own event is how a FilePath change, including one made during XML
            // deserialization or by Clone, triggers loading the widget file and rebuilding the
            // preferences.
            this.PropertyChanged += new PropertyChangedEventHandler(WidgetPlayitem_PropertyChanged);
        }

        ~WidgetPlayitem()
        {
            this.PropertyChanged -= new PropertyChangedEventHandler(WidgetPlayitem_PropertyChanged);
        }
        #endregion

        #region - Methods -

        /// <summary>
        /// 建立目前 Widget 項目的複本
        /// </summary>
        /// <returns>複本</returns>
        public override Playitem Clone()
        {
            // The order in the initializer matters: FilePath is set before PreferencesValue, so
            // the handler has already loaded the widget and its preferences when the source's
            // current values (user values over defaults) are assigned to the fresh list.
            return new WidgetPlayitem
            {
                Duration = this.Duration,
                FilePath = this.FilePath,
                FileModifyTime = this.FileModifyTime,
                LEDColorText = this.LEDColorText
                ,
                PreferencesValue = PreferencesValue
            };
        }
        #endregion

        #region - Properties -


        /// <summary>
        /// 呈現長度
        /// </summary>
        [XmlElement("duration", typeof(System.Int32))]
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = (value < 0) ? c_NullDuration : value;
                    this.OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// 取得Widget的名稱
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                if (_widgetfile != null)
                {
                    return _widgetfile.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 儲存使用者的設定
        /// </summary>
        [XmlElement("preferences")]
        public NameValuePair<string, string>[] PreferencesValue
        {
            get
            {
                // Only names present in _OriginalPreferences are returned, and for each, a value
                // in _preferencesValue wins over the preference's own Value; a user value whose
                // name the loaded widget lacks stays in the dictionary but is not returned.
                List<NameValuePair<string, string>> list = new List<NameValuePair<string, string>>();
                //先複製統一設定
                foreach (PreferenceInfo pf in _OriginalPreferences)
                {
                    NameValuePair<string, string> s = new NameValuePair<string, string>();
                    s.Name = pf.Name;
                    //如果有使用者設定值 以使用者為主. 否則寫預設值

                    if (_preferencesValue.ContainsKey(pf.Name))
                    {
                        s.Value = _preferencesValue[pf.Name];
                    }
                    else
                    {
                        s.Value = pf.Value;
                    }
                    list.Add(s);
                }
                return list.ToArray();
            }
            set
            {
                // Incoming pairs are compared with the current ones in order through
                // NameValuePair.Equals, so a null value, or identical names and values in the same
                // order, changes nothing and raises no events.
                NameValuePair<string, string>[] temp = this.PreferencesValue;
                if (value == null || temp.SequenceEqual(value))
                {
                    return;
                }

                // Stored user values are dropped before one of the two branches below applies the
                // new ones.
                _preferencesValue.Clear();


                if (value != null && value.Count() > 0)
                {

                    //先檢查設定的名稱是否都存在
                    bool bfind = false;
                    // Collects the names of the loaded preferences so that each incoming name can
                    // be checked against them.
                    List<string> olName = new List<string>();
                    foreach (PreferenceInfo tmp in _OriginalPreferences)
                    {
                        olName.Add(tmp.Name);
                    }

                    foreach (var pair in value)
                    {
                        if (!olName.Contains(pair.Name))
                        {
                            //有東西不在配對上
                            bfind = true;
                            break;
                        }
                    }

                    // When every incoming name exists, the values go straight into the
                    // PreferenceInfo objects; Single expects exactly one preference per name and
                    // throws if a name is duplicated.
                    if (bfind == false)
                    {
                        foreach (var pair in value)
                        {
                            PreferenceInfo s = _OriginalPreferences.Single(x => x.Name == pair.Name);
                            s.Value = pair.Value;
                        }
                    }
                    else
                    {
                        // If any name is unknown, which is always so while no widget file is
                        // loaded and _OriginalPreferences is empty, all pairs are kept in
                        // _preferencesValue and the list is rebuilt; _init_preferences applies the
                        // stored values, and a later FilePath change rebuilds with them again.
                        foreach (var pair in value)
                        {
                            _preferencesValue[pair.Name] = pair.Value;
                        }
                        _init_preferences();

                    }
                }
                else
                {
                    // An empty array resets the preferences to the widget's own values, since
                    // _preferencesValue was just cleared.
                    _init_preferences();
                }
                // Notifies Preferences rather than PreferencesValue, along with the preview color
                // derived from them.
                this.OnPropertyChanged("Preferences");
                this.OnPropertyChanged("PreviewBackgroundColor");
            }
        }

        /// <summary>
        /// 取得Widget提供的Preferences
        /// </summary>
        [XmlIgnore]
        public IEnumerable<PreferenceInfo> Preferences
        {
            get
            {
                // Hands out the live PreferenceInfo objects; a Value change they raise reaches
                // PreferenceInfo_PropertyChanged and is recorded in _preferencesValue.
                return _OriginalPreferences.AsEnumerable();
            }
        }


        /// <summary>
        /// 取得Widget是否有效
        /// </summary>
        /// <remarks>
        /// 不需檢查 <see cref="PreferencesValue"/> 是否有效, 只需要檢查 <see cref="FilePlayitem.FilePath"/> 是否可以順利產生 <see cref="WidgetFile"/> 即可
        /// </remarks>
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                return _widgetfile != null && _widgetfile.IsValid;
            }
        }

        /// <summary>
        /// 取得Widget的圖示
        /// </summary>
        [XmlIgnore]
        public Uri IconPath
        {
            get
            {
                if (_widgetfile != null && _widgetfile.IconPath != null)
                {
                    return _widgetfile.IconPath;
                }
                // Without a widget icon, falls back to a bundled image under the application's
                // startup path, in AppData/images.
                return new Uri(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().ApplicationStartupPath, "AppData", "images", "icon_widget.png"));
            }
        }

        /// <summary>
        /// 色彩，預覽時的背景
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Color PreviewBackgroundColor
        {
            get
            {
                // The first preference flagged as the preview background supplies the color, and
                // its Value must be a form ColorConverter parses, such as a hex string or a known
                // color name; with no such preference the preview is black.
                foreach (var item in Preferences)
                {
                    if (item.IsPreviewBgColor)
                    {
                        System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
                        System.Drawing.Color sdc = (System.Drawing.Color)cc.ConvertFromString(item.Value);
                        return sdc;
                    }
                }
                return System.Drawing.Color.Black;
            }
        }
        #endregion

        #region - UI Event Handler -
        private void WidgetPlayitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only FilePath matters here: reload the widget, rebuild the preferences from it, then
            // tell listeners that both derived properties may have changed.
            if (e.PropertyName == "FilePath")
            {
                _init_widget_file();
                _init_preferences();
                this.OnPropertyChanged("Preferences");
                this.OnPropertyChanged("PreviewBackgroundColor");
            }
        }
        #endregion

        #region - Private -
        private void _init_widget_file()
        {
            // Clearing first means a missing or unreadable file leaves no widget from the previous
            // path.
            if (_widgetfile != null)
            {
                _widgetfile = null;
            }
            try
            {
                // new Uri throws for an empty or relative path, and the catch turns that into no
                // widget.
                Uri folderPath = new Uri(FilePath);
                // The file must exist locally before WidgetFile is asked to load it.
                if (File.Exists(folderPath.LocalPath))
                {
                    _widgetfile = WidgetFile.GetWidgetFile(new Uri(FilePath));
                }
            }
            catch (Exception)
            {
                _widgetfile = null;
            }
        }

        private void _init_preferences()
        {
            // Detaching from the old objects first stops discarded preferences from writing into
            // _preferencesValue after they are replaced.
            foreach (PreferenceInfo p in _OriginalPreferences)
            {
                p.PropertyChanged -= new PropertyChangedEventHandler(this.PreferenceInfo_PropertyChanged);
            }
            _OriginalPreferences.Clear();
            if (_widgetfile != null)
            {
                foreach (PreferenceInfo pf in _widgetfile.Preferences)
                {
                    // Working on clones keeps edits away from the PreferenceInfo objects held by
                    // the WidgetFile.
                    var pfnew = pf.Clone() as PreferenceInfo;
                    if (string.IsNullOrEmpty(pfnew.Value))
                    {
                        // An empty value falls back to the preference's Default, or to an empty
                        // string when that is empty too.
                        pfnew.Value = string.IsNullOrEmpty(pfnew.Default) ? string.Empty : pfnew.Default;
                    }
                    // A stored user value overrides both.
                    if (_preferencesValue.ContainsKey(pfnew.Name))
                    {
                        pfnew.Value = _preferencesValue[pfnew.Name];
                    }
                    // Subscribing only after the values are set means these assignments do not
                    // reach PreferenceInfo_PropertyChanged.
                    pfnew.PropertyChanged += new PropertyChangedEventHandler(this.PreferenceInfo_PropertyChanged);
                    _OriginalPreferences.Add(pfnew);
                }
            }
        }

        private void PreferenceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }

            PreferenceInfo item = (PreferenceInfo)sender;
            if (item == null)
            {
                return;
            }

            string newValue = item.Value;

            // Colors are stored opaque, as RGB HTML hex: #80FF0000 is parsed, its alpha forced to
            // 255, and written back as #FF0000.
            if (PreferenceType.Color == item.PreferenceType)
            {
                System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
                System.Drawing.Color ndc = (System.Drawing.Color)cc.ConvertFromString(newValue);
                ndc = System.Drawing.Color.FromArgb(255, ndc.R, ndc.G, ndc.B);
                newValue = System.Drawing.ColorTranslator.ToHtml(ndc);
            }

            // When the value equals one of the option values, the key of the first matching option
            // is stored instead of the displayed value.
            if (item.Options.ContainsValue(newValue))
                newValue = item.Options.FirstOrDefault(x => x.Value == newValue).Key;



            // An unchanged stored value returns early, so no notifications fire for it.
            if (_preferencesValue.ContainsKey(item.Name) == true)
            {
                if (_preferencesValue[item.Name] == newValue)
                {
                    return;
                }
            }

            // The indexer adds the entry for this name or replaces it.
            _preferencesValue[item.Name] = newValue;
            this.OnPropertyChanged("Preferences");
            this.OnPropertyChanged("PreviewBackgroundColor");
        }
        #endregion

        /// <summary>
        /// Name and value pair used for the serialized preferences element; equality compares both
        /// members.
        /// </summary>
        [Serializable]
        public struct NameValuePair<K, V>
        {
            #region Properties
            public K Name
            {
                get;
                set;
            }

            public V Value
            {
                get;
                set;
            }
            #endregion

            #region Methods
            public static bool operator ==(NameValuePair<K, V> p1, NameValuePair<K, V> p2)
            {
                return p1.Equals(p2);
            }

            public static bool operator !=(NameValuePair<K, V> p1, NameValuePair<K, V> p2)
            {
                return !p1.Equals(p2);
            }

            public bool Equals(NameValuePair<K, V> other)
            {
                // Boxes both values and defers to the Equals(object) override below.
                return object.Equals(other, this);
            }

            public override bool Equals(object obj)
            {
                // Requires the exact same constructed type, so pairs with different type arguments
                // are never equal.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }
                NameValuePair<K, V> temp = (NameValuePair<K, V>)obj;
                if (temp.Name.Equals(Name))
                {
                    return temp.Value.Equals(Value);
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Sum of the member hashes, so equal pairs hash alike; a pair with name and value
                // swapped hashes alike as well.
                return Name.GetHashCode() + Value.GetHashCode();
            }
            #endregion
        }
    }

    /// <summary>
    /// Ordered list of play items that controls its own XML shape: an Items element wrapping the
    /// list, written with every concrete Playitem type so that each item keeps its runtime type.
    /// </summary>
    public class Playloop : IXmlSerializable
    {
        #region - Members -
        private static Type[] _itemTypes;
        #endregion

        #region - Constructors -
        static Playloop()
        {
            // Computed once, before the first Playloop is used, and shared by every ReadXml and
            // WriteXml call.
            Playloop._itemTypes = Playloop.GetItemTypes().ToArray();
        }

        public Playloop()
        {
            // Starts empty, so a loop read from an empty element still has a list.
            this.Items = new List<Playitem>();
        }
        #endregion

        #region - Properties -
        public List<Playitem> Items
        {
            get;
            set;
        }
        #endregion

        #region - Methods -
        public Playloop Clone()
        {
            Playloop playloop = new Playloop();
            foreach (Playitem item in this.Items)
            {
                // Each item clones itself, so the new loop holds its own item objects; what those
                // copies still share depends on each item's Clone.
                playloop.Items.Add(item.Clone());
            }
            return playloop;
        }
        #endregion

        #region - XmlSerializer Implement -
        public XmlSchema GetSchema()
        {
            // Null is the usual answer for an IXmlSerializable implementation that provides no
            // schema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Checked before Read because Read moves off the wrapper element; an empty wrapper has
            // no end tag to consume, and Items stays the constructor's empty list.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (isEmptyElement)
            {
                return;
            }
            reader.MoveToContent();
            // Expects exactly the layout WriteXml produces: the wrapper element, then Items, then
            // the serialized list, then the two end tags in reverse order.
            reader.ReadStartElement("Items");
            // The item types let the list serializer turn each element's xsi:type back into the
            // matching Playitem subclass.
            this.Items = GenericSerializer.Deserialize<List<Playitem>>(reader, Playloop._itemTypes);
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The serializer has already written this object's own element, so only the Items
            // wrapper and its content go inside it.
            writer.WriteStartElement("Items");
            GenericSerializer.Serialize<List<Playitem>>(this.Items, writer, Playloop._itemTypes);
            writer.WriteEndElement();
        }
        #endregion

        #region - Static Functions -
        public static List<Type> GetItemTypes()
        {
            var result = new List<Type>();
            // Only this assembly is searched, so Playitem subclasses defined elsewhere are not
            // included.
            var playItemType = typeof(Playloop).Assembly;
            var baseType = typeof(Playitem);

            // Types that cannot be loaded (the WPF screens where WPF is absent, as under Mono)
            // are skipped; no Playitem derives from them.
            var types = new List<Type>();
            try { types.AddRange(playItemType.GetTypes()); }
            catch (Exception e) when (e is TypeLoadException || e is System.Reflection.ReflectionTypeLoadException)
            {
                // Resolved one by one from the type definition table instead.
                for (int row = 1; ; row++)
                {
                    // Rows are numbered from 1; an ArgumentException from ResolveType is taken as
                    // the end of the table, any other failure skips just that row, and only types
                    // assignable to Playitem are collected.
                    try { var t = playItemType.ManifestModule.ResolveType(0x02000000 | row); if (baseType.IsAssignableFrom(t)) types.Add(t); }
                    catch (ArgumentException) { break; }
                    catch (Exception) { }
                }
            }
            // Abstract classes such as Playitem and FilePlayitem are left out, since the
            // serializer cannot create them.
            foreach (Type atype in types)
            {
                // 非abstract,非interface,衍生自PlayItem物件
                if (!atype.IsAbstract && !atype.IsInterface && baseType.IsAssignableFrom(atype))
                {
                    result.Add(atype);
                }
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Wraps a Playloop without copying it: Items gives a read-only view of the loop's current
    /// list, and Clone gives an editable copy.
    /// </summary>
    public class ReadonlyPlayloop
    {
        #region - Member -
        private Playloop _playloop;
        #endregion

        #region - Properties -
        public System.Collections.ObjectModel.ReadOnlyCollection<Playitem> Items
        {
            get
            {
                // A new wrapper around whatever list the loop holds at the time of the call, so a
                // replaced or modified list shows through.
                return this._playloop.Items.AsReadOnly();
            }
        }
        #endregion

        #region - Constructors -
        public ReadonlyPlayloop(Playloop playloop)
        {
            this._playloop = playloop;
        }
        #endregion

        #region - Methods -
        public Playloop Clone()
        {
            // Delegates to Playloop.Clone, which clones every item.
            return this._playloop.Clone();
        }
        #endregion
    }
}
