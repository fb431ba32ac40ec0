/*
 * Describes one command button: a rectangle in pen coordinates on a range of pages that yields
 * CommandType when pressed, matched by PenManager.GetIfIsCommand against a config's button list.
 */
namespace TELNERIO.Device.Pen
{
    public class ButtonAreaModel
    {
        public uint NoteId { get; set; }
        public ulong StartPageId { get; set; }
        public ulong EndPageId { get; set; }
        /// <summary>
        /// The hit test is exclusive on every edge: a point matches only when X &lt; point.X &lt; X
        /// + Width and Y &lt; point.Y &lt; Y + Height.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ECommandType CommandType { get; set; }

        public ButtonAreaModel(uint noteId, ulong startPageId, ulong endPageId, int x, int y, int width, int height, ECommandType commandType)
        {
            NoteId = noteId;
            StartPageId = startPageId;
            EndPageId = endPageId;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            CommandType = commandType;
        }
    }
}
