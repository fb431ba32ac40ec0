/*
 * Squeezes the caret of a TextBox or PasswordBox horizontally by the inverse of a given scale.
 * Each overload reaches the caret's drawn element through non-public members and sets a
 * ScaleTransform on it. Both return true only when the transform was set, and false for a zero
 * scale, a null step, or any exception, which is logged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelneVel.App.Controls
{
    public class TextBoxUtils
    {
        /// <summary>
        /// 控件的缩放，由于文本控件被放大后会有碍于占位，于是采用缩时
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static bool SetControlScale(TextBox rtb, Double scale)
        {
            // A zero scale would make the horizontal factor 1.0 / 0 infinite, so the method
            // returns false instead.
            if (scale == 0) { return false; }
            try
            {
                //TextBox.Selection.CaretElement._caretElement
                var selection = rtb.GetType().GetProperty("Selection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rtb, null);
                if (selection == null) { return false; }
                var caretElement = selection.GetType().GetProperty("CaretElement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(selection, null);
                if (caretElement == null) { return false; }
                var tempUIElement = caretElement.GetType().GetField("_caretElement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(caretElement) as UIElement;
                if (tempUIElement == null) { return false; }
                // Only the horizontal axis changes; a scale of 2 gives a caret drawn at half width
                // and full height.
                tempUIElement.RenderTransform = new ScaleTransform(1.0 / scale, 1.0);
            }
            catch (Exception ex)
            {

                // The error is logged and the method reports false instead of throwing to the
                // caller.
                WelneVel.CommonUtils.Logger.Log.Error(ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 控件的缩放，由于文本控件被放大后会有碍于占位，于是采用缩时
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static bool SetControlScale(PasswordBox rtb, Double scale)
        {
            if (scale == 0) { return false; }
            try
            {
                //TextBox.Selection.CaretElement._caretElement
                var selection = rtb.GetType().GetProperty("Selection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rtb, null);
                if (selection == null) { return false; }
                var caretElement = selection.GetType().GetProperty("CaretElement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(selection, null);
                if (caretElement == null) { return false; }
                var tempUIElement = caretElement.GetType().GetField("_caretElement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(caretElement) as UIElement;
                if (tempUIElement == null) { return false; }
                tempUIElement.RenderTransform = new ScaleTransform(1.0 / scale, 1.0);
            }
            catch (Exception ex)
            {

                WelneVel.CommonUtils.Logger.Log.Error(ex);
                return false;
            }
            return true;
        }
    }
}
