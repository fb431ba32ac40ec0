/*
 * Stores one courseware entry, including a thumbnail string and a modification date, as text
 * properties whose setters store the value and call Notify with the property's name only when it
 * differs ordinally from the stored one.
 */
namespace WelneVel.DrawingBoard.Model
{
    public class MyCoursewareModel : WelneVel.CommonUtils.ObservableObject
    {
        private string _grade;
        public string Grade
        {
            get { return _grade; }
            set
            {
                if (string.Equals(_grade, value, System.StringComparison.Ordinal)) return;

                _grade = value;

                Notify("Grade");
            }
        }

        private string _coursewareName;

        public string CoursewareName
        {
            get { return _coursewareName; }
            set
            {
                if (string.Equals(_coursewareName, value, System.StringComparison.Ordinal)) return;

                _coursewareName = value;

                Notify("CoursewareName");
            }
        }

        /// <summary>
        /// Thumb is kept as whatever string is assigned; nothing here loads or checks it.
        /// </summary>
        private string _thumb;

        public string Thumb
        {
            get { return _thumb; }
            set
            {
                if (string.Equals(_thumb, value, System.StringComparison.Ordinal)) return;

                _thumb = value;

                Notify("Thumb");
            }
        }

        private string _fileSize;
        public string FileSize
        {
            get { return _fileSize; }
            set
            {
                if (string.Equals(_fileSize, value, System.StringComparison.Ordinal)) return;

                _fileSize = value;

                Notify("FileSize");
            }
        }

        /// <summary>
        /// ModifyDate is plain text rather than a DateTime, so no date format is enforced.
        /// </summary>
        private string _modifyDate;

        public string ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                // Ordinal comparison is case-sensitive, so a value differing only in letter case
                // still counts as a change and notifies.
                if (string.Equals(_modifyDate, value, System.StringComparison.Ordinal)) return;

                _modifyDate = value;

                Notify("ModifyDate");
            }
        }
    }
}
