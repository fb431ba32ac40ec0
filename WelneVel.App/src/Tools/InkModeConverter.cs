using System;
using System.Globalization;
using System.Windows.Data;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools
{
    /// <summary>
    /// The course's tool (Course.EditingModeType, set by the toolbar) as the ink canvas reads it:
    /// the pen writes ink, the eraser erases, every other tool leaves the canvas inert.
    /// </summary>
    public class InkModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value is EditingModeType mode ? mode : EditingModeType.Sys)
            {
                case EditingModeType.PenEditing:
                case EditingModeType.Ink:
                    return EditingModeType.Ink;
                case EditingModeType.EraserEditing:
                case EditingModeType.Eraser:
                case EditingModeType.Erase:
                    return EditingModeType.Erase;
                default:
                    return EditingModeType.Sys;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
