/*
 * Holds one frame size and formats it for display.
 */
namespace WelneVel.App.Modules.Camera.Model
{
    public class CameraSize
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public string DisplayStr
        {
            get
            {
                // For example, Width 640 and Height 480 give 640*480.
                return $"{Width}*{Height}";
            }
        }
    }
}
