/*
 * Supplies ready-made FontModel presets in three groups of six: font families, border colors and
 * shading colors, plus a helper that parses color text. Each preset method builds a new FontModel
 * with fresh brushes on every call, so a caller can modify what it receives without affecting
 * later calls. The border and shading groups use the same six colors in the same order; a border
 * preset pairs its color with a transparent background, and a shading preset pairs it with a
 * transparent border. All colors pass through ToColor, so a bad color string fails only when its
 * preset is called.
 */
using System.Windows.Media;

namespace WelneVel.DrawingBoard.Model
{
    /// <summary>
    /// The class holds no state and every member is static, so presets can be requested in any
    /// order.
    /// </summary>
    public class TextStylesTemplateModel
    {
        /// <summary>
        /// 字体-字体Tab-第一个模型
        /// </summary>
        public static FontModel TextFontTabFirst1()
        {
            // Only FontFamily is set; every other FontModel property keeps the value FontModel
            // gives it on construction. The family is created from its name alone, with no check
            // here that such a font is installed.
            return new FontModel
            {
                FontFamily = new FontFamily("宋体")
            };
        }
        /// <summary>
        /// 字体-字体Tab-第二个模型
        /// </summary>
        public static FontModel TextFontTabFirst2()
        {
            return new FontModel
            {
                FontFamily = new FontFamily("黑体")
            };
        }
        /// <summary>
        /// 字体-字体Tab-第三个模型
        /// </summary>
        public static FontModel TextFontTabFirst3()
        {
            return new FontModel
            {
                FontFamily = new FontFamily("微软雅黑")
            };
        }
        /// <summary>
        /// 字体-字体Tab-第四个模型
        /// </summary>
        public static FontModel TextFontTabFirst4()
        {
            return new FontModel
            {
                FontFamily = new FontFamily("楷体")
            };
        }
        /// <summary>
        /// 字体-字体Tab-第五个模型
        /// </summary>
        public static FontModel TextFontTabFirst5()
        {
            return new FontModel
            {
                FontFamily = new FontFamily("仿宋")
            };
        }
        /// <summary>
        /// 字体-字体Tab-第六个模型
        /// </summary>
        public static FontModel TextFontTabFirst6()
        {
            return new FontModel
            {
                FontFamily = new FontFamily("幼圆")
            };
        }

        /// <summary>
        /// 字体-边框Tab-第一个模型
        /// </summary>
        public static FontModel TextFontTabSecond1()
        {
            // Setting the background to transparent explicitly, rather than leaving it unset,
            // gives each border preset a defined background brush.
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ffcccccc")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-边框Tab-第二个模型
        /// </summary>
        public static FontModel TextFontTabSecond2()
        {
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ff008800")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-边框Tab-第三个模型
        /// </summary>
        public static FontModel TextFontTabSecond3()
        {
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ffcc0000")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-边框Tab-第四个模型
        /// </summary>
        public static FontModel TextFontTabSecond4()
        {
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ffff6600")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-边框Tab-第五个模型
        /// </summary>
        public static FontModel TextFontTabSecond5()
        {
            // ToColor reads "#ff0066cc" as alpha 255, red 0, green 102, blue 204, giving an opaque
            // color.
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ff0066cc")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-边框Tab-第六个模型
        /// </summary>
        public static FontModel TextFontTabSecond6()
        {
            return new FontModel
            {
                TextBorderBrush = new SolidColorBrush(ToColor("#ff800080")),
                TextBackgroundBrush = new SolidColorBrush(Colors.Transparent)
            };
        }

        /// <summary>
        /// 字体-底纹Tab-第一个模型
        /// </summary>
        public static FontModel TextFontTabThird1()
        {
            // Preset n here uses the same color as TextFontTabSecond n, so keeping the two groups
            // in step means editing both methods.
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ffcccccc")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-底纹Tab-第二个模型
        /// </summary>
        public static FontModel TextFontTabThird2()
        {
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ff008800")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-底纹Tab-第三个模型
        /// </summary>
        public static FontModel TextFontTabThird3()
        {
            // For "#ffcc0000" the parse gives alpha 255, red 204, green 0, blue 0.
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ffcc0000")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-底纹Tab-第四个模型
        /// </summary>
        public static FontModel TextFontTabThird4()
        {
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ffff6600")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-底纹Tab-第五个模型
        /// </summary>
        public static FontModel TextFontTabThird5()
        {
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ff0066cc")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }
        /// <summary>
        /// 字体-底纹Tab-第六个模型
        /// </summary>
        public static FontModel TextFontTabThird6()
        {
            return new FontModel
            {
                TextBackgroundBrush = new SolidColorBrush(ToColor("#ff800080")),
                TextBorderBrush = new SolidColorBrush(Colors.Transparent)
            };
        }

        /// <summary>
        /// 转换颜色
        /// </summary>
        public static Color ToColor(string colorName)
        {
            // ConvertFromString accepts named colors as well as #AARRGGBB, #RRGGBB and shorter hex
            // forms and returns an object, which the cast unboxes to Color; an unrecognised string
            // throws instead of yielding a default. Because each preset calls this every time, a
            // parse failure surfaces on every call to that preset, not once at startup.
            return (Color)ColorConverter.ConvertFromString(colorName);
        }
    }
}
