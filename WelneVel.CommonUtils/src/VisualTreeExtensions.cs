using System.Windows;
using System.Windows.Media;

namespace WelneVel.CommonUtils
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest element of type T at or above current in the visual tree (the logical tree
        /// for content elements such as Run); null when there is none.
        /// </summary>
        public static T FindAnchestor<T>(this DependencyObject current) where T : DependencyObject
        {
            while (current != null && !(current is T))
            {
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return (T)current;
        }
    }
}
