using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TY.WPF.ToolKit.Imaging;

namespace WelneVel.App.Common
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Puts the element above its siblings in its panel (ZIndex one over the highest).
        /// </summary>
        public static void BringToFront(this UIElement element)
        {
            if (VisualTreeHelper.GetParent(element) is Panel panel)
            {
                var max = panel.Children.OfType<UIElement>().Where(c => c != element).Select(Panel.GetZIndex).DefaultIfEmpty(0).Max();
                Panel.SetZIndex(element, max + 1);
            }
        }

        /// <summary>
        /// The panel that holds the items of the ItemsControl, or null before it is laid out.
        /// </summary>
        public static Panel FindItemsPanel(this ItemsControl itemsControl)
        {
            return FindChild<ItemsPresenter>(itemsControl) is ItemsPresenter presenter && VisualTreeHelper.GetChildrenCount(presenter) > 0
                ? VisualTreeHelper.GetChild(presenter, 0) as Panel
                : null;
        }

        /// <summary>
        /// Saves the element as a PNG image scaled to the given height.
        /// </summary>
        public static void SaveFrameworkElementToImage(this FrameworkElement element, string path, int height)
        {
            if (element.ActualHeight <= 0)
            {
                return;
            }
            TELNERIO.WPF.ToolKit.Imaging.ImageHelper.CreateImageFile(element, ImageFormatType.Png, height / element.ActualHeight, path);
        }

        /// <summary>
        /// Deletes the folder with everything in it, if it exists.
        /// </summary>
        public static void DeleteFolderIfExist(this string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    return found;
                }
                var nested = FindChild<T>(child);
                if (nested != null)
                {
                    return nested;
                }
            }
            return null;
        }
    }

    public static class RandomHelper
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>
        /// A random integer from min up to, not including, max.
        /// </summary>
        public static int GetRandomInt(int min, int max) => _random.Next(min, max);
    }
}
