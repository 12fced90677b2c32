// Stand-in for Awesomium.Core (renderer): runs the small scripts the program sends to a page and
// answers the template page functions (ia_*) from the loaded markup. Editable elements carry
// data-ia-type (text|playloop|logo) and optional data-ia-group, data-ia-movable, data-ia-filter,
// data-ia-wrap, data-ia-style; positions come from their inline style; themes from the body's
// data-ia-themes / data-ia-theme; the page size from the body's width and height attributes.
// SignLibData/javascript/iatemplatelib.js implements the same functions for a real browser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Awesomium.Core
{
    internal class Page
    {
        internal static readonly object UndefinedValue = new object();
        internal class StyleRef { public HtmlNode Element; }

        readonly HtmlNode _doc;
        readonly Dictionary<string, object> _vars = new Dictionary<string, object>();
        bool _changed;

        public Page(string html) { _doc = HtmlNode.Parse(html); }

        HtmlNode Body { get { return _doc.Find("body") ?? _doc; } }
        IEnumerable<HtmlNode> Editables { get { return _doc.Descendants().Where(n => n.GetAttr("data-ia-type") != null && n.GetAttr("id") != null); } }
        HtmlNode ById(string id) { return _doc.Descendants().FirstOrDefault(n => n.GetAttr("id") == id); }
        IEnumerable<HtmlNode> Group(string g) { return Editables.Where(n => (n.GetAttr("data-ia-group") ?? "") == g); }

        /// <summary>
        /// Unlike Awesomium, which hands a script to the page's Chromium JavaScript engine, this
        /// stub runs only a few statement forms, one by one. It splits the script on semicolons
        /// outside quotes and brackets. It handles var declarations, "if (name) {" guards (which
        /// skip statements until a closing brace when the variable is unset or null), a loop that
        /// empties a node, property assignments and dotted calls. It returns the value of the last
        /// statement run.
        /// </summary>
        public object Run(string script, out bool changed)
        {
            _changed = false;
            object last = UndefinedValue;
            bool skip = false;
            foreach (var raw in Split(script, ';'))
            {
                string st = raw.Trim();
                if (st.StartsWith("}")) { skip = false; st = st.Substring(1).Trim(); }
                var m = Regex.Match(st, @"^if\s*\(\s*(\w+)\s*\)\s*\{(.*)$", RegexOptions.Singleline);
                if (m.Success)
                {
                    object v;
                    skip = !_vars.TryGetValue(m.Groups[1].Value, out v) || v == null;
                    st = m.Groups[2].Value.Trim();
                }
                if (skip || st.Length == 0) continue;
                last = Statement(st);
            }
            changed = _changed;
            return last;
        }

        object Statement(string st)
        {
            var m = Regex.Match(st, @"^var\s+(\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
            if (m.Success) { _vars[m.Groups[1].Value] = Eval(m.Groups[2].Value); return UndefinedValue; }
            m = Regex.Match(st, @"^while\s*\(\s*(\w+)\.childNodes\.length\s*>\s*0\s*\)\s*\1\.removeChild\(\s*\1\.lastChild\s*\)$");
            if (m.Success)
            {
                var el = Var(m.Groups[1].Value) as HtmlNode;
                if (el != null) { el.Children.Clear(); _changed = true; }
                return UndefinedValue;
            }
            int eq = TopLevelAssign(st);
            if (eq > 0)
            {
                string lhs = st.Substring(0, eq).Trim();
                int dot = lhs.LastIndexOf('.');
                object target = dot < 0 ? null : Eval(lhs.Substring(0, dot));
                Assign(target, lhs.Substring(dot + 1), Eval(st.Substring(eq + 1)));
                return UndefinedValue;
            }
            return Eval(st);
        }

        object Var(string name) { object v; return _vars.TryGetValue(name, out v) ? v : null; }

        object Eval(string expr) { int i = 0; return Value(expr.Trim(), ref i); }

        object Value(string s, ref int i)
        {
            Ws(s, ref i);
            if (i >= s.Length) return UndefinedValue;
            char c = s[i];
            object cur;
            if (c == '"' || c == '\'') cur = Str(s, ref i);
            else if (char.IsDigit(c) || c == '-' || c == '.')
            {
                int st = i; i++;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                cur = double.Parse(s.Substring(st, i - st), CultureInfo.InvariantCulture);
            }
            else if (c == '[')
            {
                var list = new List<object>(); i++;
                while (true)
                {
                    Ws(s, ref i);
                    if (i >= s.Length || s[i] == ']') { i++; break; }
                    list.Add(Value(s, ref i));
                    Ws(s, ref i);
                    if (i < s.Length && s[i] == ',') i++;
                }
                cur = list;
            }
            else
            {
                string id = Ident(s, ref i);
                Ws(s, ref i);
                if (i < s.Length && s[i] == '(') cur = Call(id, Args(s, ref i));
                else if (id == "true") cur = true;
                else if (id == "false") cur = false;
                else if (id == "null") cur = null;
                else if (id == "undefined" || id.Length == 0) { i = s.Length; cur = UndefinedValue; }
                else if (id == "document") cur = _doc;
                else cur = Var(id);
            }
            while (true)
            {
                Ws(s, ref i);
                if (i >= s.Length || s[i] != '.') break;
                i++;
                string name = Ident(s, ref i);
                Ws(s, ref i);
                cur = i < s.Length && s[i] == '(' ? Method(cur, name, Args(s, ref i)) : Member(cur, name);
            }
            return cur;
        }

        List<object> Args(string s, ref int i)
        {
            var args = new List<object>(); i++;
            while (true)
            {
                Ws(s, ref i);
                if (i >= s.Length || s[i] == ')') { i++; break; }
                args.Add(Value(s, ref i));
                Ws(s, ref i);
                if (i < s.Length && s[i] == ',') i++;
                else if (i < s.Length && s[i] != ')') { i = s.Length; break; }
            }
            return args;
        }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        static string Ident(string s, ref int i) { int st = i; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$')) i++; return s.Substring(st, i - st); }

        static string Str(string s, ref int i)
        {
            char q = s[i++];
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != q)
            {
                char c = s[i++];
                if (c != '\\' || i >= s.Length) { sb.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            i++;
            return sb.ToString();
        }

        /// <summary>Splits on sep outside quotes and brackets.</summary>
        static IEnumerable<string> Split(string s, char sep)
        {
            int depth = 0, start = 0; char q = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (q != '\0') { if (c == '\\') i++; else if (c == q) q = '\0'; continue; }
                if (c == '"' || c == '\'') q = c;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == sep && depth == 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            yield return s.Substring(start);
        }

        static int TopLevelAssign(string s)
        {
            int depth = 0; char q = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (q != '\0') { if (c == '\\') i++; else if (c == q) q = '\0'; continue; }
                if (c == '"' || c == '\'') q = c;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == '=' && depth == 0 && (i + 1 >= s.Length || s[i + 1] != '=') && i > 0 && "=!<>".IndexOf(s[i - 1]) < 0) return i;
            }
            return -1;
        }

        static string Text(object v)
        {
            if (v == null || v == UndefinedValue) return null;
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal object Member(object target, string name)
        {
            var el = target as HtmlNode;
            var style = target as StyleRef;
            if (style != null) { string v; return style.Element.Style().TryGetValue(Regex.Replace(name, "[A-Z]", m => "-" + m.Value.ToLowerInvariant()), out v) ? v : ""; }
            if (el == null) return UndefinedValue;
            switch (name)
            {
                case "body": return Body;
                case "documentElement": return _doc.Find("html") ?? _doc;
                case "outerHTML": return el.OuterHtml;
                case "innerHTML": return el.InnerHtml;
                case "style": return new StyleRef { Element = el };
                case "id": return el.GetAttr("id") ?? "";
                // Any other property, childNodes included, gives the undefined marker here, while
                // a browser DOM returns the property's real value.
                default: return UndefinedValue;
            }
        }

        internal void Assign(object target, string name, object value)
        {
            var el = target as HtmlNode;
            var style = target as StyleRef;
            if (style != null) style.Element.SetStyle(name, Text(value));
            else if (el != null && name == "innerHTML") el.InnerHtml = Text(value);
            else return;
            _changed = true;
        }

        object Method(object target, string name, List<object> args)
        {
            var el = target as HtmlNode;
            if (el == null) return UndefinedValue;
            string a0 = args.Count > 0 ? Text(args[0]) : null;
            switch (name)
            {
                case "getElementById": return ById(a0);
                case "getAttribute": return el.GetAttr(a0);
                case "setAttribute": el.SetAttr(a0, args.Count > 1 ? Text(args[1]) : ""); _changed = true; return UndefinedValue;
                // Only these three DOM methods do anything here; any other name returns the
                // undefined marker, where a browser would call the real method or throw a
                // TypeError for a missing one.
                default: return UndefinedValue;
            }
        }

        static int Px(string v)
        {
            var m = Regex.Match(v ?? "", @"-?\d+(\.\d+)?");
            return m.Success ? (int)Math.Round(double.Parse(m.Value, CultureInfo.InvariantCulture)) : 0;
        }

        static string Json(string s) { return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        string Pos(string id)
        {
            var el = ById(id);
            if (el == null) return "null";
            var st = el.Style();
            string v;
            return string.Format(CultureInfo.InvariantCulture, "{{\"id\":{0},\"left\":{1},\"top\":{2},\"width\":{3},\"height\":{4}}}", Json(id),
                Px(st.TryGetValue("left", out v) ? v : null), Px(st.TryGetValue("top", out v) ? v : null),
                Px(st.TryGetValue("width", out v) ? v : null), Px(st.TryGetValue("height", out v) ? v : null));
        }

        static IEnumerable<string> Ids(object arg) { return (arg as List<object> ?? new List<object>()).Select(Text); }

        /// <summary>The template page functions.</summary>
        object Call(string fn, List<object> args)
        {
            string a0 = args.Count > 0 ? Text(args[0]) : null;
            switch (fn)
            {
                case "ia_initialtheme": return UndefinedValue;
                case "ia_getalltheme": return Body.GetAttr("data-ia-themes") ?? "";
                case "ia_getcurrenttheme": return Body.GetAttr("data-ia-theme") ?? "";
                case "ia_switch_theme": Body.SetAttr("data-ia-theme", a0); _changed = true; return UndefinedValue;
                case "ia_getEditableElementTypeString":
                    return string.Join(",", Editables.Select(n => n.GetAttr("id") + ":" + n.GetAttr("data-ia-type")));
                case "ia_getMultiElementInfo":
                    return "[" + string.Join(",", Ids(args.FirstOrDefault()).Select(ById).Where(n => n != null).Select(n =>
                        string.Format("{{\"id\":{0},\"zIndex\":{1},\"groupname\":{2},\"enableChangePos\":{3},\"contentFilter\":[{4}]}}",
                            Json(n.GetAttr("id")), Px(n.Style().ContainsKey("z-index") ? n.Style()["z-index"] : "0"), Json(n.GetAttr("data-ia-group")),
                            n.GetAttr("data-ia-movable") == "true" ? "true" : "false",
                            string.Join(",", (n.GetAttr("data-ia-filter") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => Json(f.Trim())))))) + "]";
                case "ia_getAbsolutePos": return Pos(a0);
                case "ia_getMultiAbsolutePos": return "[" + string.Join(",", Ids(args.FirstOrDefault()).Select(Pos).Where(p => p != "null")) + "]";
                case "ia_getgroup": { var el = ById(a0); return el == null ? UndefinedValue : (object)(el.GetAttr("data-ia-group") ?? ""); }
                case "ia_setgroup": { var el = ById(a0); if (el != null) { el.SetAttr("data-ia-group", args.Count > 1 ? Text(args[1]) : ""); _changed = true; } return UndefinedValue; }
                case "ia_isWrapEnable": { var el = ById(a0); return el != null && el.GetAttr("data-ia-wrap") == "true"; }
                case "ia_gettextstyle":
                    {
                        var el = Group(a0).FirstOrDefault();
                        if (el == null) return UndefinedValue;
                        if (el.GetAttr("data-ia-style") != null) return el.GetAttr("data-ia-style");
                        var st = el.Style();
                        string font, size, color;
                        st.TryGetValue("font-family", out font); st.TryGetValue("font-size", out size); st.TryGetValue("color", out color);
                        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", font ?? "Arial", Px(size ?? "16"), color ?? "#000000");
                    }
                case "ia_settextstyle":
                    {
                        if (args.Count < 4) return UndefinedValue;
                        string style = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Text(args[1]), Text(args[2]), Text(args[3]));
                        foreach (var el in Group(a0))
                        {
                            el.SetAttr("data-ia-style", style);
                            el.SetStyle("font-family", Text(args[1]));
                            el.SetStyle("font-size", Text(args[2]) + "px");
                            el.SetStyle("color", Text(args[3]));
                        }
                        _changed = true;
                        return UndefinedValue;
                    }
                case "ia_isgroupstyleexist": return Group(a0).Any(n => n.GetAttr("data-ia-style") != null);
                case "ia_removegroupstyle":
                    foreach (var el in Group(a0)) el.SetAttr("data-ia-style", null);
                    _changed = true;
                    return UndefinedValue;
                case "ia_settext":
                    {
                        var el = ById(a0);
                        if (el == null) return false;
                        string text = System.Net.WebUtility.HtmlEncode(args.Count > 1 ? Text(args[1]) ?? "" : "");
                        el.InnerHtml = text.Replace("\r\n", "<br>").Replace("\n", "<br>");
                        _changed = true;
                        return true;
                    }
                case "ia_setimage":
                    {
                        var el = ById(a0);
                        if (el == null) return false;
                        string url = args.Count > 1 ? Text(args[1]) : null;
                        el.SetStyle("background-image", string.IsNullOrEmpty(url) ? null : "url('" + url + "')");
                        el.SetStyle("background-size", string.IsNullOrEmpty(url) ? null : "100% 100%");
                        el.SetStyle("background-color", args.Count > 2 ? Text(args[2]) : null);
                        _changed = true;
                        return true;
                    }
                // An unknown function name gives the undefined marker here, where a browser would
                // throw a ReferenceError.
                default: return UndefinedValue;
            }
        }
    }
}
