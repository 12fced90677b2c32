// Stand-in for Awesomium.Core (renderer): a minimal HTML tree, enough to keep the page a view
// loaded, change it and write it out again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Awesomium.Core
{
    internal class HtmlNode
    {
        public string Tag;                     // null for text, comment and doctype nodes
        public string Raw;                     // text of a non-element node
        public List<KeyValuePair<string, string>> Attrs = new List<KeyValuePair<string, string>>();
        public List<HtmlNode> Children = new List<HtmlNode>();

        static readonly HashSet<string> Void = new HashSet<string> { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };
        static readonly Regex AttrRx = new Regex("([^\\s=/>]+)(?:\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+)))?");

        public string GetAttr(string name)
        {
            foreach (var a in Attrs)
                if (string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)) return a.Value;
            return null;
        }

        public void SetAttr(string name, string value)
        {
            int i = Attrs.FindIndex(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase));
            if (value == null) { if (i >= 0) Attrs.RemoveAt(i); return; }
            if (i >= 0) Attrs[i] = new KeyValuePair<string, string>(Attrs[i].Key, value);
            else Attrs.Add(new KeyValuePair<string, string>(name, value));
        }

        public Dictionary<string, string> Style()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (GetAttr("style") ?? "").Split(';'))
            {
                int c = part.IndexOf(':');
                if (c > 0) d[part.Substring(0, c).Trim()] = part.Substring(c + 1).Trim();
            }
            return d;
        }

        /// <summary>Sets one CSS property; the name may be written as in script (zIndex) or as in CSS (z-index).</summary>
        public void SetStyle(string name, string value)
        {
            name = Regex.Replace(name, "[A-Z]", m => "-" + m.Value.ToLowerInvariant());
            var d = Style();
            if (string.IsNullOrEmpty(value)) d.Remove(name); else d[name] = value;
            // Any value is stored as given, unlike a browser, which drops style values it cannot
            // parse.
            SetAttr("style", string.Join(";", d.Select(kv => kv.Key + ":" + kv.Value)));
        }

        public IEnumerable<HtmlNode> Descendants()
        {
            foreach (var c in Children)
            {
                if (c.Tag == null) continue;
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        public HtmlNode Find(string tag) { return Descendants().FirstOrDefault(n => n.Tag == tag); }

        public string InnerHtml
        {
            get { var sb = new StringBuilder(); foreach (var c in Children) c.Write(sb); return sb.ToString(); }
            set { Children = Parse(value ?? string.Empty).Children; }
        }

        public string OuterHtml { get { var sb = new StringBuilder(); Write(sb); return sb.ToString(); } }

        void Write(StringBuilder sb)
        {
            if (Tag == null) { sb.Append(Raw); return; }
            if (Tag == "#document") { foreach (var c in Children) c.Write(sb); return; }
            sb.Append('<').Append(Tag);
            foreach (var a in Attrs)
                sb.Append(' ').Append(a.Key).Append("=\"").Append((a.Value ?? "").Replace("\"", "&quot;")).Append('"');
            sb.Append('>');
            if (Void.Contains(Tag)) return;
            foreach (var c in Children) c.Write(sb);
            sb.Append("</").Append(Tag).Append('>');
        }

        public static HtmlNode Parse(string html)
        {
            var root = new HtmlNode { Tag = "#document" };
            var stack = new Stack<HtmlNode>();
            stack.Push(root);
            int i = 0;
            while (i < html.Length)
            {
                int lt = html.IndexOf('<', i);
                if (lt < 0) lt = html.Length;
                // Text keeps its character references undecoded, unlike a browser, which decodes
                // them and writes back its own escaping.
                if (lt > i) stack.Peek().Children.Add(new HtmlNode { Raw = html.Substring(i, lt - i) });
                if (lt >= html.Length) break;
                if (string.CompareOrdinal(html, lt, "<!--", 0, 4) == 0)
                {
                    int end = html.IndexOf("-->", lt + 4, StringComparison.Ordinal);
                    end = end < 0 ? html.Length : end + 3;
                    stack.Peek().Children.Add(new HtmlNode { Raw = html.Substring(lt, end - lt) });
                    i = end;
                    continue;
                }
                int gt = html.IndexOf('>', lt);
                if (gt < 0) { stack.Peek().Children.Add(new HtmlNode { Raw = html.Substring(lt) }); break; }
                string tagText = html.Substring(lt + 1, gt - lt - 1);
                i = gt + 1;
                if (tagText.StartsWith("!") || tagText.StartsWith("?"))
                {
                    stack.Peek().Children.Add(new HtmlNode { Raw = "<" + tagText + ">" });
                    continue;
                }
                if (tagText.StartsWith("/"))
                {
                    string name = tagText.Substring(1).Trim().ToLowerInvariant();
                    if (stack.Any(n => n.Tag == name))
                        while (stack.Count > 1 && stack.Pop().Tag != name) { }
                    continue;
                }
                var m = Regex.Match(tagText, @"^([A-Za-z][\w:-]*)");
                if (!m.Success) { stack.Peek().Children.Add(new HtmlNode { Raw = "<" + tagText + ">" }); continue; }
                var el = new HtmlNode { Tag = m.Value.ToLowerInvariant() };
                foreach (Match a in AttrRx.Matches(tagText.Substring(m.Length)))
                {
                    string v = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Success ? a.Groups[4].Value : "";
                    // Attribute names keep their written case and are written out so, unlike a
                    // browser's HTML parser, which lowercases them.
                    el.Attrs.Add(new KeyValuePair<string, string>(a.Groups[1].Value, System.Net.WebUtility.HtmlDecode(v)));
                }
                stack.Peek().Children.Add(el);
                if (el.Tag == "script" || el.Tag == "style")
                {
                    int end = html.IndexOf("</" + el.Tag, i, StringComparison.OrdinalIgnoreCase);
                    if (end < 0) end = html.Length;
                    if (end > i) el.Children.Add(new HtmlNode { Raw = html.Substring(i, end - i) });
                    int close = html.IndexOf('>', end);
                    i = close < 0 ? html.Length : close + 1;
                }
                else if (!Void.Contains(el.Tag) && !tagText.EndsWith("/"))
                    stack.Push(el);
            }
            return root;
        }
    }
}
