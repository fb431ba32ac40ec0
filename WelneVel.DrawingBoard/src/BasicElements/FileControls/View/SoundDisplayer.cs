/*
 * Shows a sound file as a framed card with its file name over the play, pause and stop bar.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Plays a sound file: its name and the play, pause and stop buttons.
    /// </summary>
    public class SoundDisplayer : MediaDisplayer
    {
        public SoundDisplayer(Uri source) : base(source)
        {
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The name shown is taken from the URI's local path, so for a file URI it is the
            // file's own name with its extension.
            panel.Children.Add(new TextBlock { Text = Path.GetFileName(source.LocalPath), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) });
            panel.Children.Add(NewButtonBar());
            panel.Children.Add(Media);
            Content = new Border { BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Child = panel };
        }
    }
}
