using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WelneVel.DrawingBoard.Core.Model;

namespace WelneVel.DrawingBoard.Core.Converters
{
    /// <summary>
    /// 仅以下controls提供“链接”功能
    /// 1、文本框
    /// 2、图片文件
    /// 3、内容板式
    /// 4、图形
    /// 5、图片板式
    /// 6、edux课件元素
    /// </summary>
    public class LinkToVisibilityConverter : IMultiValueConverter
    {

        /// <summary>
        /// value[0] must be a DesignerItemType or unset, and value[1] is the element's link text.
        /// Any other type in value[0] makes the cast throw.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.Length >= 2)
            {
                // Before the binding resolves, the slot holds UnsetValue, and the button stays
                // hidden instead of failing the cast.
                if (value[0] == DependencyProperty.UnsetValue)
                {
                    return Visibility.Collapsed;
                }
                DesignerItemType kind = (DesignerItemType)value[0];
                string str = value[1] == null ? "" : value[1].ToString();
                // Only these six kinds can carry a link. Every other kind hides both buttons.
                if (kind == DesignerItemType.TextEditor || kind == DesignerItemType.Image || kind == DesignerItemType.PlateContent || kind == DesignerItemType.Shape || kind == DesignerItemType.PlateImage || kind == DesignerItemType.Eduelement)
                {
                    // noLink is true when there is no link yet. With parameter "0", an empty link
                    // shows the add-link button. Any other parameter shows its button only once a
                    // link exists, so at most one of the pair is visible.
                    bool noLink = string.IsNullOrEmpty(str);
                    if (parameter.ToString() == "0")   //parameter = 0为链接按钮
                    {
                        return noLink ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        return noLink ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
