/*
 * Binds the inner ink canvas to one StrokeCollection of a list, chosen by a 1-based index. Both
 * properties share one change callback.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Ink;

namespace WelneVel.App.Controls.Drawing
{
    /// <summary>
    /// The toolbar's ink over the desktop: shows page PageIndex (from 1) of StrokeList, the desk
    /// pages the toolbar adds and inserts, and writes into it.
    /// </summary>
    public class MultiInkCanvasEx : MultiInkCanvas
    {
        public static readonly DependencyProperty StrokeListProperty = DependencyProperty.Register("StrokeList",
            typeof(ObservableCollection<StrokeCollection>), typeof(MultiInkCanvasEx), new PropertyMetadata(null, OnPageChanged));

        /// <summary>
        /// The default 0 is outside the valid range, so no page is shown until PageIndex is 1 or
        /// more.
        /// </summary>
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndex",
            typeof(int), typeof(MultiInkCanvasEx), new PropertyMetadata(0, OnPageChanged));

        public ObservableCollection<StrokeCollection> StrokeList
        {
            get { return (ObservableCollection<StrokeCollection>)GetValue(StrokeListProperty); }
            set { SetValue(StrokeListProperty, value); }
        }

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        private static void OnPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (MultiInkCanvasEx)d;
            var list = canvas.StrokeList;
            // With 3 collections, PageIndex 2 shows list[1], while 0 or 4 leaves the current
            // strokes. The collection is assigned by reference, so new ink lands in the list
            // entry. Adding to the list raises no callback.
            if (list != null && canvas.PageIndex >= 1 && canvas.PageIndex <= list.Count)
                canvas.inkcanvas.Strokes = list[canvas.PageIndex - 1];
        }
    }
}
