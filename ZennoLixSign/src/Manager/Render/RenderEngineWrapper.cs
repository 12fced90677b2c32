/*
 * Hosts Awesomium web views keyed by Guid on one background thread, which owns WebCore and runs
 * each view's queued tasks. Callers register an id with Init, which counts references and queues a
 * reload, and then send work through DoTask. The thread started by Startup walks every entry,
 * creates its view on first use, pumps WebCore.Update while a page loads and runs at most one task
 * per entry per pass. When the awesomium_process processes pass 120 MiB, Init saves the least
 * recently accessed other view to a temporary HTML file and drops the view; a later DoTask or Init
 * for that id rebuilds it and writes the saved HTML back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Awesomium.Core;
using Awesomium.Windows.Forms;

namespace ZennoLix.Sign.Manager.Render
{
    class RenderEngineWrapper
    {
        #region Constants
        /// <summary>
        /// Seconds DoTask waits for a synchronous task: 60 * 60 * 24 = 86400, one day.
        /// </summary>
        const    int       TIMEOUT_TASK_SYNCHRONOUS        = 60 * 60 * 24;  // After all, web browser is not for that kind of performance requirement
        /// <summary>
        /// File name that Task_Save writes beside the page's local file and that Task_Reload reads
        /// back and deletes.
        /// </summary>
        const	 string	   TMP_INDEX					   = @"tmp_save_index.html";
        static readonly Size WEBVIEW_INITIALE_SIZE         = new Size(1920, 1080);
        const    int       MAX_MEMORY_USED_FOR_AWESOMIUM   = 125829120; // 120 * 1024 * 1024 Bytes
        #endregion
		#region Private static members
		private static NotifyQueue s_queueNotify = null;

        /// <summary>
        /// Live entries per id; the task thread iterates this while callers add and remove entries,
        /// hence the concurrent map.
        /// </summary>
        private static ConcurrentDictionary<Guid, WebViewInfo>        s_mapWebView                = new ConcurrentDictionary<Guid, WebViewInfo>();  // (ID, WebView)
		/// <summary>
		/// Pages saved by Task_Save after their view was released; an id found here counts as
		/// loaded and is rebuilt on its next DoTask.
		/// </summary>
		private static ConcurrentDictionary<Guid, WebViewInfoMomento> s_mapToReloadWebViewInfo    = new ConcurrentDictionary<Guid, WebViewInfoMomento>();
        /// <summary>
        /// Views removed from s_mapWebView wait here so that they are unhooked and disposed on the
        /// task thread.
        /// </summary>
        private static ConcurrentQueue<WebView>                       s_queueWebViewToBeRemoved   = new ConcurrentQueue<WebView>();

        private static Thread	s_threadTask      = null;
        /// <summary>
        /// Loop flag for _run; Close clears it and then waits for the thread to end.
        /// </summary>
        private static Boolean	s_bRunTaskThread  = true;
		#endregion
		#region Public static methods
		public static			  void Startup()
		{
			if (null == s_threadTask)
			{
				s_bRunTaskThread = true;

				s_threadTask = new Thread(_run);
				s_threadTask.IsBackground   = true;
				s_threadTask.Name           = @"RenderEngineWrapper.Task";
				s_threadTask.Start();
				// Waits until the thread is alive, so a Close that follows sees IsAlive true and
				// waits for the loop to finish.
				SpinWait.SpinUntil(()=> { return s_threadTask.IsAlive; });
			}
		}

		public static			  void Close()
		{
			s_bRunTaskThread = false;
			if (null != s_threadTask)
			{
				// Blocks until _run leaves its loop and has shut WebCore down.
				SpinWait.SpinUntil(()=> { return false == s_threadTask.IsAlive; });
				s_threadTask = null;
			}
		}

        /// <summary>
        /// Serializes Init, including the memory check and any release it triggers.
        /// </summary>
        readonly static object initlock = new object();

		public static			  void Init(Guid id)
		{
            lock (initlock)
            {
                // Sums the working sets of the awesomium_process processes; the first time the sum
                // passes MAX_MEMORY_USED_FOR_AWESOMIUM, one view is released and the scan stops,
                // so each call frees at most one view.
                long cntTotalWorkingMem = 0;
                foreach (Process p in Process.GetProcessesByName("awesomium_process"))
                {
                    cntTotalWorkingMem += p.WorkingSet64;
                    if (cntTotalWorkingMem > MAX_MEMORY_USED_FOR_AWESOMIUM)
                    {
                        // Release webview which LastAccessTime is the earliest one.
                        foreach (var kvp in s_mapWebView.OrderBy(kvp => kvp.Value.LastAccessTime))
                        {
                            // The id being initialized is skipped even when it is the oldest.
                            if (kvp.Key != id)
                            {
                                _release_webview(kvp.Key);
                                break; // we did release one
                            }
                        }

                        break;
                    }
                }

                // A new id starts with Count 1 and a task list bound to the current NotifyQueue;
                // an existing id gets one more, so a second Init for the same id leaves Count at
                // 2.
                WebViewInfo info = s_mapWebView.AddOrUpdate(
                    id,
                    new WebViewInfo(new ThreadSafeLinkedList<ProcessingTask>(), NotifyQueue) { Count = 1 },
                    (key, oldvalue) => { oldvalue.Count += 1; return oldvalue; }
                );

                info.LastAccessTime = DateTime.Now;
                // Appended at the tail, which _run takes first, so the reload runs before tasks
                // already queued; it does nothing unless a saved page exists for this id.
                info.LinkedListTask.AddLast(new Task_Reload(id));
            }
		}

		/// <summary>
		/// Only lowers the count; the entry and its view stay until _release_cache or ReleaseCache
		/// finds Count at or below zero.
		/// </summary>
		public static			  void Uninit(Guid id)
		{
			WebViewInfo info = null;
			if (s_mapWebView.TryGetValue(id, out info))
			{
				// Note: Due to 'Reference Counting' desgin, the actual destroy of webview is decide by Count var.
				info.Count -= 1;
			}
		}

        // Release real resource
        private static         void _release_webview(Guid id)
        { 
            WebViewInfo info;
            if (s_mapWebView.TryGetValue(id, out info))
            {
                // Saves the page synchronously through the task thread; only when the save is
                // handled is Count forced to 0, so that _release_cache removes the entry despite
                // outstanding Init calls.
                if (DoTask(id, new Task_Save(id)))
                {
                    info.Count = 0;
                    _release_cache(id);
                }
            }
        }

        private static         void _release_cache(Guid id)
        {
            WebViewInfo info;
            // Entries still referenced, with Count above 0, are left in place.
            if (s_mapWebView.TryGetValue(id, out info) && info.Count <= 0)
            {
                WebViewInfo tmp = null;
                // Retries until the removal succeeds; tmp then holds the removed info.
                SpinWait.SpinUntil(()=> { return s_mapWebView.TryRemove(id, out tmp); });
                if (null != tmp && null != tmp.Webview)
                {
                    // Disposal is left to _run, which detaches the handlers first.
                    s_queueWebViewToBeRemoved.Enqueue(tmp.Webview);
                }
            }
        }

        public  static         void ReleaseCache()
        {
            // Check or Release webview/cache/context. For safe sake, we release them all
            foreach (var kvp in s_mapWebView)
            {
                _release_cache(kvp.Key);
            }

            // Saved pages are discarded: their files are deleted and the ids forgotten, so those
            // ids no longer report loaded and can no longer be restored.
            foreach (var kvp in s_mapToReloadWebViewInfo)
            {
                if (File.Exists(kvp.Value.IndexPath))
                {
                    File.Delete(kvp.Value.IndexPath);
                }
            }
            s_mapToReloadWebViewInfo.Clear();
        }

		public static         bool DoTask(Guid id, ProcessingTask task)
		{
            // An id whose page was saved is brought back first: Init recreates the entry and
            // queues Task_Reload ahead of this task.
            if (s_mapToReloadWebViewInfo.ContainsKey(id))
            {
                RenderEngineWrapper.Init(id);
            }

			WebViewInfo info = null;
			if (false == s_mapWebView.TryGetValue(id, out info))
			{
				return false;
			}
            // Added at the head while _run takes from the tail, so tasks sent here run in arrival
            // order: adding B and then C to [A] gives [C, B, A], which runs A, B, C.
            info.LinkedListTask.AddFirst(task);

            if (false == task.IsSynchronous)
            {
                return true;
            }
            else
            { 
                // Polls every millisecond until the task is handled (true), the entry disappears
                // (false) or 86400 seconds pass (false).
                TimeSpan timeout = TimeSpan.FromSeconds(TIMEOUT_TASK_SYNCHRONOUS);
                Stopwatch stopwatch = Stopwatch.StartNew();
                while (stopwatch.Elapsed < timeout)
                {
                    Thread.Sleep(1);
                    if (false == s_mapWebView.ContainsKey(id))
                    {
                        break;
                    }
                    else
                    if (task.IsHandled)
                    {
                        return true;
                    }
                }

                return false;
            }
		}

		public static         bool IsLoadedComplete(Guid id)
		{
			WebViewInfo info;
			if (s_mapWebView.TryGetValue(id, out info))
			{
				if (info.IsLoaded)
				{
					return true;
				}
			}
			// A page that was saved and released also counts as loaded, since DoTask restores it
			// on demand.
			return s_mapToReloadWebViewInfo.ContainsKey(id);
		}
		#endregion
		#region Private & public properties
		/// <summary>
		/// Can be set once: assigning the same value again is ignored, and any other value after a
		/// non-null one throws. Each entry created by Init keeps the value current at that moment.
		/// </summary>
		public static NotifyQueue NotifyQueue
		{
			private get { return s_queueNotify; }
			set
			{
				if (s_queueNotify != value)
				{
					if (null != s_queueNotify)
					{
						throw new InvalidOperationException();
					}
					else
					{
						s_queueNotify = value;
					}
				}
			}
		}

		#endregion
		#region Private static methods
		private static void _run()
		{
			// WebCore is started from this thread, so the WebCore calls in this loop all run here.
			if (false == WebCore.IsRunning)
			{
				WebCore.Initialize(new WebConfig()
				{
					LogLevel = LogLevel.None,
				});

				WebCore.ShuttingDown += WebCore_ShuttingDown;
			}

			// Once a page is loaded, this loop calls WebCore.Update at most once every 100 ms.
			TimeSpan		updateInterval	= TimeSpan.FromMilliseconds(100);
			Stopwatch	    sw				= Stopwatch.StartNew();
			while (s_bRunTaskThread)
			{
				// do next task
				KeyValuePair<Guid, WebViewInfo> curKeyValuePair;
				foreach (var kvp in s_mapWebView)
				{
					curKeyValuePair = kvp;
					Guid        id      = curKeyValuePair.Key;
					WebViewInfo info    = curKeyValuePair.Value;

					// create a new webview
					if (null == info.Webview)
					{
						info.Webview = _create_new_webview();
					}

					// process uri
					if (null != info.uri)
					{
                        // While the page is still loading, WebCore is pumped and the entry's tasks
                        // are skipped for this pass.
                        if (false == info.IsLoaded)
                        {
                            WebCore.Update();
                            Thread.Sleep(1);
                            continue;
                        }
                        else
                        if (sw.Elapsed >= updateInterval)
                        {
                            WebCore.Update();
                            sw = Stopwatch.StartNew();
                        }
					}

					// process task
					ProcessingTask task = info.LinkedListTask.Last;
					// Each entry runs at most one task per pass; a null from Last means its list
					// is empty.
					if (null == task)
					{
						Thread.Sleep(1);
					}
                    else
					{
						task.DoTask(ref info);
						// remove the task regardless of it is successful or not.
						info.LinkedListTask.RemoveLast();
					}
				}

                // remove webview
                    WebView webView = null;
                    // Handlers are detached before Dispose, so no later event for a disposed view
                    // reaches the lookups in those handlers.
                    while (s_queueWebViewToBeRemoved.TryDequeue(out webView))
                    {
                        ImageSurface surface = webView.Surface as ImageSurface;
                        if (null != surface)
                        {
                            surface.Updated -= _ImageSurface_Updated;
                        }
                        webView.LoadingFrameComplete -= _Webview_LoadingFrameComplete;
                        webView.Dispose();
                    }

                    // Sleeps longer when no view exists.
                    if (s_mapWebView.IsEmpty)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
			}

			// Reached after Close clears the flag; WebCore is shut down on the same thread that
			// initialized it.
			WebCore.ShuttingDown -= WebCore_ShuttingDown;
			WebCore.Shutdown();
		}
        private static WebView _create_new_webview()
        {
            // Each view gets a 1920x1080 size, its own web session and an ImageSurface whose
            // updates feed screenshot notifications.
            var surface = new ImageSurface();
            surface.Updated += _ImageSurface_Updated;

            WebView webview = WebCore.CreateWebView(WEBVIEW_INITIALE_SIZE.Width, WEBVIEW_INITIALE_SIZE.Height, WebCore.CreateWebSession(new WebPreferences()));
            webview.Surface = surface;
            webview.Source  = null;
            webview.LoadingFrameComplete += _Webview_LoadingFrameComplete; // note - we need to remove this event handle while webview is going to be removed.
            return webview;
        }
        private static void WebCore_ShuttingDown(object sender, Awesomium.Core.CoreShutdownEventArgs e)
		{
			// Rethrows the exception carried by the shutdown event.
			throw e.Exception;
		}
        private static void _ImageSurface_Updated(object sender, Awesomium.Core.SurfaceUpdatedEventArgs e)
        {
            // Finds the entry by its view's surface; when none matches, FirstOrDefault yields a
            // default pair with Guid.Empty and a null value.
            var			kvp	    = s_mapWebView.FirstOrDefault((kvp_) => kvp_.Value.Webview != null && kvp_.Value.Webview.Surface == sender);
            WebViewInfo info	= kvp.Value;
            if (null == info || Guid.Empty == kvp.Key)
            {
                return;
            }

            // No screenshots are sent before the page has loaded.
            if (false == info.IsLoaded)
            {
                return;
            }

            ImageSurface imagesurface = info.Webview.Surface as ImageSurface;
            if (null != imagesurface && null != imagesurface.Image)
            {
                // Sends a clone of the surface image, so the receiver holds its own copy.
                info.SendMsgNotify(new MsgNotify(kvp.Key, MsgNotify.WrapperNotify.ScreenshotUpdated) { Param = imagesurface.Image.Clone() });
                
            }
        }
        private static void _Webview_LoadingFrameComplete(object sender, FrameEventArgs e)
        {
            // Subframe loads are ignored; only the main frame triggers the resize and the
            // notification.
            if (false == e.IsMainFrame)
            {
                return;
            }

            var kvp = s_mapWebView.FirstOrDefault(kvp_ => kvp_.Value.Webview == (WebView)sender);
            if (null == kvp.Value || Guid.Empty == kvp.Key)
            {
                return;
            }
            Guid id = kvp.Key;

            WebViewInfo info = kvp.Value;
            // The view is resized to the size the page asks for before LoadCompleted is announced.
            if (info.Webview.IsDocumentReady)
            {
                _resize_webview(ref info);
 
                // notify status
                info.SendMsgNotify(new MsgNotify(id, MsgNotify.WrapperNotify.LoadCompleted));
            }
        }
        /// <summary>
        /// Resizes the view to the width and height attributes on the page body. A missing
        /// attribute converts to 0 and leaves the view at its size.
        /// </summary>
        private static void _resize_webview(ref WebViewInfo info)
        {
            using (dynamic document = (Awesomium.Core.JSObject)info.Webview.ExecuteJavascriptWithResult(@"document.body"))
            {
                if (null == document)
                {
                    // Without a body, the last error is queried and nothing is resized.
                    info.Webview.GetLastError();
                    return;
                }

                int newWidth  = Convert.ToInt32((string)info.Webview.ExecuteJavascriptWithResult(@"document.body.getAttribute(""width"")"));
                int newHeight = Convert.ToInt32((string)info.Webview.ExecuteJavascriptWithResult(@"document.body.getAttribute(""height"")"));
                // Example: a body with width 800 and height 600 on a 1920x1080 view resizes it to
                // 800x600; a size equal to the current one, or any value not above zero, leaves
                // the view as it is.
                if ((info.Webview.Width == newWidth && info.Webview.Height == newHeight) || newWidth <= 0 || newHeight <= 0)
                {
                    return;
                }
                info.Webview.Resize(newWidth, newHeight);
            }
        }
		#endregion

        /// <summary>
        /// Synchronous task that captures the current page so the view can be dropped and rebuilt
        /// later.
        /// </summary>
        class Task_Save : ProcessingTask
        {
            Guid _id;
            public Task_Save(Guid id)
            {
                IsSynchronous   = true;
                ID              = id;
            }
            Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }
            internal override void _do_task(ref WebViewInfo info)
            {
                string pathToIndexHtml = string.Empty;

                using (dynamic document = (Awesomium.Core.JSObject)info.Webview.ExecuteJavascriptWithResult(@"document"))
                {
                    // Due to the fact that web framework support Malform HTML, we use this way of checking whether webpage is available
                    if (document != null)
                    {
                        string strCurPageContent = (string)info.Webview.ExecuteJavascriptWithResult(@"document.documentElement.outerHTML");
                        // The snapshot goes to TMP_INDEX in the folder of the view's source, read
                        // as a local path, and replaces any earlier snapshot there.
                        pathToIndexHtml = Path.Combine(Path.GetDirectoryName(info.Webview.Source.LocalPath), RenderEngineWrapper.TMP_INDEX);
                        File.WriteAllText(pathToIndexHtml, strCurPageContent, Encoding.UTF8);
                    }
                }

                // A memento is stored only if the page was written; TryAdd keeps any memento
                // already held for the same id.
                if (false == string.IsNullOrEmpty(pathToIndexHtml))
                {
                    // Temporarily save url
                    RenderEngineWrapper.s_mapToReloadWebViewInfo.TryAdd(
                        ID,
                        new WebViewInfoMomento()
                        {
                            IndexPath       = pathToIndexHtml,
                            Uri             = info.uri,
							Count			= info.Count,
							DicElementType	= info.DicElementType
                        }
                        );
                }
            }
        }
        /// <summary>
        /// Synchronous task queued by Init that restores a view saved by Task_Save.
        /// </summary>
        class Task_Reload : ProcessingTask
        {
            Guid _id;
            public Task_Reload(Guid id)
            {
                IsSynchronous = true;
                ID            = id;
            }
            Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }
            internal override void _do_task(ref WebViewInfo info)
            {
				WebViewInfoMomento memento = null;
                // Removing the memento first means the restore happens once; with no memento the
                // task does nothing.
                if (RenderEngineWrapper.s_mapToReloadWebViewInfo.TryRemove(ID, out memento))
				{
					info.Count				=	memento.Count;
					info.DicElementType		=	memento.DicElementType;
					// Setting uri also sets the view's Source, which starts the load.
					info.uri				=	memento.Uri;
					// Blocks the task thread, pumping WebCore, until the page is loaded; other
					// entries wait until then.
					while (false == info.IsLoaded)
					{
						WebCore.Update();
						Thread.Sleep(1);
					}

	                if (File.Exists(memento.IndexPath))
	                {
	                    // The saved HTML is escaped and embedded in a document.write call, and the
	                    // file is deleted afterwards.
	                    string htmlContent = Regex.Escape(File.ReadAllText(memento.IndexPath)).Replace("'", "\\'");
					    string combineScript = @"document.write('" + htmlContent + @"');";
					    info.Webview.ExecuteJavascriptWithResult(combineScript);
	                    File.Delete(memento.IndexPath);
	                }
				}
            }
        }
    }
}
