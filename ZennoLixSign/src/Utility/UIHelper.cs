using Apex.MVVM;
using System.Windows;
using System.Windows.Media;

namespace ZennoLix.Sign.Utility
{
    public static class UIHelper
    {
        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, or null at the
        /// root. The starting element itself is never returned.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            //get parent item
            var parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) 
                return null;

            //check if the parent matches the type we're looking for
            var parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return UIHelper.FindVisualParent<T>(parentObject);
        }
    }
}
