/*
 * Holds the font and the two text brushes of a shape or text item. Each setter raises Notify with
 * the property's name only when the new value is not Equal to the old one, so bindings update once
 * per real change.
 */
using System.Windows.Media;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model
{
    /// <summary>
    /// Text look of a shape or text item: font, border and shading brushes.
    /// </summary>
    public class FontModel : ObservableObject
    {
        private FontFamily _fontFamily;
        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise defers to the
                // value's own Equals, so re-assigning the same instance raises no Notify.
                if (Equals(_fontFamily, value)) return;
                _fontFamily = value;
                Notify("FontFamily");
            }
        }

        private Brush _textBorderBrush;
        public Brush TextBorderBrush
        {
            get { return _textBorderBrush; }
            set
            {
                if (Equals(_textBorderBrush, value)) return;
                _textBorderBrush = value;
                Notify("TextBorderBrush");
            }
        }

        private Brush _textBackgroundBrush;
        public Brush TextBackgroundBrush
        {
            get { return _textBackgroundBrush; }
            set
            {
                if (Equals(_textBackgroundBrush, value)) return;
                _textBackgroundBrush = value;
                Notify("TextBackgroundBrush");
            }
        }
    }
}
