using System.Collections.ObjectModel;
using WelneVel.DrawingBoard.Common;

namespace WelneVel.DrawingBoard.Model.Drawing
{
    /// <summary>
    /// A fixed set of three erasers built when the collection is created. Each Id matches the
    /// number in its image file name: 0, 1 and 2.
    /// </summary>
    public class Erasers : ObservableCollection<Eraser>
    {
        public Erasers()
        {
            // The pack URIs load images compiled into the WelneVel assembly. Renaming the assembly
            // or moving the images breaks them.
            Add(new Eraser
            {
                Id = 0,
                ImagePath = "pack://application:,,,/WelneVel;Component/Images/Eraser/eraser0.png"
            });
            Add(new Eraser
            {
                Id = 1,
                ImagePath = "pack://application:,,,/WelneVel;Component/Images/Eraser/eraser1.png"
            });
            Add(new Eraser
            {
                Id = 2,
                ImagePath = "pack://application:,,,/WelneVel;Component/Images/Eraser/eraser2.png"
            });
        } 
    }
}
