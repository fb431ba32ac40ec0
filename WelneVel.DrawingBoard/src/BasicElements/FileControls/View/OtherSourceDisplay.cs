using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// A file the board cannot show itself: a card with its name; a double click opens it with
    /// the system's program (done by the whiteboard).
    /// </summary>
    public class OtherSourceDisplay : FileDisplayer
    {
        protected readonly StackPanel Panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

        private readonly TextBlock _name = new TextBlock { TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(6) };

        public OtherSourceDisplay()
        {
            Panel.Children.Add(_name);
            Content = new Border { Background = Brushes.WhiteSmoke, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = Panel };
            Loaded += (s, e) => _name.Text = string.IsNullOrEmpty(FileName) ? Path.GetFileName(mPath) : FileName;
        }

        public string FileName { get; set; }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string mPath { get; set; }
    }
}
