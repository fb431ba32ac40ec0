using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Shows a picture: the SourcePath of its FileModel (the DataContext) in a thin frame.
    /// </summary>
    public class ImageDisplayer : FileDisplayer
    {
        public ImageDisplayer()
        {
            var image = new Image { Stretch = Stretch.Uniform };
            image.SetBinding(Image.SourceProperty, new Binding("SourcePath"));
            Content = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.LightGray, Child = image };
        }
    }
}
