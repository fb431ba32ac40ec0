/*
 * Carries what is needed to place a resource on a board, and a nonzero NoteId marks it as note
 * paper.
 */
using System.Windows;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls.Resource
{
    public class AddResourceArgs
    {
        public string ResId { get; set; }
        public string Ext { get; set; }
        public string ResourcePath { get; set; }
        public CourseBoard DropBoard { get; set; }
        public Point DropPoint { get; set; } 
        public string Title { get; set; }
        public bool IsNotePaper { get { return NoteId != 0; } }
        public int NoteId { get; set; }
    }
}
