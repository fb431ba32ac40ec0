/*
 * Plays and pauses its sound with one button, tracking which one the next press does in a flag.
 */
using System;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Small sound player: one button that plays and pauses in turn.
    /// </summary>
    public class MiniSoundPlayer : MediaDisplayer
    {
        private bool _playing;

        public MiniSoundPlayer(Uri source) : base(source)
        {
            var panel = new System.Windows.Controls.Grid();
            panel.Children.Add(Media);
            panel.Children.Add(NewButton("♪", Toggle));
            Content = panel;
            // When the sound ends, the media is stopped by the base class and the flag is reset,
            // so the next press plays again.
            Media.MediaEnded += (s, e) => _playing = false;
        }

        private void Toggle()
        {
            if (_playing) Media.Pause(); else Media.Play();
            _playing = !_playing;
        }
    }
}
