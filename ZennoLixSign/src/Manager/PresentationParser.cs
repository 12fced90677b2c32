/*
 * Prepares presentation packages for rendering and tracks them in a shared, reference-counted load
 * table. Each package is copied into a per-UUID edit directory, and its index page gets the
 * script-library tags. The package is then registered in the table and opened in the render
 * engine. A background thread drains the engine's notification queue. On load completion it reads
 * element info and themes, pushes the initial texts, images, positions and visibility back, then
 * generates the static-content and background images on a BackgroundWorker before flagging the
 * entry loaded, the flag that PreparePresentation polls. Startup must run before use; Close stops
 * the thread and the engine.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager.Render;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
namespace ZennoLix.Sign.Manager
{
    public delegate void ThumbnailUpdatedHandler(Guid id);

    public class PresentationParser : IDisposable
    {
        /// <summary>
        /// Raised on the notification thread, and on every live parser instance, for any
        /// presentation whose screenshot changed, including ones this instance never prepared.
        /// </summary>
        public event ThumbnailUpdatedHandler ThumbnailUpdated;

        #region 全域變數
        /// <summary>
        /// Seconds PreparePresentation keeps polling for load completion before giving up.
        /// </summary>
        static double TIMEOUT_FOR_PREPARE_PRESENTATION = 12;
        /// <summary>
        /// Script files whose tags replace the template key, in the order Startup adds them.
        /// </summary>
        static List<Uri> s_listJSLib = new List<Uri>(); 
        
        /// <summary>
        /// One entry per successful registration by this instance; preparing the same ID twice
        /// records it twice, and Dispose releases it twice.
        /// </summary>
        List<Guid> _parsedPresentationID = new List<Guid>();
        /// <summary>
        /// Target of DoTask; PreparePresentation overwrites it on each call.
        /// </summary>
        Guid _lastPresentationID = Guid.Empty;        
        public Guid LastPresentationID
        { get { return _lastPresentationID; } private set { _lastPresentationID = value; } }

        /// <summary>
        /// Shared by all instances: one entry per presentation UUID whose Count is the number of
        /// outstanding registrations.
        /// </summary>
        static ConcurrentDictionary<Guid, LoadInfo> s_mapLoadInfo = new ConcurrentDictionary<Guid, LoadInfo>();
        #endregion

        #region 開放靜態介面
        /// <summary>
        /// Wires the worker handlers, fills the script list, starts the notification consumer and
        /// only then starts the engine, so notifications already have a reader.
        /// </summary>
        public static void Startup(string dirSignLibData)
        {
            s_bgw_generateScreenShotTopBg.DoWork += bgw_generateScreenShotTopBg_DoWork;
            s_bgw_generateScreenShotTopBg.RunWorkerCompleted += bgw_generateScreenShotTopBg_RunWorkerCompleted;
            s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\jquery.js")));
            s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\fontdetect.js")));
            s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\rgbcolor.js")));
            s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\iatemplatelib.js")));
            
            #region
            s_threadWrapperNotify = new Thread(_wrapper_notify);
            s_threadWrapperNotify.Name = "PresentationParser.WrapperNotify";
            s_threadWrapperNotify.IsBackground = true;
            s_threadWrapperNotify.Start();
            // Spins until the thread is running before the queue is handed to the engine.
            do {} while (!s_threadWrapperNotify.IsAlive);

            RenderEngineWrapper.NotifyQueue = s_queueWrapperNotify;
            RenderEngineWrapper.Startup();
            #endregion
        }

        /// <summary>
        /// Tears down in reverse: detaches the worker handlers, ends the notification thread,
        /// releases every remaining engine reference, closes the engine and empties both shared
        /// tables.
        /// </summary>
        public static void Close()
        {
            s_bgw_generateScreenShotTopBg.DoWork -= bgw_generateScreenShotTopBg_DoWork;
            s_bgw_generateScreenShotTopBg.RunWorkerCompleted -= bgw_generateScreenShotTopBg_RunWorkerCompleted;
            if (s_threadWrapperNotify != null)
            {
                // Repeats the abort every 50 ms until the thread has actually ended.
                while (s_threadWrapperNotify.IsAlive)
                {
                    if (s_threadWrapperNotify.IsAlive) s_threadWrapperNotify.Abort();
                    Thread.Sleep(50);
                }
            }
            s_threadWrapperNotify = null;

            foreach (KeyValuePair<Guid, LoadInfo> kvp in s_mapLoadInfo)
            {
                Guid id = kvp.Key;
                LoadInfo info = kvp.Value;
                // One Uninit per counted registration, matching the one Init each
                // PreparePresentation call made; an entry with Count 0 gets none.
                for (int i = 0; i < info.Count; i++)
                    RenderEngineWrapper.Uninit(id);
            }
            RenderEngineWrapper.Close();

            s_mapLoadInfo.Clear();
            s_object.Clear();

        }

        /// <summary>
        /// Drops entries whose count has fallen to zero or below, meaning every parser released
        /// them, then lets the engine free its own cache; removing while enumerating is allowed on
        /// ConcurrentDictionary.
        /// </summary>
        public static void ReleaseCache()
        {
            foreach (KeyValuePair<Guid, LoadInfo> kvp in s_mapLoadInfo)
            {
                Guid id = kvp.Key;
                var info = kvp.Value;
                if (info.Count<=0)
                {
                    LoadInfo removedItem = null;
                    s_mapLoadInfo.TryRemove(id, out removedItem);
                }
            }
            RenderEngineWrapper.ReleaseCache();
        }
        #endregion

        #region 初始化相關
        /// <remarks>確認檔案編輯目錄存在且內容完整。</remarks>
        public bool PreparePresentation(ref Presentation p)//p包含的檔案編輯路徑必須是正確的
        {
            lock (preparelock)
            {
                // Empty only when p is null.
                string dirEditPresentation = GetEditDir(p);
                if (string.IsNullOrEmpty(dirEditPresentation))
                { return false; }
                var dirEdit = new DirectoryInfo(dirEditPresentation);
                // An existing edit directory is reused as it is; the package is copied only the
                // first time.
                if (!Directory.Exists(dirEditPresentation))
                    DirectoryIO.Copy(p.FullPath, dirEditPresentation, true);

                FileInfo fileIndexHTMLPath = null;
                try
                {
                    // Looks only at top-level files, and the name comparison is case-sensitive.
                    fileIndexHTMLPath = dirEdit.GetFiles().FirstOrDefault(f => (f.Name == Presentation.STR_INDEX_HTML));
                    if (fileIndexHTMLPath == null) return false;
                }
                catch
                { return false; }

                Uri uriTemplateLocal = new Uri(fileIndexHTMLPath.FullName);

                // Runs on every call; once the key has been replaced, Replace finds nothing and
                // the file is rewritten unchanged.
                _insertJavascriptLibToFile(uriTemplateLocal);
                _parsedPresentationID.Add(p.UUID);
                #region process - parse Presentation

                LastPresentationID = p.UUID;
                // The first call creates the entry with Count 1; later calls bump the same shared
                // object, e.g. two prepares of one UUID give Count 2.
                LoadInfo info = s_mapLoadInfo.AddOrUpdate(LastPresentationID,new LoadInfo(p){ Count = 1},(key, oldValue) => { oldValue.Count += 1; return oldValue; });
                // Notification handlers act on whichever Presentation instance was prepared last
                // for this UUID.
                info.Presentation = p;
                Manager.Render.RenderEngineWrapper.Init(LastPresentationID);
                // Reopening is skipped only when both the presentation and the engine report a
                // finished load.
                info.IsLoadeComplete = p.IsLoaded && RenderEngineWrapper.IsLoadedComplete(LastPresentationID);
                if (! info.IsLoadeComplete) {
                    var spanTimeout = TimeSpan.FromSeconds(TIMEOUT_FOR_PREPARE_PRESENTATION);
                    var stopwatch = Stopwatch.StartNew();
                    RenderEngineWrapper.DoTask(p.UUID,new Task_Open { Filepath = uriTemplateLocal });
                    // The flag is set by the worker's completion handler. If RemovePresentation or
                    // ReleaseCache drops the entry meanwhile, the wait ends with false instead of
                    // running to the timeout.
                    while(! info.IsLoadeComplete) {
                        if(! s_mapLoadInfo.ContainsKey(LastPresentationID))
                            return false;
                        if(stopwatch.Elapsed > spanTimeout)
                            return false;
                        Thread.Sleep(1);
                    }
                    // Reached only after a fresh load, to give play-item previews time before
                    // returning.
                    TemplateManager.SleepForLoadingPlayItemPreview(p);
                }
                #endregion

                return true;
            }
        }
        #endregion

        #region 各種切換頁面的方法
        /// <summary>
        /// Removes the entry whatever its count; later releases then find nothing and skip their
        /// Uninit.
        /// </summary>
        public static bool RemovePresentation(Guid presentationID)
        {
            LoadInfo removedItem;
            return s_mapLoadInfo.TryRemove(presentationID, out removedItem);
        }

        #endregion

        #region 建構 與 解構
        Guid _parserid = Guid.NewGuid();
        public PresentationParser()
        {
            // Retries until the registration in s_object succeeds, which is what makes this
            // instance receive ThumbnailUpdated.
            do { } while (!s_object.TryAdd(_parserid, this));
        }

        ~PresentationParser()
        {
            this.Dispose();
        }

        /// <summary>
        /// Releases one reference per recorded ID and unregisters from s_object so no more
        /// thumbnail events reach this instance.
        /// </summary>
        public void Dispose()
        {
            foreach (Guid id in _parsedPresentationID)
            {
                _release_parseInfo(id);
            }
            _parsedPresentationID.Clear();

            GC.SuppressFinalize(this);
            {
                PresentationParser removedItem = null;
                s_object.TryRemove(_parserid, out removedItem);
            }
        }
        #endregion

        #region 執行任務
        /// <summary>
        /// Opening is reserved to PreparePresentation. Other tasks go to the last prepared
        /// presentation, and only once its load completed; otherwise the result is false without
        /// contacting the engine.
        /// </summary>
        public bool DoTask(ProcessingTask task)
        {
            if (task is Task_Open)
                return false;
            LoadInfo info;
            if (!s_mapLoadInfo.TryGetValue(LastPresentationID, out info))
                return false;
            if (!info.IsLoadeComplete)
                return false;
            return RenderEngineWrapper.DoTask(LastPresentationID, task);
        }
        #endregion

        #region 通知處理
        /// <summary>
        /// All live parser instances, keyed by their own GUID; the screenshot handler notifies each
        /// of them.
        /// </summary>
        static ConcurrentDictionary<Guid, PresentationParser> s_object = new ConcurrentDictionary<Guid, PresentationParser>();
        static Thread s_threadWrapperNotify = null;
        static NotifyQueue s_queueWrapperNotify = new NotifyQueue();
        
        /// <summary>
        /// Runs for the thread's lifetime. A null Get result is skipped. Each message is disposed
        /// after handling, which disposes its payload too, so handlers must not keep it. Handlers
        /// run synchronously, and every pass sleeps 10 ms.
        /// </summary>
        static void _wrapper_notify()
        {
            while (true)
            {
                using (var noti = s_queueWrapperNotify.Get())
                if (noti != null)
                {
                    switch (noti.Type)
                    {
                        case MsgNotify.WrapperNotify.LoadCompleted: _wrapper_loadCompleted(noti.UUID); break;
                        // The payload is disposed with the message, hence the clone taken by the
                        // handler.
                        case MsgNotify.WrapperNotify.ScreenshotUpdated: _wrapper_screenshotUpdated(noti.UUID, (Image)noti.Param); break;

                    }
                }
				Thread.Sleep(10);
            }
        }
        #region parse done 
        /// <summary>
        /// Full setup runs only for a presentation not yet loaded, while image generation runs on
        /// every load notification. Element info and theme are read before Load(); then the theme,
        /// per-element position and visibility, texts and images are pushed back, with texts and
        /// images batched into one task each.
        /// </summary>
        static void _wrapper_loadCompleted(Guid idPresentation)
        {
            LoadInfo info;
            if (!s_mapLoadInfo.TryGetValue(idPresentation, out info)) return;

            #region 若是新啟動的presentation , 進行必要設定
            if (!info.Presentation.IsLoaded)
            {
                _initElementBaseInfo(ref info);
                _initTheme(ref info);
                info.Presentation.Load(); // call when dependent properties are finalized   
                RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_Theme(info.Presentation.CurrentTheme));//跟Element連動
            #region update pave Element
            var elementTexts=new Dictionary<string, string>();
            var elementImages = new Dictionary<string, Tuple<Uri,Color>>();
            foreach (var item in info.Presentation.ElementIDs)
            {
                ElementBaseInfo elementbaseinfo;
                if (info.Presentation.GetElementBaseInfo(item, out elementbaseinfo))
                {
                    // Only dynamically positioned elements get their stored rectangle, unless it
                    // is empty, and their visibility reapplied.
                    if (ElementBaseInfo.POSITION_TYPE.Dynamic == elementbaseinfo.PositionType)
                    {
                        if (elementbaseinfo.Rect != Rectangle.Empty)
                            RenderEngineWrapper.DoTask(info.Presentation.UUID,
                            new Task_Set_ElementRectangle(item, elementbaseinfo.Rect));
                        RenderEngineWrapper.DoTask(info.Presentation.UUID,
                        new Task_Set_Display(item,
                        elementbaseinfo.Display == ElementBaseInfo.Visibility.Show ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none));
                    }
                    switch (elementbaseinfo.ElementType)
                    {
                        case ELEMENT_TYPE.Text:
                            {
                                var findtext = info.Presentation.GetText(item);
                                if (findtext == null)
                                    continue;
                                elementTexts.Add(item, findtext);
                                break;
                            }
                        case ELEMENT_TYPE.Playloop:
                            {
                                Playitem pi = null;
                                Uri file=null;
                                var backgroundColor = Color.Transparent;
                                // Only the first play item (index 0) supplies the preview image.
                                if (info.Presentation.GetPlayloopItem(out pi, item, 0))
                                    TemplateManager.GetPreviewImage(pi, elementbaseinfo.Rect, out backgroundColor, out file, TemplateSpecialType.None);
                                if (file != null)
                                {
                                    elementImages.Add(item, Tuple.Create(file,backgroundColor));
                                }
                                break;
                            }
                        case ELEMENT_TYPE.Logo:
                            {
                                // Logo visibility follows the presentation's logo switch rather
                                // than the element's own Display.
                                RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_Display(item, info.Presentation.IsLogoEnabled ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none));
                                Uri file = null;
                                var backgroundColor = Color.Transparent;
                                TemplateManager.GetPreviewImage(info.Presentation.GetLogo(item).Item, elementbaseinfo.Rect, out backgroundColor, out file, TemplateSpecialType.None); 
                                if (file != null)
                                {
                                    elementImages.Add(item, Tuple.Create(file, backgroundColor));
                                }
                                break;
                            }
                    }
                }
            }
#endregion
            // Each batch is sent only when non-empty.
            if (elementTexts.Count>0)
            RenderEngineWrapper.DoTask(info.Presentation.UUID, new JSTask.JSTask_Set_Text(elementTexts));
            if(elementImages.Count>0)
            RenderEngineWrapper.DoTask(info.Presentation.UUID, new JSTask.JSTask_Set_Image(elementImages));
            }
#endregion
            
            // Blocks this notification thread until the completion handler signals, so only one
            // generation runs at a time. No other notification is handled meanwhile. A plain
            // thread has no synchronization context, so the completed event is not queued back to
            // this waiting thread.
            s_bgw_generateScreenShotTopBg.RunWorkerAsync(info);
            s_bgw_generateScreenShotTopBg_doneEvent.WaitOne();
        }

        /// <summary>產生背景與screenshot。有增加任務，完成時要更新info.IsLoadComplete = true</summary>
        static void bgw_generateScreenShotTopBg_DoWork(object sender, DoWorkEventArgs e)
        {            
            var info = e.Argument as LoadInfo;
            if (info == null) { return; }
            LoadInfo storedInfo;
            if (!s_mapLoadInfo.TryGetValue(info.Presentation.UUID, out storedInfo))
                return;
            

            #region 產生 靜態內容 StaticContent
            // An existing file counts as already generated; delete it to force regeneration.
            if (!File.Exists(info.Presentation.ImgStaticContentPath.LocalPath))
            {
                var playloopIDList = new List<string>();
                var textIDList = new List<string>();
                foreach (string id in info.Presentation.ElementIDs)
                {
                    var type = info.Presentation.GetElementType(id);
                    switch (type)
                    {
                        case ELEMENT_TYPE.Playloop: playloopIDList.Add(id); break;
                        case ELEMENT_TYPE.Text: textIDList.Add(id); break;
                    }
                }
                using (var task = new Task_Generate_StaticContent(playloopIDList.ToArray(), textIDList.ToArray()))
                {
                    // Saves only when the engine accepted the task and the task itself reports
                    // success.
                    if (RenderEngineWrapper.DoTask(info.Presentation.UUID, task)) 
                    if (task.Result)
                    {
                        try
                        {
                            task.imgStaticContent.Save(info.Presentation.ImgStaticContentPath.LocalPath);
                            info.Presentation.ImgStaticContent = task.imgStaticContent;
                        }
                        catch (Exception) { }
                    }
                }
            }
            #endregion

            #region 產生 背景圖 BackgroundImage
            if (!File.Exists(info.Presentation.ImgBackgroundPath.LocalPath))
            {
                using (var task = new Task_Generate_BackgoundImage(info.Presentation.ElementIDs.ToArray()))
                {
                    if (RenderEngineWrapper.DoTask(info.Presentation.UUID, task)) if (task.Result)
                        {
                            try
                            {
                                task.BackgroundImage.Save(info.Presentation.ImgBackgroundPath.LocalPath);
                                info.Presentation.BackgoundImage = task.BackgroundImage;
                            }
                            catch (Exception) { }
                        }
                }
            }
            #endregion

            // A non-null Result is what lets the completion handler mark the entry loaded.
            e.Result = info;
        }

        static void bgw_generateScreenShotTopBg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a successful, uncancelled run flags the entry; the event is set in every case
            // so the notification thread never stays blocked.
            var completedInfo = (e.Error == null && !e.Cancelled) ? e.Result as LoadInfo : null;
            if (completedInfo != null) completedInfo.IsLoadeComplete = true;
            s_bgw_generateScreenShotTopBg_doneEvent.Set();
        }
        static BackgroundWorker s_bgw_generateScreenShotTopBg = new BackgroundWorker();
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne and rearms.
        /// </summary>
        static AutoResetEvent s_bgw_generateScreenShotTopBg_doneEvent = new AutoResetEvent(false);
        #endregion

        /// <summary>
        /// Acts only on loaded entries whose rectangles refreshed successfully. The image is cloned
        /// because the notify loop disposes the original, and the clone is disposed once
        /// UpdateThumbnail returns.
        /// </summary>
        static void _wrapper_screenshotUpdated(Guid id, Image img)
        {
            LoadInfo info;
            if (!_wrapper_Updated(id, out info)) return;
            using (var newImg=(Image)(img.Clone()))
                info.Presentation.UpdateThumbnail(newImg);

            #region update thumbnail update
            foreach (var item in s_object)
            {
                if (item.Value.ThumbnailUpdated != null)
                {
                    item.Value.ThumbnailUpdated(id);
                }
            }
            #endregion
        }
        static bool _wrapper_Updated(Guid id, out LoadInfo info)
        {
            // Short-circuit order means the engine is queried for rectangles only for a known,
            // loaded entry; a rejected query suppresses the thumbnail update.
            return (s_mapLoadInfo.TryGetValue(id, out info)
                && info.IsLoadeComplete
                && _updateElementRect(ref info));
        }
        #endregion

        #region 處理html pave element
        /// <summary>
        /// Maps every element the engine reports to an ElementBaseInfo by its type string, with
        /// unrecognized types becoming Unknown. Rectangles are then refreshed even when the info
        /// query was rejected.
        /// </summary>
        static void _initElementBaseInfo(ref LoadInfo info)
        {
            var task = new Task_Get_AllElementStaticInfo();
            if (RenderEngineWrapper.DoTask(info.Presentation.UUID, task))
            {
                
                foreach (var item in task.listElement)
                {
                    string s=item.id;
                    var ebi = new ElementBaseInfo()
                    {
                        GroupName = item.groupname,
                        ZIndex = item.ZIndex,
                        ContentFilter=CONTENT_FILTER.None,
                        PositionType=(item.enableChangePos?ElementBaseInfo.POSITION_TYPE.Dynamic:ElementBaseInfo.POSITION_TYPE.Fix)
                    };
                    switch (item.elementtype)
                    {
                        case "text":
                            ebi.ElementType = ELEMENT_TYPE.Text;
                            break;
                        case "playloop":
                            ebi.ElementType = ELEMENT_TYPE.Playloop;
                            // An empty filter list defaults to Media. Otherwise recognized entries
                            // are OR-ed, e.g. ["text","media"] gives Text|Media, and a list of
                            // only unrecognized entries leaves None.
                            if (item.contentFilter.Count <= 0)
                            {
                                ebi.ContentFilter = (CONTENT_FILTER.Media | ebi.ContentFilter); //預設為Media
                            }
                            else{
                                foreach(var jtem in item.contentFilter){
                                    switch (jtem)
                                    {
                                        case "text":
                                            ebi.ContentFilter = (CONTENT_FILTER.Text | ebi.ContentFilter);
                                            break;
                                        case "media":
                                            ebi.ContentFilter = (CONTENT_FILTER.Media | ebi.ContentFilter);
                                            break;
                                        default: break;
                                    }
                                }
                            }
                            break;
                        case "logo":
                            ebi.ElementType = ELEMENT_TYPE.Logo;
                            break;
                        default:
                            ebi.ElementType = ELEMENT_TYPE.Unknown;
                            break;
                    }
                    info.Presentation.AddElement(s, ebi);
                }
            }
            _updateElementRect(ref info);
        }

        /// <remarks>
        /// 此方法提供時機：1.newly loaded 2.被要求提供。
        /// </remarks>
        static bool _updateElementRect(ref LoadInfo info)
        {
            var task = new Task_Get_MultiElementRectangle(info.Presentation.ElementIDs);
            bool result = RenderEngineWrapper.DoTask(info.Presentation.UUID, task);
            if (!result) { return false; }

            foreach (var item in task.RectInfos)
            {
                if (info.Presentation.ElementIDs.Contains(item.ID))
                    info.Presentation.SetElementPosition(item.ID, item.Rect);
            }
            return true;
        }
        #endregion

        #region 解析主題,  並且返回主題讓ui, _updateTheme 會set info.Presentation.ThemeNames 與  info.Presentation.CurrentTheme

        static void _initTheme(ref LoadInfo info)
        {
            // On rejection the theme names and current theme stay as they were.
            var task = new Task_Init_Theme();
            if (RenderEngineWrapper.DoTask(info.Presentation.UUID, task))
            {
                info.Presentation.ThemeNames = task.AllTheme;
                info.Presentation.CurrentTheme = task.CurrTheme;
            }
        }
        #endregion

        #region 替換解析html中的動態內容
        /// <summary>
        /// 加入js時會更改相對應的檔案
        /// Locate:插入js的檔案位置
        /// </summary>
        static void _insertJavascriptLibToFile(Uri uriTemplateLocal)
        {
            string content = File.ReadAllText(uriTemplateLocal.LocalPath);
            string jsLib = string.Join("\n",s_listJSLib.Select(item => "<script language=\"javascript\" type=\"text/javascript\" src=\"" + item.AbsoluteUri + "\"></script>").ToArray());
            content = content.Replace(Presentation.TEMPLATE_LIB_KEY, jsLib);
            File.WriteAllText(uriTemplateLocal.LocalPath, content);
        }

        /// <summary>
        /// Drops one engine reference and one count; an entry reaching zero stays until
        /// ReleaseCache removes it.
        /// </summary>
        void _release_parseInfo(Guid id)
        {
            LoadInfo info;
            if (s_mapLoadInfo.TryGetValue(id, out info))
            {
                RenderEngineWrapper.Uninit(id);
                info.Count -= 1;
            }
        }

        #endregion

        #region 輔助方法
        static readonly string STR_TO_EDIT = "ToEdit";

        /// <returns>編輯目錄</returns>
        public static string GetEditDir(Presentation p)
        {
            if (p == null)
                return string.Empty;
            return Path.Combine(Settings.GetInstance().TmpPath, STR_TO_EDIT, p.UUID.ToString());
        }

        /// <summary>
        /// The image folder inside the user-resource folder of the edit directory, or empty when
        /// there is none.
        /// </summary>
        public static string GetEditUserResourceImg(Presentation p)
        {
            string dir_edit = GetEditDir(p);
            if (string.IsNullOrEmpty(dir_edit))
                return string.Empty;
            return Path.Combine(dir_edit, Presentation.STR_USER_RESOURCE, Presentation.STR_IMAGE);
        }
        #endregion

        #region 檔案素題
        /// <summary>
        /// Static, so it serializes PreparePresentation across every instance, not per parser.
        /// </summary>
        static readonly object preparelock = new object();
        #endregion

#region class internal
/// <summary>
/// Shared mutable record with no locking: the completion handler writes IsLoadeComplete and
/// PreparePresentation polls it from another thread.
/// </summary>
class LoadInfo
        {
            Presentation _presentation;
            bool _loadComplete;
            int _count;
            public LoadInfo(Presentation p) { _presentation = p; }
            public bool IsLoadeComplete { get { return _loadComplete; } set { _loadComplete = value; } }
            public Presentation Presentation { get { return _presentation; } set { _presentation = value; } }
            public int Count { get { return _count; } set { _count = value; } }
        }
#endregion
    }
}
