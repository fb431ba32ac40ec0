using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace WelneVel.Windows.Data
{
    /// <summary>
    /// A value converter usable as a markup extension: the converter is its own value.
    /// ConvertBack is not supported unless a converter overrides it.
    /// </summary>
    public abstract class ValueConverterExtension : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A multi-value converter usable as a markup extension; ConvertBack is not supported.
    /// </summary>
    public abstract class MultiValueConverterExtension : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
