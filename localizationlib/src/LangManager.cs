using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace ZennoLix.Localization
{
    /// <summary>
    /// The program's language strings. Startup reads the language files (Language\&lt;culture&gt;.xml beside
    /// the program), one per culture; setting Culture loads that culture's strings, hands them to the running
    /// WPF application (where the XAML reads them as DynamicResource) and raises CultureChanged.
    /// </summary>
    public sealed class LangManager
    {
        public const string LANGUAGE_DIR_NAME = "Language";
        const string FALLBACK_CULTURE = "en-US";

        static readonly LangManager g_Instance = new LangManager();

        readonly Dictionary<string, string> _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> _strings = new Dictionary<string, string>();
        Dictionary<string, string> _fallback = new Dictionary<string, string>();
        CultureInfo _culture = CultureInfo.GetCultureInfo(FALLBACK_CULTURE);

        LangManager()
        {
        }

        public static LangManager GetInstance()
        {
            return g_Instance;
        }

        public event EventHandler CultureChanged;

        /// <summary>Cultures that have a language file, found by Startup.</summary>
        public List<CultureInfo> AvailableCultures { get; } = new List<CultureInfo>();

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                string file;
                if (!_files.TryGetValue(value.Name, out file))
                    throw new ArgumentException("No language file for culture " + value.Name);

                _strings = _load(file);
                // the listed instance, so the language menu can find the current culture by reference
                _culture = AvailableCultures.First(c => c.Name == value.Name);

                // The strings go into the WPF application's resources only where a WPF application runs.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
                    _apply_to_application();

                CultureChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Finds the language files under appDir\Language and loads the en-US strings, which answer the keys
        /// another culture's file lacks.
        /// </summary>
        public void Startup(string appDir)
        {
            _files.Clear();
            AvailableCultures.Clear();

            string dir = Path.Combine(appDir, LANGUAGE_DIR_NAME);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    CultureInfo culture;
                    try
                    {
                        culture = CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file));
                    }
                    catch (CultureNotFoundException)
                    {
                        continue;
                    }

                    _files[culture.Name] = file;
                    AvailableCultures.Add(culture);
                }
            }

            string fallback;
            _fallback = _files.TryGetValue(FALLBACK_CULTURE, out fallback) ? _load(fallback) : new Dictionary<string, string>();
            _strings = _fallback;
        }

        /// <summary>The string of key in the current culture, else in en-US, else the key itself.</summary>
        public string Text(string key)
        {
            string text;
            if (_strings.TryGetValue(key, out text) || _fallback.TryGetValue(key, out text))
                return text;

            return key;
        }

        /// <summary>Kept apart so that the WPF types are only loaded where this runs.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void _apply_to_application()
        {
            ApplicationResources.Apply(_strings);
        }

        /// <summary>Reads &lt;language&gt;&lt;string key="..."&gt;text&lt;/string&gt;...&lt;/language&gt;.</summary>
        static Dictionary<string, string> _load(string file)
        {
            var strings = new Dictionary<string, string>();
            var doc = new XmlDocument();
            doc.Load(file);

            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("string"))
                strings[e.GetAttribute("key")] = e.InnerText;

            return strings;
        }
    }
}
