/*
 * Keeps one template-based presentation that lives in a folder: element metadata, per-element
 * text, playloops and logos, group text styles, the theme, the LED, logo and BGM switches, and
 * three cached images (thumbnail, static-content screenshot and background). Callers add elements
 * with AddElement first, because Load returns false while the element table is empty. Load then
 * reads UserResource/content.xml and falls back to the template's own content.xml for anything
 * missing. After Load, every setter records the changed element ID or group name and raises a
 * notification. IsChanged compares the current state with these records and with the "org"
 * snapshot fields. Save writes the XML and the images in parallel tasks and then resets the
 * records and snapshot. Mementos, Clone and Duplicate replay or copy this state into another
 * instance or folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
//
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.Model
{
    //    目前來看，由於它是強 coupling 將資料的儲存(xml (*.xml)、images (jpg, png) 跟 processing (資料交換) 報在一起
    //    原本的規劃目的，是希望 zenrevik 可以透過這個型別將資料(包括可存放的 w3c 型態的資料、影像表型的 w3c 表型內容呈現結果）可以非常簡單的交換
    public class Presentation : Component, ICloneable
    {
        public static readonly string TEMPLATE_LIB_KEY = "<!--ZenreVik TemplateLib Here-->";
        /// <summary>
        /// Written into root/version of every user content.xml that is saved; an existing version
        /// node is emptied and set to this value.
        /// </summary>
        public static readonly string CONTENT_XML_VERSION = "1.0.0";
        public static readonly string STR_INDEX_HTML = "index.html";
        /// <summary>
        /// The same file name is used twice: the template's default content at the folder root, and
        /// the user's overrides under UserResource.
        /// </summary>
        public static readonly string STR_CONTENT_XML = "content.xml";
        public static readonly string STR_INFO_XML = "info.xml";
        public static readonly string STR_TNUMBNAIL = "thumbnail.jpg";
        /// <summary>
        /// The root/resource/img folder is treated as the template's own image store: images
        /// already inside it are never copied into UserResource/img when saving.
        /// </summary>
        public static readonly string STR_RESOURCE = "resource";
        /// <summary>
        /// The UserResource folder holds the user content.xml, copied images under img, and a
        /// backup folder; at save time, files in img and backup that no element references are
        /// deleted.
        /// </summary>
        public static readonly string STR_USER_RESOURCE = "UserResource";
        public static readonly string STR_IMAGE = "img";
        public static readonly string STR_CROPPED = "cropped";
        /// <summary>
        /// Each presentation caches its images under TmpPath/cache_image/&lt;UUID&gt;, so two
        /// instances with the same UUID share one cache folder.
        /// </summary>
        private static readonly string STR_CACHE_IMAGE = "cache_image";
        private static readonly string STR_SCREENSHOT_BACKGROUND = "screenshot_background";
        private static readonly string STR_SCREENSHOT_STATIC_CONTENT = "screenshot_static_content";
        /// <summary>
        /// These two formats pick both the encoder used when saving and the file extension, through
        /// _get_filename_extension, so the saved file name always matches its encoding.
        /// </summary>
        private static ImageFormat IMAGE_FORMAT_SCREENSHOT_BACKGROUND = ImageFormat.Jpeg;
        private static ImageFormat IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT = ImageFormat.Png;

        public static readonly string STR_SCREENOFF = "ScreenOff";
        /// <summary>
        /// The sentinel is built with a null path. FullPath therefore stays empty, and the private
        /// constructor returns before any image holder is created, leaving all three holders null.
        /// IsScreenOff tests reference equality with this instance, and ReleaseCache and Duplicate
        /// special-case it.
        /// </summary>
        public static readonly Presentation ScreenOff = new Presentation(null, Guid.Empty);

        /// <summary>
        /// Fixed element ID for background music; Load adds an element under this key before
        /// reading content, so every loaded presentation has a BGM playloop.
        /// </summary>
        public static readonly string ID_BGM = "BackgroundMusicPlayloop";

        /// <summary>
        /// Load keeps a stored theme only if it appears in this array, so it must be set before
        /// Load.
        /// </summary>
        private string[] _arrayThemeName = null; // template.runtime.js 枚舉的數組
        /// <summary>
        /// Each of the three holders is backed by a file in CachedImageRootPath, named "updated",
        /// "static" or "background".
        /// </summary>
        private ZennoLix.Sign.Utility.FrugalMemoryImage _thumbnailUpdated = null;          // ZenreVik 產生該 template.runtime.js的縮圖
        private ZennoLix.Sign.Utility.FrugalMemoryImage _imgStaticContent = null;
        private ZennoLix.Sign.Utility.FrugalMemoryImage _imgBackgound = null;

        /// <summary>
        /// Selects which call the image holders receive: Normal asks them to LoadToMemory, and
        /// Frugal asks them to DecreaseMemory, both on a switch and after every image assignment.
        /// </summary>
        public enum MemoryMode
        {
            Normal,
            Frugal,
        };
        /// <summary>
        /// Starts as Frugal, so every image set through _update_frugal_memory_image is followed by
        /// DecreaseMemory until the mode is switched to Normal.
        /// </summary>
        private MemoryMode _memMode = MemoryMode.Frugal;
        public MemoryMode UsingMemoryMode
        {
            get
            {
                return _memMode;
            }
            set
            {
                // Setting the current mode again returns here, so the holders are not reloaded or
                // reduced a second time.
                if (value == _memMode)
                    return;

                _memMode = value;

                // The switch reads the property after the field has been assigned, so it acts on
                // the new mode and applies it to all three holders in the same way.
                switch (UsingMemoryMode)
                {
                    case MemoryMode.Normal:
                        _thumbnailUpdated.LoadToMemory();
                        _imgStaticContent.LoadToMemory();
                        _imgBackgound.LoadToMemory();
                        break;
                    case MemoryMode.Frugal:
                        _thumbnailUpdated.DecreaseMemory();
                        _imgStaticContent.DecreaseMemory();
                        _imgBackgound.DecreaseMemory();
                        break;
                }
            }
        }

        /// <summary>
        /// Drops all three images by assigning null through the normal paths. The thumbnail goes
        /// through UpdateThumbnail, which keeps the last known resolution and, once loaded, sends a
        /// thumbnail notification.
        /// </summary>
        public override void ReleaseCache()
        {
            // NTD:  special case
            if (this.IsScreenOff)
                return;

            // This runs only for real presentations; the screen-off sentinel has no holders, which
            // is why it returns before reaching here.
            this.UpdateThumbnail(null);
            this.ImgStaticContent = null;
            this.BackgoundImage = null;
        }

        /// <summary>
        /// Defines which element IDs exist. Load, Save, Clone and CreateMemento iterate it, and the
        /// text, playloop and logo dictionaries use the same IDs as keys. It is concurrent because
        /// Save reads it from a worker task.
        /// </summary>
        private ConcurrentDictionary<string, ElementBaseInfo> _dicElementBaseInfo = new ConcurrentDictionary<string, ElementBaseInfo>();               // 元素基本資訊:  GroupInfo / Z-index / Type / Filter...
        /// <summary>
        /// One Playloop per Playloop or BackgroundMusic element. Outside code only ever gets a
        /// ReadonlyPlayloop wrapper from GetPlayloop, or a cloned item from GetPlayloopItem.
        /// </summary>
        private ConcurrentDictionary<string, ZennoLix.Sign.Model.Playloops.Playloop> _dicPlayloop = new ConcurrentDictionary<string, ZennoLix.Sign.Model.Playloops.Playloop>();                    // Playloop/BGM/Subtitle/Marquee 的 waveform gen / Marquee / title text property.
        /// <summary>
        /// Has an entry only for Text elements whose text was set, either from user data or by
        /// SetText; GetText returns null for the rest.
        /// </summary>
        private ConcurrentDictionary<string, string> _dicUserText = new ConcurrentDictionary<string, string>();                    // Text element
        private ConcurrentDictionary<string, TextStyle> _dicGroupTextStyle = new ConcurrentDictionary<string, TextStyle>();   // ElementID 與對應的 TextStyle 

        /// <summary>
        /// After Load, every Logo element has an entry: the deserialized logo or an empty Logo when
        /// nothing valid was found.
        /// </summary>
        private ConcurrentDictionary<string, Logo> _dicLogo = new ConcurrentDictionary<string, Logo>();

        private string _strCurrentTheme = string.Empty;              // template.runtime.js:枚舉完的顯示名字
        /// <summary>
        /// Baseline theme for IsChanged: it is taken from user data in Load, otherwise from the
        /// first assignment to CurrentTheme while it is still empty, and it is reset by Save.
        /// </summary>
        private string _orgTheme = string.Empty;

        /// <summary>
        /// Cached from the last non-null image passed to UpdateThumbnail, or filled lazily by
        /// Resolution; clearing the thumbnail leaves it unchanged.
        /// </summary>
        private Size _resolution = new Size();

        /// <summary>
        /// Each org_ field holds the value as loaded or last saved, and IsChanged compares it with
        /// its live partner; for example, toggling blink on and back off leaves IsChanged false.
        /// </summary>
        private bool _org_ledBlinkEnable = false;
        private bool _ledBlinkEnable = false;
        private double _org_ledBlinkInterval = 0.5;
        private double _ledBlinkInterval = 0.5;

        private bool _logo_enabled = false;
        private bool _org_logo_enabled = false;
        private bool _bgm_enabled = false;
        private bool _org_bgm_enabled = false;

        private string _filesPath = string.Empty;               // user 實際存放 template files 的地方
        private Guid _id = Guid.Empty;                 // Presentation 物件對應的 UUID，

        /// <summary>
        /// Each ID is added once by _notify_element_content_changed, and only while loaded. Load
        /// and a successful Save clear the list, and _write_userdata_xml rewrites the XML nodes
        /// only for these IDs.
        /// </summary>
        private List<string> _listContentChangedID = new List<string>();   // Element 內容有 Change 都記錄在這裡
        /// <summary>
        /// Group names are recorded once each by _notify_group_changed; Save writes or removes the
        /// group nodes for exactly these names.
        /// </summary>
        private List<string> _listChangedGroup = new List<string>();       // Group 更動過紀錄在這裡

        /// <summary>
        /// Parsed user content.xml, kept so that Save to the own folder edits it in place and so
        /// element lookups search it before the template defaults; it is null when the file is
        /// missing or lacks root/data.
        /// </summary>
        private XmlDocument _xmldocUserdata = null;
        /// <summary>
        /// Gates change tracking and notifications: anything set while this is false, including
        /// everything done inside Load and Clone, is neither recorded nor announced.
        /// </summary>
        private bool m_Loaded = false;

        private bool _isemptylayout = false;
        #region ctor
        /// <summary>
        /// Chains to the private constructor and then, for a real path, deletes and recreates this
        /// UUID's cache folder, so no cached image from an earlier instance with the same UUID
        /// survives. Clone goes through the private constructor and skips this clearing.
        /// </summary>
        public Presentation(Uri path, Guid id, bool isemptylayout, TemplateSpecialType specialType = TemplateSpecialType.None)
            : this(path, id)
        {
            _isemptylayout = isemptylayout;

            this._templateSpecialType = specialType;

            // A null path leaves FullPath empty; there is no UUID-specific cache folder to reset.
            if (string.IsNullOrEmpty(FullPath))
                return;

            #region clean TmpPath
            DirectoryIO.Delete(this.CachedImageRootPath.LocalPath);
            Directory.CreateDirectory(CachedImageRootPath.LocalPath);            

            #endregion
        }

        /// <summary>
        /// Takes FullPath from the Uri's local path. With no path it returns at once, leaving the
        /// UUID empty and the image holders null. The thumbnail holder also receives ThumbnailPath,
        /// the thumbnail.jpg in the folder, while the other two receive null in that position.
        /// </summary>
        private Presentation(Uri path, Guid id)
        {
            if (path != null)
            {
                FullPath = path.LocalPath;           
            }

            if (string.IsNullOrEmpty(FullPath))
                return;

            UUID = id;

            _thumbnailUpdated = new ZennoLix.Sign.Utility.FrugalMemoryImage(this.CachedImageRootPath, "updated", this.ThumbnailPath, ImageFormat.Jpeg);
            _imgStaticContent = new ZennoLix.Sign.Utility.FrugalMemoryImage(this.CachedImageRootPath, "static", null, IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT);
            _imgBackgound = new ZennoLix.Sign.Utility.FrugalMemoryImage(this.CachedImageRootPath, "background", null, IMAGE_FORMAT_SCREENSHOT_BACKGROUND);
        }

        /// <summary>
        /// Disposes whichever image holders exist; the null checks cover the screen-off sentinel,
        /// which never creates them.
        /// </summary>
        ~Presentation()
        {
            if (_thumbnailUpdated != null)
            {
                _thumbnailUpdated.Dispose();
                _thumbnailUpdated = null;
            }
            if (_imgStaticContent != null)
            {
                _imgStaticContent.Dispose();
                _imgStaticContent = null;
            }
            if (_imgBackgound != null)
            {
                _imgBackgound.Dispose();
                _imgBackgound = null;
            }
        }

        #endregion

        #region ICloneable
        /// <summary>
        /// Builds a new instance for the same folder and UUID through the private constructor. If
        /// this one is loaded, it copies images, switches, themes, group styles and every element
        /// with its content. Because the clone's loaded flag stays false until the end, none of
        /// this copying is recorded as a change or notified.
        /// </summary>
        public object Clone()
        {
            Presentation clonedObj = new Presentation(new Uri(this.FullPath), this.UUID) { IsEmptyLayout = this.IsEmptyLayout };

            if (this.IsLoaded)
            {
                // Each getter result is handed to the clone's holder and then disposed by the
                // using block.
                using (var img = this.Thumbnail)
                    clonedObj.UpdateThumbnail(img);
                using (var _img = this.ImgStaticContent)
                    clonedObj.ImgStaticContent = _img;
                using (var _img = this.BackgoundImage)
                    clonedObj.BackgoundImage = _img;

                // 先把影片等相關資訊都先帶出來
                clonedObj.LEDBlinkEnable = this.LEDBlinkEnable;
                clonedObj.LEDBlinkInterval = this.LEDBlinkInterval;
                clonedObj.IsBGMEnable = this.IsBGMEnable;
                clonedObj.IsLogoEnabled = this.IsLogoEnabled;

                // theme names
                clonedObj.ThemeNames = this.ThemeNames;
                clonedObj.CurrentTheme = this.CurrentTheme;

                clonedObj.TemplateSpecialType = this.TemplateSpecialType;

                // The TextStyle objects themselves are passed on, so both instances hold the same
                // style references, while element infos, playloops and logos are cloned below.
                foreach (KeyValuePair<string, TextStyle> kv in _dicGroupTextStyle)
                {
                    clonedObj.SetTextStyle(kv.Key, kv.Value);
                }

                foreach (string element_id in this.ElementIDs)
                {
                    ElementBaseInfo info;
                    if (!this.GetElementBaseInfo(element_id, out info))
                        continue;

                    // The element info is cloned, so later position or visibility edits on one
                    // instance do not show up in the other.
                    clonedObj.AddElement(element_id, info.Clone());

                    switch (info.ElementType)
                    {
                        case ELEMENT_TYPE.Playloop:
                        case ELEMENT_TYPE.BackgroundMusic:
                            // The clone gets its own Playloop, built from the ReadonlyPlayloop
                            // wrapper's Clone.
                            clonedObj.SetPlayloop(element_id, this.GetPlayloop(element_id).Clone());
                            break;
                        case ELEMENT_TYPE.Logo:
                            {
                                Logo logo = this.GetLogo(element_id);

                                // Written straight into the dictionary because SetLogo only
                                // updates the Item of an entry that already exists.
                                clonedObj._dicLogo.TryAdd(element_id, logo.Clone());
                            }
                            break;
                        case ELEMENT_TYPE.Text:
                            {
                                string strText = this.GetText(element_id);

                                // A null text means this element never had text set, so nothing is
                                // copied for it.
                                if (strText != null)
                                    clonedObj.SetText(element_id, strText);
                            }
                            break;
                    }
                }

            }

            // Set only after all content is in place, so the copying above ran with tracking off.
            clonedObj.IsLoaded = this.IsLoaded;

            return clonedObj;
        }
        #endregion

        #region Properties

        /// <summary>
        /// True only when the presentation has no Text element and the logo is switched off; for
        /// example, a single Text element makes it false whatever the logo setting.
        /// </summary>
        public bool SupportTouch
        {
            get
            {
                bool blHasText = false;

                foreach (KeyValuePair<string, ElementBaseInfo> kvp in _dicElementBaseInfo)
                {
                    if (kvp.Value.ElementType == ELEMENT_TYPE.Text)
                    {
                        blHasText = true;
                        break;
                    }
                }

                if (!blHasText)
                    if (!_logo_enabled) return true;

                return false;
            }
        }

        public Guid UUID
        {
            get { return _id; }
            private set { _id = value; }
        }

        public string FullPath
        {
            get { return _filesPath; }
            private set { _filesPath = value; }
        }

        /// <summary>
        /// Last component of FullPath; for example, C:\Shows\Lobby gives "Lobby". It is empty when
        /// FullPath is empty.
        /// </summary>
        private string ShortPath
        {
            get
            {
                if (string.Empty == this.FullPath)
                    return string.Empty;

                DirectoryInfo dir = new DirectoryInfo(this.FullPath);

                return dir.Name;
            }
        }

        /// <summary>
        /// Rebuilt on every call from the current Settings TmpPath, the cache_image folder name and
        /// this UUID.
        /// </summary>
        private Uri CachedImageRootPath
        {
            get
            {
                return new Uri(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().TmpPath, STR_CACHE_IMAGE, this.UUID.ToString()));
            }
        }

        public string BgmID
        {
            get { return ID_BGM; }
        }

        public bool IsLoaded
        {
            get { return m_Loaded; }
            private set { m_Loaded = value; }
        }

        /// <summary>
        /// Returns the concurrent dictionary's live key collection, so it reflects elements added
        /// later.
        /// </summary>
        public IEnumerable<string> ElementIDs
        {
            get { return _dicElementBaseInfo.Keys; }
        }

        /// <summary>
        /// True when any element or group change has been recorded since Load or Save, or when the
        /// theme, logo, BGM, blink or blink interval differs from its baseline. A text edited and
        /// then restored stays recorded, unlike the five compared settings.
        /// </summary>
        public bool IsChanged
        {
            get { return (_listContentChangedID.Count > 0 || _listChangedGroup.Count > 0 || _orgTheme != this.CurrentTheme || _org_logo_enabled != IsLogoEnabled || _org_bgm_enabled != IsBGMEnable || _org_ledBlinkEnable != LEDBlinkEnable || _org_ledBlinkInterval != LEDBlinkInterval); }
        }

        /// <summary>
        /// Reference comparison with the static sentinel, not a path or UUID check.
        /// </summary>
        public bool IsScreenOff
        {
            get { return (this == ScreenOff); }
        }
        #region Snapshot
        /// <summary>
        /// Null only when the holder does not exist, which is the case for the screen-off sentinel.
        /// </summary>
        public override Image Thumbnail
        {
            get {
                if (_thumbnailUpdated == null)
                    return null;

                return _thumbnailUpdated.Image;
            }
        }
        
        /// <summary>
        /// Stores the image through the memory-mode-aware helper. A non-null image also updates the
        /// cached resolution, while null clears the image but keeps the old size. It notifies only
        /// once loaded and never marks IsChanged.
        /// </summary>
        public void UpdateThumbnail(Image value)
        {
            this._update_frugal_memory_image(ref _thumbnailUpdated, value);

            if (value != null)
                this._resolution = value.Size;

            this._notify_thumbnail_changed();
        }

        public Image ImgStaticContent
        {
            get
            {
                return _imgStaticContent.Image;
            }
            set
            {
            this._update_frugal_memory_image(ref _imgStaticContent, value);
            }
        }

        public Image BackgoundImage
        {
            get
            {
                return _imgBackgound.Image;
            }
            set
            {
                this._update_frugal_memory_image(ref _imgBackgound, value);
            }
        }

        /// <summary>
        /// Assigns the image to the holder and, in Frugal mode, immediately calls DecreaseMemory on
        /// it; Normal mode leaves the holder as the assignment left it.
        /// </summary>
        private void _update_frugal_memory_image(ref FrugalMemoryImage fmimage, Image value)
        {
            fmimage.Image = value;

            if (MemoryMode.Frugal == this.UsingMemoryMode)
            {
                fmimage.DecreaseMemory();
            }
        }

        /// <summary>
        /// The image paths all lie under FullPath; Save and Duplicate call the same private
        /// builders with another root to write into a different folder.
        /// </summary>
        public Uri ThumbnailPath
        {
            get { return _get_imagepath_thumbnail(this.FullPath); }
        }

        public Uri ImgStaticContentPath
        {
            get { return _get_imagepath_static_content(this.FullPath); }
        }

        public Uri ImgBackgroundPath
        {
            get { return _get_imagepath_background(this.FullPath); }
        }

        /// <summary>
        /// On first use with an empty cached size, it reads the thumbnail size and keeps it. If
        /// there is no thumbnail the size stays 0x0, and the thumbnail is checked again on the next
        /// call.
        /// </summary>
        public Size Resolution
        {
            get
            {
                if (_resolution.IsEmpty)
                {
                    using (Image img = this.Thumbnail)
                        _resolution = (img == null) ? new Size() : this.Thumbnail.Size;
                }
                return _resolution;
            }
        }

        public int PixelWidth
        {
            get { return this.Resolution.Width; }
        }

        public int PixelHeight
        {
            get { return this.Resolution.Height; }
        }
        #endregion

        /// <summary>
        /// These four switches follow one pattern: they update only on a real change, send a null
        /// notification only once loaded, and do no list tracking, because IsChanged compares them
        /// with the org_ fields instead.
        /// </summary>
        public bool LEDBlinkEnable
        {
            get { return _ledBlinkEnable; }
            set
            {
                if (_ledBlinkEnable != value)
                {
                    _ledBlinkEnable = value;

                    if (m_Loaded)
                        this.Notify(null);
                }
            }
        }

        /// <summary>
        /// The interval is compared with exact double equality, both here and in IsChanged.
        /// </summary>
        public double LEDBlinkInterval
        {
            get { return _ledBlinkInterval; }
            set
            {
                if (_ledBlinkInterval != value)
                {
                    _ledBlinkInterval = value;

                    if (m_Loaded)
                        this.Notify(null);
                }
            }
        }

        public bool IsLogoEnabled
        {
            get { return _logo_enabled; }
            set
            {
                if (_logo_enabled != value)
                {
                    _logo_enabled = value;

                    if (m_Loaded)
                        this.Notify(null);
                }
            }
        }

        public bool IsBGMEnable
        {
            get { return _bgm_enabled; }
            set
            {
                if (_bgm_enabled != value)
                {
                    _bgm_enabled = value;

                    if (m_Loaded)
                        this.Notify(null);
                }
            }
        }

        /// <summary>
        /// Set only by the public constructor or by Clone's initializer; Duplicate passes it on to
        /// the new instance.
        /// </summary>
        public bool IsEmptyLayout
        {
            get { return _isemptylayout; }
            private set { this._isemptylayout = value; }
        }
        /// <summary>
        /// Passed through the public constructor and copied by Clone and Duplicate; nothing else in
        /// this class reads it.
        /// </summary>
        TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;
        public TemplateSpecialType TemplateSpecialType
        {
            get { return _templateSpecialType; }
            set { this._templateSpecialType = value; }
        }
        #endregion

        #region ElementBaseInfo
        /// <summary>
        /// Returns false with a null info for an unknown ID; the returned info is the stored
        /// object, so changing it bypasses change tracking.
        /// </summary>
        public bool GetElementBaseInfo(string id, out ElementBaseInfo info)
        {
            return _dicElementBaseInfo.TryGetValue(id, out info);
        }

        /// <summary>
        /// Unknown IDs map to ELEMENT_TYPE.Unknown instead of failing.
        /// </summary>
        public ELEMENT_TYPE GetElementType(string id)
        {
            ElementBaseInfo info;

            if (this.GetElementBaseInfo(id, out info))
                return info.ElementType;

            return ELEMENT_TYPE.Unknown;
        }
        #endregion

        #region Memento
        /// <summary>
        /// Returns an empty memento when nothing has changed. Otherwise it records the theme only
        /// if it differs from the baseline, always records the logo switch, and records content
        /// only for changed element IDs and changed groups, plus copies of the three images. The
        /// LED and BGM settings are not part of the memento.
        /// </summary>
        public IMemento<Presentation> CreateMemento()
        {
            PresentationMemento memento = new PresentationMemento();

            if (IsChanged)
            {
                if (_orgTheme != CurrentTheme)
                    memento.Theme = CurrentTheme;

                memento.IsLogoEnabled = IsLogoEnabled;

                Dictionary<string, string> dicText = new Dictionary<string, string>();
                Dictionary<string, Logo> dicLogo = new Dictionary<string, Logo>();
                Dictionary<string, TextStyle> dicTextStyle = new Dictionary<string, TextStyle>();
                Dictionary<string, Playloops.ReadonlyPlayloop> dicPlayloop = new Dictionary<string, Playloops.ReadonlyPlayloop>();
                Dictionary<string, PresentationMemento.ElementInfo> dicElementData = new Dictionary<string, PresentationMemento.ElementInfo>();

                ElementBaseInfo info;
                foreach (string id in _listContentChangedID)
                {
                    // Recorded IDs with no element info are skipped.
                    if (_dicElementBaseInfo.TryGetValue(id, out info) == false)
                        continue;

                    switch (info.ElementType)
                    {
                        case ELEMENT_TYPE.Text:
                            {
                                string strText;

                                if (_dicUserText.TryGetValue(id, out strText))
                                    dicText[id] = strText;
                            }
                            break;
                        case ELEMENT_TYPE.Playloop:
                        case ELEMENT_TYPE.BackgroundMusic:
                            {
                                // Stores what GetPlayloop returns; SetMemento clones it again when
                                // the memento is applied.
                                dicPlayloop[id] = GetPlayloop(id);

                                // Only dynamically positioned playloop elements carry their
                                // rectangle and visibility into the memento; Text and Logo
                                // elements do not.
                                if (info.PositionType == ElementBaseInfo.POSITION_TYPE.Dynamic)
                                {
                                    dicElementData[id] = new PresentationMemento.ElementInfo() { rect = info.Rect, visibility = info.Display };
                                }
                            }
                            break;
                        case ELEMENT_TYPE.Logo:
                            {
                                Logo logo = GetLogo(id);

                                // Logos are cloned now, so later edits to the live Logo do not
                                // leak into the memento.
                                if (logo != null)
                                    dicLogo[id] = logo.Clone();
                            }
                            break;
                    }
                }

                // Group styles are captured by reference, the same objects held in the dictionary.
                TextStyle textstyle;
                foreach (string groupname in _listChangedGroup)
                {
                    if (_dicGroupTextStyle.TryGetValue(groupname, out textstyle))
                    {
                        dicTextStyle[groupname] = textstyle;
                    }
                }

                // Empty maps are left null so that SetMemento's null checks skip those sections
                // entirely.
                if (dicText.Count > 0)
                    memento.Text = dicText;

                if (dicPlayloop.Count > 0)
                    memento.Playloop = dicPlayloop;

                if (dicLogo.Count > 0)
                    memento.Logo = dicLogo;

                if (dicTextStyle.Count > 0)
                    memento.GroupTextStyle = dicTextStyle;

                if (dicElementData.Count > 0)
                    memento.ElementData = dicElementData;

                #region ScreenShot
                // Each image is cloned into the memento and the getter's result is then disposed,
                // so the memento holds its own image objects.
                using (Image img = this.Thumbnail)
                    if (img != null)
                        memento.ScreenShot = (Image)img.Clone();

                using (Image img = this.ImgStaticContent)
                    if (img != null)
                        memento.StaticContentScreenShot = (Image)img.Clone();

                using (Image img = this.BackgoundImage)
                    if (img != null)
                        memento.BackgoundImage = (Image)img.Clone();
                #endregion
            }

            return memento;
        }

        /// <summary>
        /// Ignores any IMemento that is not a PresentationMemento. It applies the values through
        /// the public setters in a fixed order (theme, logo switch, text, playloops, logos, styles,
        /// positions, images), so when loaded, every applied difference is recorded and notified.
        /// </summary>
        public void SetMemento(IMemento<Presentation> memento)
        {
            if (memento is PresentationMemento)
            {
                PresentationMemento presentationMemento = (PresentationMemento)memento;

                // An empty string means the memento did not record a theme change, so the current
                // theme is kept.
                if (presentationMemento.Theme != string.Empty)
                    CurrentTheme = presentationMemento.Theme;

                IsLogoEnabled = presentationMemento.IsLogoEnabled;

                if (presentationMemento.Text != null)
                    foreach (KeyValuePair<string, string> kv in presentationMemento.Text)
                    {
                        this.SetText(kv.Key, kv.Value);
                    }

                if (presentationMemento.Playloop != null)
                    foreach (KeyValuePair<string, Playloops.ReadonlyPlayloop> kv in presentationMemento.Playloop)
                    {
                        // The stored playloop is cloned again here, so the same memento can be
                        // applied more than once without sharing one Playloop.
                        this.SetPlayloop(kv.Key, kv.Value.Clone());
                    }

                if (presentationMemento.Logo != null)
                    foreach (KeyValuePair<string, Logo> kv in presentationMemento.Logo)
                    {
                        // SetLogo replaces only the Item of an existing entry; logo IDs missing
                        // from this presentation are ignored.
                        this.SetLogo(kv.Key, kv.Value.Clone().Item);
                    }

                if (presentationMemento.GroupTextStyle != null)
                    foreach (KeyValuePair<string, TextStyle> kv in presentationMemento.GroupTextStyle)
                    {
                        this.SetTextStyle(kv.Key, kv.Value);
                    }

                if (presentationMemento.ElementData != null)
                    foreach (KeyValuePair<string, PresentationMemento.ElementInfo> kv in presentationMemento.ElementData)
                    {
                        // SetElementPosition ignores Rectangle.Empty and unchanged rectangles, and
                        // both calls ignore unknown IDs.
                        SetElementPosition(kv.Key, kv.Value.rect);
                        SetElementVisibility(kv.Key, kv.Value.visibility);
                    }

                #region ScreenShot
                // The memento's own Image objects are handed to the holders, not copies of them.
                if (presentationMemento.ScreenShot != null)
                    this.UpdateThumbnail(presentationMemento.ScreenShot);

                if (presentationMemento.StaticContentScreenShot != null)
                    this.ImgStaticContent = presentationMemento.StaticContentScreenShot;

                if (presentationMemento.BackgoundImage != null)
                    this.BackgoundImage = presentationMemento.BackgoundImage;
                #endregion
            }
        }

        /// <summary>
        /// Holds only the parts that changed; null maps and an empty theme mean "leave as is" when
        /// it is applied.
        /// </summary>
        private class PresentationMemento : IMemento<Presentation>
        {
            /// <summary>
            /// Applies this memento to the target, then returns a fresh memento of the target's
            /// resulting state built by CreateMemento.
            /// </summary>
            public IMemento<Presentation> Restore(Presentation target)
            {
                target.SetMemento(this);
                return target.CreateMemento();
            }

            private string _theme = string.Empty;

            public string Theme
            {
                get { return _theme; }
                set { _theme = value; }
            }

            private Dictionary<string, string> _dicText;
            public Dictionary<string, string> Text
            {
                get { return _dicText; }
                set { _dicText = value; }
            }

            private Dictionary<string, Playloops.ReadonlyPlayloop> _dicPlayloop;
            public Dictionary<string, Playloops.ReadonlyPlayloop> Playloop
            {
                get { return _dicPlayloop; }
                set { _dicPlayloop = value; }
            }

            private Dictionary<string, Logo> _dicLogo;
            public Dictionary<string, Logo> Logo
            {
                get { return _dicLogo; }
                set { _dicLogo = value; }
            }

            private Dictionary<string, TextStyle> _dicGroupTextStyle;
            public Dictionary<string, TextStyle> GroupTextStyle
            {
                get { return _dicGroupTextStyle; }
                set { _dicGroupTextStyle = value; }
            }

            private bool _logo_enabled;
            public bool IsLogoEnabled
            {
                get { return _logo_enabled; }
                set { _logo_enabled = value; }
            }

            #region ScreenShot
            private System.Drawing.Image _imgScreenShot;
            public Image ScreenShot
            {
                get { return _imgScreenShot; }
                set { _imgScreenShot = value; }
            }

            private System.Drawing.Image _imgStaticContent;
            public Image StaticContentScreenShot
            {
                get { return _imgStaticContent; }
                set { _imgStaticContent = value; }
            }

            private System.Drawing.Image _imgBackground;
            public Image BackgoundImage
            {
                get { return _imgBackground; }
                set { _imgBackground = value; }
            }
            #endregion

            /// <summary>
            /// Value copy of one element's rectangle and visibility, used only for dynamically
            /// positioned playloop elements.
            /// </summary>
            public struct ElementInfo
            {
                public Rectangle rect;
                public ElementBaseInfo.Visibility visibility;
            }

            private Dictionary<string, ElementInfo> _elementData;

            public Dictionary<string, ElementInfo> ElementData
            {
                get { return _elementData; }
                set { _elementData = value; }
            }
        }
        #endregion

        #region Playloop
        /// <summary>
        /// Adds or replaces the playloop for the ID and records the change once loaded, even when
        /// the same loop is set again.
        /// </summary>
        public void SetPlayloop(string id, Playloops.Playloop playloop)
        {
            _dicPlayloop[id] = playloop;
            this._notify_element_content_changed(id);
        }

        /// <summary>
        /// Returns null for an ID with no playloop, otherwise a ReadonlyPlayloop built around the
        /// stored loop.
        /// </summary>
        public Playloops.ReadonlyPlayloop GetPlayloop(string id)
        {
            Playloops.Playloop playloop = null;

            if (_dicPlayloop.TryGetValue(id, out playloop))
                return new Playloops.ReadonlyPlayloop(playloop);

            return null;
        }

        /// <summary>
        /// Returns false for an unknown ID, a null item or an index at or past the end; with 3
        /// items, index 2 replaces the last and index 3 fails.
        /// </summary>
        public bool SetPlayloopItem(string id, int index, Playloops.Playitem item)
        {
            Playloops.Playloop playloop = null;

            if (_dicPlayloop.TryGetValue(id, out playloop) == false || (item == null))
                return false;

            if (index >= playloop.Items.Count)
                return false;

            playloop.Items[index] = item;
            this._notify_element_content_changed(id);

            return true;
        }

        /// <summary>
        /// The caller gets a clone of the item, so changing it does not touch the stored loop or
        /// its change tracking.
        /// </summary>
        public bool GetPlayloopItem(out Playloops.Playitem item, string id, int index)
        {
            item = null;

            Playloops.Playloop playloop = null;

            if (_dicPlayloop.TryGetValue(id, out playloop) == false)
                return false;

            if (index >= playloop.Items.Count)
                return false;

            item = playloop.Items[index].Clone();

            return true;
        }

        /// <summary>
        /// Appends without any duplicate check and records the change; returns false only for an
        /// unknown ID or a null item.
        /// </summary>
        public bool AddPlayloopItem(string id, Playloops.Playitem item)
        {
            Playloops.Playloop playloop = null;

            if (_dicPlayloop.TryGetValue(id, out playloop) == false || (item == null))
                return false;

            playloop.Items.Add(item);
            this._notify_element_content_changed(id);

            return true;
        }

        #endregion

        #region Text
        /// <summary>
        /// Null means no text has been set for this ID, which callers such as Clone use to skip it.
        /// </summary>
        public string GetText(string id)
        {
            string strUserTxt;

            if (_dicUserText.TryGetValue(id, out strUserTxt))
                return strUserTxt;

            return null;
        }

        /// <summary>
        /// Records a change only when the ID is new or the text differs; setting "Hello" twice
        /// leaves the second call without effect.
        /// </summary>
        public void SetText(string id, string inputText)
        {
            bool changed = false;
            string strSignedized;

            if (_dicUserText.TryGetValue(id, out strSignedized))
            {
                if (strSignedized != inputText)
                {
                    _dicUserText[id] = inputText;
                    changed = true;
                }
            }
            else
            {
                _dicUserText.TryAdd(id, inputText);
                changed = true;
            }

            if (changed)
                this._notify_element_content_changed(id);
        }
        #endregion

        #region TextStyle
        public bool GetTextStyle(string groupname, out TextStyle tstyle)
        {
            return _dicGroupTextStyle.TryGetValue(groupname, out tstyle);
        }

        /// <summary>
        /// Returns early when the stored style compares equal with ==. Otherwise AddOrUpdate stores
        /// tstyle for both the add and update cases, and the group is recorded once loaded.
        /// </summary>
        public void SetTextStyle(string groupname, TextStyle tstyle)
        {
            TextStyle org;

            if (_dicGroupTextStyle.TryGetValue(groupname, out org) && org == tstyle)
                return;

            _dicGroupTextStyle.AddOrUpdate(
                    groupname,
                    tstyle,
                    (key, oldValue) => oldValue = tstyle
                    );

            this._notify_group_changed(groupname);
        }

        /// <summary>
        /// Records the group only if a style was actually removed; Save then deletes that group's
        /// node from the XML.
        /// </summary>
        public void ClearTextStyle(string groupname)
        {
            TextStyle org;
            if (_dicGroupTextStyle.TryRemove(groupname, out org))
                this._notify_group_changed(groupname);
        }
#endregion

        #region Logo
        /// <summary>
        /// True as soon as any logo entry exists; after Load that means at least one Logo element
        /// was defined.
        /// </summary>
        public bool HasLogoElement()
        {
            return (_dicLogo.Count > 0);
        }

        /// <summary>
        /// Returns false for a null item or an ID without a logo entry. Otherwise it changes the
        /// existing Logo object's Item in place, so anyone holding that Logo from GetLogo sees the
        /// change.
        /// </summary>
        public bool SetLogo(string id, ImagePlayitem item)
        {
            if (item == null) return false;

            if (_dicLogo.ContainsKey(id) == false) return false;

            _dicLogo[id].Item = item;
            this._notify_element_content_changed(id);

            return true;
        }

        /// <summary>
        /// Replaces the entry with an empty Logo instead of removing it, so the ID keeps an entry
        /// and the change is recorded.
        /// </summary>
        private void _clear_logo(string id)
        {
            if (_dicLogo.ContainsKey(id))
            {
                _dicLogo[id] = new Logo();
                this._notify_element_content_changed(id);
            }
        }

        /// <summary>
        /// Returns the stored Logo itself, not a copy; changes made through it are not tracked.
        /// </summary>
        public Logo GetLogo(string id)
        {
            Logo item = null;

            if (_dicLogo.TryGetValue(id, out item))
            {
                return item;
            }

            return null;
        }
        #endregion

        #region Element
        /// <summary>
        /// Returns false and keeps the existing info when the ID is already present; a change is
        /// recorded only when loaded.
        /// </summary>
        public bool AddElement(string id, ElementBaseInfo info)
        {
            bool success = this._add_element(id, info);

            if (success)
                this._notify_element_content_changed(id);

            return success;
        }

        private bool _add_element(string id, ElementBaseInfo info)
        {
            return _dicElementBaseInfo.TryAdd(id, info);
        }

        /// <summary>
        /// Unknown IDs are ignored, and only a real change in visibility is stored and recorded.
        /// </summary>
        public void SetElementVisibility(string id, ElementBaseInfo.Visibility display)
        {
            if (_dicElementBaseInfo.ContainsKey(id) == false)
                return;

            if (_dicElementBaseInfo[id].Display != display)
            {
                _dicElementBaseInfo[id].Display = display;
                this._notify_element_content_changed(id);
            }
        }

        /// <summary>
        /// Ignores unknown IDs, an unchanged rectangle and Rectangle.Empty. The rectangle is stored
        /// for every element, but only Dynamic ones are recorded as changed, because only those are
        /// written as elementinfo nodes.
        /// </summary>
        public void SetElementPosition(string id, Rectangle rect)
        {
            ElementBaseInfo info;
            if (GetElementBaseInfo(id, out info)
                && info.Rect != rect && rect != Rectangle.Empty)
            {
                info.Rect = rect;

                if (ElementBaseInfo.POSITION_TYPE.Dynamic == info.PositionType)
                    this._notify_element_content_changed(id);
            }
        }
        #endregion

        #region template.runtime.js
        #region Theme
        /// <summary>
        /// Supplied from outside; _load_user_data and _write_userdata_xml do nothing with the theme
        /// while this is null.
        /// </summary>
        public string[] ThemeNames
        {
            get { return _arrayThemeName; }
            set { _arrayThemeName = value; }
        }

        /// <summary>
        /// Notifies on a real change once loaded. While the baseline is empty, any assignment also
        /// becomes the baseline; for example, setting "Dark" first and "Light" later makes
        /// IsChanged true.
        /// </summary>
        public string CurrentTheme
        {
            get { return _strCurrentTheme; }
            set
            {
                if (_strCurrentTheme != value)
                {
                    _strCurrentTheme = value;

                    if (m_Loaded)
                        this.Notify(null);
                }

                if (_orgTheme == string.Empty)
                    _orgTheme = value;
            }
        }
        #endregion

        /// <summary>
        /// The order matters. The BGM element is added first so its playloop gets loaded. User data
        /// is parsed before element content, because content lookups search _xmldocUserdata first.
        /// Settings come last. Tracking is off throughout, and TryAdd in the helpers keeps any
        /// playloop or logo entry already present for an ID.
        /// </summary>
        public bool Load()
        {
            m_Loaded = false;

            if (_dicElementBaseInfo.Count <= 0)
                return false;

            _add_bgm_element();

            this._load_user_data();
            this._load_element_content();
            this._load_setting();

            m_Loaded = true;

            // Clears any changes recorded before this load, so a freshly loaded presentation
            // reports IsChanged only through its settings baselines.
            _listContentChangedID.Clear();
            _listChangedGroup.Clear();

            return true;
        }

        /// <summary>
        /// Returns false when there are no elements. If something changed, it writes the user XML
        /// and the three images in parallel. WaitAll rethrows a failure as an AggregateException
        /// after the tasks are disposed, and in that case the lists and baselines below are not
        /// reset.
        /// </summary>
        public bool Save()
        {
            if (_dicElementBaseInfo.Count <= 0)
                return false;

            if (IsChanged)
            {
                Task[] tasks = new Task[]{
                    Task.Factory.StartNew(() => this._save_user_data(this.FullPath))
                    ,Task.Factory.StartNew(() => this._save_image_thumbnail(this.FullPath))
                    ,Task.Factory.StartNew(() => this._save_image_static_content(this.FullPath))
                    ,Task.Factory.StartNew(() => this._save_image_background(this.FullPath))
                };

                try
                {
                    Task.WaitAll(tasks);
                }
                finally
                {
                    foreach (Task t in tasks)
                        t.Dispose();
                }
            }

            // Clearing the change lists and copying the current settings into the baselines makes
            // IsChanged false after a successful save.
            _listContentChangedID.Clear();
            _listChangedGroup.Clear();

            // ThemeName
            _orgTheme = CurrentTheme;

            _org_logo_enabled = IsLogoEnabled;
            _org_bgm_enabled = IsBGMEnable;
            _org_ledBlinkEnable = LEDBlinkEnable;
            _org_ledBlinkInterval = LEDBlinkInterval;

            return true;
        }

        /// <summary>
        /// Copies the whole folder to newpath and, if there are unsaved changes, writes them into
        /// the copy only, leaving this instance's change lists untouched. It returns a new,
        /// unloaded instance with no elements; the screen-off sentinel and an unchanged path return
        /// the sentinel and this instance.
        /// </summary>
        public Presentation Duplicate(Uri newpath, Guid newid)
        {
            if (this.IsScreenOff)
                return Presentation.ScreenOff;

            Uri oldpath = new Uri(this.FullPath);

            // Uri equality compares the two paths in their Uri form.
            if (newpath.Equals(oldpath))
                return this;


            string strNewDirPath = newpath.LocalPath;

            DirectoryIO.Copy(oldpath.LocalPath, strNewDirPath, true);

            if (this.IsChanged)
            {
                this._save_user_data(strNewDirPath);
                this._save_image_thumbnail(strNewDirPath);
                this._save_image_static_content(strNewDirPath);
                this._save_image_background(strNewDirPath);
            }

            return new Presentation(newpath, newid, this.IsEmptyLayout, this.TemplateSpecialType);
        }
        #endregion

        #region Fix Files
        /// <summary>
        /// Rebuilds each playloop without the file items whose path is empty or missing on disk,
        /// and replaces the loop only if an item was dropped. Logos whose file is missing are
        /// cleared. It returns the distinct URIs of the missing, non-empty paths.
        /// </summary>
        public IEnumerable<Uri> RemoveInvalidFile()
        {
            List<Uri> lstRemovedFiles = new List<Uri>();
            //
            foreach (KeyValuePair<string, Playloop> kv in _dicPlayloop)
            {
                bool blChanged = false;
                Playloop loop = new Playloop();
                // For example, [existing a.jpg, missing b.mp4, an item that is not a file] becomes
                // [a.jpg, that item], and b.mp4's URI is returned.
                foreach (Playitem pObj in kv.Value.Items)
                {
                    var pItemObj = pObj as FilePlayitem;
                    if (pItemObj != null)
                    {
                        // Relative paths are resolved against FullPath before the existence check.
                        var itemUri = this._get_fullpath(pItemObj.FilePath);
                        if (itemUri == null || !File.Exists(itemUri.LocalPath))
                        {
                            blChanged = true;
                            if (itemUri != null)
                            {
                                lstRemovedFiles.Add(itemUri);
                            }
                            continue;
                        }
                    }
                    //
                    loop.Items.Add(pObj);
                }
                //
                if (blChanged)
                {
                    // Replacing entries while enumerating the same ConcurrentDictionary is
                    // permitted by that type's enumerator.
                    this.SetPlayloop(kv.Key, loop);
                }
            }
            //
            foreach (KeyValuePair<string, Logo> kv in _dicLogo) 
            {
                var logo = kv.Value;

                if (logo == null) continue;
                
                var imgItem = logo.Item;
                if (imgItem == null) continue;

                var itemPath = this._get_fullpath(imgItem.FilePath);
                if (itemPath == null || !File.Exists(itemPath.LocalPath))
                {
                    _clear_logo(kv.Key);
                    if (itemPath != null)
                    {
                        lstRemovedFiles.Add(itemPath);
                    }
                }
            }
            //
            return lstRemovedFiles.Distinct();
        }
        
        /// <summary>
        /// Refreshes the stored last-write times of file items in playloops and logos. It records
        /// each element whose file changed on disk and returns the distinct URIs of those files.
        /// </summary>
        public IEnumerable<Uri> UpdateFileModifyTime()
        {
            List<Uri> result_list = new List<Uri>();
            foreach (KeyValuePair<string, Playloop> kv in _dicPlayloop)
            {
                foreach (Playitem pObj in kv.Value.Items)
                {
                    if (_update_fileitem_modify_time(ref result_list, pObj as FilePlayitem))
                    {
                        this._notify_element_content_changed(kv.Key);
                    }
                }
            }
            //
            foreach (KeyValuePair<string, Logo> kv in _dicLogo)
            {
                Logo logo = kv.Value;

                if (logo != null && _update_fileitem_modify_time(ref result_list, logo.Item))
                {
                    this._notify_element_content_changed(kv.Key);
                }
            }
            //
            return result_list.Distinct();
        }

        /// <summary>
        /// With no stored time (DateTime.MinValue), it stores the current time and returns false.
        /// With a different stored time, it stores the new one, adds the path and returns true. A
        /// missing or empty path returns false.
        /// </summary>
        private bool _update_fileitem_modify_time(ref List<Uri> updatedFiles, FilePlayitem item)
        {
            bool bRet = false;
            if (item == null)
                return false;
            //
            Uri itemPath = this._get_fullpath(item.FilePath);
            if (itemPath != null && File.Exists(itemPath.LocalPath))
            {
                DateTime currentModifyTime = File.GetLastWriteTime(itemPath.LocalPath);
                if (item.FileModifyTime != DateTime.MinValue)
                {
                    if (item.FileModifyTime != currentModifyTime)
                    {
                        item.FileModifyTime = currentModifyTime;
                        updatedFiles.Add(itemPath);

                        bRet = true;
                    }
                }
                else
                {
                    item.FileModifyTime = currentModifyTime;
                }
            }
            return bRet;
        }
        #endregion

        #region Load & Save
        #region Load
        /// <summary>
        /// The BGM element has a fixed position and an empty rectangle; if it already exists,
        /// TryAdd leaves it unchanged.
        /// </summary>
        private void _add_bgm_element()
        {
            this._add_element(ID_BGM, new ElementBaseInfo()
            {
                GroupName = ID_BGM,
                ZIndex = 0,
                ElementType = ELEMENT_TYPE.BackgroundMusic, 
                ContentFilter = CONTENT_FILTER.None, 
                PositionType = ElementBaseInfo.POSITION_TYPE.Fix, 
                Rect = Rectangle.Empty
            });
        }

        /// <summary>
        /// Reads UserResource/content.xml. The theme survives only if ThemeNames contains it. Text
        /// comes from node/content, Dynamic element positions from elementinfo nodes, and group
        /// styles from group nodes. A missing file or missing root/data leaves _xmldocUserdata
        /// null.
        /// </summary>
        private void _load_user_data()
        {
            string strContentXmlPath = Path.Combine(this.FullPath, Presentation.STR_USER_RESOURCE, STR_CONTENT_XML);
            _xmldocUserdata = null;

            if (File.Exists(strContentXmlPath) == false)
                return;

            _xmldocUserdata = new XmlDocument();
            _xmldocUserdata.Load(strContentXmlPath);

            XmlNode root = _xmldocUserdata.SelectSingleNode("root/data");

            if (root == null)
            {
                _xmldocUserdata = null;
                return;
            }

            XmlNode node_theme = root.SelectSingleNode("theme");
            if (node_theme != null)
            {
                string strTheme = node_theme.InnerText;

                // With ThemeNames ["Dark", "Light"], a stored "Light" becomes both the current and
                // the baseline theme; a stored "Blue", or a null ThemeNames, removes the theme
                // node from the in-memory document.
                if (this.ThemeNames != null && Array.FindIndex<string>(this.ThemeNames, (s) => s.Equals(strTheme)) >= 0)
                {
                    CurrentTheme = strTheme;
                    _orgTheme = strTheme;
                }
                else
                {
                    // 移除 Template 不支援的項目
                    root.RemoveChild(node_theme);
                    CurrentTheme = string.Empty;
                }
            }

            XmlNodeList xmlNodes = root.SelectNodes("node[@id]");

            foreach (XmlNode node in xmlNodes)
            {
                // The [@id] predicate guarantees that the attribute exists; IDs without a matching
                // element are skipped.
                string id = node.Attributes["id"].Value;

                if (!string.IsNullOrEmpty(id) && _dicElementBaseInfo.TryGetValue(id, out ElementBaseInfo elementInfo))
                {
                    switch (elementInfo.ElementType)
                    {
                        case ELEMENT_TYPE.Text:
                            {
                                // Each content child is applied in order through SetText, so when
                                // there are several, the last one wins; tracking is off, so none
                                // is recorded.
                                for (int i = 0; i < node.ChildNodes.Count; i++)
                                {
                                    if ("content".Equals(node.ChildNodes[i].Name))
                                        SetText(id, node.ChildNodes[i].InnerText);
                                }
                            }
                            break;
                    }
                }
            }

            {
                XmlNodeList nodes = root.SelectNodes("elementinfo[@id]");
                foreach (XmlNode node in nodes)
                {
                    string id = node.Attributes["id"].Value;

                    if (!string.IsNullOrEmpty(id) && _dicElementBaseInfo.TryGetValue(id, out ElementBaseInfo info))
                    {
                        // Only Dynamic elements take their position from user data, and of the
                        // deserialized info only the rectangle and visibility are applied; the
                        // rest of the stored info stays as defined.
                        if (ElementBaseInfo.POSITION_TYPE.Dynamic == info.PositionType)
                        {
                            string xmlToDeserialize = node.InnerXml;

                            var restored = GenericSerializer.Deserialize<ElementBaseInfo>(xmlToDeserialize);

                            if (restored != null)
                            {
                                this.SetElementPosition(id, restored.Rect);
                                this.SetElementVisibility(id, restored.Display);
                            }
                        }
                    }
                }
            }

            {
                XmlNodeList nodes = root.SelectNodes("group[@name]");
                foreach (XmlNode node in nodes)
                {
                    string name = node.Attributes["name"].Value;

                    // Group names are not checked against the elements; any named group with a
                    // style that deserializes is stored.
                    if (!string.IsNullOrEmpty(name))
                    {
                        string xmlToDeserialize = node.InnerXml;

                        var restored = GenericSerializer.Deserialize<TextStyle>(xmlToDeserialize);

                        if (restored != null)
                        {
                            this.SetTextStyle(name, restored);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the switches from user data, or from the template defaults when the user file has
        /// no root/data. The nodes are nested: bgm is read only if logo exists, and Lightbar only
        /// if bgm exists. Returning early requires the Lightbar node; otherwise, and on any
        /// exception, the logo and BGM flags and their baselines end up false.
        /// </summary>
        private void _load_setting()
        {
            XmlDocument docDefaultContent = this._getXmldocDefaultContent();

            XmlNode node = null;

            try
            {
                if (_xmldocUserdata != null)
                    node = _xmldocUserdata.SelectSingleNode("root/data");
                if (node == null && docDefaultContent != null)
                    node = docDefaultContent.SelectSingleNode("root/data");

                if (node != null)
                {
                    XmlNode logonode = node.SelectSingleNode("logo[@enabled]");

                    if (logonode != null)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case, which matches
                        // the bool.ToString output written by _write_userdata_xml.
                        _org_logo_enabled = Convert.ToBoolean(logonode.Attributes["enabled"].Value);

                        _logo_enabled = _org_logo_enabled;

                        XmlNode bgmnode = node.SelectSingleNode("bgm[@enabled]");

                        if (bgmnode != null)
                        {
                            _org_bgm_enabled = Convert.ToBoolean(bgmnode.Attributes["enabled"].Value);
                            _bgm_enabled = _org_bgm_enabled;

                            XmlNode ledNode = node.SelectSingleNode("Lightbar");

                            if (ledNode != null)
                            {
                                if (ledNode.Attributes["blink"] != null)
                                    _ledBlinkEnable = _org_ledBlinkEnable = Convert.ToBoolean(ledNode.Attributes["blink"].Value);
                                if (ledNode.Attributes["blinkInterval"] != null)
                                    _ledBlinkInterval = _org_ledBlinkInterval = Convert.ToDouble(ledNode.Attributes["blinkInterval"].Value);
                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // This is reached when no node was found, when the nesting stops early or when parsing
            // throws; LED values keep whatever they held.
            _org_logo_enabled = _logo_enabled = false;
            _org_bgm_enabled = _bgm_enabled = false;
        }

        /// <summary>
        /// Parses the template's root content.xml again on every call; returns null when the file
        /// is absent or cannot be parsed.
        /// </summary>
        private XmlDocument _getXmldocDefaultContent()
        {
            string contentXmlPath = Path.Combine(this.FullPath, Presentation.STR_CONTENT_XML);

            XmlDocument docDefaultContent = null;

            if (File.Exists(contentXmlPath))
            {
                docDefaultContent = new XmlDocument();

                try
                {
                    docDefaultContent.Load(contentXmlPath);
                }
                catch
                {
                    docDefaultContent = null;
                }
            }

            return docDefaultContent;
        }

        private bool _tryGetXmlToserialize(string id, ref string xmlToserialize)
        {
            XmlDocument docDefaultContent = this._getXmldocDefaultContent();

            XmlNodeList nodes = null;
            string path = string.Format("root/data/node[@id='{0}']", id);
            try
            {
                if (_xmldocUserdata != null)
                {
                    nodes = _xmldocUserdata.SelectNodes(path);
                }

                if (nodes == null || nodes.Count == 0)
                {
                    if (docDefaultContent != null)
                    {
                        nodes = docDefaultContent.SelectNodes(path);
                    }
                }

                if (nodes != null && nodes.Count > 0)
                {
                    xmlToserialize = nodes[0].InnerXml;

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Deserializes the element's playloop and turns every file item path into an absolute
        /// local path; for example, FullPath C:\P with "UserResource/img/a.jpg" becomes
        /// C:\P\UserResource\img\a.jpg. Any failure leaves an empty Playloop, so every playloop
        /// element gets an entry.
        /// </summary>
        private void _getPlayloopFromXml(string id)
        {
            string xmlToserialize = string.Empty;
            bool loaded = false;

            if (this._tryGetXmlToserialize(id, ref xmlToserialize))
            {
                try
                {
                    var playloop = Playloops.GenericSerializer.Deserialize<Playloop>(xmlToserialize);

                    if (playloop != null)
                    {
                        foreach (Playitem item in playloop.Items)
                        {
                            Type t = item.GetType();

                            // IsSubclassOf matches only types derived from FilePlayitem, not
                            // FilePlayitem itself.
                            if (t.IsSubclassOf(typeof(FilePlayitem)))
                            {
                                FilePlayitem fpObj = (FilePlayitem)item;
                                Uri itemPath = this._get_fullpath(fpObj.FilePath);
                                // An empty FilePath makes _get_fullpath return null; the
                                // dereference then throws, the catch swallows it and the element
                                // falls back to an empty Playloop.
                                fpObj.FilePath = itemPath.LocalPath;
                            }
                        }

                        _dicPlayloop.TryAdd(id, playloop);
                        loaded = true;
                    }
                }
                catch
                {
                }
            }

            if (!loaded)
                _dicPlayloop.TryAdd(id, new Playloop());
        }

        /// <summary>
        /// The while loop runs at most once. Every path ends in a break or a return, so it works as
        /// a block that can be left early. A logo is accepted only when its Item is exactly
        /// ImagePlayitem; anything else falls through to an empty Logo.
        /// </summary>
        private void _getLogoFromXml(string id)
        {
            XmlDocument docDefaultContent = this._getXmldocDefaultContent();

            string xmlToserialize = string.Empty;

            while (_tryGetXmlToserialize(id, ref xmlToserialize))
            {
                try
                {
                    var logo = Playloops.GenericSerializer.Deserialize<Logo>(xmlToserialize);

                    if (logo == null || logo.Item == null)
                        break;

                    if (logo.Item.GetType().Equals(typeof(ImagePlayitem)) == false)
                        break;

                    ImagePlayitem itemObj = logo.Item;
                    Uri itemPath = this._get_fullpath(itemObj.FilePath);
                    itemObj.FilePath = itemPath.LocalPath;

                    _dicLogo.TryAdd(id, logo);

                    return;
                }
                catch
                {
                    break;
                }
            }

            _dicLogo.TryAdd(id, new Logo());
        }

        /// <summary>
        /// Only playloop, BGM and logo elements have content loaded here; Text content was already
        /// applied by _load_user_data.
        /// </summary>
        private void _load_element_content()
        {
            foreach (KeyValuePair<string, ElementBaseInfo> kv in _dicElementBaseInfo)
            {
                if (kv.Value.ElementType == ELEMENT_TYPE.Playloop ||
                    kv.Value.ElementType == ELEMENT_TYPE.BackgroundMusic)
                {
                    this._getPlayloopFromXml(kv.Key);
                }
                else if (kv.Value.ElementType == ELEMENT_TYPE.Logo)
                {
                    this._getLogoFromXml(kv.Key);
                }
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// First marks every file in UserResource/img and backup as unused. It then walks all
        /// elements on cloned content, marks the files they reference as used and copies outside
        /// images into img. Unused files and the cropped folder are deleted, then the XML is
        /// written. Exceptions in the file phase are swallowed, and the XML is still written.
        /// </summary>
        private void _save_user_data(string root)
        {
            string imgDirPath = Path.Combine(root, STR_USER_RESOURCE, STR_IMAGE);
            string backup = Path.Combine(root, STR_USER_RESOURCE, "backup");
            string strImgCroppedDirPath = Path.Combine(root, STR_USER_RESOURCE, STR_IMAGE, STR_CROPPED);

            Dictionary<string, bool> dicUsedFiles = new Dictionary<string, bool>();

            if (Directory.Exists(imgDirPath) == false)
            {
                Directory.CreateDirectory(imgDirPath);
            }

            DirectoryInfo imgDir = new DirectoryInfo(imgDirPath);
            foreach (FileInfo info in imgDir.GetFiles())
            {
                // Keys are FileInfo full names, so a reference counts only if its stored FilePath
                // is written in the same absolute form.
                dicUsedFiles[info.FullName] = false;
            }

            if (Directory.Exists(backup))
            {
                DirectoryInfo backupDir = new DirectoryInfo(backup);
                foreach (FileInfo info in backupDir.GetFiles())
                {
                    dicUsedFiles[info.FullName] = false;
                }
            }

            Dictionary<string, Playloop> dicChangedPlayloop = new Dictionary<string, Playloop>();
            Dictionary<string, Logo> dicChangedLogo = new Dictionary<string, Logo>();

            try
            {
                {
                    foreach (KeyValuePair<string, ElementBaseInfo> kvp in _dicElementBaseInfo)
                    {
                        string id = kvp.Key;
                        ElementBaseInfo baseInfo = kvp.Value;

                        switch (baseInfo.ElementType)
                        {
                            case ELEMENT_TYPE.Playloop:
                                {
                                    // Working on a clone lets the copy step rewrite image paths
                                    // for saving without changing the loaded loop.
                                    Playloop loop = this.GetPlayloop(id).Clone();

                                    if (loop != null)
                                    {
                                        foreach (Playitem item in loop.Items)
                                        {
                                            if (item is ImagePlayitem)
                                            {
                                                ImagePlayitem imageItem = (ImagePlayitem)item;

                                                // 建立跟 user resource 相關的 file path
                                                _copy_imagefile_to_user_resource_dir(ref dicUsedFiles, ref imageItem, root, imgDirPath);
                                            }
                                            else
                                            {
                                                FilePlayitem fileItem = (item as FilePlayitem);
                                                // File items that are not images are only marked as
                                                // used, never copied.
                                                if (fileItem != null && dicUsedFiles.ContainsKey(fileItem.FilePath))
                                                {
                                                    dicUsedFiles[fileItem.FilePath] = true;
                                                }
                                            }
                                        }

                                        // Every element takes part in marking files as used,
                                        // because deletion must see all references, but only
                                        // changed elements are passed on for their XML to be
                                        // rewritten.
                                        if (_listContentChangedID.Contains(id))
                                            dicChangedPlayloop[id] = loop;
                                    }
                                }
                                break;
                            case ELEMENT_TYPE.Logo:
                                {
                                    Logo logo = this.GetLogo(id).Clone();

                                    if (logo != null)
                                    {
                                        Playitem item = logo.Item;

                                        if (item is ImagePlayitem)
                                        {
                                            ImagePlayitem imageItem = (ImagePlayitem)item;

                                            // 建立跟 user resource 相關的 file path
                                            _copy_imagefile_to_user_resource_dir(ref dicUsedFiles, ref imageItem, root, imgDirPath);
                                        }

                                        if (_listContentChangedID.Contains(id))
                                            dicChangedLogo[id] = logo;
                                    }
                                }
                                break;
                            case ELEMENT_TYPE.BackgroundMusic:
                                {
                                    Playloop loop = this.GetPlayloop(id).Clone();

                                    if (loop != null)
                                    {
                                        if (_listContentChangedID.Contains(id))
                                            dicChangedPlayloop[id] = loop;

                                        foreach (Playitem item in loop.Items)
                                        {
                                            // Only AudioPlayitem entries in the BGM loop count as
                                            // referenced files.
                                            FilePlayitem fileItem = (item as Playloops.AudioPlayitem);
                                            if (fileItem != null && dicUsedFiles.ContainsKey(fileItem.FilePath))
                                            {
                                                dicUsedFiles[fileItem.FilePath] = true;
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // For example, if img holds a.jpg and b.jpg and only a.jpg is referenced,
                    // b.jpg is deleted.
                    foreach (KeyValuePair<string, bool> kv in dicUsedFiles)
                    {
                        if (kv.Value == false && File.Exists(kv.Key))
                        {
                            File.Delete(kv.Key);
                        }
                    }

                    // The cropped subfolder is not among the scanned files; it is deleted as a
                    // whole on every save.
                    if (Directory.Exists(strImgCroppedDirPath))
                    {
                        DirectoryIO.Delete(strImgCroppedDirPath);
                    }
                }
            }
            catch (Exception)
            {
            }

            this._write_userdata_xml(root, dicChangedPlayloop, dicChangedLogo);
        }

        /// <summary>
        /// Images whose path contains root/resource/img stay where they are. Any other image is
        /// copied by file name into the destination img folder, overwriting an existing file, is
        /// marked used and has its path changed on the clone. For example, C:\Pics\a.jpg with root
        /// C:\P becomes C:\P\UserResource\img\a.jpg.
        /// </summary>
        private void _copy_imagefile_to_user_resource_dir(ref Dictionary<string, bool> dicUsedFiles, ref ImagePlayitem imageitem, string root, string strDestImgDirPath)
        {
            string strResourceImgDirPath = Path.Combine(root, Presentation.STR_RESOURCE, Presentation.STR_IMAGE);

            Uri fileUri = new Uri(imageitem.FilePath);

            if (fileUri.LocalPath.Contains(strResourceImgDirPath) == false)
            {
                string newFilePath = Path.Combine(strDestImgDirPath, Path.GetFileName(fileUri.LocalPath));

                // An image already at the target path is only marked used, not copied onto itself.
                if (fileUri.LocalPath != newFilePath)
                {
                    FileInfo info = new FileInfo(fileUri.LocalPath);
                    info.CopyTo(newFilePath, true);
                }

                dicUsedFiles[newFilePath] = true;

                imageitem.FilePath = newFilePath;
            }
        }

        /// <summary>
        /// When saving to another folder, it starts from that folder's existing user XML. For its
        /// own folder, it starts from the parsed document or the file, and otherwise from a new
        /// skeleton. It always writes the version, the theme (when ThemeNames is set) and the logo,
        /// BGM and Lightbar attributes. Element and group nodes are written only for the recorded
        /// IDs and groups.
        /// </summary>
        private void _write_userdata_xml(string root, Dictionary<string, Playloop> dicChangedPlayloop, Dictionary<string, Logo> dicChangedLogo)
        {
            string strUserContentXml = Path.Combine(root, STR_USER_RESOURCE, STR_CONTENT_XML);

            XmlDocument zennolix = null;

            if (root != this.FullPath)
            {
                // 如果是另存新檔，檢查是否已經有對應的 UserResource/content.xml，有的話就使用該  XML
                if (File.Exists(strUserContentXml))
                {
                    zennolix = new XmlDocument();
                    zennolix.Load(strUserContentXml);
                }
            }
            else
            {
                if (_xmldocUserdata != null)
                {
                    zennolix = _xmldocUserdata;
                }
                else
                {
                    string strContentXml = Path.Combine(this.FullPath, STR_USER_RESOURCE, STR_CONTENT_XML);
                    if (File.Exists(strContentXml))
                    {
                        zennolix = new XmlDocument();
                        zennolix.Load(strContentXml);
                    }
                }
            }
            
            // The old file is removed before the rebuilt document is saved to the same path.
            if (File.Exists(strUserContentXml))
            {
                File.Delete(strUserContentXml);
            }

            if (zennolix == null)
            {
                zennolix = new XmlDocument();

                string xmlHeader = "<root>\r\n" +
                                    "<version>" + CONTENT_XML_VERSION + "</version>\r\n" +
                                    "<data>\r\n" +
                                    "</data>\r\n" +
                                    "</root>";

                zennolix.LoadXml(xmlHeader);
            }
            else
            {
                XmlNode versionNode = zennolix.SelectSingleNode("root/version");

                // Existing documents are expected to already contain root/version, whose content
                // is replaced by the current version string.
                versionNode.RemoveAll();
                versionNode.InnerText = CONTENT_XML_VERSION;               
            }

            XmlNode dataNode = zennolix.SelectSingleNode("root/data");
            #region template.runtime.js
            #region Theme
            XmlNode themeNode = dataNode.SelectSingleNode("theme");
            if (this.ThemeNames != null)
            {
                if (themeNode == null)
                {
                    themeNode = zennolix.CreateElement("theme");
                    // The theme text is stored as CDATA so any characters in the name are kept as
                    // they are.
                    themeNode.AppendChild(zennolix.CreateCDataSection(CurrentTheme));
                    dataNode.AppendChild(themeNode);
                }
                else
                {
                    themeNode.RemoveAll();
                    themeNode.AppendChild(zennolix.CreateCDataSection(CurrentTheme));
                }
            }
            #endregion

            XmlNode logoNode = dataNode.SelectSingleNode("logo");

            if (logoNode == null)
            {
                logoNode = zennolix.CreateElement("logo");
                dataNode.AppendChild(logoNode);
            }

            XmlElement logoElement = (logoNode as XmlElement);
            logoElement.SetAttribute("enabled", this.IsLogoEnabled.ToString());

            XmlNode bgmNode = dataNode.SelectSingleNode("bgm");
            if (bgmNode == null)
            {
                bgmNode = zennolix.CreateElement("bgm");
                dataNode.AppendChild(bgmNode);
            }
            //
            XmlNode ledNode = dataNode.SelectSingleNode("Lightbar");
            if (ledNode == null)
            {
                ledNode = zennolix.CreateElement("Lightbar");
                dataNode.AppendChild(ledNode);
            }
            var ledElement = (ledNode as XmlElement);
            ledElement.SetAttribute("blink", this.LEDBlinkEnable.ToString());
            ledElement.SetAttribute("blinkInterval", this.LEDBlinkInterval.ToString());

            // background music
            XmlElement bgmElement = (bgmNode as XmlElement);
            bgmElement.SetAttribute("enabled", this.IsBGMEnable.ToString());
            #endregion

            #region Element
            foreach (string id in _listContentChangedID)
            {
                ElementBaseInfo baseInfo;

                if (_dicElementBaseInfo.TryGetValue(id, out baseInfo))
                {
                    // 處理 Element 自己
                    bool isNewNode = false;
                    string selectNodeString = "node[@id = \"" + id + "\"]";

                    // An existing node is reused and filled again; a new one is attached to data
                    // only after its content is written.
                    XmlElement node = dataNode.SelectSingleNode(selectNodeString) as XmlElement;

                    if (node == null)
                    {
                        node = zennolix.CreateElement("node");
                        node.SetAttribute("id", id);
                        isNewNode = true;
                    }

                    #region Dynamic
                    if (ElementBaseInfo.POSITION_TYPE.Dynamic == baseInfo.PositionType)
                    {
                        string nodename = "elementinfo[@id = \"" + id + "\"]";
                        XmlElement elementinfo_node = dataNode.SelectSingleNode(nodename) as XmlElement;

                        // A hidden Dynamic element loses both its node and its elementinfo, and
                        // nothing else is written for it. On reload it therefore takes its content
                        // from the template defaults.
                        if (ElementBaseInfo.Visibility.Hide == baseInfo.Display)
                        {
                            // A node that was just created is not attached yet, so only an
                            // existing one needs removing.
                            if (!isNewNode) // 已經在 data 裡面
                            {
                                dataNode.RemoveChild(node);
                            }

                            if (elementinfo_node != null)
                                dataNode.RemoveChild(elementinfo_node);

                            continue;
                        }
                        else
                        {
                            if (elementinfo_node == null)
                            {
                                elementinfo_node = zennolix.CreateElement("elementinfo");
                                elementinfo_node.SetAttribute("id", id);
                                dataNode.AppendChild(elementinfo_node);
                            }

                            // serialize
                            _xml_serialize<ElementBaseInfo>(elementinfo_node, baseInfo);
                        }
                    }
                    #endregion

                    switch (baseInfo.ElementType)
                    {
                        case Model.ELEMENT_TYPE.Text:
                            {
                                string strText;

                                if (_dicUserText.TryGetValue(id, out strText))
                                {
                                    // content
                                    XmlNode content = zennolix.CreateElement("content");
                                    node.AppendChild(content);
                                    content.AppendChild(zennolix.CreateCDataSection(strText));
                                }
                            }
                            break;
                        case Model.ELEMENT_TYPE.Playloop:
                        case Model.ELEMENT_TYPE.BackgroundMusic:
                            {
                                // Filled by _save_user_data only for changed IDs; if its file
                                // phase threw before reaching this element, the node keeps its
                                // previous content.
                                if (dicChangedPlayloop.ContainsKey(id))
                                {
                                    //
                                    Playloop playloop = dicChangedPlayloop[id];
                                    foreach (Playitem item in playloop.Items)
                                    {
                                        //
                                        Type t = item.GetType();
                                        //
                                        if (t.IsSubclassOf(typeof(FilePlayitem)))
                                        {
                                            // Paths under the save root are stored relative to it;
                                            // for example, root C:\P and
                                            // C:\P\UserResource\img\a.jpg give
                                            // .\UserResource\img\a.jpg.
                                            FilePlayitem fpObj = (FilePlayitem)item;
                                            //
                                            _set_fileplayitem_relativepath(ref fpObj, root);
                                        }
                                    }
                                    //
                                    _xml_serialize<Playloop>(node, playloop);
                                }
                            }
                            break;
                        case ELEMENT_TYPE.Logo:
                            {
                                if (dicChangedLogo.ContainsKey(id))
                                {
                                    Logo logo = dicChangedLogo[id];

                                    Playitem item = logo.Item;

                                    if (item is ImagePlayitem)
                                    {
                                        FilePlayitem fileItem = item as FilePlayitem;

                                        _set_fileplayitem_relativepath(ref fileItem, root);
                                    }

                                    _xml_serialize<Logo>(node, logo);
                                }
                            }
                            break;
                    }

                    if (isNewNode)
                        dataNode.AppendChild(node);
                }
            }
            #endregion

            #region Group
            foreach (string group in _listChangedGroup)
            {
                string selectNodeString = "group[@name = \"" + group + "\"]";
                XmlNode node = dataNode.SelectSingleNode(selectNodeString);

                TextStyle textstyle;
                // A recorded group with no style means it was cleared, so its node is removed.
                if (!_dicGroupTextStyle.TryGetValue(group, out textstyle))
                {
                    if (node != null)
                    {
                        dataNode.RemoveChild(node);
                    }
                }
                else
                {
                    bool blNew = false;
                    if (node == null)
                    {
                        node = zennolix.CreateElement("group");
                        XmlElement eElement = (node as XmlElement);
                        eElement.SetAttribute("name", group);
                        blNew = true;
                    }

                    this._xml_serialize<TextStyle>(node, textstyle);

                    if (blNew)
                        dataNode.AppendChild(node);
                }
            }
            #endregion

            zennolix.Save(strUserContentXml);
        }

        /// <summary>
        /// Replaces every occurrence of the root string in the local path with ".", turning paths
        /// under root into relative ones; other paths are left absolute.
        /// </summary>
        private void _set_fileplayitem_relativepath(ref FilePlayitem fileplayitem, string root)
        {
            Uri fileUri = new Uri(fileplayitem.FilePath);
            //
            if (fileUri.LocalPath.Contains(root))
            {
                fileplayitem.FilePath = fileUri.LocalPath.Replace(root, ".");
            }
        }

        /// <summary>
        /// Serializes the object without an XML declaration, because InnerXml cannot contain one,
        /// and replaces the node's children with the result.
        /// </summary>
        private void _xml_serialize<T>(XmlNode xmlelement, T obj)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.OmitXmlDeclaration = true;// 忽略 XML 宣告標籤
            using (var w = XmlWriter.Create(sb, xmlWriterSettings))
            {
                GenericSerializer.Serialize<T>(obj, w);
                xmlelement.InnerXml = sb.ToString();
            }
        }
        #endregion

        #region Thumbnail & ScreenShot
        /// <summary>
        /// Each image is saved by its holder into the given root, using the same file names the
        /// public path properties report.
        /// </summary>
        private void _save_image_thumbnail(string root)
        {
            _thumbnailUpdated.Save(this._get_imagepath_thumbnail(root).LocalPath, ImageFormat.Jpeg);
        }

        private void _save_image_static_content(string root)
        {
            _imgStaticContent.Save(this._get_imagepath_static_content(root).LocalPath, IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT);
        }

        private void _save_image_background(string root)
        {
            _imgBackgound.Save(this._get_imagepath_background(root).LocalPath, IMAGE_FORMAT_SCREENSHOT_BACKGROUND);
        }
        #endregion
        #endregion

        #region Utilities
        /// <summary>
        /// The trailing backslash makes FullPath a directory base, so a relative "img/a.jpg"
        /// resolves inside it, while an absolute path passes through unchanged. Null or empty input
        /// returns null.
        /// </summary>
        private Uri _get_fullpath(string strFilePath)
        {
            if (!String.IsNullOrEmpty(strFilePath))
            {
                return new Uri(new Uri(this.FullPath + "\\"), strFilePath);
            }
            return null;
        }
        
        private Uri _get_imagepath_thumbnail(string root)
        {
            return new Uri(Path.Combine(root, Presentation.STR_TNUMBNAIL));
        }
        /// <summary>
        /// Takes the first pattern from the GDI+ encoder's extension list and lowercases it. For
        /// example, "*.JPG;*.JPEG;*.JPE;*.JFIF" gives ".jpg" and "*.PNG" gives ".png". If no
        /// encoder matches, it falls back to a dot plus the lowercased format name.
        /// </summary>
        private static string _get_filename_extension(ImageFormat format)
        {
            try
            {
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

                string codecName = codecs.First(x => x.FormatID == format.Guid).FilenameExtension.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).First();

                return codecName.Trim('*').ToLower();
            }
            catch (Exception)
            {
                return "." + format.ToString().ToLower();
            }
        }

        private Uri _get_imagepath_static_content(string root)
        {
            // With the PNG format this produces screenshot_static_content.png under the given
            // root.
            string file_ext = string.Format("{0}{1}", STR_SCREENSHOT_STATIC_CONTENT, _get_filename_extension(IMAGE_FORMAT_SCREENSHOT_STATIC_CONTENT));
            return new Uri(Path.Combine(root, file_ext));
        }

        private Uri _get_imagepath_background(string root)
        {
            // With the JPEG format this produces screenshot_background.jpg under the given root.
            string file_ext = string.Format("{0}{1}", STR_SCREENSHOT_BACKGROUND, _get_filename_extension(IMAGE_FORMAT_SCREENSHOT_BACKGROUND));
            return new Uri(Path.Combine(root, file_ext));
        }

        #region Notification
        /// <summary>
        /// Ignored until loaded. Once loaded, it records the ID once in the change list and sends
        /// an element notification on every call, even for an ID already recorded.
        /// </summary>
        private void _notify_element_content_changed(string id)
        {
            if (this.m_Loaded)
            {
                if (!_listContentChangedID.Contains(id))
                    _listContentChangedID.Add(id);

                this.Notify(new PresentationElementChanged(id));
            }
        }

        /// <summary>
        /// Same rule as for elements, applied to group names and the group change list.
        /// </summary>
        private void _notify_group_changed(string groupname)
        {
            if (this.m_Loaded)
            {
                if (!_listChangedGroup.Contains(groupname))
                    _listChangedGroup.Add(groupname);

                this.Notify(new PresentationGroupChanged(groupname));
            }
        }

        /// <summary>
        /// Thumbnail updates are announced once loaded but never recorded, so they alone do not
        /// make IsChanged true.
        /// </summary>
        private void _notify_thumbnail_changed()
        {
            if (this.m_Loaded)
                this.Notify(new PresentationThumbnailChanged());
        }
        #endregion

        #endregion
    }
}
