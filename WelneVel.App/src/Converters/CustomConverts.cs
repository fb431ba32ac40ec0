/*
 * Converters for WPF bindings. One maps an ArrowType to a mouse cursor. Two combine a pair of
 * bound values into a logical AND or a difference. One moves numbers between int and double, one
 * picks a file-type icon from an extension, and two turn a TreeViewItem's depth into a left
 * indent. The classes share no state; only the two indent converters carry settings, Indent and
 * MarginLeft, which are read on every conversion. Only the int/double converter implements
 * ConvertBack; the rest throw NotSupportedException or define none.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.Windows.Data;
using ArrowType = WelneVel.Transports.Utility.ArrowType;

namespace WelneVel.App.Converters
{
    /// <summary>
    /// Maps an ArrowType to a cursor; the two custom cursors are loaded from .cur files embedded as
    /// application resources.
    /// </summary>
    public class ArrowTypeToCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Cursors.None is kept for any ArrowType value outside the three cases below, so such
            // a value hides the pointer.
            var cursor = System.Windows.Input.Cursors.None;
            // The value must be a boxed ArrowType; null or another type makes this cast throw
            // rather than fall back to a default.
            switch ((ArrowType)value)
            {
                case ArrowType.None:
                    cursor = System.Windows.Input.Cursors.Arrow;
                    break;
                case ArrowType.Arrow:
                    // A new Cursor is built from a fresh resource stream on every conversion, so
                    // nothing is cached between calls.
                    cursor = new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/WelneVel.App;component/Images/Arrow/1.cur", UriKind.RelativeOrAbsolute)).Stream); 
                    break;
                case ArrowType.Hand:
                    cursor = new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/WelneVel.App;component/Images/Arrow/2.cur", UriKind.RelativeOrAbsolute)).Stream);
                    break;
            }
            return cursor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Turning a cursor back into an ArrowType is not supported, so this converter only
            // fits one-way bindings.
            throw new NotSupportedException();
        }
    }

    public class BoolAndMultiConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two inputs yields false; with two or more, only the first two are
            // combined and the rest are ignored.
            if (values.Length < 2)
            {
                return false;
            }

            // Both values must be boxed bools, or the cast throws; for example, true and false
            // give false.
            return (bool)values[0] && (bool)values[1];
        }
    }

    public class DifferDoubleMultiConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double differ = 0;
            // Exactly two inputs are required; null, one or three values all give 0.
            if (values != null && values.Length == 2)
            {
                // Both must be boxed doubles, since a boxed int would fail to unbox. Example: 10.5
                // and 3.0 give 7.5, the first minus the second.
                double rightValue = (double)values[0];
                double leftValue = (double)values[1];
                differ = (rightValue - leftValue);
            }
            return differ;
        }
    }

    public class Int32ToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double ret = 0;
            // Anything that is not a boxed int, including null, converts to 0.0.
            if (value != null && value is int)
            {
                ret = (int)value;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int ret = 0;
            if (value != null && value is double)
            {
                // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2; input that is
                // not a double gives 0.
                ret = (int)((double)value);
            }
            return ret;
        }
    }

    public class FileExtToBitMapImage32Converter : IValueConverter
    {
        /// <summary>
        /// Composite format whose {0} is replaced by an icon name; each icon is a PNG under
        /// Images/FileType in the application's resources.
        /// </summary>
        private const string fileUrl = "pack://application:,,,/WelneVel.App;Component/Images/FileType/{0}.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Leading dots are stripped, then surrounding whitespace, so ".docx" and "docx" both
            // become "docx"; input that is not a string becomes the empty string and falls to the
            // default icon.
            var fileExtName = value is string ? ((string)value).TrimStart(new char[] { '.' }).Trim() : string.Empty;
            // Matching is case-insensitive through invariant upper-casing, so ".Docx" becomes
            // "DOCX" and picks the doc icon. Several extensions share one icon; for example, every
            // listed video format maps to "video".
            switch (fileExtName.ToUpperInvariant())
            {
                case "DOC":
                case "DOCX":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "doc"), UriKind.Absolute));
                case "EDU":
                case "EDUX":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "edu"), UriKind.Absolute));
                case "XLS":
                case "XLSX":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "xls"), UriKind.Absolute));
                case "TIR":
                case "TIRX":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "tir"), UriKind.Absolute));
                case "JPG":
                case "JPEG":
                case "PNG":
                case "BMP":
                case "GIF":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "image"), UriKind.Absolute));
                case "MP3":
                case "WMA":
                case "WAV":
                case "M4A":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "music"), UriKind.Absolute));
                case "PDF":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "pdf"), UriKind.Absolute));
                case "PPT":
                case "PPTX":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "ppt"), UriKind.Absolute));
                case "TXT":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "txt"), UriKind.Absolute));
                case "SWF":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "swf"), UriKind.Absolute));
                case "AVI":
                case "WMV":
                case "RM":
                case "RMVB":
                case "3GP":
                case "MPG":
                case "MP4":
                case "FLV":
                case "MOV":
                case "MKV":
                case "F4V":
                case "ASF":
                case "WEBM":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "video"), UriKind.Absolute));
                case "ZIP":
                case "7Z":
                case "RAR":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "zip"), UriKind.Absolute));
                case "NPC":
                    return new BitmapImage(new Uri(string.Format(fileUrl, "netPad"), UriKind.Absolute));
                // Any extension not listed, the empty string included, gets the "unknown" icon, so
                // this converter always returns an image.
                default:
                    return new BitmapImage(new Uri(string.Format(fileUrl, "unknown"), UriKind.Absolute));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 树节点.
    /// </summary>
    [ValueConversion(typeof(TreeViewItem), typeof(Thickness))]
    public sealed class IndentConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the indent.
        /// </summary>
        /// <value>
        /// The indent.
        /// </value>
        public double Indent { get; set; }
        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        /// <value>Gets or sets the left margin.</value>
        public double MarginLeft { get; set; }
        /// <summary>
        /// Converts the object to Thickness object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Thickness</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a TreeViewItem, including null, gets a zero margin on every
            // side.
            var item = value as TreeViewItem;
            if (item == null)
            {
                return new Thickness(0);
            }
            // The left margin grows linearly with depth: MarginLeft 4, Indent 19 and depth 2 give
            // a left thickness of 42, with top, right and bottom at 0.
            return new Thickness(MarginLeft + Indent * item.GetDepth(), 0, 0, 0);
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Object</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 树节点.
    /// </summary>
    [ValueConversion(typeof(TreeViewItem), typeof(double))]
    public sealed class IndentExpanderConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the indent.
        /// </summary>
        /// <value>
        /// The indent.
        /// </value>
        public double Indent { get; set; }
        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        /// <value>Gets or sets the left margin.</value>
        public double MarginLeft { get; set; }
        /// <summary>
        /// Converts the object to double object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Thickness</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null)
            {
                // This fallback is the boxed int 0, while the normal path below returns a double.
                return 0;
            }
            // Same arithmetic as IndentConverter, returned as a bare double: MarginLeft 0, Indent
            // 16 and depth 3 give 48.
            return MarginLeft + Indent * item.GetDepth();
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Object</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
