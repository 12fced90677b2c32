/*
 * Keeps named lists of recently used paths in memory, newest first, each path with string
 * metadata, and loads and saves them as one XML file. A subclass declares its lists with
 * InitWithDescription, then calls SetFile to load any stored items, then uses Add, SetMeta,
 * GetItems and GetItemMeta, and calls Save to write everything back. Every list read or change
 * takes the one lock, so the methods may be called from different threads. Naming a list that was
 * never declared makes the dictionary indexer throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ZennoLix.Sign.Config
{
    /// <summary>One named list of recent items and its maximum length.</summary>
    public class RecentDescription
    {
        /// <summary>
        /// A max of zero or less means the list has no limit, because Add only trims when max is
        /// positive.
        /// </summary>
        public RecentDescription(string name, int max)
        {
            Name = name;
            Max = max;
        }

        public string Name { get; private set; }
        public int Max { get; private set; }
    }

    /// <summary>
    /// Named lists of recently used items (newest first), each item with string metadata, kept in
    /// one XML file. Items are compared case-insensitively.
    /// </summary>
    public abstract class RecentBase
    {
        /// <summary>
        /// Path keeps the casing it was first added or loaded with; later Adds of the same path in
        /// other casing reuse this item.
        /// </summary>
        private class Item
        {
            public string Path;
            public Dictionary<string, string> Meta = new Dictionary<string, string>();
        }

        /// <summary>
        /// Both dictionaries are filled together, so every declared list name has a description and
        /// an item list.
        /// </summary>
        private readonly Dictionary<string, RecentDescription> _desc = new Dictionary<string, RecentDescription>();
        private readonly Dictionary<string, List<Item>> _lists = new Dictionary<string, List<Item>>();
        private readonly object _lock = new object();
        private string _file;
        private XNamespace _ns = XNamespace.None;

        /// <summary>
        /// Clears first, so calling this after SetFile drops the loaded items; with duplicate names
        /// in the array, the last description wins.
        /// </summary>
        protected void InitWithDescription(RecentDescription[] lists)
        {
            lock (_lock)
            {
                _desc.Clear();
                _lists.Clear();
                foreach (var d in lists)
                {
                    _desc[d.Name] = d;
                    _lists[d.Name] = new List<Item>();
                }
            }
        }

        /// <summary>Sets the file and namespace and loads the lists already stored there.</summary>
        protected void SetFile(string path, string xmlns)
        {
            _file = path;
            // A null namespace becomes an empty string, which converts to XNamespace.None, so
            // element names are read and written without a namespace.
            _ns = xmlns ?? string.Empty;
            if (!File.Exists(path))
                return;
            try
            {
                // Only malformed XML is swallowed by the catch below; other failures, such as I/O
                // errors, reach the caller.
                var root = XDocument.Load(path).Root;
                lock (_lock)
                {
                    foreach (var l in root.Elements(_ns + "list"))
                    {
                        List<Item> items;
                        // Lists in the file that were never declared are skipped, and a list with
                        // no name attribute is treated as the name "".
                        if (!_lists.TryGetValue((string)l.Attribute("name") ?? string.Empty, out items))
                            continue;
                        // Stored items replace the in-memory ones; Max is not applied here, so an
                        // oversized stored list is trimmed only by the next Add.
                        items.Clear();
                        foreach (var i in l.Elements(_ns + "item"))
                        {
                            var item = new Item { Path = (string)i.Attribute("path") };
                            foreach (var m in i.Elements(_ns + "meta"))
                                item.Meta[(string)m.Attribute("key")] = (string)m.Attribute("value");
                            items.Add(item);
                        }
                    }
                }
            }
            catch (System.Xml.XmlException) { }
        }

        protected void Save()
        {
            // Does nothing until SetFile has given a path.
            if (_file == null)
                return;
            var root = new XElement(_ns + "recent");
            lock (_lock)
            {
                foreach (var l in _lists)
                {
                    // Every declared list is written, even an empty one, and a null meta value is
                    // written as "", so it reads back as "" rather than null.
                    root.Add(new XElement(_ns + "list", new XAttribute("name", l.Key),
                        l.Value.Select(i => new XElement(_ns + "item", new XAttribute("path", i.Path),
                            i.Meta.Select(m => new XElement(_ns + "meta", new XAttribute("key", m.Key), new XAttribute("value", m.Value ?? string.Empty)))))));
                }
            }
            var dir = Path.GetDirectoryName(_file);
            // GetDirectoryName gives "" for a bare file name, meaning the current directory, so
            // there is nothing to create.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            // The document is built under the lock but written after it is released, so the file
            // write does not block other callers.
            new XDocument(root).Save(_file);
        }

        private Item _find(List<Item> items, string path)
        {
            // Case-insensitive with invariant rules, so "C:\A.txt" and "c:\a.txt" are the same
            // item.
            return items.FirstOrDefault(i => string.Equals(i.Path, path, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>Puts the item first (keeping its metadata) and drops the oldest beyond the maximum.</summary>
        protected void Add(string list, string item)
        {
            lock (_lock)
            {
                var items = _lists[list];
                // Example: with [a, b, c], Add("B") finds b, moves it to the front and gives [b,
                // a, c], keeping the name "b" and its metadata; for a new path, Remove does
                // nothing and the new item is inserted.
                var found = _find(items, item) ?? new Item { Path = item };
                items.Remove(found);
                items.Insert(0, found);
                int max = _desc[list].Max;
                // Example: max 3 and four items after the insert gives RemoveRange(3, 1), which
                // drops the oldest item.
                if (max > 0 && items.Count > max)
                    items.RemoveRange(max, items.Count - max);
            }
        }

        protected void SetMeta(string list, string item, string key, string value)
        {
            lock (_lock)
            {
                // Metadata is stored only for an item already in the list, so Add must come first.
                var found = _find(_lists[list], item);
                if (found != null)
                    found.Meta[key] = value;
            }
        }

        protected IEnumerable<string> GetItems(string list)
        {
            // The paths are copied while the lock is held, so the caller can enumerate them while
            // other threads change the list.
            lock (_lock) { return _lists[list].Select(i => i.Path).ToList(); }
        }

        /// <summary>Null when the item or the key is not recorded.</summary>
        protected string GetItemMeta(string list, string item, string key)
        {
            lock (_lock)
            {
                var found = _find(_lists[list], item);
                string v = null;
                if (found != null)
                    found.Meta.TryGetValue(key, out v);
                return v;
            }
        }
    }
}
