/*
 * Picks the resize cursor for a selection handle so the arrows follow the item's rotation. The
 * binding supplies the rotation angle as the value and the handle's position as the converter
 * parameter. Convert reads the angle as a whole number and sorts it into one of four angle bands.
 * It then maps the band and the handle pair to one of the four sizing cursors. The mapping works
 * in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace WelneVel.DrawingBoard.Core.Converters
{
    public class ItemThumbCursorConverter : IValueConverter
    {
        /// <summary>
        /// Each handle pair changes its cursor as the angle crosses from band to band. For example,
        /// angle 45 with parameter "Top" falls in 31–74 and gives SizeNESW, while the same angle
        /// with "Left" gives SizeNWSE.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // This cursor is returned unchanged when the value is null, when it does not parse as
            // an int, or when the parameter names no known handle.
            Cursor cursorResult = Cursors.SizeNS;
            if (value != null)
            {
                int angle = 0;
                // The value goes through ToString, so a boxed 45.5 becomes "45.5", fails
                // int.TryParse and yields the default cursor instead of being rounded.
                if (int.TryParse(value.ToString(), out angle))
                {
                    // Handles on opposite sides share a case, since they resize along the same
                    // axis.
                    switch (parameter.ToString())
                    {
                        case "Left":
                        case "Right":
                            // Bands: 0–30, 150–210 and 330–359 keep the unrotated cursor; 75–105
                            // and 255–285 swap to the perpendicular one; 31–74 and 211–254 use one
                            // diagonal; 106–149 and 286–329 use the other. Opposite angles such as
                            // 40 and 220 land in the same band because a sizing cursor points both
                            // ways.
                            if ((angle >= 0 && angle <= 30) || (angle >= 330 && angle <= 359) || (angle >= 150 && angle <= 210))
                            {
                                cursorResult = Cursors.SizeWE;
                            }
                            else if ((angle >= 75 && angle <= 105) || (angle >= 255 && angle <= 285))
                            {
                                cursorResult = Cursors.SizeNS;
                            }
                            else if ((angle > 30 && angle < 75) || (angle > 210 && angle < 255))
                            {
                                cursorResult = Cursors.SizeNWSE;
                            }
                            else if ((angle > 105 && angle < 150) || (angle > 285 && angle < 330))
                            {
                                cursorResult = Cursors.SizeNESW;
                            }
                            else
                            {
                                // Reached only for angles outside 0–359, such as -30 or 360, which
                                // get the unrotated cursor rather than being wrapped into range.
                                cursorResult = Cursors.SizeWE;
                            }
                            break;
                        case "Top":
                        case "Bottom":
                            // Same bands as Left/Right, with vertical and horizontal swapped and
                            // the two diagonals exchanged.
                            if ((angle >= 0 && angle <= 30) || (angle >= 330 && angle <= 359) || (angle >= 150 && angle <= 210))
                            {
                                cursorResult = Cursors.SizeNS;
                            }
                            else if ((angle >= 75 && angle <= 105) || (angle >= 255 && angle <= 285))
                            {
                                cursorResult = Cursors.SizeWE;
                            }
                            else if ((angle > 30 && angle < 75) || (angle > 210 && angle < 255))
                            {
                                cursorResult = Cursors.SizeNESW;
                            }
                            else if ((angle > 105 && angle < 150) || (angle > 285 && angle < 330))
                            {
                                cursorResult = Cursors.SizeNWSE;
                            }
                            else
                            {
                                cursorResult = Cursors.SizeNS;
                            }
                            break;
                        case "LeftTop":
                        case "RightBottom":
                            // Corner handles start from the NW–SE diagonal and switch to NE–SW at
                            // a quarter turn. In the in-between bands they become straight
                            // vertical (31–74) or horizontal (106–149).
                            if ((angle >= 0 && angle <= 30) || (angle >= 330 && angle <= 359) || (angle >= 150 && angle <= 210))
                            {
                                cursorResult = Cursors.SizeNWSE;
                            }
                            else if ((angle >= 75 && angle <= 105) || (angle >= 255 && angle <= 285))
                            {
                                cursorResult = Cursors.SizeNESW;
                            }
                            else if ((angle > 30 && angle < 75) || (angle > 210 && angle < 255))
                            {
                                cursorResult = Cursors.SizeNS;
                            }
                            else if ((angle > 105 && angle < 150) || (angle > 285 && angle < 330))
                            {
                                cursorResult = Cursors.SizeWE;
                            }
                            else
                            {
                                cursorResult = Cursors.SizeNWSE;
                            }
                            break;
                        case "RightTop":
                        case "LeftBottom":
                            // Mirror of the LeftTop/RightBottom case, starting from the NE–SW
                            // diagonal and becoming horizontal at 31–74 and vertical at 106–149.
                            if ((angle >= 0 && angle <= 30) || (angle >= 330 && angle <= 359) || (angle >= 150 && angle <= 210))
                            {
                                cursorResult = Cursors.SizeNESW;
                            }
                            else if ((angle >= 75 && angle <= 105) || (angle >= 255 && angle <= 285))
                            {
                                cursorResult = Cursors.SizeNWSE;
                            }
                            else if ((angle > 30 && angle < 75) || (angle > 210 && angle < 255))
                            {
                                cursorResult = Cursors.SizeWE;
                            }
                            else if ((angle > 105 && angle < 150) || (angle > 285 && angle < 330))
                            {
                                cursorResult = Cursors.SizeNS;
                            }
                            else
                            {
                                cursorResult = Cursors.SizeNESW;
                            }
                            break;
                        // An unrecognised handle name keeps the SizeNS default whatever the angle.
                        default:
                            break;
                    }
                }
            }
            return cursorResult;
        }

        /// <summary>
        /// Always throws, so the converter fits only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
