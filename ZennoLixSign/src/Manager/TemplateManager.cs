/*
 * Holds one loaded sign presentation together with a rendering parser, and serves as the single
 * entry point for editing it: setters check the presentation and parser, send a render task to the
 * parser, mirror the change into the model, mark a cached image for rebuilding and raise an event.
 * Open runs on a BackgroundWorker, whose DoWork switches in the new presentation, prepares the
 * parser and pushes text, styles, previews and logo state, and whose completion sets the loaded
 * flag. Startup must run before Open, because it wires the worker handlers and starts the monitor
 * that rebuilds flagged cache images every three seconds. The preview index of each playloop and
 * each ticker's position are kept in per-id dictionaries, and the instance is shared through
 * GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using ZennoLix.Sign.Model;
using System.IO;
using System.Threading;
using ZennoLix.Sign.Translator.Item;
using UserInactivityMonitoring;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager.Render;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// TemplateManager
    /// </summary>
    public class TemplateManager
    {
        /// <summary>
        /// Check if cache image needs to be updated per 3 seconds.
        /// </summary>
        const double  INTERVAL_CHECK_TO_UPDATE_CACHE_IMAGE = 3*1000;

        /// <summary>
        /// Raised on the caller's thread inside Open, before the background load starts.
        /// </summary>
        public event LoadStartEventHandler LoadStartEvent;

        /// <summary>
        /// Raised from RunWorkerCompleted after m_LoadCompleted is set, so handlers already see
        /// IsLoaded pass its flag checks.
        /// </summary>
        public event LoadCompletedEventHandler LoadCompletedEvent;

        /// <summary>
        /// Forwarded from the parser's ThumbnailUpdated only when the Guid matches the currently
        /// loaded presentation.
        /// </summary>
        public event UpdateThumbnailEventHandler UpdateThumbnailEvent;

        /// <summary>
        /// Raised by SetPlayloop after it replaces a whole playloop or background-music list.
        /// </summary>
        public event PlayloopChangedEventHandler PlayloopChangedEvent;

        /// <summary>
        /// Carries the element id and the index of the item that changed; AddPlayloopItem passes
        /// Count - 1 as the index of the new item.
        /// </summary>
        public event PlayloopItemChangedEventHandler PlayloopItemChangedEvent;

        /// <summary>
        /// SetLogo passes the logo id; the IsLogoEnabled setter passes an empty string because it
        /// acts on the logo state as a whole.
        /// </summary>
        public event LogoChangedEventHandler LogoChangedEvent;

        /// <summary>
        /// Raised with an empty string whenever IsBGMEnabled actually changes value.
        /// </summary>
        public event BgmChangedEventHandler BgmEnableChangedEvent;

        /// <summary>
        /// Raised with the ticker element id by the IsTickerEnable and TickerPosition setters.
        /// </summary>
        public event TickerChangedEventHandler TickerChangedEvent;

        /// <summary>
        /// Raised only by SetCurrPreviewIndex, and only when the requested index differs from the
        /// one stored before the call.
        /// </summary>
        public event PlayloopPreviewIndexChangedEventHandler PlayloopPreviewIndexChangedEvent;

        /// <summary>
        /// The loaded model. It is null until the first open's DoWork assigns it and again after
        /// ReleaseCache; most members check it and return a neutral value when it is null.
        /// </summary>
        private Model.Presentation _presentation = null;
        /// <summary>
        /// Created on the first Open and reused by later opens; disposed and set to null by
        /// ReleaseCache. Render changes go through DoTask, whose bool result tells whether the task
        /// ran.
        /// </summary>
        private PresentationParser _parser = null;

        /// <summary>
        /// Runs the open work; while it is busy, Open refuses a new request and IsLoaded reports
        /// false.
        /// </summary>
        BackgroundWorker bgw_open = new BackgroundWorker();
        /// <summary>
        /// Stored by Open and consulted by GetSupportedPlayloopItemType through Support_AVIn, which
        /// decides whether video-in items are offered.
        /// </summary>
        private PlaylistFuncFilter _funcFilter = PlaylistFuncFilter.NoFuncFilter;
        /// <summary>
        /// False from the start of Open until RunWorkerCompleted runs; IsLoaded requires it.
        /// </summary>
        private bool m_LoadCompleted = false; //Open 活動結束
        /// <summary>
        /// Maps an element id to the index of the item shown as its preview, with -1 meaning no
        /// preview. GetCurrPreviewIndex fills in missing entries and clamps stale ones.
        /// </summary>
        private Dictionary<string, Int32> m_dicPreviewPlayitem = new Dictionary<string, Int32>();
        private Dictionary<Guid, IMemento<Presentation>> _dicPresentationMemento
            = new Dictionary<Guid, IMemento<Model.Presentation>>();
        /// <summary>
        /// Guards Startup against wiring handlers twice, and makes Close do nothing when Startup
        /// never ran.
        /// </summary>
        private bool m_Startup = false;

        /// <summary>
        /// Supplies the per-file serial counts that _adjustPlayItem uses to name copied images.
        /// </summary>
        private Recent m_Recent = null;

        /// <summary>
        /// Two cached renders of the page: one made from playloop and text zones, one made from all
        /// elements. Each carries a flag set by Update and cleared when a new image is stored; the
        /// monitor tick rebuilds flagged ones.
        /// </summary>
        CacheImage _cache_image_static_content = null;
        CacheImage _cache_image_background = null;

        /// <summary>
        /// Periodic trigger for cache rebuilding; created in Startup and disposed in Close.
        /// </summary>
        private UserInactivityMonitoring.IInactivityMonitor _inactivityMonitor = null;

        /// <summary>
        /// Idempotent: the m_Startup flag makes a second call return at once. It hooks the open
        /// worker, keeps the Recent store for image copying, and starts a LastInputMonitor whose
        /// Elapsed handler runs every 3000 ms and rebuilds whichever cache images are flagged.
        /// </summary>
        public void Startup(Recent recent)
        {
            if (m_Startup)
                return;
            bgw_open.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_open_DoWork);
            bgw_open.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_open_RunWorkerCompleted);

            m_Recent = recent;

            m_Startup = true;
            _inactivityMonitor = UserInactivityMonitoring.MonitorCreator.CreateInstance(MonitorType.LastInputMonitor);
            _inactivityMonitor.Interval = INTERVAL_CHECK_TO_UPDATE_CACHE_IMAGE;
            _inactivityMonitor.Elapsed += new System.Timers.ElapsedEventHandler(_inactivityMonitor_Elapsed);
            _inactivityMonitor.Enabled = true;
        }
        /// <summary>
        /// Undoes Startup in reverse: it stops and disposes the monitor, releases the presentation,
        /// parser and caches, and unhooks the worker. Unhooking with new delegate instances works
        /// because delegate equality compares target and method.
        /// </summary>
        public void Close()
        {
            if (!m_Startup)
                return;
            if (_inactivityMonitor!=null)
            {
                _inactivityMonitor.Enabled = false;
                _inactivityMonitor.Elapsed -= _inactivityMonitor_Elapsed;
                _inactivityMonitor.Dispose();
                _inactivityMonitor = null;
            }
            ReleaseCache();
            bgw_open.DoWork -= new System.ComponentModel.DoWorkEventHandler(bgw_open_DoWork);
            bgw_open.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_open_RunWorkerCompleted);
        }

        /// <summary>
        /// Returns 0 until a load has completed and the parser reports the page as loaded, so
        /// callers can treat 0 as no page.
        /// </summary>
        public Int32 PageWidth
        {
            get
            {
                if (!IsLoaded || !_check_presentation_valid())
                    return 0;
                return _presentation.PixelWidth;
            }
        }
        public Int32 PageHeight
        {
            get
            {
                if (!IsLoaded || !_check_presentation_valid())
                    return 0;
                return _presentation.PixelHeight;
            }
        }
        /// <summary>
        /// Falls back to Unknown when no presentation is loaded, so type checks in other members
        /// fail closed.
        /// </summary>
        public ZennoLix.Sign.Model.ELEMENT_TYPE GetElementType(String strID) 
        {
            if (_check_presentation_valid())
                return _presentation.GetElementType(strID);
            return ELEMENT_TYPE.Unknown;
        }
        /// <summary>
        /// Hit test that returns the topmost element under the point: among the elements whose
        /// rectangle contains it, the highest ZIndex wins, and on a tie the earlier id in
        /// ElementIDs stays because the comparison is strict. For example, a zone with ZIndex 1 and
        /// a text with ZIndex 3 both under the cursor give the text's id. Returns an empty string
        /// when nothing is hit or nothing is loaded.
        /// </summary>
        public String GetElementIDByCursor(System.Drawing.Point ptCursor)//傳回排在最前面的ID
        {
            String id = String.Empty;
            Int32 zIndex = -1;
            if (!IsLoaded || !_check_presentation_valid())
                return String.Empty;

            foreach (var i in _presentation.ElementIDs)
            {
                ElementBaseInfo info;
                if (_presentation.GetElementBaseInfo(i, out info)
                    && info.Rect.Contains(ptCursor))
                {
                    // A logo is hit-tested against its drawn image rather than its zone, and is
                    // skipped entirely while logos are disabled; an empty image rectangle falls
                    // back to the zone rectangle tested above.
                    if (ELEMENT_TYPE.Logo == info.ElementType)
                    {
                        Rectangle rectImage = GetImageRectangle(i, GetLogo(i).Item);
                        if (!_presentation.IsLogoEnabled ||
                            (!rectImage.IsEmpty && !rectImage.Contains(ptCursor)))
                            continue;
                    }

                    // The first hit is taken whatever its ZIndex; after that, only a strictly
                    // higher ZIndex replaces it.
                    if (String.Empty == id)
                    {
                        id = i;
                        zIndex = info.ZIndex;
                    }
                    else
                    {
                        if (info.ZIndex > zIndex)
                        {
                            id = i;
                            zIndex = info.ZIndex;
                        }
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Rectangle.Empty for an unknown id or with no presentation; many callers treat Empty as
        /// an element with no layout.
        /// </summary>
        public System.Drawing.Rectangle GetElementRect(String strID)
        {
            ElementBaseInfo info;
            if (_check_presentation_valid() &&
                _presentation.GetElementBaseInfo(strID, out info))            
                return info.Rect;
            return Rectangle.Empty;
        }
        /// <summary>
        /// Computes the page rectangle the whole image covers in its element, which may reach past
        /// the element. Crop shifts the element origin by LeftTop, takes the item's Width and
        /// derives the height from the image's aspect ratio. Fit and Stretch are converted to an
        /// equivalent crop and computed again. Returns Empty when the resolution is unknown or a
        /// NullReferenceException occurs; other exceptions propagate.
        /// </summary>
        public System.Drawing.Rectangle GetImageRectangle(String strID, ImagePlayitem item)
        {
            //add try-catch to prevent null pointer during force close during opening 
            Rectangle rect = System.Drawing.Rectangle.Empty;
            try
            {
                Uri uriImgSrc = new Uri(item.FilePath);
                Size imageSize;
                CommonAPIs.GetImageResolution(uriImgSrc, out imageSize);
                if (!imageSize.IsEmpty)
                {
                    rect = GetElementRect(strID);

                    switch (item.FillOption)
                    {
                        // Example: element at (100,50), LeftTop (20,10), Width 400, image 800x600
                        // gives X 80, Y 40, Width 400, ratio 1.333 and Height 300.
                        case FillOption.Crop:
                            //這裡是用左上角來截取的, 還需要計算出個比較寬來比較長
                            //並把位置兩者之一設為 0 才能用. 不過如果寬度比較寬, 位置設 0, 還是會超出範圍
                            rect.X = rect.X - item.LeftTop.X;
                            rect.Y = rect.Y - item.LeftTop.Y;

                            rect.Width = item.Width;
                            double ratio = Convert.ToDouble(imageSize.Width) / imageSize.Height;
                            rect.Height = Convert.ToInt32(rect.Width / ratio);
                            break;
                        case FillOption.Fit:
                        // The clone is set to Crop so the recursive call ends in the Crop branch;
                        // GetImageScaleSetting fills its Width and LeftTop with the stretch
                        // geometry, and a false result leaves the element rectangle as the answer.
                        case FillOption.Strech:
                            ImagePlayitem fillstrech = item.Clone() as ImagePlayitem;
                            fillstrech.FillOption = FillOption.Crop; //要這樣設定才不會無窮回圈
                            if (GetImageScaleSetting(strID, FitOption.Stretch, ref fillstrech))
                                rect = GetImageRectangle(strID, fillstrech);
                            break;
                        default:
                            // Any other FillOption throws here; only NullReferenceException is
                            // caught below, so this reaches the caller.
                            throw new NotImplementedException();
                    }

                }
            }
            catch (System.NullReferenceException)
            {
                rect = System.Drawing.Rectangle.Empty;
            }
            return rect;
        }
        /// <summary>
        /// Null when nothing is loaded; the presentation decides what an id that is not a playloop
        /// returns.
        /// </summary>
        public ReadonlyPlayloop GetPlayloop(String strID)
        {
            if (_check_presentation_valid())
                return _presentation.GetPlayloop(strID);
            return null;
        }
        /// <summary>
        /// Lists playloop elements, leaving out ids that contain "ticker" (case-sensitive) because
        /// ticker zones are also typed as Playloop. It iterates a snapshot of the ids, and returns
        /// null rather than an empty list when nothing is loaded.
        /// </summary>
        public ReadOnlyCollection<String> GetAllPlayloopID()
        {
            if (_check_presentation_valid())
            {
                List<String> idList = new List<string>();
                foreach (var i in _presentation.ElementIDs.ToArray())
                {
                    if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(i) &&
                        i.IndexOf("ticker")<0) //此規則是 Ticker Element 還被實作在 Playloop 中所致 
                        idList.Add(i);
                }
                return idList.AsReadOnly();
            }
            return null;
        }
        /// <summary>
        /// Null for any element that is not a logo; GetElementType already returns Unknown without
        /// a presentation, so that check fails first.
        /// </summary>
        public Logo GetLogo(String strID)
        {
            if (ELEMENT_TYPE.Logo == GetElementType(strID) &&
                _check_presentation_valid())
                return _presentation.GetLogo(strID);
            return null;
        }
        /// <summary>
        /// Goes through GetCurrPreviewIndex, so reading the preview item can create or clamp the
        /// stored index as a side effect.
        /// </summary>
        public Playitem GetCurrPreviewPlayItem(String strID)
        {
            if (ELEMENT_TYPE.Playloop == GetElementType(strID))
            {
                Int32 index = GetCurrPreviewIndex(strID);
                if (index >= 0)
                {
                    ReadonlyPlayloop pl = GetPlayloop(strID);
                    if (pl != null && index < pl.Items.Count)
                        return pl.Items[index];
                }
            }
            return null;
        }

        /// <summary>
        /// No element-type check is made here; a null playloop or an index outside 0..Count-1 gives
        /// null.
        /// </summary>
        public Playitem GetPlayItem(String strID, Int32 index)
        {
            if (index >= 0)
            {
                ReadonlyPlayloop pl = GetPlayloop(strID);
                if (pl != null && index < pl.Items.Count)
                    return pl.Items[index];
            }
            return null;
        }
        /// <summary>
        /// Background music never has a preview, so it returns -1. For other elements a missing
        /// entry defaults to 0, and a stored index at or past the end is clamped to the last item
        /// and written back: stored 5 with 3 items becomes 2. An empty or missing playloop returns
        /// -1 without touching the dictionary, and a stored -1 stays -1.
        /// </summary>
        public Int32 GetCurrPreviewIndex(String strID)
        {
            if (GetElementType(strID) == ELEMENT_TYPE.BackgroundMusic)
                return -1;
            Int32 index = -1;
            ReadonlyPlayloop pl = GetPlayloop(strID);
            if (pl != null)
            {
                Int32 itemsCount = pl.Items.Count;
                if (itemsCount > 0)
                {
                    if (m_dicPreviewPlayitem.ContainsKey(strID))
                    {
                        index = m_dicPreviewPlayitem[strID];
                        if (index >= itemsCount)
                            m_dicPreviewPlayitem[strID] = index = itemsCount - 1;
                    }
                    else
                        m_dicPreviewPlayitem[strID] = index = 0;
                }
            }
            return index;
        }
        /// <summary>
        /// Applies to playloop elements only. The change test runs before the apply because
        /// _setPlayItemPreviewToElement overwrites the stored index. An out-of-range request stores
        /// -1 and clears the image, yet still counts as a change: with current 2, request 9 and 3
        /// items, the event fires and -1 is stored.
        /// </summary>
        public void SetCurrPreviewIndex(String strID, Int32 index)
        {
            if (!_check_presentation_valid()) return;
            ElementBaseInfo info;
            if (!_presentation.GetElementBaseInfo(strID, out info))
                return;
            if (ELEMENT_TYPE.Playloop == info.ElementType)
            {
                Boolean changed = GetCurrPreviewIndex(strID) != index;
                _setPlayItemPreviewToElement(strID, index);
                if (changed && PlayloopPreviewIndexChangedEvent != null)
                {
                    PlayloopPreviewIndexChangedEvent(strID);
                }
            }
        }
        /// <summary>
        /// Outputs null and an empty string when nothing is loaded.
        /// </summary>
        public void GetTheme(out String[] strThemeName, out String strCurrent)
        {
            if (_check_presentation_valid())
            {
                strThemeName = _presentation.ThemeNames;
                strCurrent = _presentation.CurrentTheme;
            }
            else
            {
                strThemeName = null;
                strCurrent = String.Empty;
            }
        }

        /// <summary>
        /// Ignores a request for the current theme or for a name that is not in ThemeNames (exact,
        /// case-sensitive match). Otherwise it updates the model, re-themes the rendered page and
        /// flags both cached images, because a theme can change the background as well as the
        /// content.
        /// </summary>
        public void SetTheme(String strThemename)
        {
            if (!_check_presentation_valid() || !_check_parser_valid()) return;
            if (_presentation.CurrentTheme == strThemename)
                return;
            if (Array.FindIndex(_presentation.ThemeNames,
                s => s.Equals(strThemename)) < 0)
                return;
            _presentation.CurrentTheme = strThemename;
            _parser.DoTask(new Render.Task_Set_Theme(_presentation.CurrentTheme));
            _cache_image_background.Update();
            _cache_image_static_content.Update();
        }

        /// <summary>
        /// Reads the text back from the rendered page through the parser, not from the model;
        /// outputs null and false when the task cannot run.
        /// </summary>
        public bool GetText(out String text, out Boolean wrapenable, String strID)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                var t = new Render.Task_Get_Text(strID);
                if(_parser.DoTask(t))
                {
                    text = t.Text;
                    wrapenable = t.WrapEnable;
                    return true;
                }
            }
            text = null;
            wrapenable = false;
            return false;
        }
        /// <summary>
        /// Rendered page first, then the model, then the static-content cache is flagged so the
        /// next monitor tick re-renders it.
        /// </summary>
        public void SetText(String strID, String strText)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                _parser.DoTask(new Render.JSTask.JSTask_Set_Text(strID, strText));
                _presentation.SetText(strID, strText);
                _cache_image_static_content.Update();
            }
        }

        /// <summary>
        /// Stored in the model only; no render task is sent and no cache is flagged. Reads false
        /// when nothing is loaded.
        /// </summary>
        public bool LEDBlinkEnable
        { 
            get
            {
                return _presentation != null && _presentation.LEDBlinkEnable;
            }
            set
            {
                if (_presentation == null) return;
                if (_presentation.LEDBlinkEnable != value)
                {
                    _presentation.LEDBlinkEnable = value;
                }
            }
        }
        /// <summary>
        /// Like LEDBlinkEnable this lives only in the model; 0.5 is returned when no presentation
        /// is loaded.
        /// </summary>
        public double LEDBlinkInterval
        {
            get
            {
                if (_presentation != null)
                    return _presentation.LEDBlinkInterval;
                return 0.5d;
            }
            set
            {
                if (_presentation == null) return;
                if (_presentation.LEDBlinkInterval != value)
                {
                    _presentation.LEDBlinkInterval = value;
                }
            }
        }
        /// <summary>
        /// Always returns a list, empty when nothing matches or nothing is loaded; group names are
        /// compared with exact string equality.
        /// </summary>
        public ReadOnlyCollection<String> GetElementIDByGroup(String groupname)
        {
            List<String> idlist = new List<String>();
            if (_check_presentation_valid())
            {
                ElementBaseInfo info;
                foreach (var i in _presentation.ElementIDs)
                {
                    if (_presentation.GetElementBaseInfo(i, out info))
                    {
                        if (info.GroupName == groupname)
                            idlist.Add(i);
                    }
                }
            }
            return idlist.AsReadOnly();
        }
        /// <summary>
        /// An empty string covers both an unknown id and no presentation.
        /// </summary>
        public String GetGroupName(String id)
        {
            ElementBaseInfo info;
            if (_check_presentation_valid() &&
                _presentation.GetElementBaseInfo(id, out info))
                return info.GroupName;
            return String.Empty;
        }
        /// <summary>
        /// A style stored in the model wins. Otherwise the style is asked from the rendered page,
        /// so the answer reflects the template's own default; style stays null when both fail.
        /// </summary>
        public bool GetTextStyle(out TextStyle style, String groupname)
        {
            style = null;
            if (_check_presentation_valid() &&
                _presentation.GetTextStyle(groupname, out style))
                return true;

            bool result = false;
            if (_check_parser_valid())
            {
                var tts = new Render.Task_Get_TextStyle(groupname);
                // The assignment inside the condition keeps the task's success as the return
                // value.
                if (result = _parser.DoTask(tts))
                    style = tts.TextStyle;
            }
            return result;
        }
        /// <summary>
        /// Page first, model second, then the static-content cache is flagged; nothing happens
        /// without both presentation and parser.
        /// </summary>
        public void SetTextStyle(String groupname, TextStyle style)
        {
            if (_check_presentation_valid() && _check_parser_valid())
            {
                _parser.DoTask(new Render.Task_Set_TextStyle(groupname,style));
                _presentation.SetTextStyle(groupname, style);
                _cache_image_static_content.Update();
            }
        }
        /// <summary>
        /// Asks only the rendered page, so it answers false until a parser exists.
        /// </summary>
        public bool IsCustomizeTextStyleExist(String groupname)
        {
            if (!_check_parser_valid()) return false;
            var t = new Render.Task_Get_IsCustomizeTextStyleExist(groupname);
            return _parser.DoTask(t) && t.IsExist;
        }
        /// <summary>
        /// Removes the custom style from both the rendered page and the model, then flags the
        /// static content for re-rendering.
        /// </summary>
        public void ClearCustomizeTextStyle(String groupname)
        {
            if (_check_parser_valid() && _check_presentation_valid())
            {
                _parser.DoTask(new Render.Task_Clear_CustomizeTextStyle(groupname));                
                _presentation.ClearTextStyle(groupname);
                _cache_image_static_content.Update();
            }
        }

        /// <summary>
        /// Unlike SetPlayloopItem, it does no element-type check, does not copy image files through
        /// _adjustPlayItem and does not refresh the preview. The event reports Count - 1 as the
        /// position of the added item.
        /// </summary>
        public void AddPlayloopItem(String strID, Playitem item)
        {
            if (!_check_presentation_valid()) return;
            if (!_presentation.AddPlayloopItem(strID, item))
                return;
            if (PlayloopItemChangedEvent != null)
            {
                PlayloopItemChangedEvent(strID, _presentation.GetPlayloop(strID).Items.Count - 1);
            }
        }
        /// <param name="requireUpdate">是否觸發 PlayloopItemChangedEvent</param>
        public void SetPlayloopItem(String strID, Int32 index, Playitem item, Boolean requireUpdate = true)
        {
            // The order is type check, then _adjustPlayItem, which may copy the image and rewrite
            // its FilePath, then the model update. The page preview is refreshed only when this
            // index is the one currently previewed, and the event is skipped when requireUpdate is
            // false.
            if (!_check_presentation_valid()) return;
            if (ELEMENT_TYPE.Playloop != GetElementType(strID))
                return;
            if (!_adjustPlayItem(item))
                return;

            if (!_presentation.SetPlayloopItem(strID, index, item))
                return;
            if (m_dicPreviewPlayitem.ContainsKey(strID)
                && m_dicPreviewPlayitem[strID] == index)
            {
                _setPlayItemPreviewToElement(strID, item);
            }

            if (requireUpdate && PlayloopItemChangedEvent != null)
            {
                PlayloopItemChangedEvent(strID, index);
            }
        }

        /// <summary>
        /// The file is adjusted before the model stores it; the preview is redrawn and the static
        /// content flagged on every successful call, because the logo is drawn into the static
        /// content.
        /// </summary>
        public void SetLogo(String strID, ImagePlayitem item)
        {
            if (!_check_presentation_valid()) return;
            if (ELEMENT_TYPE.Logo != GetElementType(strID))
                return;
            if (!_adjustPlayItem(item))
                return;
            if (!_presentation.SetLogo(strID, item))
                return;
            _setPlayItemPreviewToElement(strID, item);
            _cache_image_static_content.Update();
            if (LogoChangedEvent != null)
                LogoChangedEvent(strID);
        }

        /// <summary>
        /// The setter always sends the display task, for the first logo in ElementIDs only, even
        /// when the value does not change. This lets the open worker assign the stored value back
        /// and have the freshly prepared page show or hide the logo. The model, cache flag and
        /// event change only when the value differs.
        /// </summary>
        public Boolean IsLogoEnabled
        {
            get
            {
                if (!_check_presentation_valid())
                    return false;
                return _presentation.IsLogoEnabled;
            }
            set
            {
                if (!_check_presentation_valid() || !_check_parser_valid()) return;
                foreach (var i in _presentation.ElementIDs)
                {
                    if (ELEMENT_TYPE.Logo == _presentation.GetElementType(i))
                    {                        
                        _parser.DoTask(new Render.Task_Set_Display(i, (value)?Render.Task_Set_Display.DisplayType.inline:Render.Task_Set_Display.DisplayType.none));
                        break;
                    }
                }
                if (value != IsLogoEnabled)
                {
                    _presentation.IsLogoEnabled = value;
                    _cache_image_static_content.Update();
                    if (LogoChangedEvent != null)
                        LogoChangedEvent("");
                }
            }
        }
        /// <summary>
        /// Only the model flag changes; no render task is sent. While it is on,
        /// GetSupportedPlayloopItemType offers no video types.
        /// </summary>
        public Boolean IsBGMEnabled
        {
            get
            {
                if (!_check_presentation_valid())
                    return false;
                return _presentation.IsBGMEnable;
            }
            set
            {
                if (!_check_presentation_valid()) return;
                if (value != IsBGMEnabled)
                {
                    _presentation.IsBGMEnable = value;
                    if (BgmEnableChangedEvent != null)
                        BgmEnableChangedEvent("");
                }
            }
        }


        /// <summary>
        /// Empty string when nothing is loaded; otherwise whatever id the model holds.
        /// </summary>
        public string BackgroundMusicID
        {
            get
            {
                if (this._presentation == null)
                    return string.Empty;
                else
                    return this._presentation.BgmID;
            }
        }

        /// <summary>
        /// The ticker is taken to be the first element whose ContentFilter has the Text flag, as
        /// found by _get_first_ticker_element_id.
        /// </summary>
        public Boolean HasTicker
        {
            get
            {
                return !String.IsNullOrEmpty(_get_first_ticker_element_id());
            }
        }
        /// <summary>
        /// The getter reports enabled only when the ticker is shown and has a non-empty rectangle.
        /// The setter sends the display change and updates the model's visibility only if the task
        /// ran. When enabling a ticker that has no layout yet, it places it at TickerPosition. The
        /// event fires whenever the value differed, even if the task did not run.
        /// </summary>
        public Boolean IsTickerEnable
        {
            get
            {
                String strID = _get_first_ticker_element_id();
                if (!_check_presentation_valid() ||
                    String.IsNullOrEmpty(strID))
                    return false;
                ElementBaseInfo info;
                if (!_presentation.GetElementBaseInfo(strID, out info))
                    return false;
                return ((ElementBaseInfo.Visibility.Show == info.Display)
                    && (info.Rect != System.Drawing.Rectangle.Empty));
                
            }
            set
            {
                if (value != IsTickerEnable)
                {
                    String strID = _get_first_ticker_element_id();
                    if (_parser.DoTask(new Render.Task_Set_Display(strID,(value)?Render.Task_Set_Display.DisplayType.inline:Render.Task_Set_Display.DisplayType.none)))
                        _presentation.SetElementVisibility(strID, (value)? ElementBaseInfo.Visibility.Show:ElementBaseInfo.Visibility.Hide);
                    ElementBaseInfo info;
                    if (value && _presentation.GetElementBaseInfo(strID, out info)
                        && info.Rect == Rectangle.Empty)
                    {
                        _update_ticker_position(strID, this.TickerPosition);
                    }
                    if (TickerChangedEvent != null)
                        TickerChangedEvent(strID);
                }
            }
        }
        /// <summary>
        /// Top maps to Y 0 and Bottom to a strip ending at the page's last row.
        /// </summary>
        public enum TickerPos
        {
            Top = 0,
            Bottom
        }
        /// <summary>
        /// The ticker strip takes 10% of the page height: 1080 pixels give a 108-pixel strip.
        /// </summary>
        const double TICKER_HEIGHT_RATIO = 0.1d;
        const TickerPos DEFAULT_TICKER_POS = TickerPos.Bottom;
        /// <summary>
        /// A ticker with an empty rectangle counts as floating. Otherwise it counts as floating
        /// when its rectangle intersects any other element's rectangle, ignoring logos and
        /// background music.
        /// </summary>
        public Boolean IsTickerZoneFloating
        {
            get
            {
                String strID = _get_first_ticker_element_id();
                if (!_check_presentation_valid() || String.IsNullOrEmpty(strID))
                    return false;

                System.Drawing.Rectangle rect = GetElementRect(strID);
                if (rect.IsEmpty)
                    return true;

                Boolean floating = false;
                foreach (var i in _presentation.ElementIDs)
                {
                    if (i == strID)
                        continue;
                    ELEMENT_TYPE type = GetElementType(i);
                    if (ELEMENT_TYPE.Logo == type
                        || ELEMENT_TYPE.BackgroundMusic == type)
                        continue;
                    System.Drawing.Rectangle rectTo = GetElementRect(i);
                    if (rectTo.IntersectsWith(rect))
                    {
                        floating = true;
                        break;
                    }
                }
                return floating;
            }
        }
        /// <summary>
        /// The setter raises TickerChangedEvent only when the strip's rectangle actually changed.
        /// </summary>
        public TickerPos TickerPosition
        {
            get
            {
                String strID = _get_first_ticker_element_id();
                return _get_ticker_position(strID);
            }
            set
            {
                String strID = _get_first_ticker_element_id();                
                if (_update_ticker_position(strID, value)
                    && TickerChangedEvent != null)
                {
                        TickerChangedEvent(strID);
                }
            }
        }

        /// <summary>
        /// Caches the position decided for each ticker id so later reads do not depend on the
        /// rectangle; cleared by ReleaseCache.
        /// </summary>
        private Dictionary<String, TickerPos> _dicTickerPos
            = new Dictionary<String, TickerPos>();
        
        /// <summary>
        /// Scans in ElementIDs order and returns the first element with the Text content flag, or
        /// an empty string.
        /// </summary>
        private String _get_first_ticker_element_id()
        {
            if (_check_presentation_valid())
            {
                ElementBaseInfo info;
                foreach (var i in _presentation.ElementIDs)
                {
                    if (_presentation.GetElementBaseInfo(i, out info))
                    {
                        if ((info.ContentFilter & CONTENT_FILTER.Text) == CONTENT_FILTER.Text)
                            return i;
                    }
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// A cached position wins. Otherwise it is derived from the rectangle: Y 0 means Top, any
        /// other Y means Bottom, and that result is cached. An empty rectangle, an unknown id or no
        /// presentation gives Bottom without caching.
        /// </summary>
        private TickerPos _get_ticker_position(String id)
        {            
            if (!_check_presentation_valid() || String.IsNullOrEmpty(id))
                return DEFAULT_TICKER_POS;
            if (!_dicTickerPos.ContainsKey(id))
            {
                ElementBaseInfo info;
                if (!_presentation.GetElementBaseInfo(id, out info))
                    return DEFAULT_TICKER_POS;
                if (info.Rect == System.Drawing.Rectangle.Empty)
                    return DEFAULT_TICKER_POS;
                else if (info.Rect.Y == 0)
                    _dicTickerPos[id] = TickerPos.Top;
                else
                    _dicTickerPos[id] = TickerPos.Bottom;
            }            
            return _dicTickerPos[id];
        }
        /// <summary>
        /// Builds a full-width strip whose height is TICKER_HEIGHT_RATIO of the page: on a
        /// 1920x1080 page the height is 108, Y is 0 for Top and 972 for Bottom. The position is
        /// cached before the comparison, so it is kept even when nothing moves. It returns false
        /// when the rectangle is unchanged, and true when the rectangle differs, even if the render
        /// task did not run and the model was left as it was.
        /// </summary>
        private Boolean _update_ticker_position(String id, TickerPos pos)
        {
            if (!_check_presentation_valid() || String.IsNullOrEmpty(id))
                return false;            
            ElementBaseInfo info;
            if (!_presentation.GetElementBaseInfo(id, out info))
                return false;
            _dicTickerPos[id] = pos;
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle
            {
                X = 0,
                Y = 0,
                Width = _presentation.PixelWidth,
                Height = Convert.ToInt32(_presentation.PixelHeight * TICKER_HEIGHT_RATIO)
            };
            if (TickerPos.Bottom == pos)
                rect.Y = _presentation.PixelHeight - rect.Height;

            if (rect == info.Rect)
                return false;
            if (_parser.DoTask(new Render.Task_Set_ElementRectangle(id, rect)))
                _presentation.SetElementPosition(id,rect);
            return true;
        }

        /// <summary>
        /// Only playloop and background-music elements are handled; other ids are ignored and no
        /// event fires. Items that fail _adjustPlayItem are dropped from the stored list. Default
        /// images are counted so that the preview can skip them.
        /// </summary>
        public void SetPlayloop(String strID, Playloop playloop, Int32 previewIndex, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (!_check_presentation_valid()) return;
            ELEMENT_TYPE elementType = GetElementType(strID);
            switch (elementType)
            {
                case ELEMENT_TYPE.Playloop:
                case ELEMENT_TYPE.BackgroundMusic:
                    {
                        Int32 bgdefaultcount = 0;

                        Playloop adjustedPlayloop = new Playloop();
                        foreach (var item in playloop.Items)
                        {
                            if (!_adjustPlayItem(item))
                                continue;
                            adjustedPlayloop.Items.Add(item);

                            if (item as ImagePlayitem != null &&
                                (item as ImagePlayitem).IsDefault)
                            {
                                //bgdefault在Player中的才是最後一個
                                bgdefaultcount++;
                            }
                        }
                        _presentation.SetPlayloop(strID, adjustedPlayloop);

                        //update preview
                        if (elementType == ELEMENT_TYPE.Playloop)
                        {
                            // Start at 0, or at -1 when the list is empty, and take the caller's
                            // index if it is in range. With more than one item, an index inside
                            // the default images jumps to bgdefaultcount, the first position after
                            // them when they come first. Example: 4 items with 2 defaults and
                            // previewIndex 0 give 2. Two items that are both defaults give 2,
                            // which is out of range, so -1 is stored and the image is cleared.
                            Int32 newIndex = (adjustedPlayloop.Items.Count > 0) ? 0 : -1;
                            if (previewIndex >= 0 && previewIndex < adjustedPlayloop.Items.Count)
                                newIndex = previewIndex;
                            if (adjustedPlayloop.Items.Count > 1 && bgdefaultcount > newIndex)
                                newIndex = bgdefaultcount;

                            m_dicPreviewPlayitem[strID] = newIndex;
                            _setPlayItemPreviewToElement(strID, newIndex, specialType);
                        }
                        if (PlayloopChangedEvent != null)
                            PlayloopChangedEvent(strID);
                        break;
                    }
            }
        }

        /// <summary>
        /// Only the rendered page changes; the model and the cache flags stay as they are.
        /// </summary>
        public void SetElementVisibility(String id, bool visible)
        {
            if (!_check_presentation_valid()) return;
            _parser.DoTask(new Render.Task_Set_Visibility(id, (visible)?Render.Task_Set_Visibility.VisibilityType.Visible:Render.Task_Set_Visibility.VisibilityType.Hidden));
        }

        /// <summary>
        /// Decides which item types a zone accepts. Logos take images and background music takes
        /// audio. Media playloops take images, take audio only for LegacySD, take PowerPoint when
        /// it is installed and the type is None, and take video types only while background music
        /// is off. Text playloops take tickers, and either flag adds widgets, all only for None.
        /// </summary>
        public List<Type> GetSupportedPlayloopItemType(String zoneID, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            List<Type> types = new List<Type>();
            ElementBaseInfo info;
            if(!_presentation.GetElementBaseInfo(zoneID, out info))
                return types;
            switch (info.ElementType)
            {
                case ELEMENT_TYPE.Logo:
                    types.Add(typeof(ImagePlayitem));
                    break;
                case ELEMENT_TYPE.Playloop:
                    {
                        bool typeFilterMedia =
                            (info.ContentFilter & CONTENT_FILTER.Media)
                                == CONTENT_FILTER.Media;
                        if (typeFilterMedia)
                        {
                            types.Add(typeof(ImagePlayitem));

                            if (specialType == TemplateSpecialType.LegacySD)
                            {
                                types.Add(typeof(AudioPlayitem));
                            }

                            String videoZoneID = GetExistZoneID(typeof(VideoPlayitem));
                            String videoinZoneID = GetExistZoneID(typeof(VideoinPlayitem));
                            bool videoExist = (!String.IsNullOrEmpty(videoZoneID));
                            bool videoinExist = (!String.IsNullOrEmpty(videoinZoneID));

                            // Video and video-in placement: the branches below keep each kind to
                            // the zone that already holds it, checking the current zone against
                            // the zones returned by GetExistZoneID.
                            if (!this.IsBGMEnabled)
                            {
                                // No zone holds video yet, so this zone may take video, and also
                                // video-in when the type is None and the filter supports AV input.
                                if (!videoExist && !videoinExist)
                                {
                                    types.Add(typeof(VideoPlayitem));
                                    if (specialType == TemplateSpecialType.None
                                        && _funcFilter.Support_AVIn)
                                        types.Add(typeof(VideoinPlayitem));
                                }
                                else if (videoExist && !videoinExist)
                                {
                                    // Only video exists: its own zone may take both kinds, while
                                    // other zones may take video-in but not video.
                                    if (videoZoneID == zoneID)
                                    {
                                        types.Add(typeof(VideoPlayitem));
                                        if (specialType == TemplateSpecialType.None
                                            && _funcFilter.Support_AVIn)
                                            types.Add(typeof(VideoinPlayitem));
                                    }
                                    else
                                    {
                                        if (specialType == TemplateSpecialType.None
                                            && _funcFilter.Support_AVIn)
                                            types.Add(typeof(VideoinPlayitem));
                                    }
                                }
                                else if (!videoExist && videoinExist == true)
                                {
                                    // Only video-in exists: its own zone may take both kinds,
                                    // while other zones may take video but not video-in.
                                    if (videoinZoneID == zoneID)
                                    {
                                        types.Add(typeof(VideoPlayitem));
                                        if (specialType == TemplateSpecialType.None
                                            && _funcFilter.Support_AVIn)
                                            types.Add(typeof(VideoinPlayitem));
                                    }
                                    else
                                    {
                                        types.Add(typeof(VideoPlayitem));
                                    }
                                }
                                else if (videoZoneID == videoinZoneID)
                                {
                                    // Both kinds sit in one zone: only that zone takes either
                                    // kind, and other zones get neither.
                                    if (videoZoneID == zoneID)
                                    {
                                        types.Add(typeof(VideoPlayitem));
                                        if (specialType == TemplateSpecialType.None
                                            && _funcFilter.Support_AVIn)
                                            types.Add(typeof(VideoinPlayitem));
                                    }
                                }
                                else
                                {
                                    // The kinds sit in different zones: each zone takes only its
                                    // own kind. The video-in zone requires type None here but does
                                    // not check Support_AVIn.
                                    if (videoZoneID == zoneID)
                                        types.Add(typeof(VideoPlayitem));
                                    else if (videoinZoneID == zoneID
                                        && specialType == TemplateSpecialType.None)
                                        types.Add(typeof(VideoinPlayitem));
                                }
                            }

                            //====== Begin Windows Version ======
                            if (PowerPointTranslateHelper.IsPowerpointInstalled
                                && specialType == TemplateSpecialType.None)
                                types.Add(typeof(PowerPointPlayitem));
                            //======  End Windows Version  ======
                        }

                        bool typeFilterText = (info.ContentFilter & CONTENT_FILTER.Text) == CONTENT_FILTER.Text;
                        if (typeFilterText && specialType == TemplateSpecialType.None)
                        {
                            types.Add(typeof(TickerPlayitem));
                        }

                        if (typeFilterMedia || typeFilterText)
                        {
                            if (specialType == TemplateSpecialType.None)
                                types.Add(typeof(WidgetPlayitem));
                        }

                        break;
                    }
                case ELEMENT_TYPE.BackgroundMusic:
                    types.Add(typeof(AudioPlayitem));                    
                    break;
            }
            return types;
        }

        /// <summary>
        /// Uses the default special type, so LegacySD audio is not considered. VideoinPlayitem has
        /// no branch and contributes nothing. Extensions are appended in the order of the types,
        /// without removing duplicates.
        /// </summary>
        public List<string> GetPlayloopSupportFileExtension(String id)
        {
            List<string> exts = new List<string>();
            List<Type> items = GetSupportedPlayloopItemType(id);

            foreach (var type in items)
            {
                string[] ps = null;
                if (type == typeof(ImagePlayitem))
                    ps = ImagePlayitem.SupportFileExtension;
                else if (type == typeof(VideoPlayitem))
                    ps = VideoPlayitem.SupportFileExtension;
                else if (type == typeof(PowerPointPlayitem))
                    ps = PowerPointPlayitem.SupportFileExtension;
                else if (type == typeof(WidgetPlayitem))
                    ps = WidgetPlayitem.SupportFileExtension;
                else if (type == typeof(TickerPlayitem))
                    ps = TickerPlayitem.SupportFileExtension;
                else if (type == typeof(AudioPlayitem))
                    ps = AudioPlayitem.SupportFileExtension;
                if (ps != null)
                {
                    foreach (string s in ps)
                        exts.Add(s);
                }
            }
            return exts;
        }
        /// <summary>
        /// Returns the first playloop, in ElementIDs order, holding an item whose exact runtime
        /// type is in the set; subclasses do not match. Empty string when nothing is found or the
        /// page is not loaded.
        /// </summary>
        public String GetExistZoneID(IEnumerable<Type> playItemTypes)
        {
            if (!IsLoaded || !_check_presentation_valid())
                return String.Empty;

            foreach (var i in _presentation.ElementIDs)
            {                
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(i))
                {
                    ReadonlyPlayloop playloop = _presentation.GetPlayloop(i);
                    foreach (var item in playloop.Items)
                    {
                        if(System.Linq.Enumerable.Contains(playItemTypes, item.GetType()))
                            return i;
                    }
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Exact type equality, so items of a derived type are not found; empty string when none is
        /// found or the page is not loaded.
        /// </summary>
        public String GetExistZoneID(Type playItemType)
        {
            if (!IsLoaded || !_check_presentation_valid())
                return String.Empty;

            foreach (var i in _presentation.ElementIDs)
            {
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(i))
                {
                    ReadonlyPlayloop playloop = _presentation.GetPlayloop(i);
                    foreach (var item in playloop.Items)
                    {
                        if (item.GetType() == playItemType)
                            return i;
                    }
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Uses "is", so derived video types also count, unlike GetExistZoneID.
        /// </summary>
        public String GetElementIDHoldVideo()
        {
            if (!IsLoaded || !_check_presentation_valid())
                return String.Empty;

            foreach (var i in _presentation.ElementIDs)
            {
                if (ELEMENT_TYPE.Playloop == _presentation.GetElementType(i))
                {
                    ReadonlyPlayloop playloop = _presentation.GetPlayloop(i);
                    foreach (var item in playloop.Items)
                    {
                        if (item is VideoPlayitem || item is VideoinPlayitem)
                            return i;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Computes where the image sits when scaled into the element and writes the result into
        /// the item's Width and LeftTop. It fails without touching the item when the element has no
        /// rectangle, the image resolution cannot be read, or the resource pool cannot compute the
        /// fit. FillOption itself is left unchanged.
        /// </summary>
        public bool GetImageScaleSetting(string strID, FitOption fitOption, ref ImagePlayitem item)
        {
            System.Drawing.Rectangle rectDesiredRect = GetElementRect(strID);

            if (rectDesiredRect == Rectangle.Empty)
                return false;

            Uri uriImgSrc = new Uri(item.FilePath);
            Size imageSize;
            if (!CommonAPIs.GetImageResolution(uriImgSrc, out imageSize))
                return false;


            Rectangle rectResult;
            if (!ResourcePool.GetInstance().
                GetImageFillFitSetting(rectDesiredRect, imageSize, fitOption, out rectResult))
                return false;


            item.Width = rectResult.Width;
            item.LeftTop = rectResult.Location;

            return true;
        }

        /// <summary>
        /// Returns true when loading has started, not when it has finished; loaded state is
        /// signalled by LoadCompletedEvent and IsLoaded. It rejects null and overlapping opens, and
        /// keeps one parser across opens, subscribing its thumbnail event once.
        /// </summary>
        public bool Open(Presentation pst, PlaylistFuncFilter funcFilter)
        {
            if (pst == null)
                return false;

            if (bgw_open.IsBusy)
                return false;

            if (LoadStartEvent != null)
                LoadStartEvent();

            m_LoadCompleted = false;

            _funcFilter = funcFilter;

            if (_parser == null)
            {
                _parser = new PresentationParser();
                _parser.ThumbnailUpdated += _parser_ThumbnailUpdated;
            }

            bgw_open.RunWorkerAsync(pst);

            return true;
        }
        /// <summary>
        /// Redraws every preview first so the snapshots match the model, then regenerates and
        /// stores both images only when the model reports changes. This also resets any preview
        /// index chosen through SetCurrPreviewIndex to the first non-default item.
        /// </summary>
        public void SaveCache()            
        {
            if (!_check_presentation_valid()) return;            
            _setPlayItemPreviewToAllElement();
            if (_presentation.IsChanged == true)
            {
                _update_screenshot_static_content();
                _update_background_image();
            }
        }
        /// <summary>
        /// Drops the presentation, both caches and the ticker-position cache, and disposes the
        /// parser together with the static PresentationParser cache. The static cache is released
        /// only when a parser existed; a later Open creates a new parser.
        /// </summary>
        public void ReleaseCache()
        {
            if (_presentation != null)
            {
                _presentation = null;
            }
            _dispose_cache_image();
            _dicPresentationMemento.Clear();
            _dicTickerPos.Clear();
            if (_parser != null)
            {
                _parser.ThumbnailUpdated -= _parser_ThumbnailUpdated;
                _parser.Dispose();
                _parser = null;

                PresentationParser.ReleaseCache();
            }
        }
        /// <summary>
        /// Returns true when there is nothing to export. Otherwise it redraws the previews, sleeps
        /// so the page can load them, and then regenerates both images; because of the &amp;&amp;,
        /// the background is built only if the static content succeeded.
        /// </summary>
        public Boolean GenerateExportData()
        {

            if (!_check_presentation_valid())
                return true;
            if (!_presentation.IsChanged)
                return true;
            _setPlayItemPreviewToAllElement();
            SleepForLoadingPlayItemPreview(_presentation);
            return _update_screenshot_static_content() && _update_background_image();
        }
        /// <summary>
        /// Rebuilds the static image only when its cache is flagged, otherwise the last cached
        /// image is used. It returns true even when no image exists, leaving the model's image
        /// unchanged.
        /// </summary>
        private Boolean _update_screenshot_static_content()
        {
            if (!_check_presentation_valid())
                return false;

            _update_cache_image_static_content();
            using (Image img = _cache_image_static_content.Image)
            {
                if (img != null)
                    _presentation.ImgStaticContent = img;
            }
            return true;
        }
        /// <summary>
        /// Same pattern as the static content: a flagged cache is rebuilt, and whatever image the
        /// cache holds is stored on the model as the background.
        /// </summary>
        private Boolean _update_background_image()
        {
            if (!_check_presentation_valid())
                return false;
  
            _update_cache_image_background();

            using (Image img = _cache_image_background.Image)
            {
                if (img != null)
                    _presentation.BackgoundImage = img;
            }
            return true;
        }

        /// <summary>
        /// Loaded means that no open is running, the last open has completed, a parser exists and
        /// the parser itself reports the page as loaded.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                if (bgw_open.IsBusy)
                    return false;

                if (!m_LoadCompleted)
                    return false;                

                if(!_check_parser_valid())
                    return false;

                var t = new Render.Task_Get_IsLoaded();
                return _parser.DoTask(t) && t.IsLoaded;
            }
        }

        /// <summary>
        /// Lazy with its default mode creates the single instance once, even under concurrent first
        /// calls; the constructor is private, so GetInstance is the only way to obtain it.
        /// </summary>
        static Lazy<TemplateManager> c_Instance = new Lazy<TemplateManager>(()=>new TemplateManager());
        public static TemplateManager GetInstance()
        {
            return c_Instance.Value;
        }
        private TemplateManager() { }

        /// <summary>
        /// Runs on the worker thread. If a different presentation with unsaved changes is loaded,
        /// its snapshots are regenerated into it before the swap. The new model then gets fresh
        /// caches, and the parser prepares it, possibly replacing the reference. Without a parser,
        /// or if preparation fails, it returns before pushing text, styles, previews or logo state,
        /// and the completion handler still marks the load finished.
        /// </summary>
        private void bgw_open_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Presentation p = (e.Argument as Presentation);

            if (_check_presentation_valid() &&
                _presentation.IsChanged &&
                _presentation.UUID != p.UUID)
            {
                _update_screenshot_static_content();
                _update_background_image();
            }

            _presentation = p;
            _create_cache_image();

            if (!_check_parser_valid()) return;
            if (!_parser.PreparePresentation(ref _presentation)) return;

            SetTheme(_presentation.CurrentTheme);
            _setUserTextToElement();
            _set_group_textstyle();
            _setPlayItemPreviewToAllElement();
            // Assigning the model's own value still sends the display task, because the setter
            // issues it before comparing.
            IsLogoEnabled = _presentation.IsLogoEnabled;
        }
        /// <summary>
        /// BackgroundWorker raises this in the context that started the work, so a UI-thread Open
        /// gets LoadCompletedEvent on the UI thread.
        /// </summary>
        private void bgw_open_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            m_LoadCompleted = true;
            if (LoadCompletedEvent != null)
                LoadCompletedEvent();
        }        
        /// <summary>
        /// The parser may report thumbnails for other presentations; only the loaded one's Guid is
        /// forwarded.
        /// </summary>
        private void _parser_ThumbnailUpdated(Guid id)
        {
            if (!_check_presentation_valid()) return;
            if ((id.Equals(_presentation.UUID)) &&
                UpdateThumbnailEvent != null)
            {
                UpdateThumbnailEvent(this, 
                    new UpdateThumbnailEventArgs(id));
            }
        }
        /// <summary>
        /// Pushes each text element's stored user text into the rendered page; a null text keeps
        /// the template's text. SetText also writes the text back to the model and flags the static
        /// cache.
        /// </summary>
        private void _setUserTextToElement()
        {
            if (!_check_presentation_valid()) return;
            foreach (var i in _presentation.ElementIDs)
            {
                ELEMENT_TYPE type = _presentation.GetElementType(i);
                if (ELEMENT_TYPE.Text == type)
                {                    
                    String text = _presentation.GetText(i);
                    if (text != null)
                        SetText(i, text);                   
                }
            }
        }

        /// <summary>
        /// Applies each group's stored style once, tracking seen group names in a list; groups
        /// without a stored style keep the template's style.
        /// </summary>
        private void _set_group_textstyle()
        {
            if (!_check_presentation_valid()) return;
            List<String> groups = new List<string>();
            ElementBaseInfo info;
            foreach (var i in _presentation.ElementIDs)
            {
                if (!_presentation.GetElementBaseInfo(i, out info))
                    continue;
                String groupname = info.GroupName;
                if (!groups.Contains(groupname))
                {
                    TextStyle style;
                    if (_presentation.GetTextStyle(groupname, out style))
                    {
                        SetTextStyle(groupname, style);
                    }
                    groups.Add(groupname);
                }
            }
        }
        /// <summary>
        /// Playloops preview their first non-default item and logos show their logo image; other
        /// element types are left alone.
        /// </summary>
        private void _setPlayItemPreviewToAllElement()
        {
            if (!_check_presentation_valid()) return;
            foreach (var i in _presentation.ElementIDs)
            {                
                ELEMENT_TYPE type = _presentation.GetElementType(i);                
                if (ELEMENT_TYPE.Playloop == type)
                {
                    _setPlayItemPreviewToFirstNoneDefaultItem(i);
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    _setLogoPreviewToElement(i);
                }
            }
        }
        /// <summary>
        /// Skips leading default images, and only when there is more than one item. Examples:
        /// [default, default, video] gives 2; a single item gives 0; three defaults give 3, which
        /// is out of range, and an empty list gives 0, which is also out of range. Out-of-range
        /// results store -1 and clear the image.
        /// </summary>
        private void _setPlayItemPreviewToFirstNoneDefaultItem(String playloopID, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            ReadonlyPlayloop playloop = GetPlayloop(playloopID);
            Int32 index = 0;
            if (playloop.Items.Count > 1)
            {
                foreach (Playitem item in playloop.Items)
                {
                    ImagePlayitem imageitem;
                    if (!(item is ImagePlayitem)) break;
                    imageitem = item as ImagePlayitem;
                    if (!imageitem.IsDefault) break;
                    index++;
                }
            }
            if (index >= 0 && index < playloop.Items.Count)
            {
                m_dicPreviewPlayitem[playloopID] = index;
                _setPlayItemPreviewToElement(playloopID,
                    playloop.Items[index], specialType);
            }
            else
            {
                m_dicPreviewPlayitem[playloopID] = -1;
                _setPlayItemPreviewToElement(playloopID, 
                    (Playitem)null, specialType);
            }
        }
        /// <summary>
        /// Stores the index when it is in range, otherwise -1 with a cleared image, so the
        /// dictionary always matches what the page shows.
        /// </summary>
        private void _setPlayItemPreviewToElement(String strID, Int32 index, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            ReadonlyPlayloop playloop = GetPlayloop(strID);
            if (index >= 0 && index < playloop.Items.Count)
            {
                m_dicPreviewPlayitem[strID] = index;
                _setPlayItemPreviewToElement(strID,
                    playloop.Items[index], specialType);
            }
            else
            {
                m_dicPreviewPlayitem[strID] = -1;
                _setPlayItemPreviewToElement(strID, 
                    (Playitem)null, specialType);
            }
        }
        /// <summary>
        /// Shows the logo's configured image item in the logo element.
        /// </summary>
        private void _setLogoPreviewToElement(String strID)
        {
            Playitem item = GetLogo(strID).Item;
            _setPlayItemPreviewToElement(strID, item);
        }

        /// <summary>
        /// A null item clears the element to a transparent background. Otherwise the preview is
        /// built at the element's current size; when no preview can be made, because the rectangle
        /// is empty or the pool returned nothing, no task is sent and the previous image stays.
        /// </summary>
        private void _setPlayItemPreviewToElement(String strID, Playitem item, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (!_check_parser_valid()) return;                        
            if (item == null)
            {
                _parser.DoTask(new Render.JSTask.JSTask_Set_Image(strID, null, System.Drawing.Color.Transparent));
                return;
            }
            Uri uriResult = null;
            System.Drawing.Color bgcolor;
            if (GetPreviewImage(item, GetElementRect(strID), out bgcolor, out uriResult, specialType))
            {
                _parser.DoTask(new Render.JSTask.JSTask_Set_Image(strID, uriResult, bgcolor));
            }
        }

        /// <summary>
        /// Blocks the calling thread for 100 ms per playloop or logo plus 100 ms, capped at 2000
        /// ms: 3 playloops and 1 logo give count 5 and 500 ms, and 25 of them give 2000 ms.
        /// </summary>
        public static void SleepForLoadingPlayItemPreview(ZennoLix.Sign.Model.Presentation p)
        {
            int count = 1;
            foreach (var strID in p.ElementIDs)
            {
                switch (p.GetElementType(strID))
                {
                    case ZennoLix.Sign.Model.ELEMENT_TYPE.Playloop:
                    case ZennoLix.Sign.Model.ELEMENT_TYPE.Logo:
                        count++; break;
                }
            }
            System.Threading.Thread.Sleep(Math.Min(20, count) * 100);
        }
        /// <summary>
        /// Builds a preview file for an item at the given size. Images use their own fill and a
        /// transparent background. Video, video input and PowerPoint thumbnails keep black. Widgets
        /// and tickers are fitted and use their own colours. Item types without a branch, such as
        /// audio, produce no image and return false, as do a null item and an empty rectangle.
        /// </summary>
        public static Boolean GetPreviewImage(Playitem item, System.Drawing.Rectangle rect, out System.Drawing.Color bgcolor, out Uri previewimage, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            bgcolor = Color.Black;
            previewimage = null;
            if (rect.IsEmpty || item == null)
                return false;
            if (item is ImagePlayitem)
            {
                ImagePlayitem imgitem = (item as ImagePlayitem);
                switch (imgitem.FillOption)
                {
                    case ZennoLix.Sign.Model.Playloops.FillOption.Crop:
                        // A crop uses the item's Width and LeftTop, as computed by
                        // GetImageScaleSetting, to cut the source to the element size.
                        previewimage = ResourcePool.GetInstance().GetCroppedImage(new Uri(imgitem.FilePath), rect.Size, imgitem.Width, imgitem.LeftTop, specialType);
                        break;
                    case ZennoLix.Sign.Model.Playloops.FillOption.Fit:
                    case ZennoLix.Sign.Model.Playloops.FillOption.Strech:
                        previewimage = _get_fill_strech_image(rect, new Uri(imgitem.FilePath), imgitem.FillOption, specialType);
                        break;
                }
                bgcolor = Color.Transparent;
            }
            else if (item is VideoPlayitem)
            {
                var vitem = (item as VideoPlayitem);
                var srcUri = ResourcePool.GetInstance().GetVideoThumbnail(new Uri(vitem.FilePath));
                previewimage = _get_fill_strech_image(rect, srcUri, vitem.FillOption);
            }
            else if (item is VideoinPlayitem)
            {
                var item_avin = item as VideoinPlayitem;
                var srcUri = ResourcePool.GetInstance().GetVideoinThumbnail();
                previewimage = _get_fill_strech_image(rect, srcUri, item_avin.FillOption);
            }
            else if (item is PowerPointPlayitem)
            {
                var item_ppt = (item as PowerPointPlayitem);
                var srcUri = ResourcePool.GetInstance().GetFileThumbnail(new Uri(item_ppt.FilePath));
                previewimage = _get_fill_strech_image(rect, srcUri, item_ppt.FillOption);
            }
            else if (item is WidgetPlayitem)
            {
                var item_wgt = item as WidgetPlayitem;

                var srcUri = ResourcePool.GetInstance().GetFileThumbnail(item_wgt.IconPath);
                previewimage = _get_fill_strech_image(rect, srcUri, ZennoLix.Sign.Model.Playloops.FillOption.Fit);
                bgcolor = item_wgt.PreviewBackgroundColor;
            }
            else if (item is TickerPlayitem)
            {
                var item_ker = item as TickerPlayitem;
                var srcUri = ResourcePool.GetInstance().GetTextThumbnail(new Uri(item_ker.FilePath));
                previewimage = _get_fill_strech_image(rect, srcUri, ZennoLix.Sign.Model.Playloops.FillOption.Fit);
                bgcolor = item_ker.Background;
            }
            return previewimage != null;
        }
        /// <summary>
        /// Null for a null source or for any option other than Fit and Strech, so a Crop fill on a
        /// video or PowerPoint item gives no preview.
        /// </summary>
        private static Uri _get_fill_strech_image(System.Drawing.Rectangle rect, Uri srcUri, ZennoLix.Sign.Model.Playloops.FillOption option, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            if (null == srcUri) return null;
            Uri previewimage = null;
            switch (option)
            {
                case ZennoLix.Sign.Model.Playloops.FillOption.Fit:
                    previewimage = ResourcePool.GetInstance().GetFitImage(srcUri, rect.Size, specialType);
                    break;
                case ZennoLix.Sign.Model.Playloops.FillOption.Strech:
                    previewimage = ResourcePool.GetInstance().GetStrechImage(srcUri, rect.Size, specialType);
                    break;
            }
            return previewimage;
        }

        /// <summary>
        /// Sorts elements into playloop zones and text elements for the render task. The resulting
        /// image is cloned before the using block disposes the task, so the caller owns its own
        /// image; false when the task fails or nothing is loaded.
        /// </summary>
        private bool _generate_static_content_file(out System.Drawing.Image img)
        {
            img = null;            
            if (_check_presentation_valid() && _check_parser_valid())
            {
                List<String> zones = new List<String>();
                List<String> texts = new List<string>();
                foreach (var id in _presentation.ElementIDs)
                {
                    ELEMENT_TYPE type = _presentation.GetElementType(id);
                    switch (type)
                    {
                        case ZennoLix.Sign.Model.ELEMENT_TYPE.Playloop: zones.Add(id); break;
                        case ZennoLix.Sign.Model.ELEMENT_TYPE.Text: texts.Add(id); break;
                    }
                }
                using (var task = new Render.Task_Generate_StaticContent(zones.ToArray(), texts.ToArray()))
                {
                    if (_parser.DoTask(task) && task.Result)
                    {
                        img = task.imgStaticContent.Clone() as System.Drawing.Image;
                    }
                }
            }
            return img != null;

        }
        /// <summary>
        /// Passes every element id to the task and clones the result before the task is disposed,
        /// so the image outlives it.
        /// </summary>
        private bool _generate_backgound_image(out System.Drawing.Image img)
        {
            img = null;
            if (_check_presentation_valid() && _check_parser_valid())
            {                
                using (var task = new Render.Task_Generate_BackgoundImage(_presentation.ElementIDs.ToArray()))
                {                    
                    if (_parser.DoTask(task) && task.Result)
                    {
                        img = task.BackgroundImage.Clone() as System.Drawing.Image;
                    }
                }
            }
            return img != null;
        }

        /// <summary>
        /// Non-image items always pass. An image must exist on disk. Files already under the
        /// presentation's folder or its user-resource folder are used in place. Other files are
        /// copied into the resource folder under a name numbered by the Recent serial count, and
        /// FilePath is rewritten to the copy before copying. Any exception gives false.
        /// </summary>
        private bool _adjustPlayItem(Playitem item)
        {
            if (!_check_presentation_valid())
                return false;
            bool succeeded = false;
            try
            {
                if (item is ImagePlayitem)
                {
                    ImagePlayitem imgitem = (item as ImagePlayitem);
                    Uri uri = new Uri(imgitem.FilePath);
                    FileInfo info = new FileInfo(uri.LocalPath);

                    // do/while(false) acts as a block that break can leave early, with succeeded
                    // holding the outcome.
                    do
                    {
                        if (!info.Exists)
                            break;

                        String dir = PresentationParser.GetEditUserResourceImg(_presentation);

                        // Containment is a substring test on the full path.
                        if (info.FullName.Contains(_presentation.FullPath) ||
                            info.FullName.Contains(dir))
                        {
                            succeeded = true;
                            break;
                        }

                        // Registers a count when none exists, then reads it back. A count of 1
                        // keeps the name, and 3 turns "logo.png" into "logo (3).png".
                        Int32 count;
                        if (!m_Recent.GetSerialCount(info.FullName, out count))
                            m_Recent.AddSerialCount(info.FullName, ++count);

                        m_Recent.GetSerialCount(info.FullName, out count);
                        String tempname;
                        if (1 == count)
                            tempname = info.Name;
                        else
                            tempname = Path.GetFileNameWithoutExtension(info.Name) + " (" + count + ")" + Path.GetExtension(info.Name);

                        Uri uriNew = new Uri(Path.Combine(dir, tempname));
                        string newFilepath = uriNew.LocalPath;
                        imgitem.FilePath = uriNew.AbsoluteUri;
                        // An existing copy with the same last-write time as the source is taken as
                        // up to date, so the copy is skipped.
                        if (File.Exists(newFilepath))
                        {
                            DateTime newdatetime = File.GetLastWriteTime(newFilepath);
                            DateTime olddatetime = File.GetLastWriteTime(info.FullName);
                            if (newdatetime == olddatetime)
                            {
                                succeeded = true;
                                break;
                            }
                        }
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                        info.CopyTo(newFilepath, true);
                        succeeded = true;
                    } while (false);
                }
                else
                    succeeded = true;
            }
            catch (Exception)
            {
                succeeded = false;
            }
            return succeeded;
        }

        private Boolean _check_presentation_valid()
        {
            return (_presentation != null);
        }
        private Boolean _check_parser_valid()
        {
            return (_parser != null);
        }


        /// <summary>
        /// The monitor tick: the background is rebuilt before the static content, and each only if
        /// it is flagged.
        /// </summary>
        void _inactivityMonitor_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!_check_presentation_valid()) return;
            _update_cache_image_background();
            _update_cache_image_static_content();
        }

        /// <summary>
        /// A cache flagged by a setter is regenerated; an unflagged one keeps its image.
        /// </summary>
        void _update_cache_image_static_content()
        {
            if (_cache_image_static_content != null &&
                _cache_image_static_content.UpdateFlag)
            {
                _update_single_cache_image(ref _cache_image_static_content, _generate_static_content_file);
            }
        }
        void _update_cache_image_background()
        {
            if (_cache_image_background != null &&
                _cache_image_background.UpdateFlag)
            {
                _update_single_cache_image(ref _cache_image_background, _generate_backgound_image);
            }
        }
        /// <summary>
        /// Lets one routine refresh either cache with its own generator.
        /// </summary>
        delegate bool CallbackGenerateImage(out System.Drawing.Image image);
        /// <summary>
        /// The cache is replaced only when the generator succeeds. On failure the flag stays set,
        /// so the next tick tries again.
        /// </summary>
        static void _update_single_cache_image(ref CacheImage cacheImage, CallbackGenerateImage callback)
        {
            Image image;
            if (callback(out image))
            {
                cacheImage.Image = image;
            }
        }
        /// <summary>
        /// Each cache is disposed and nulled, so the update routines' null checks skip them until
        /// _create_cache_image runs.
        /// </summary>
        void _dispose_cache_image()
        {
            if (_cache_image_background!=null)
            {
                _cache_image_background.Dispose();
                _cache_image_background = null;
            }
            if (_cache_image_static_content!=null)
            {
                _cache_image_static_content.Dispose();
                _cache_image_static_content = null;
            }
        }
        /// <summary>
        /// Called for each newly opened presentation so snapshots of the old page never carry over.
        /// </summary>
        void _create_cache_image()
        {
            _dispose_cache_image();
            _cache_image_background = new CacheImage();
            _cache_image_static_content = new CacheImage();
        }
        /// <summary>
        /// Holds the latest rendered image in a ThreadSafeImage, together with a flag saying it is
        /// stale. Update sets the flag; storing a new image or Dispose clears it. The lock keeps an
        /// image store and its flag change together.
        /// </summary>
        class CacheImage
            : IDisposable
        {
            private DateTime _time = DateTime.Now;
            private ThreadSafeImage _image = new ThreadSafeImage();
            private bool _toBeUpdated = false;
            private Object lockobj = new Object();

            /// <summary>
            /// Clearing the flag keeps the monitor from regenerating into a disposed cache; Image
            /// then reads null.
            /// </summary>
            public void Dispose()
            {
                _image.Dispose();
                _image = null;
                UpdateFlag = false;
            }
            public bool UpdateFlag
            {
                get { return _toBeUpdated; }
                private set { lock (lockobj) { _toBeUpdated = value; } }
            }
            /// <summary>
            /// Storing an image also stamps the time and clears the stale flag under the same lock.
            /// </summary>
            public Image Image
            {
                get
                {
                    if (_image == null) return null;
                    return _image.Image;
                }
                set
                {
                    lock (lockobj)
                    {
                        _image.Image = value;
                        _time = DateTime.Now;
                        _toBeUpdated = false;
                    }
                }
            }
            /// <summary>
            /// Only marks the cache stale; the image is rebuilt on the next monitor tick or by
            /// SaveCache and GenerateExportData.
            /// </summary>
            public void Update()
            {
                UpdateFlag = true;
            }
        }
    }
}
