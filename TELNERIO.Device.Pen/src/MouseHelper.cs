/*
 * Synthesizes left-button mouse input through the user32 functions imported here. MouseMove places
 * the cursor in absolute coordinates. MouseDown and MouseUp carry no position and act wherever the
 * cursor is, so a press at a chosen point must follow a MouseMove.
 */
using System.Windows;

namespace TELNERIO.Device.Pen
{
    public class MouseHelper
    {
        private const int MOUSEEVENTF_MOVE = 0x0001;             //移动鼠标
        private const int MOUSEEVENTF_LEFTDOWN = 0x0002;        //模拟鼠标左键按下
        private const int MOUSEEVENTF_LEFTUP = 0x0004;           //模拟鼠标左键抬起 
        private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;     //模拟鼠标右键按下 
        private const int MOUSEEVENTF_RIGHTUP = 0x0010;          //模拟鼠标右键抬起 
        private const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;   //模拟鼠标中键按下 
        private const int MOUSEEVENTF_MIDDLEUP = 0x0040;         //模拟鼠标中键抬起 
        private const int MOUSEEVENTF_ABSOLUTE = 0x8000;           //标示是否采用绝对坐标

        /// <summary>
        /// 移动鼠标
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern void SetCursorPos(int x, int y);
        /// <summary>
         /// 该函数合成一个鼠标事件 
         /// </summary>
         /// <param name="dwFlags">鼠标动作标识符</param>
         /// <param name="dx">指示鼠标的绝对位置或运动在水平方位的数量</param>
         /// <param name="dy">指示鼠标的绝对位置或运动在垂直方位的数量</param>
         /// <param name="cButtons">指针鼠标如果产生WHEEL_DELTA事件必须设置的点击次数</param>
         /// <param name="dwExtraInfo">指针数据的32位，应用程序自定义的数额与鼠标事件相关联</param>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        /// <summary>
        /// 鼠标按下
        /// </summary>
        public static void MouseDown()
        {
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
        }

        /// <summary>
        /// 移动到指定位置
        /// </summary>
        public static void MouseMove(double x, double y)
        {
            // Absolute mode expects a 0 to 65535 range across the primary screen, so x is scaled
            // by 65536 over PrimaryScreenWidth: x 960 on a width of 1920 gives 32768.
            mouse_event(MOUSEEVENTF_MOVE | MOUSEEVENTF_ABSOLUTE, (int)(x / SystemParameters.PrimaryScreenWidth * 65536), (int)(y / SystemParameters.PrimaryScreenHeight * 65536), 0, 0);
        }
        /// <summary>
        /// 鼠标抬起
        /// </summary>
        public static void MouseUp()
        {
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }
    }
}
