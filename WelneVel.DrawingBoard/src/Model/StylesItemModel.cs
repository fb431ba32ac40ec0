/*
 * Bundles the visual settings of one style item, such as sizes, opacity, brushes, caption text and
 * font choices, into properties that each call Notify with their own name when given a different
 * value. Numeric and flag setters compare with ==, the string setter compares ordinally, and brush
 * and font setters use the static object Equals, which treats two nulls as equal and otherwise
 * defers to the stored object's own Equals.
 */
using System;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.Model
{
    public class StylesItemModel : WelneVel.CommonUtils.ObservableObject
    {
        /// <summary>
        /// Opacity starts fully opaque at 1, while every other double starts at 0, so widths,
        /// heights and thickness read as zero until assigned.
        /// </summary>
        private double _dOpacity = 1;
        public double DOpacity
        {
            get { return _dOpacity; }
            set
            {
                // Under ==, NaN never equals itself, so assigning NaN again still notifies each
                // time; no range is enforced, so values outside 0 to 1 are stored as given.
                if (_dOpacity == value) return;

                _dOpacity = value;

                Notify("DOpacity");
            }
        }

        private double _gridWidth;
        public double GridWidth
        {
            get { return _gridWidth; }
            set
            {
                if (_gridWidth == value) return;

                _gridWidth = value;

                Notify("GridWidth");
            }
        }

        private double _gridHeight;
        public double GridHeight
        {
            get { return _gridHeight; }
            set
            {
                if (_gridHeight == value) return;

                _gridHeight = value;

                Notify("GridHeight");
            }
        }

        private double _borderWidth;
        public double BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                if (_borderWidth == value) return;

                _borderWidth = value;

                Notify("BorderWidth");
            }
        }

        private double _borderHeight;
        public double BorderHeight
        {
            get { return _borderHeight; }
            set
            {
                if (_borderHeight == value) return;

                _borderHeight = value;

                Notify("BorderHeight");
            }
        }

        private SolidColorBrush _borderBrush;

        public SolidColorBrush BorderBrush
        {
            get { return _borderBrush; }
            set
            {
                // Brushes derive from DependencyObject, whose Equals is reference equality, so a
                // new brush of the same color counts as a change and notifies.
                if (Equals(_borderBrush, value)) return;

                _borderBrush = value;

                Notify("BorderBrush");
            }
        }

        private SolidColorBrush _backgroundBrush;

        public SolidColorBrush BackgroundBrush
        {
            get { return _backgroundBrush; }
            set
            {
                if (Equals(_backgroundBrush, value)) return;

                _backgroundBrush = value;

                Notify("BackgroundBrush");
            }
        }

        private SolidColorBrush _textBrush;

        public SolidColorBrush TextBrush
        {
            get { return _textBrush; }
            set
            {
                if (Equals(_textBrush, value)) return;

                _textBrush = value;

                Notify("TextBrush");
            }
        }

        private double _borderThickness;
        public double BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                if (_borderThickness == value) return;

                _borderThickness = value;

                Notify("BorderThickness");
            }
        }

        /// <summary>
        /// Null and empty text are distinct under ordinal comparison, so switching between them
        /// notifies.
        /// </summary>
        private string _itemText;
        public string ItemText
        {
            get { return _itemText; }
            set
            {
                if (string.Equals(_itemText, value, StringComparison.Ordinal)) return;

                _itemText = value;

                Notify("ItemText");
            }
        }

        private FontModel _itemStylesFontModel;

        public FontModel ItemStylesFontModel
        {
            get { return _itemStylesFontModel; }
            set
            {
                // Equality here is whatever FontModel's Equals decides, but reassigning the very
                // same instance never notifies.
                if (Equals(_itemStylesFontModel, value)) return;

                _itemStylesFontModel = value;

                Notify("ItemStylesFontModel");
            }
        }

        private FontFamily _styleFontFamily;

        public FontFamily StyleFontFamily
        {
            get { return _styleFontFamily; }
            set
            {
                if (Equals(_styleFontFamily, value)) return;

                _styleFontFamily = value;

                Notify("StyleFontFamily");
            }
        }

        /// <summary>
        /// This flag is stored and notified on its own; the StyleFontFamily setter does not change
        /// it.
        /// </summary>
        private bool _isChangedFontFamily;

        public bool IsChangedFontFamily
        {
            get { return _isChangedFontFamily; }
            set
            {
                if (_isChangedFontFamily == value) return;

                _isChangedFontFamily = value;

                Notify("IsChangedFontFamily");
            }
        }
    }
}
