using System;
using System.Windows;
using System.Windows.Controls;
using WelneVel.DrawingBoard.Interface;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// A viewer that plays its file with a MediaElement and play, pause and stop buttons; it stops
    /// on a page change and closes its media when its item is deleted.
    /// </summary>
    public abstract class MediaDisplayer : FileDisplayer, IPlayStop, IDeleteRelease
    {
        protected readonly MediaElement Media;

        protected MediaDisplayer(Uri source)
        {
            Media = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Manual, Source = source };
            Media.MediaEnded += (s, e) => Media.Stop();
            // A manual MediaElement opens its file on the first Play or Pause; pausing on load
            // shows the first frame without playing.
            Loaded += (s, e) => Media.Pause();
        }

        protected Button NewButton(string text, Action action)
        {
            var button = new Button { Content = text, MinWidth = 40, Margin = new Thickness(2) };
            button.Click += (s, e) => action();
            return button;
        }

        protected StackPanel NewButtonBar()
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            bar.Children.Add(NewButton("播放", Media.Play));
            bar.Children.Add(NewButton("暂停", Media.Pause));
            bar.Children.Add(NewButton("停止", Media.Stop));
            return bar;
        }

        public void StopAtPlayMode()
        {
            Media.Stop();
        }

        public void ReleaseObject()
        {
            Media.Stop();
            Media.Close();
            Media.Source = null;
        }
    }
}
