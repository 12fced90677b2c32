using System.Collections.Generic;
using System.Windows;

namespace ZennoLix.Localization
{
    /// <summary>
    /// Keeps one dictionary of the language strings among the WPF application's merged resources, so
    /// {DynamicResource key} in the XAML follows a culture change.
    /// </summary>
    static class ApplicationResources
    {
        static ResourceDictionary g_Strings;

        public static void Apply(Dictionary<string, string> strings)
        {
            Application app = Application.Current;
            if (app == null)
                return;

            var dict = new ResourceDictionary();
            foreach (var pair in strings)
                dict[pair.Key] = pair.Value;

            if (g_Strings != null)
                app.Resources.MergedDictionaries.Remove(g_Strings);

            app.Resources.MergedDictionaries.Add(dict);
            g_Strings = dict;
        }
    }
}
