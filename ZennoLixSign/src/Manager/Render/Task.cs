/*
 * Defines render tasks that each act on a shared WebViewInfo through _do_task. Most of them call
 * ia_* JavaScript functions in the loaded page, parse the string or JSON results with
 * Newtonsoft.Json and expose what they parse through read-only properties. Query tasks mark
 * themselves IsSynchronous in their constructors, and several reset their outputs first, so an
 * early return leaves an empty result instead of a stale one. Task_Get_AllElementStaticInfo also
 * refills info.DicElementType, the map from element id to element type.
 * Task_Generate_BackgoundImage saves the current DOM to a temporary file, reloads it in a second
 * off-screen view, blanks the chosen elements and captures a screenshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Awesomium.Core;
using Newtonsoft.Json;
using off = Microsoft.Office.Interop;

namespace ZennoLix.Sign.Manager.Render
{
    class Task_Open : ProcessingTask
    {
        private Uri _filepath;
        public Uri Filepath
        { get { return _filepath; } set { _filepath = value; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            info.Webview.ReduceMemoryUsage();
            // The view's Source is not set here; the task only records the target uri on info
            // after asking the view to trim its memory.
            info.uri = this.Filepath;
        }
    }

    class Task_Init_Theme : ProcessingTask
    {
        private string[] _allThemes = null;
        private string _currTheme = string.Empty;

        public Task_Init_Theme()
        {
            this.IsSynchronous = true;
        }

        public string[] AllTheme { get { return _allThemes; } private set { _allThemes = value; } }
        public string CurrTheme { get { return _currTheme; } private set { _currTheme = value; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            // Outputs are cleared first, so a throw from a later script call leaves AllTheme null
            // and CurrTheme empty.
            AllTheme = null;
            CurrTheme = string.Empty;

            //Initial the theme meta.
            string js = "ia_initialtheme()";
            info.Webview.ExecuteJavascript(js);

            js = "ia_getalltheme()";
            string strAllTheme = (string)info.Webview.ExecuteJavascriptWithResult(js);

            js = "ia_getcurrenttheme()";
            string strCurrentTheme = (string)info.Webview.ExecuteJavascriptWithResult(js);

            // The split uses spaces, commas and tabs. Adjacent separators produce empty entries,
            // so "dark, light" gives "dark", "", "light".
            AllTheme = strAllTheme.Split(' ', ',', '\t');

            if (AllTheme.Length > 0)
            {
                // FindIndex returns -1 when the current theme is not in the list, and Math.Max
                // turns that into 0. For example, list "dark,light" with current "blue" selects
                // "dark".
                int themeindex = Math.Max(0, Array.FindIndex(AllTheme, s => s.Equals(strCurrentTheme)));
                CurrTheme = AllTheme[themeindex];
            }
        }
    }

    class Task_Set_Theme : ProcessingTask
    {
        private string _theme;

        public Task_Set_Theme(string theme)
        {
            this.Theme = theme;
        }

        private string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        internal override void _do_task(ref WebViewInfo info)
        {
            string js = "ia_switch_theme(\"" + Theme + "\")";
            // ExecuteJavascript returns no value, so this task reports nothing about whether the
            // page actually switched theme.
            info.Webview.ExecuteJavascript(js);
        }
    }

    class Task_Get_Text : ProcessingTask
    {
        private string _id;
        private string _text = string.Empty;
        private bool _wrapenable;

        public Task_Get_Text(string id)
        {
            this.IsSynchronous = true;
            this.ID = id;
        }

        private string ID { get { return _id; } set { _id = value; } }
        public string Text { get { return _text; } private set { _text = value; } }
        public bool WrapEnable { get { return _wrapenable; } private set { _wrapenable = value; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            // Cleared first, so the blank-page return below leaves Text empty and WrapEnable
            // unchanged.
            Text = string.Empty;

            //Fire-Fox Blank page will throw some exception, directly return.
            using (JSObject obj = (JSObject)(info.Webview.ExecuteJavascriptWithResult("document")))
            {
                dynamic document = obj;
                if (document == null)
                    return;

                string js = "document.getElementById(\""+ID +"\").innerHTML;";
                string result = (string)info.Webview.ExecuteJavascriptWithResult(js);

                // Each <br> becomes a newline before decoding, so "a<br>b&amp;c" reads as "a",
                // newline, "b&c".
                Text = System.Net.WebUtility.HtmlDecode(result.Replace("<br>", Environment.NewLine));

                js = "ia_isWrapEnable(\"" + ID + "\")";
                // The script result is cast straight to bool, so ia_isWrapEnable has to yield a
                // boolean value for this cast to succeed.
                WrapEnable = (bool)info.Webview.ExecuteJavascriptWithResult(js);
            }
        }
    }

    class Task_Get_AllElementStaticInfo : ProcessingTask
    {
        private List<ElementStaticInfo> _listElement = new List<ElementStaticInfo>();

        public Task_Get_AllElementStaticInfo()
        {
            this.IsSynchronous = true;
        }

        public IEnumerable<ElementStaticInfo> listElement { get { return _listElement; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            // The map is emptied and refilled from the current page, and the loop below reads it
            // back by id when it builds each ElementStaticInfo.
            info.DicElementType.Clear();

            //Get element's type.
            string js = "ia_getEditableElementTypeString()";
            string strType = (string)info.Webview.ExecuteJavascriptWithResult(js);

            string[] element = null;
            List<string> elementIds = new List<string>();
            int pos = -1;

            // Entries have the form id:type and are separated by commas or tabs. For example,
            // "title:text,logo:image" maps "title" to "text" and "logo" to "image".
            element = strType.Split(',', '\t');
            foreach (string s in element)
            {
                pos = s.IndexOf(':');
                // pos > 0 skips entries with no colon or an empty id. Only the first colon splits,
                // so "a:b:c" gives id "a" and type "b:c".
                if (pos > 0 && pos < s.Length)
                {
                    string id = s.Substring(0, pos);
                    // A repeated id overwrites its type but is added to elementIds again.
                    info.DicElementType[id] = s.Substring(pos + 1, s.Length - pos - 1);
                    elementIds.Add(id);
                }
            }

            //Get element's zindex, groupname and content of element which type is HTML5 video.
            string strRaw = JsonConvert.SerializeObject(elementIds);
            // The ids are passed as a JSON array literal, for example
            // ia_getMultiElementInfo(["title","logo"]).
            js = string.Format("ia_getMultiElementInfo({0})", strRaw);
            string jsonResult = (string)info.Webview.ExecuteJavascriptWithResult(js);

            List<JsonElementInfo> listjson = new List<JsonElementInfo>();
            // On malformed JSON or a null result the task returns with DicElementType already
            // filled but no elements added.
            try { listjson = JsonConvert.DeserializeObject<List<JsonElementInfo>>(jsonResult); }
            catch (JsonException) { return; }
            if (listjson == null)
                return;

            foreach (JsonElementInfo element_json in listjson)
            {
                ElementStaticInfo info_Ele = new ElementStaticInfo();
                info_Ele.id = element_json.id;
                // Each id in the JSON must be one that the type query returned, because the
                // Dictionary indexer throws KeyNotFoundException for any other key.
                info_Ele.elementtype = info.DicElementType[element_json.id];
                info_Ele.ZIndex = element_json.zIndex;
                info_Ele.groupname = element_json.groupname;
                info_Ele.enableChangePos = element_json.enableChangePos;  //[專給About.ias使用]
                info_Ele.contentFilter = element_json.contentFilter;  //[專給About.ias使用]

                _listElement.Add(info_Ele);
            }
        }
    }

    class Task_Get_ElementRectangle : ProcessingTask
    {
        private string _id;
        private Rectangle _rect = Rectangle.Empty;

        public Task_Get_ElementRectangle(string id)
        {
            this.IsSynchronous = true;
            this.ID = id;
        }

        private string ID { get { return _id; } set { _id = value; } }
        public Rectangle Rectangle { get { return _rect; } private set { _rect = value; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            Rectangle = Rectangle.Empty;

            // ia_getAbsolutePos returns a JSON string with id, left, top, width and height.
            string strJson = (string)info.Webview.ExecuteJavascriptWithResult("ia_getAbsolutePos(\"" + ID + "\")");

            JsonRectangle rect = new JsonRectangle();
            // A parse failure, a null result or an invalid rectangle, such as one with width 0,
            // all leave Rectangle as Rectangle.Empty.
            try { rect = JsonConvert.DeserializeObject<JsonRectangle>(strJson); }
            catch (JsonException) { return; }
            if (rect == null)
                return;

            if (rect.IsValid)
            {
                Rectangle = new Rectangle(rect.left, rect.top, rect.width, rect.height);
            }
        }
    }

    class Task_Get_MultiElementRectangle : ProcessingTask
    {
        private IEnumerable<string> _listID;
        private List<RectangleInfo> _listRectInfo = new List<RectangleInfo>();

        public Task_Get_MultiElementRectangle(IEnumerable<string> listID)
        {
            this.IsSynchronous = true;
            this.IDs = listID;
        }

        /// <summary>
        /// The setter copies the sequence into a new List, so it is enumerated once at construction
        /// and later changes to the caller's collection do not alter the query. A null sequence
        /// makes the List constructor throw.
        /// </summary>
        private IEnumerable<string> IDs { get { return _listID; } set { _listID = new List<string>(value); } }
        public IEnumerable<RectangleInfo> RectInfos { get { return _listRectInfo; } }

        internal override void _do_task(ref WebViewInfo info)
        {
            string strRaw = JsonConvert.SerializeObject(IDs);
            // The ids are sent as one JSON array, so all positions come back from a single script
            // call.
            string strJson = (string)info.Webview.ExecuteJavascriptWithResult("ia_getMultiAbsolutePos(" + strRaw + ")");

            List<JsonRectangle> listRect = new List<JsonRectangle>();
            try { listRect = JsonConvert.DeserializeObject<List<JsonRectangle>>(strJson); }
            catch (JsonException) { return; }
            if (listRect == null)
                return;

            // Every returned entry adds one RectangleInfo in JSON order. Invalid entries are kept
            // with Rectangle.Empty instead of being skipped, so the result count matches the
            // returned array.
            foreach (JsonRectangle rect in listRect)
            {
                    _listRectInfo.Add(new RectangleInfo()
                    {
                        ID = rect.id,
                        Rect = rect.IsValid ? new Rectangle(rect.left, rect.top, rect.width, rect.height) : Rectangle.Empty
                    });
            }
        }
    }

    //直接load html file，如果有video或flash，可能會有缺影像內容的問題
    class Task_Generate_BackgoundImage : ProcessingTask, IDisposable
    {
        /// <summary>
        /// The task owns this image; the BackgroundImage setter disposes the old one whenever a new
        /// value or null is assigned.
        /// </summary>
        private Image _image;
        private string[] _removedID;

        //[This member is thread safe.]
        public void Dispose()
        {
            // Assigning null goes through the setter, which disposes the held image; after this,
            // Result is false.
            this.BackgroundImage = null;
        }

        public Task_Generate_BackgoundImage(string[] removedID)
        {
            this.IsSynchronous = true;
            this.RemovedID = removedID;
        }

        public Image BackgroundImage
        {
            get { return _image; }
            private set
            {
                // Setting a new value disposes the previous Image, so an Image read from
                // BackgroundImage earlier must not be used once the task replaces or clears it.
                if (_image != null)
                    _image.Dispose();
                _image = value;
            }
        }

        private string[] RemovedID
        { get { return _removedID; } set { _removedID = value; } }

        //[This member is thread safe.]
        public bool Result { get { return (this.BackgroundImage != null); } }

        /// <summary>
        /// Works only from the live DOM as serialized HTML, so runtime state outside the markup,
        /// such as video frames, is not carried into the copy.
        /// </summary>
        internal override void _do_task(ref WebViewInfo info)
        {
            //Blank page, directly return.
            using (JSObject obj = (JSObject)(info.Webview.ExecuteJavascriptWithResult("document")))
            {
                dynamic document = obj;
                if (document == null)
                    return;

                string strHTML = (string)info.Webview.ExecuteJavascriptWithResult("document.documentElement.outerHTML");

                // The temporary file is written beside the page currently shown, so relative links
                // in the saved HTML resolve against the same folder.
                string indexpath = Path.Combine(Path.GetDirectoryName(info.Webview.Source.LocalPath), @"indexTemp.html");
                File.WriteAllText(indexpath, strHTML, Encoding.UTF8);

                // The temporary file is deleted in the finally block whether the capture succeeds,
                // returns early or throws.
                try
                {
                    // The second view has the same width and height as the visible one, so the
                    // positions and layout of the reloaded page match it; it uses a new session
                    // with default preferences.
                    using (WebView browser = WebCore.CreateWebView(info.Webview.Width, info.Webview.Height, WebCore.CreateWebSession(new WebPreferences())))
                    {
                        bool finishedLoading = false;
                        bool loadFailed = false;

                        browser.Source = new Uri(indexpath);
                        // The handlers are attached after Source is set, which still works because
                        // Awesomium raises these events only during WebCore.Update.
                        browser.LoadingFrameComplete += (s, e) =>
                        {
                            if (e.IsMainFrame)
                                finishedLoading = true;
                        };
                        browser.LoadingFrameFailed += (s, e) =>
                        {
                            if (e.IsMainFrame)
                                loadFailed = true;
                        };

                        // Awesomium only raises events while WebCore.Update is pumped, so this
                        // loop spins on the calling thread until the main frame loads, fails or
                        // the view crashes.
                        while (!finishedLoading && !loadFailed && !browser.IsCrashed)
                        {
                            Thread.Sleep(1);
                            WebCore.Update();
                        }

                        // This covers both a failed main-frame load and a crashed view, and it
                        // leaves no image, so Result is false.
                        if (!finishedLoading)
                        {
                            BackgroundImage = null;
                            return;
                        }

                        using (JSObject objBrowser = (JSObject)(browser.ExecuteJavascriptWithResult("document")))
                        {
                            dynamic browserDocument = objBrowser;
                            if (browserDocument != null)
                            {
                                string js = string.Empty;
                                // A null RemovedID throws here, and the catch below turns that
                                // into a null BackgroundImage.
                                foreach (string id in RemovedID)
                                {
                                    // Each listed element loses its children, its background and
                                    // its inner HTML, so only the rest of the page shows in the
                                    // capture.
                                    js =
                                    "var ele = document.getElementById('"+id+"');" +
                                    "while (ele.childNodes.length > 0) ele.removeChild(ele.lastChild);" +
                                    "ele.style.background = \"transparent\";" +
                                    "ele.innerHTML = '';";

                                    browser.ExecuteJavascript(js);
                                }

                                //Reset the width for the correct calc of height.
                                browserDocument.body.style.width = browser.Width;

                                Image image = _generateScreenShot(browser, false);
                                BackgroundImage = image;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception during load, script or capture leaves no image, so Result
                    // reports false.
                    BackgroundImage = null;
                }
                finally { File.Delete(indexpath); }
            }
        }
    }
}
