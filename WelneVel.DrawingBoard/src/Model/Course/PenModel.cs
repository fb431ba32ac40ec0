using System.Windows.Media;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model.Course
{
    /// <summary>
    /// The pen the board writes with: colour, thickness and kind (0 pen, 1 highlighter, 2 signing
    /// pen, 3 brush, 4 laser, 5 texture, as the ink canvas reads PenType).
    /// </summary>
    public class PenModel : ObservableObject
    {
        private Color _penColor = Colors.White;
        public Color PenColor
        {
            get { return _penColor; }
            set
            {
                if (_penColor == value) return;
                _penColor = value;
                Notify("PenColor");
            }
        }

        private double _penThickness = 2;
        public double PenThickness
        {
            get { return _penThickness; }
            set
            {
                if (_penThickness == value) return;
                _penThickness = value;
                Notify("PenThickness");
            }
        }

        private int _penType;
        public int PenType
        {
            get { return _penType; }
            set
            {
                if (_penType == value) return;
                _penType = value;
                Notify("PenType");
            }
        }
    }
}
