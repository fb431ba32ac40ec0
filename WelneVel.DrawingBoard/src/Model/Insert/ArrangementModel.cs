using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model.Insert
{
    /// <summary>
    /// Placement of a board item: its top-left corner on the canvas and its rotation in degrees.
    /// The item binds its Canvas.Left/Top and rotation to these two ways.
    /// </summary>
    public class ArrangementModel : ObservableObject
    {
        private double _locationX;
        public double LocationX
        {
            get { return _locationX; }
            set
            {
                if (_locationX == value) return;
                _locationX = value;
                Notify("LocationX");
            }
        }

        private double _locationY;
        public double LocationY
        {
            get { return _locationY; }
            set
            {
                if (_locationY == value) return;
                _locationY = value;
                Notify("LocationY");
            }
        }

        private double _rotateAngle;
        public double RotateAngle
        {
            get { return _rotateAngle; }
            set
            {
                if (_rotateAngle == value) return;
                _rotateAngle = value;
                Notify("RotateAngle");
            }
        }
    }
}
