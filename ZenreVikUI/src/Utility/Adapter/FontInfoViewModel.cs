/*
 * Builds a sorted, bindable view of every installed font by wrapping each System.Drawing family,
 * by name, in a FontInfoModel. The list is sorted once in the constructor by FontDisplayName, and
 * the view is the default collection view over that list.
 */
namespace ZenreVik.UI.Utility.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Text;
    using System.Windows.Data;
    using System.Windows.Media;

    public class FontInfoViewModel
    {
        public ICollectionView ItemsView { get; set; }

        public FontInfoViewModel()
        {
            List<FontInfoModel> models = new List<FontInfoModel>();
            var font_families = new InstalledFontCollection().Families;
            foreach (var font in font_families)
            {
                // Each family is recreated from its name as a WPF FontFamily.
                models.Add(new FontInfoModel(new FontFamily(font.Name)));
            }

            // Sorting font list with display name.
            models.Sort((x1, x2) =>
            {
                // Compares display names with current-culture rules, so empty display names sort
                // first.
                return x1.FontDisplayName.CompareTo(x2.FontDisplayName);
            });

            this.ItemsView = System.Windows.Data.CollectionViewSource.GetDefaultView(models);
        }

        private bool FilterFont(object obj)
        {
            var font = (FontInfoModel)obj;
            if(font.IsComposite)
                return false;

            return true;
        }
    }
}
