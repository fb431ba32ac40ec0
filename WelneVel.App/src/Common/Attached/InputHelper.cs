/*
 * Attaches a boolean ScaleAdjust property to text and password boxes. Whenever its value changes,
 * handlers are subscribed so that typing, mouse release and focus each reapply a scale. The scale
 * comes from GlobalConstantCU.WKScale and is applied through TextBoxUtils.SetControlScale. A
 * stylus button press launches the on-screen touch keyboard on a background task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Common.Attached
{
    public static class InputHelper
    {
        public static readonly DependencyProperty ScaleAdjustProperty = DependencyProperty.RegisterAttached(
            "ScaleAdjust", typeof(bool), typeof(InputHelper), new PropertyMetadata(false, OnScaleAdjustChanged));

        public static bool GetScaleAdjust(this DependencyObject obj)
        {
            return (bool)obj.GetValue(ScaleAdjustProperty);
        }

        public static void SetScaleAdjust(this DependencyObject obj, bool value)
        {
            obj.SetValue(ScaleAdjustProperty, value);
        }

        /// <summary>
        /// Subscribes on every change of the value, whatever the new value is; elements that are
        /// neither a TextBox nor a PasswordBox are left untouched.
        /// </summary>
        private static void OnScaleAdjustChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox)
            {
                (d as TextBox).TextChanged += TextBox_TextChanged;
                (d as TextBox).PreviewMouseUp += TextBox_PreviewMouseUp;
                (d as TextBox).StylusButtonDown += TextBox_StylusButtonDown;
                (d as TextBox).GotFocus += TextBox_GotFocus;
            }

            if (d is PasswordBox)
            {
                (d as PasswordBox).PasswordChanged += PasswordBox_PasswordChanged;
                (d as PasswordBox).PreviewMouseUp += PasswordBox_PreviewMouseUp;
                (d as PasswordBox).StylusButtonDown += TextBox_StylusButtonDown;
                (d as PasswordBox).GotFocus += PasswordBox_GotFocus;
            }

        }
        private static async void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Because the handler is async void, the focus event returns at once, and scaling runs
            // 200 ms later on the captured UI context.
            await Task.Delay(200);
            TextBoxUtils.SetControlScale(sender as PasswordBox, GlobalConstantCU.WKScale);
        }

        private static async void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            await Task.Delay(200);
            TextBoxUtils.SetControlScale(sender as TextBox, GlobalConstantCU.WKScale);
        }

        private static void PasswordBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBoxUtils.SetControlScale(sender as PasswordBox, GlobalConstantCU.WKScale);
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            TextBoxUtils.SetControlScale(sender as PasswordBox, GlobalConstantCU.WKScale);
        }

        private static void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            // Starts the process off the UI thread so the stylus event does not wait on it; any
            // exception is logged rather than rethrown.
            Task.Run(() =>
            {
                try
                {
                    // Builds the keyboard path from the drive root of the system folder, for
                    // example taking the first three characters "C:\" from "C:\Windows\system32"
                    // and joining them with the Program Files path.
                    Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 3), @"Program Files\Common Files\Microsoft Shared\ink\tabtip.exe"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            });
        }

        private static void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBoxUtils.SetControlScale(sender as TextBox, GlobalConstantCU.WKScale);
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBoxUtils.SetControlScale(sender as TextBox, GlobalConstantCU.WKScale);
        }
    }
}
