/*
 * Keeps the display fields of one courseware entry as text and reports each change through the
 * inherited Notify method. Every property follows the same pattern: the setter compares the
 * incoming string with the stored one ordinally, returns without notifying when they match, and
 * otherwise stores the value and passes the property's name to Notify.
 */
namespace WelneVel.DrawingBoard.Model
{
    public class MasterCoursewareModel : WelneVel.CommonUtils.ObservableObject
    {
        private string _grade;

        /// <summary>
        /// Two nulls compare equal here, so assigning null to an unset Grade does nothing, while
        /// null and an empty string count as different and notify.
        /// </summary>
        public string Grade
        {
            get { return _grade; }
            set
            {
                if (string.Equals(_grade, value, System.StringComparison.Ordinal)) return;

                _grade = value;

                // The name is a string literal, so renaming the property means editing this
                // literal too, or Notify receives a name that no longer matches any property.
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

        private string _author;

        public string Author
        {
            get { return _author; }
            set
            {
                if (string.Equals(_author, value, System.StringComparison.Ordinal)) return;

                _author = value;

                Notify("Author");
            }
        }

        /// <summary>
        /// Counts, size and date are kept as unparsed strings, so any text, including empty or
        /// non-numeric values, is accepted and shown as given.
        /// </summary>
        private string _downloadCount;

        public string DownloadCount
        {
            get { return _downloadCount; }
            set
            {
                if (string.Equals(_downloadCount, value, System.StringComparison.Ordinal)) return;

                _downloadCount = value;

                Notify("DownloadCount");
            }
        }

        private string _collectionCount;

        public string CollectionCount
        {
            get { return _collectionCount; }
            set
            {
                if (string.Equals(_collectionCount, value, System.StringComparison.Ordinal)) return;

                _collectionCount = value;

                Notify("CollectionCount");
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

        private string _updateDate;

        public string UpdateDate
        {
            get { return _updateDate; }
            set
            {
                if (string.Equals(_updateDate, value, System.StringComparison.Ordinal)) return;

                _updateDate = value;

                Notify("UpdateDate");
            }
        }
    }
}
