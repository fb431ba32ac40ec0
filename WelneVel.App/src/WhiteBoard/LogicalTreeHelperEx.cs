using System.Windows;

namespace WelneVel.App.WhiteBoard
{
    /// <summary>
    /// Searches of the logical tree, which holds a control's content before it is laid out.
    /// </summary>
    public static class LogicalTreeHelperEx
    {
        /// <summary>
        /// The first descendant of type T, depth first in child order; null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                var element = child as DependencyObject;
                if (element == null)
                    continue;
                var found = element as T ?? FindChild<T>(element);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
