/*
 * Provides the symbols and labels offered for list bullets as static strings, one class for plain
 * text symbols and one for rich text lists, the latter adding a title and numbered-list patterns.
 */
namespace WelneVel.DrawingBoard.Model
{
    public class TextSymbleModel
    {
        /// <summary>
        /// Being static readonly rather than const, these values are read at run time, so other
        /// assemblies see edits without recompiling.
        /// </summary>
        public static readonly string None = "无";
        public static readonly string SolidCircle = "●";
        public static readonly string Edge = "◆";
        public static readonly string SolidSquares = "▪";
        public static readonly string HollowTriangle = "▹";
        public static readonly string HollowSquares = "□";
    }
    public class RTBTextSymbleModel
    {
        public static readonly string Title = "项目符号";
        public static readonly string None = "无";
        public static readonly string Box = "■";
        public static readonly string Square = "□";
        public static readonly string Disc = "●";
        public static readonly string Circle = "○";
        public static readonly string Decimal = "1,2,3...";
        public static readonly string LowerRoman= "i,ii,iii...";
        public static readonly string UpperRoman= "I,II,III...";
        public static readonly string LowerLatin= "a,b,c...";
        public static readonly string UpperLatin = "A,B,C...";
    }
}
