using System.Windows.Media;

namespace TELNERIO.WPF.ToolKit.TypeConvert
{
    public static class String2ColorHelper
    {
        /// <summary>
        /// A color from "#AARRGGBB", "#RRGGBB" or a color name.
        /// </summary>
        public static Color String2Color(string value)
        {
            return (Color)ColorConverter.ConvertFromString(value);
        }
    }
}
