/*
 * Wraps a rich text box for a board item and, once given that item, makes it taller whenever the
 * text needs more room. The item only ever grows; deleting text leaves its height as it is.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneVel.DrawingBoard.Core;

namespace WelneVel.DrawingBoard.BasicElements.RichEditorBox.View
{
    /// <summary>
    /// Text box item of the board: a rich text box; while the text grows past the item's height
    /// the item grows with it.
    /// </summary>
    public class RTBText : UserControl
    {
        private readonly RichTextBox _box = new RichTextBox { AcceptsReturn = true, BorderThickness = new Thickness(1), FontSize = 24 };

        private DesignerItem _parentItem;

        public RTBText()
        {
            Content = _box;
            _box.TextChanged += (s, e) => FitItem();
        }

        public string Text
        {
            // The text of the whole document, which ends with the last paragraph's line break.
            get { return new TextRange(_box.Document.ContentStart, _box.Document.ContentEnd).Text; }
            // Setting the text replaces the document with one paragraph holding a single run.
            set { _box.Document = new FlowDocument(new Paragraph(new Run(value))); }
        }

        public void SetParentItem(DesignerItem item)
        {
            // Until an item is set, FitItem does nothing and the box does not grow.
            _parentItem = item;
        }

        private void FitItem()
        {
            if (_parentItem == null) return;
            _box.Measure(new Size(_parentItem.ActualWidth, double.PositiveInfinity));
            // The needed height is the text extent plus the padding plus 8; with an extent of 120
            // and no padding it is 128, so an item 100 high becomes 128.
            double needed = _box.ExtentHeight + _box.Padding.Top + _box.Padding.Bottom + 8;
            if (needed > _parentItem.ActualHeight)
            {
                _parentItem.Height = needed;
            }
        }
    }
}
