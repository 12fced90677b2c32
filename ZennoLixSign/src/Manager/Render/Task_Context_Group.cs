/*
 * Defines small tasks that act on a webview page. Each subclass stores its arguments in its
 * constructor. Its _do_task override then uses the shared WebViewInfo to either read a value into
 * a public property or change the page. Most tasks call a page function named ia_getgroup,
 * ia_setgroup, ia_gettextstyle, ia_settextstyle, ia_isgroupstyleexist or ia_removegroupstyle. The
 * display and rectangle tasks write element styles directly. Every string placed into script first
 * passes through an identical private JsEscape copy. The getters, the group setter and the
 * rectangle task set IsSynchronous; the text style setter, clear and display tasks leave it unset.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    /////////////////////////////////////////////////////////////
    #region Task_Get_IsLoaded

    class Task_Get_IsLoaded : ProcessingTask
    {
        /// <summary>
        /// Stays false until _do_task copies info.IsLoaded, so a read before the task runs reports
        /// not loaded.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// To check if the webview is loaded.
        /// </summary>
        public Task_Get_IsLoaded()
        {
            IsSynchronous = true;
        }

        public bool IsLoaded
        {
            get { return _loaded; }
            private set { _loaded = value; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////
        #region Override ProcessingTask Methods

        internal override void _do_task(ref WebViewInfo info)
        {
            // Reads the flag from the shared WebViewInfo; no page script runs for this check.
            IsLoaded = info.IsLoaded;
        }
        #endregion
    }
    #endregion


    //////////////////////////////////////////////////////////////////////////
    #region Task_Get_Group

    /// <summary>
    /// This class is using to getting group name based on provided ID.
    /// </summary>
    class Task_Get_Group : ProcessingTask
    {
        private string _id = null;
        /// <summary>
        /// Holds what ia_getgroup returned, or null until the task has run.
        /// </summary>
        private string _groupname = null;

        public Task_Get_Group(string id)
        {
            IsSynchronous = true;

            ID = id;
        }

        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string GroupName
        {
            get { return _groupname; }
            private set { _groupname = value; }
        }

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
            // The escaped ID sits in double quotes here while other tasks use single quotes; since
            // both quote kinds are escaped, either form is kept intact.
            string js = "ia_getgroup(\"" + JsEscape(ID) + "\");";

            // The returned JSValue is cast to string and kept in GroupName for the caller to read
            // after the task.
            GroupName = (string)info.Webview.ExecuteJavascriptWithResult(js);
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Set_Group

    class Task_Set_Group : ProcessingTask
    {
        private string _id = null;
        private string _groupname = null;

        /// <summary>
        /// This class is using to setup an class attribute "IaGroup" to an element with provided ID. 
        /// </summary>
        public Task_Set_Group(string id, string group)
        {
            IsSynchronous = true;

            ID = id;
            GroupName = group;
        }


        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private string GroupName
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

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
            // Sends the ID and group name as two escaped single-quoted arguments; the call's
            // return value is discarded.
            string js = "ia_setgroup('" + JsEscape(ID) + "', '" + JsEscape(GroupName) + "');";

            info.Webview.ExecuteJavascriptWithResult(js);
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Get_TextStyle

    class Task_Get_TextStyle : ProcessingTask
    {
        string _groupname = null;
        /// <summary>
        /// Stays null unless the page returns a defined value that splits into exactly three parts.
        /// </summary>
        ZennoLix.Sign.Model.TextStyle _textstyle = null;

        public Task_Get_TextStyle(string group)
        {
            IsSynchronous = true;

            GroupName = group;
        }

        private string GroupName
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

        public Sign.Model.TextStyle TextStyle
        {
            get { return _textstyle; }
            private set { _textstyle = value; }
        }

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
            string js = "ia_gettextstyle('" + JsEscape(GroupName) + "');";

            JSValue result = info.Webview.ExecuteJavascriptWithResult(js);
            // An undefined reply leaves TextStyle null.
            if (!result.IsUndefined)
            {
                // The reply is read as font,size,color and split on every comma, so
                // Arial,12,#ff0000 yields three parts.
                string[] resultArray = ((string)result).Split(new char[] { ',' });

                // Any other count, such as a font list that itself holds commas, skips parsing and
                // leaves TextStyle null.
                if (resultArray.Length==3)
                {
                    string font = resultArray[0];
                    // Invariant culture makes 12.5 parse as twelve and a half whatever the
                    // machine's decimal separator.
                    double fontsize = Convert.ToDouble(resultArray[1], CultureInfo.InvariantCulture);
                    // FromHtml accepts both #RRGGBB strings and color names such as Red.
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(resultArray[2]);

                    // Removes the quotes added around multi-word fonts: the group captures
                    // everything after the first single quote up to the next, so 'Times New Roman'
                    // becomes Times New Roman, while unquoted fonts are kept as returned.
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(font, @"'([^']*)");
                    if (m.Success) font = m.Groups[1].Value;

                    TextStyle = new ZennoLix.Sign.Model.TextStyle() { Font = font, Fontsize = fontsize, Color = color };
                }
            }
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Set_TextStyle

    class Task_Set_TextStyle : ProcessingTask
    {
        string _groupname = null;
        ZennoLix.Sign.Model.TextStyle _textstyle = null;


        /// <summary>
        /// Unlike the getters, this constructor does not set IsSynchronous.
        /// </summary>
        public Task_Set_TextStyle(string group, ZennoLix.Sign.Model.TextStyle style)
        {
            GroupName = group;
            TextStyle = style;
        }

        private string GroupName
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

        private ZennoLix.Sign.Model.TextStyle TextStyle
        {
            get { return _textstyle; }
            set { _textstyle = value; }
        }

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
            string font = TextStyle.Font;
            double fontsize = TextStyle.Fontsize;
            string color = System.Drawing.ColorTranslator.ToHtml(TextStyle.Color);


            if (font.Contains(' ')) font = string.Format("'{0}'", font);

            // Invariant culture writes fontsize with a period, so 12.5 stays 12.5; a comma form
            // like 12,5 would split into an extra script argument.
            string js = string.Format(CultureInfo.InvariantCulture, "ia_settextstyle('{0}',\"{1}\",{2},'{3}')",
                JsEscape(GroupName), JsEscape(font), fontsize, JsEscape(color));

            // Fire-and-forget: ExecuteJavascript is used because no reply is read.
            info.Webview.ExecuteJavascript(js);
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Get_IsCustomizeTextStyleExist

    class Task_Get_IsCustomizeTextStyleExist : ProcessingTask
    {
        string _groupname = null;
        bool _isexist = false;

        public Task_Get_IsCustomizeTextStyleExist(string group)
        {
            IsSynchronous = true;

            GroupName = group;
        }

        private string GroupName
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

        public bool IsExist
        {
            get { return _isexist; }
            private set { _isexist = value; }
        }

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
            string js = string.Format("ia_isgroupstyleexist('{0}')", JsEscape(GroupName));

            JSValue result = info.Webview.ExecuteJavascriptWithResult(js);
            // On an undefined reply IsExist keeps its prior value, which is false for a new task.
            if (result.IsUndefined == false)
            {
                IsExist = (bool)result;
            }
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Remove_CustomizeTextStyle

    class Task_Clear_CustomizeTextStyle : ProcessingTask
    {
        string _groupname = null;


        public Task_Clear_CustomizeTextStyle(string group)
        {
            GroupName = group;
        }

        private string GroupName
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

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

        internal override void _do_task( ref WebViewInfo info)
        {
            // Nothing is read back; the group name is the only argument.
            string js = string.Format("ia_removegroupstyle('{0}')", JsEscape(GroupName));
            info.Webview.ExecuteJavascript(js);
        }
    }
    #endregion


    /////////////////////////////////////////////////////////
    #region Task_Set_Visibility

    class Task_Set_Display : ProcessingTask
    {
        /// <summary>
        /// Each member name is written as the CSS display value itself.
        /// </summary>
        public enum DisplayType { inline, none };

        private string _id = null;
        private DisplayType _display;

        /// <summary>
        /// This class is using to change display attribute of provided a HTML element.
        /// </summary>
        /// <param name="id">The elment id.</param>
        /// <param name="visibility">The value of display attribute.</param>
        public Task_Set_Display(string id, DisplayType visibility)
        {
            ID = id;
            Display = visibility;
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private DisplayType Display
        {
            get { return _display; }
            set { _display = value; }
        }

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

        internal override void _do_task( ref WebViewInfo info)
        {
            // The document object serves only as a guard: if none is returned the task exits
            // without touching the page, and the using block releases the JSObject.
            using (JSObject jsDocument = (JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                if (jsDocument == null) return;

                

                // Starts empty so an enum value outside the two cases skips the script entirely.
                string display = string.Empty;

                switch (Display)
                {
                    case DisplayType.inline: display = "inline"; break;
                    case DisplayType.none: display = "none"; break;
                }

                if (!string.IsNullOrEmpty(display))
                {
                    // DisplayType.none, for example, produces style.display = 'none' on the
                    // element with the escaped ID.
                    string js = "document.getElementById('" + JsEscape(ID) + "').style.display = '" + display + "';";
                    info.Webview.ExecuteJavascript(js);
                }
            }
        }     
    }
    #endregion

    /////////////////////////////////////////////////////////
    #region Task_Set_ElementRectangle

    class Task_Set_ElementRectangle : ProcessingTask
    {
        private string _id = null;
        private System.Drawing.Rectangle _rect = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// This class is using to modify size and position of provided a HTML element.
        /// </summary>
        /// <param name="id">The elment id.</param>
        /// <param name="rect">The size and position of element.</param>
        public Task_Set_ElementRectangle(string id, System.Drawing.Rectangle rect)
        {
            IsSynchronous = true;

            ID = id;
            Rectangle = rect;
        }

        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private System.Drawing.Rectangle Rectangle
        {
            get { return _rect; }
            set { _rect = value; }
        }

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

        internal override void _do_task( ref WebViewInfo info)
        {
            System.Drawing.Rectangle rect = Rectangle;

            // The if (ele) guard turns an unknown ID into a no-op. The rectangle's fields go in as
            // bare integers, so Rectangle(10, 20, 300, 40) yields left 10, top 20, width 300 and
            // height 40 with absolute positioning.
            string js = "var ele = document.getElementById('" + JsEscape(ID) + "');" +
                "if (ele) {" +
                "ele.style.position = \"absolute\";" +
                "ele.style.left = " + rect.X + ";" +
                "ele.style.top = " + rect.Y + ";" +
                "ele.style.width = " + rect.Width + ";" +
                "ele.style.height = " + rect.Height + ";" +
                "}";
            info.Webview.ExecuteJavascript(js);
        }
    }
    #endregion
}
