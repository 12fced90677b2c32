using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Newtonsoft.Json;

namespace ZennoLix.Sign.Manager.Render
{
    /// <summary>
    /// Tasks that change element content through the template page functions of
    /// SignLibData/javascript/iatemplatelib.js (ia_settext, ia_setimage).
    /// </summary>
    static class JSTask
    {
        static string _js(string s) { return JsonConvert.ToString(s ?? string.Empty); }

        /// <summary>Sets the plain text of text elements; line breaks are kept.</summary>
        public class JSTask_Set_Text : ProcessingTask
        {
            private readonly Dictionary<string, string> _texts;

            public JSTask_Set_Text(string id, string text) : this(new Dictionary<string, string> { { id, text } }) { }

            public JSTask_Set_Text(Dictionary<string, string> texts)
            {
                _texts = new Dictionary<string, string>(texts);
            }

            internal override void _do_task(ref WebViewInfo info)
            {
                foreach (var kv in _texts)
                    info.Webview.ExecuteJavascript("ia_settext(" + _js(kv.Key) + "," + _js(kv.Value) + ")");
            }
        }

        /// <summary>
        /// Shows a preview image, stretched over the element, on a background colour; a null image
        /// clears the element's picture.
        /// </summary>
        public class JSTask_Set_Image : ProcessingTask
        {
            private readonly Dictionary<string, Tuple<Uri, Color>> _images;

            public JSTask_Set_Image(string id, Uri image, Color background)
                : this(new Dictionary<string, Tuple<Uri, Color>> { { id, Tuple.Create(image, background) } }) { }

            public JSTask_Set_Image(Dictionary<string, Tuple<Uri, Color>> images)
            {
                _images = new Dictionary<string, Tuple<Uri, Color>>(images);
            }

            internal override void _do_task(ref WebViewInfo info)
            {
                foreach (var kv in _images)
                {
                    Color c = kv.Value.Item2;
                    string color = string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3:0.###})", c.R, c.G, c.B, c.A / 255.0);
                    string uri = kv.Value.Item1 == null ? string.Empty : kv.Value.Item1.AbsoluteUri;
                    info.Webview.ExecuteJavascript("ia_setimage(" + _js(kv.Key) + "," + _js(uri) + "," + _js(color) + ")");
                }
            }
        }
    }
}
