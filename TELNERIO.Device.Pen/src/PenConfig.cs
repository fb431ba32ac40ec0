/*
 * Holds one board or notebook layout as public fields: its size, the valid writing area, the
 * accepted page range and the button areas that PenManager uses to filter points and detect
 * commands.
 */
using System.Collections.Generic;

namespace TELNERIO.Device.Pen
{
    public class PenConfig
    {
        public bool IsFullBook;

        public int BookWidth = 0;
        public int BookHeight = 0;

        public int FunctionX = 0;

        public int FunctionY = 0;

        public int FunctionWidth = 0;

        public int FunctionHeight = 0;

        public int ValidX = 0;

        public int ValidY = 0;

        public int ValidWidth = 0;

        public int ValidHeight = 0;
        public uint NoteId;
        /// <summary>
        /// PenManager accepts a point only when StartPageId &lt;= PageId &lt;= EndPageId; with both
        /// left at 0, only page 0 passes.
        /// </summary>
        public ulong StartPageId;
        public ulong EndPageId;
        /// <summary>
        /// 执行功能的区域列表
        /// </summary>
        public List<ButtonAreaModel> ButtonAreaList;

        /// <summary>
        /// 用于资源库笔盒的额外执行功能的区域列表
        /// </summary>
        public List<ButtonAreaModel> ExtraButtonAreaList;
    }

}
