/*
 * Renders a picture of the current page with chosen elements emptied. The live DOM is saved as
 * indexTemp.html beside the page's local source and reloaded in an off-screen webview of the same
 * size. That copy is then edited: every playloop element is cleared and made transparent, and
 * every static-content element gets opacity 0.99. The screenshot is kept in imgStaticContent, and
 * Result reports whether one exists. Once written, the temporary file is always deleted, and any
 * exception in the off-screen step leaves the image null.
 */
using Awesomium.Core;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;

namespace ZennoLix.Sign.Manager.Render
{
    /////////////////////////////////////////////////////////////
    #region Task_Generate_StaticContent

    class Task_Generate_StaticContent : ProcessingTask, IDisposable
    {
        Image _image = null;
        string[] _playloopID;
        string[] _staticContentID;

        /// <summary>
        /// Assigning null disposes the held image through the setter, so the picture is gone after
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            imgStaticContent = null;
        }

        public Task_Generate_StaticContent(string[] playloopID, string[] staticContentID)
        {
            IsSynchronous = true;
            PlayloopID = playloopID;
            StaticContentID = staticContentID;
        }

        public Image imgStaticContent
        {
            get { return _image; }
            private set
            {
                // The task owns the image: each assignment, including null, disposes the previous
                // bitmap before storing the new one.
                if (_image != null) _image.Dispose();
                _image = value;
            }
        }

        string[] PlayloopID
        {
            get { return _playloopID; }
            set { _playloopID = value; }
        }

        string[] StaticContentID
        {
            get { return _staticContentID; }
            set { _staticContentID = value; }
        }

        /// <summary>
        /// True only after a screenshot was stored; false before the task runs, after any failure
        /// and after Dispose.
        /// </summary>
        public bool Result { get { return (imgStaticContent != null); } }

        private static string JsEscape(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_' || c == '.') sb.Append(c);
                else sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }

       
        internal override void _do_task(ref WebViewInfo info)
        {
            using (JSObject jsDocument = (JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                // Returns before the temp file is written, so this path needs no cleanup.
                if (jsDocument == null) return;

                // get current source file.
                string html = (string)info.Webview.ExecuteJavascriptWithResult("document.documentElement.outerHTML");
                // The copy is placed in the same folder as the page's local file, so relative
                // paths in the saved HTML resolve as they did.
                string localFilename = Path.Combine(Path.GetDirectoryName(info.Webview.Source.LocalPath), "indexTemp.html");
                // Saves the current DOM, including any script changes since loading, not the file
                // on disk.
                File.WriteAllText(localFilename, html, Encoding.UTF8);

                try
                {
                    // create a off-screen webview with full dirty surface.
                    using (BitmapSurface awSurface = new BitmapSurface(info.Webview.Width, info.Webview.Height))
                    using (WebView awWebView = WebCore.CreateWebView(awSurface.Width, awSurface.Height, WebCore.CreateWebSession(new WebPreferences())))
                    {
                        // attach webview to surface.
                        awWebView.Surface = awSurface;

                        // Both flags are set by the event handlers below and polled by the wait
                        // loop on this same thread.
                        bool finishedLoading = false;
                        bool loadFailed = false;

                        awWebView.Source = new Uri(localFilename);

                        // The handlers are attached after Source is set, but loading only advances
                        // inside WebCore.Update, so the events cannot be missed before the loop
                        // starts.
                        awWebView.LoadingFrameComplete += (s, e) => { if (e.IsMainFrame) finishedLoading = true; };
                        awWebView.LoadingFrameFailed += (s, e) => { if (e.IsMainFrame) loadFailed = true; };

                        // Busy-waits on this thread, pumping WebCore until the main frame loads,
                        // fails or the view crashes.
                        while (!finishedLoading && !loadFailed && !awWebView.IsCrashed)
                        {
                            // Sleeping 1 ms between WebCore.Update calls keeps the wait from
                            // spinning at full CPU.
                            Thread.Sleep(1);
                            WebCore.Update();
                        }

                        // A failed load or crashed view ends with no image; the finally block
                        // still deletes the temp file.
                        if (!finishedLoading)
                        {
                            imgStaticContent = null;
                            return;
                        }

                        using (JSObject jsoffscreenDocument = (JSObject)awWebView.ExecuteJavascriptWithResult("document"))
                        {
                            dynamic offscreenDocument = jsoffscreenDocument;

                            if (offscreenDocument != null)
                            {
                                // A transparent view plus a transparent body leaves only element
                                // pixels opaque in the capture.
                                awWebView.IsTransparent = true;
                                offscreenDocument.body.style.background = "transparent";

                                string js = string.Empty;
                                // Each playloop element loses all child nodes, removed from last
                                // to first, and its own background, so only static content is
                                // drawn.
                                foreach (string playloopID in PlayloopID)
                                {
                                    // clear innerhtml.
                                    js = "var ele = document.getElementById('" + JsEscape(playloopID) + "');" +
                                        "while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);" +
                                        "ele.style.background = \"transparent\";";
                                    
                                    awWebView.ExecuteJavascript(js);
                                }
                              
                                // set static content opacity to 0.99 since Awesomium will use this value to
                                // determine whether the content is opaque or not.
                                foreach (string staticContentID in StaticContentID)
                                {
                                    js = "var ele = document.getElementById('" + JsEscape(staticContentID) + "');" +
                                        "ele.style.opacity = 0.99;";// <========= IMPORTANT !!

                                    awWebView.ExecuteJavascript(js);
                                }

                                // clear background
                                offscreenDocument.body.style.background = "transparent";

                                // Passes the off-screen view and true to _generateScreenShot; the
                                // result replaces any earlier image through the disposing setter.
                                imgStaticContent = _generateScreenShot(awWebView, true);
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception from loading, scripting or capture is swallowed and shows up
                    // as Result false.
                    imgStaticContent = null;
                }
                finally
                {
                    // Runs on success, the early return and failure alike, so indexTemp.html never
                    // outlives the task.
                    File.Delete(localFilename);
                }
            }
        }
    }
    #endregion


}
