/*
 * Shows a web link as a white card with its title in bold over its address. The Url and Title
 * properties read and write the two text blocks directly, so there is no separate stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelneVel.DrawingBoard.Interface;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// A web link on the board: its title over its address; a double click opens it (done by the
    /// whiteboard).
    /// </summary>
    public class UrlDisplayer : UserControl, IElementControl
    {
        private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _url = new TextBlock { Foreground = Brushes.SteelBlue, TextWrapping = TextWrapping.Wrap };

        public UrlDisplayer()
        {
            var panel = new StackPanel { Margin = new Thickness(6) };
            panel.Children.Add(_title);
            panel.Children.Add(_url);
            Content = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
        }

        public string Url
        {
            // Url is the address text block's Text itself; setting it changes what is shown at
            // once.
            get { return _url.Text; }
            set { _url.Text = value; }
        }

        public string Title
        {
            // Title is likewise the bold text block's Text.
            get { return _title.Text; }
            set { _title.Text = value; }
        }
    }
}
