/*
 * Carries one pen sample from a driver through PenManager's queue: position in pen coordinates,
 * pressure, whether the pen lifted, and the pen, page and note it belongs to. The properties store
 * and return values without checks.
 */
namespace TELNERIO.Device.Pen
{
    /// <summary>
    /// 笔点位模型
    /// </summary>
    public class PenPointModel
    {
        private string _penId;
        /// <summary>
        /// PenManager compares this with a config's page range and with the last page seen, to
        /// raise PageSwitched.
        /// </summary>
        private ulong _pageId;
        private uint _noteId;
        /// <summary>
        /// TelmeVex sets pressure divided by its maximum, 0 while hovering and -1 on its end
        /// markers; PenManager presses the mouse and checks buttons only when it is above 0.
        /// </summary>
        private double _force;
        private int _x;
        private int _y;
        /// <summary>
        /// An end point closes the current batch in PenManager and releases the mouse in mouse
        /// mode.
        /// </summary>
        private bool _isEnd;

        /// <summary>
        /// 压力
        /// </summary>
        public double Force
        {
            get
            {
                return this._force;
            }
            set
            {
                this._force = value;
            }
        }

        /// <summary>
        /// X 坐标
        /// </summary>
        public int X
        {
            get
            {
                return this._x;
            }
            set
            {
                this._x = value;
            }
        }

        /// <summary>
        /// Y 坐标
        /// </summary>
        public int Y
        {
            get
            {
                return this._y;
            }
            set
            {
                this._y = value;
            }
        }

        /// <summary>
        /// 是否笔尖离开平面
        /// </summary>
        public bool IsEnd
        {
            get
            {
                return _isEnd;
            }
            set
            {
                _isEnd = value;
            }
        }

        /// <summary>
        /// 笔Id
        /// </summary>
        public string PenId
        {
            get
            {
                return this._penId;
            }
            set
            {
                this._penId = value;
            }
        }

        /// <summary>
        /// 页码
        /// </summary>
        public ulong PageId
        {
            get
            {
                return this._pageId;
            }
            set
            {
                this._pageId = value;
            }
        }

        /// <summary>
        /// 所属书本id
        /// </summary>
        public uint NoteId
        {
            get
            {
                return this._noteId;
            }
            set
            {
                this._noteId = value;
            }
        }
    }
}
