/*
 * Multi-binding converter that shows an element only when all bound values are true; it works one
 * way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TY.WPF.ToolKit.Converters
{
    /// <summary>
    /// Visible when every value is true, else Collapsed.
    /// </summary>
    public class BoolsAndToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a bool, such as an unset binding value, counts as false; an
            // empty array gives Visible, since All holds for no items.
            return values.All(v => v is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
