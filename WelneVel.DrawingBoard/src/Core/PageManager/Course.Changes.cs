/*
 * Collects the names of course properties that have changed. The cn constants give each property
 * its name, and the ChangeReporter held in tc adds each reported name to a set. A name reported
 * many times is kept once, and the set records neither order nor count.
 */
using System.Collections.Generic;

namespace WelneVel.DrawingBoard.Core.PageManager
{
    public partial class Course
    {
        /// <summary>
        /// Change reporter of the course ("开启事务"): every setter reports the name of what it
        /// changed, including the properties that raise no Notify (CanSave, SlideType).
        /// </summary>
        private readonly ChangeReporter tc = new ChangeReporter();

        private sealed class ChangeReporter
        {
            /// <summary>
            /// Reporting the same name twice leaves one entry, so readers learn what changed but
            /// not how often or in what order.
            /// </summary>
            public readonly HashSet<string> Changed = new HashSet<string>();

            /// <summary>
            /// HashSet.Add returns false for a name already present; that result is dropped, so a
            /// repeated report changes nothing.
            /// </summary>
            public void ReportChanged(string name)
            {
                Changed.Add(name);
            }
        }

        /// <summary>
        /// The names the setters report.
        /// </summary>
        private static class cn
        {
            /// <summary>
            /// Each value spells its own identifier, so a set entry reads as the property's name;
            /// changing a value changes the name that appears in the set.
            /// </summary>
            public const string CanSave = "CanSave";
            public const string CurrentBoard = "CurrentBoard";
            public const string ImgPath = "ImgPath";
            public const string PModel = "PModel";
            public const string IsHitTest = "IsHitTest";
            public const string IsClear = "IsClear";
            public const string IsDrawing = "IsDrawing";
            public const string ArrowType = "ArrowType";
            public const string EraserType = "EraserType";
            public const string EditingModeType = "EditingModeType";
            public const string BackgroundImagePath = "BackgroundImagePath";
            public const string BoardList = "BoardList";
            public const string SlideType = "SlideType";
            public const string BoardIndex = "BoardIndex";
            public const string ThemeIndex = "ThemeIndex";
            public const string Scale = "Scale";
            public const string CourseName = "CourseName";
            public const string SavePath = "SavePath";
            public const string WorkingPath = "WorkingPath";
            public const string AutoSavePath = "AutoSavePath";
            public const string RootPath = "RootPath";
            public const string IsScale = "IsScale";
            public const string ScaleType = "ScaleType";
            public const string ScaleNum = "ScaleNum";
            public const string CourseID = "CourseID";
        }
    }
}
