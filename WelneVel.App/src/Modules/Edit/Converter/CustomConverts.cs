/*
 * Value and multi-value converters for the edit module's bindings. Several resolve a file name
 * against folders supplied as other bound values, and they return a path, Uri, brush or image only
 * when the file exists, otherwise null. Others map effect types, watermark positions and export
 * options to booleans, visibility, cursors or scale transforms, or format numbers and times as
 * text. Six of them define ConvertBack, turning rectangles, colours, percentages, digit strings,
 * ints and radio choices back into model values. The classes keep no fields, so each call depends
 * only on its arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelneVel.App.Modules.Edit.Controls;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Edit.Model.Effect;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.Windows.Data;

namespace WelneVel.App.Modules.Edit.Converter
{
    /// <summary>
    /// Visible only for a non-null value whose text does not start with "/WelneVel"; a null value
    /// gives Collapsed, because the null-conditional result is null and null == false is false.
    /// </summary>
    public class PathToVisibilityConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value?.ToString().StartsWith("/WelneVel") == false)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public class BoolAndVisibilityConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return Visibility.Collapsed;
            }
            // Both of the first two values must be boxed bools; Visible only when both are true,
            // and extra values are ignored.
            var isAudio = (bool)values[0] && ((bool)values[1]);
            return isAudio ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Builds an ImageBrush showing the part of a pre-rendered audio picture that matches the
    /// clip's time range within its original duration.
    /// </summary>
    public class AudioImageConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs at least two non-null values: the EditorModel holding the folders, then the
            // clip model.
            if (values.Length < 2 || values[0] == null || values[1] == null)
            {
                return null;
            }
            var editorModel = values[0] as EditorModel;
            string picPath = string.Empty;
            double picWidth = 0;
            double picHeight = 0;

            // Any non-null parameter selects the video clip's audio picture, taken as 1800 by 15
            // pixels. Without a parameter, values[1] must be a CutAudioModel and its music picture
            // is taken as 4800 by 40. A clip of the wrong type throws here, because these lines
            // are outside the try.
            if (parameter != null)
            {
                var model = values[1] as CutVideoModel;
                picPath = Path.Combine(editorModel.LocalVideoFolder, model.AudioPicName);
                picWidth = 1800;
                picHeight = 15;
            }
            else
            {
                var model = values[1] as CutAudioModel;
                picPath = Path.Combine(editorModel.MusicFolder, model.PicName);
                picWidth = 4800;
                picHeight = 40;
            }
            // If no picture is on disk there is no brush at all, so the bound property gets null.
            if (!File.Exists(picPath))
            {
                return null;
            }
            var cutModel = values[1] as BaseTimeModel;

            var imageBrush = new ImageBrush();
            try
            {
                var trackFullWidth = cutModel.OriginElementWidth;
                // When the track is no wider than the picture, the matching slice is cropped out
                // and stretched over the track. Example: OriginDuration 60000, OriginStartPosition
                // 15000, Duration 30000 and picWidth 4800 give a crop starting at x 1200, 2400
                // pixels wide.
                if (trackFullWidth <= picWidth)
                {
                    var startPosition = cutModel.OriginStartPosition / cutModel.OriginDuration * picWidth;
                    var duringTime = cutModel.Duration / cutModel.OriginDuration * picWidth;
                    var imgSource = new CroppedBitmap();
                    imgSource.BeginInit();
                    imgSource.Source = new BitmapImage(new Uri(picPath, UriKind.Absolute));
                    // The int casts truncate positions and widths to whole pixels.
                    imgSource.SourceRect = new Int32Rect((int)startPosition, 0, (int)duringTime, (int)picHeight);
                    imgSource.EndInit();
                    imageBrush.ImageSource = imgSource;
                    imageBrush.Stretch = Stretch.Fill;
                }
                else
                {
                    // A wider track maps the start onto the track width instead, and the whole
                    // picture is tiled with FlipY at a viewport offset. Example: track 9600,
                    // picWidth 4800 and a start at a quarter of OriginDuration give startPosition
                    // 2400 and viewport x 2400; a startPosition of 6000 gives 4800 - 1200 = 3600.
                    var startPosition = cutModel.OriginStartPosition / cutModel.OriginDuration * trackFullWidth;
                    double viewPortPosition = 0;
                    if (startPosition <= picWidth)
                    {
                        viewPortPosition = picWidth - startPosition;
                    }
                    else
                    {
                        viewPortPosition = picWidth - (startPosition - picWidth);
                    }
                    imageBrush.ImageSource = new BitmapImage(new Uri(picPath, UriKind.Absolute));
                    imageBrush.TileMode = TileMode.FlipY;
                    imageBrush.ViewportUnits = BrushMappingMode.Absolute;
                    imageBrush.Viewport = new Rect(viewPortPosition, 0, picWidth, picHeight);
                    imageBrush.Stretch = Stretch.None;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                AppCenter.TrackException(ex, "AudioImageConverterExtension异常");
            }

            return imageBrush;
        }
    }

    public class AudioPathConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects three values: two folders and a file name. Any one that is null or empty
            // gives null, and fewer than three values throws on indexing.
            if (string.IsNullOrEmpty(values[0]?.ToString()) || string.IsNullOrEmpty(values[1]?.ToString()) || string.IsNullOrEmpty(values[2]?.ToString()))
            {
                return null;
            }
            // IsAudio on the file name picks the folder: audio names are joined with values[1],
            // all others with values[0].
            var filePath = values[2].ToString().IsAudio() ? Path.Combine(values[1].ToString(), values[2].ToString()) : Path.Combine(values[0].ToString(), values[2].ToString());

            // A path that does not exist gives null rather than a Uri.
            if (!File.Exists(filePath))
            {
                return null;
            }

            return new Uri(filePath);
        }
    }

    public class PointsToRectConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an array of exactly two points forms a rectangle; anything else gives
            // Rect.Empty.
            if (value == null || !(value is Point[]))
            {
                return Rect.Empty;
            }

            var points = value as Point[];
            if (points == null || points.Length != 2)
            {
                return Rect.Empty;
            }
            // The Rect spans the two points in either order: (10,20) and (4,5) give X 4, Y 5,
            // width 6, height 15.
            return new Rect(points[0], points[1]);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Point leftTopPoint = new Point(0, 0);
            Point rightBottomPoint = new Point(0, 0);

            // Null gives two points at the origin; any non-null value must be a boxed Rect or the
            // cast throws.
            if (value != null)
            {
                leftTopPoint = ((Rect)value).TopLeft;
                rightBottomPoint = ((Rect)value).BottomRight;
            }

            return new Point[] { leftTopPoint, rightBottomPoint };
        }
    }

    public class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string color = "#000000";
            // Anything but a Color, including null, is shown as black, "#000000".
            if (value != null && value is Color)
            {
                color = value.ToString();
                // A nine-character result such as "#FF112233" loses its alpha pair and becomes
                // "#112233"; strings of any other length pass through unchanged.
                if (color.Length == 9)
                    color = "#" + color.Substring(3, 6);
            }
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null converts back to white; any other text is parsed by String2Color.
            if (value == null)
            {
                return Colors.White;
            }
            return TELNERIO.WPF.ToolKit.TypeConvert.String2ColorHelper.String2Color(value.ToString());
        }
    }

    public class DoubleToPercentConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Rounds to two decimals first, then to a whole percent: 0.456 gives 0.46, then
                // "46%". The value must be a boxed double.
                return Math.Round(Math.Round((double)value, 2) * 100) + "%";
            }
            return "0%";
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the number written before "%" divided by 100 and rounded to two decimals,
            // so "46%" gives 0.46. Text that is empty, lacks "%" or will not parse gives 0.
            // Parsing uses the current culture.
            double percent = 0;
            if (value == null)
            {
                return percent;
            }
            string str = value.ToString();
            if (string.IsNullOrWhiteSpace(str) || !str.EndsWith("%") || str.Length <= 1)
            {
                return percent;
            }
            double.TryParse(str.Substring(0, str.Length - 1), out percent);
            percent = Math.Round(percent / 100, 2);
            return percent;
        }
    }

    public class EffectTypeToCursorConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is EffectType)
            {
                // Only Markup gets the drawing cursor; every other effect type, and any value that
                // is not an EffectType, gets the arrow.
                return (EffectType)value switch
                {
                    EffectType.Markup => CustomCursors.DrawingCursor,
                    _ => System.Windows.Input.Cursors.Arrow,
                };
            }
            return System.Windows.Input.Cursors.Arrow;
        }
    }

    public class EffectTypeToBoolConverterExtension1 : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is EffectType)
            {
                // True only for EffectType.Cursor; the three converters below test Chartlet,
                // Markup and Character in the same way.
                return (EffectType)value switch
                {
                    EffectType.Cursor => true,
                    _ => false,
                };
            }
            return false;
        }
    }

    public class EffectTypeToBoolConverterExtension2 : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is EffectType)
            {
                return (EffectType)value switch
                {
                    EffectType.Chartlet => true,
                    _ => false,
                };
            }
            return false;
        }
    }

    public class EffectTypeToBoolConverterExtension3 : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is EffectType)
            {
                return (EffectType)value switch
                {
                    EffectType.Markup => true,
                    _ => false,
                };
            }
            return false;
        }
    }

    public class EffectTypeToBoolConverterExtension4 : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is EffectType)
            {
                return (EffectType)value switch
                {
                    EffectType.Character => true,
                    _ => false,
                };
            }
            return false;
        }
    }

    public class IntToStringConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Null gives an empty string; any other value uses its own ToString.
                return value.ToString();
            }
            return "";
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number = 0;
            if (value == null)
            {
                return number;
            }
            var str = value.ToString();
            if (!string.IsNullOrWhiteSpace(str))
            {
                // Every non-digit is removed before parsing, so "1a2" gives 12, "-12" gives 12 and
                // "3.7" gives 37. A digit run beyond int range fails TryParse and leaves 0.
                str = System.Text.RegularExpressions.Regex.Replace(str, "[^0-9]+", "");
                int.TryParse(str, out number);
            }
            return number;
        }
    }

    public class WatermarkPositionConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset first value defaults to 左上角, and the default is written back into the
            // values array passed in.
            if (values[0] == DependencyProperty.UnsetValue)
            {
                values[0] = WatermarkPosition.左上角;
            }
            var position = (WatermarkPosition)values[0];
            var view = (UserControl)values[1];
            var previewer = (ContentControl)values[2];
            // Expects four values in order: the position, a UserControl, the previewer
            // ContentControl and a WindowState. A value of another type makes its cast throw.
            var windowState = (WindowState)values[3];

            const double height = 720d;
            // The reference frame is 720 high with the primary screen's aspect ratio; a 1920 by
            // 1080 screen gives a width of 1280.
            double width = height * SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;
            double ratioX;
            double ratioY;

            if (windowState == WindowState.Maximized)
            {
                // When maximized, the frame scales to the full screen; on 1920 by 1080 both ratios
                // are 1.5.
                ratioX = SystemParameters.PrimaryScreenWidth / width;
                ratioY = SystemParameters.PrimaryScreenHeight / height;
            }
            else
            {
                // Otherwise the frame scales to a fixed 618 by 304 area, about 0.483 and 0.422 on
                // that screen.
                ratioX = 618d / width;
                ratioY = 304d / height;
            }
            // The scale centre is the previewer corner named by the position, so that corner stays
            // fixed as the watermark scales; any other position gives null.
            switch (position)
            {
                case WatermarkPosition.左上角:
                    return new ScaleTransform(ratioX, ratioY, 0, 0);
                case WatermarkPosition.右上角:
                    return new ScaleTransform(ratioX, ratioY, previewer.ActualWidth, 0d);
                case WatermarkPosition.左下角:
                    return new ScaleTransform(ratioX, ratioY, 0d, previewer.ActualHeight);
                case WatermarkPosition.右下角:
                    return new ScaleTransform(ratioX, ratioY, previewer.ActualWidth, previewer.ActualHeight);
                default:
                    return null;
            }
        }
    }

    public class AbsolutePathUriConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null file name gives null, but values[0] must be non-null or its ToString throws.
            // Path.Combine returns the second part unchanged when it is rooted.
            if (values[1] == null)
            {
                return null;
            }
            var filePath = Path.Combine(values[0].ToString(), values[1].ToString());
            if (!File.Exists(filePath))
            {
                return null;
            }
            // A Uri is built only for a file that exists.
            return new Uri(filePath);
        }
    }

    public class AbsolutePathConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any part that is null or whose text is empty gives null. Otherwise all parts are
            // joined in order, so "media", "clips", "a.png" give media\clips\a.png on Windows.
            if (values.Any(item => string.IsNullOrEmpty(item?.ToString())))
            {
                return null;
            }
            var list = values.ToList();
            var strList = new System.Collections.Generic.List<string>();
            list.ForEach(o => strList.Add(o.ToString()));
            return Path.Combine(strList.ToArray());
        }
    }

    public class AbsolutePathImageConverterExtension : MultiValueConverterExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no file name, the parameter selects a built-in default image, and any other
            // parameter gives null.
            if (values[1] == null)
            {
                if (Equals(parameter, "defaultHeader"))//片头默认图片
                {
                    double ratio = SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;

                    // The 4:3 header is chosen when the screen ratio is closer to 4/3 than to
                    // 16/9: 1280 by 1024 gives 1.25, which is 0.08 from 4/3 and 0.53 from 16/9.
                    if ((Math.Abs(ratio - 16d / 9) > Math.Abs(ratio - 4d / 3)))
                    {
                        return new BitmapImage(new Uri("/WelneVel.App;Component/Images/Edit/默认片头4.3.png", UriKind.RelativeOrAbsolute));
                    }
                    return new BitmapImage(new Uri("/WelneVel.App;Component/Images/Edit/默认片头16.9.jpg", UriKind.RelativeOrAbsolute));
                }
                if (Equals(parameter, "defaultWatermark"))//水印默认图片
                {
                    return new BitmapImage(new Uri("/WelneVel.App;Component/Images/Edit/默认水印.png", UriKind.RelativeOrAbsolute));
                }
                if (Equals(parameter, "displayDefaultWatermark"))//水印默认图片
                {
                    return new BitmapImage(new Uri("/WelneVel.App;Component/Images/Edit/默认水印无背景.png", UriKind.RelativeOrAbsolute));
                }
                return null;
            }

            // A value with no file-name part, such as a folder path ending in a separator, gives
            // null.
            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(values[1].ToString())))
            {
                return null;
            }

            // Names starting with "/WelneVel" are resource paths and are used as given, not joined
            // with the folder. This is the same test PathToVisibilityConverterExtension uses.
            if (values[1].ToString().StartsWith("/WelneVel"))
            {
                // The parameter "96" decodes the resource at 96 by 96 pixels; any other parameter
                // loads it at full size.
                if (!Equals(parameter, "96"))
                {
                    return new BitmapImage(new Uri(values[1].ToString(), UriKind.RelativeOrAbsolute));
                }
                return new BitmapImage(new Uri(values[1].ToString(), UriKind.RelativeOrAbsolute))
                {
                    DecodePixelWidth = 96,
                    DecodePixelHeight = 96,
                };
            }
            // All other names are joined with the folder in values[0] and must exist on disk.
            string filePath = Path.Combine(values[0].ToString(), values[1].ToString());
            if (!File.Exists(filePath))
            {
                return null;
            }
            if (!Equals(parameter, "96"))
            {
                return this.GetImage(filePath);
            }
            return this.GetImage(filePath, 96, 96);
        }

        /// <summary>
        /// Reads the whole file into memory and decodes it from a MemoryStream, so the file is
        /// closed when the using block ends and the image holds only the copied bytes.
        /// </summary>
        private BitmapImage GetImage(string filePath, int decodePixelWidth = default(int), int decodePixelHeight = default(int))
        {
            BitmapImage bitmapImage;
            using (var binaryReader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                var fileInfo = new FileInfo(filePath);
                var bytes = binaryReader.ReadBytes((int)fileInfo.Length);
                binaryReader.Close();
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(bytes);
                bitmapImage.EndInit();
                
                binaryReader.Dispose();
            }

            return bitmapImage;
        }
    }

    public class DoubleToPercentageConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Truncates rather than rounds: 0.456 gives 45.6, then "45%", where
            // DoubleToPercentConverter gives "46%". The value must be a boxed double.
            return ((int)((double)value * 100)) + "%";
        }
    }

    public class EnumToVisibilityConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Visibility.Collapsed;
            }
            var strParameter = parameter.ToString();
            var strValue = value.ToString();
            // Visible when the value's text equals the parameter ignoring case; for example, value
            // P720 with parameter "p720" matches.
            return strValue.Equals(strParameter, StringComparison.InvariantCultureIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class IntEnumConverterExtension : ValueConverterExtension
    {

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be boxed as an int or as an enum whose underlying type is int;
            // unboxing any other type throws.
            return (int)value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always produces a WatermarkPosition, whatever the target type.
            return (WatermarkPosition)((int)value);
        }
    }

    public class RadioConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            var strParameter = parameter.ToString();
            var strValue = value.ToString();
            // Checked when the bound value's text matches the parameter, ignoring case.
            return strValue.Equals(strParameter, StringComparison.InvariantCultureIgnoreCase);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }
            // Unchecking returns null instead of an enum value, as does missing input.
            if (!(bool)value)
            {
                return null;
            }

            ExportVideoType exportVideoType = ExportVideoType.MP4;
            // The parameter is tried as an ExportVideoType first, then as an ExportSize,
            // case-sensitively. A name defined in both enums, or any numeric string, resolves to
            // ExportVideoType, and text matching neither gives null.
            if (Enum.TryParse(parameter.ToString(), out exportVideoType))
            {
                return exportVideoType;
            }

            ExportSize exportSize = ExportSize.P720;
            if (Enum.TryParse(parameter.ToString(), out exportSize))
            {
                return exportSize;
            }

            return null;
        }
    }

    public class TimespanToString3ConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is milliseconds as a boxed double, and minutes count all whole minutes. So
            // 125340 ms gives "02:05.34" and 3725000 ms gives "62:05.00".
            var time = TimeSpan.FromMilliseconds((double)value);

            return ((int)time.TotalMinutes).ToString("00") + ":" + time.ToString("ss") + "." + time.ToString("ff");
        }
    }

    public class TimespanToStringConverterExtension : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int of milliseconds; 3725000 gives "62:05" because minutes
            // do not wrap at an hour.
            var time = TimeSpan.FromMilliseconds((int)value);

            return ((int)time.TotalMinutes).ToString("00") + ":" + time.ToString("ss");
        }
    }
}
