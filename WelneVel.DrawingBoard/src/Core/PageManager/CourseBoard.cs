using System;
using System.Linq;
using System.Windows.Ink;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Interface;

namespace WelneVel.DrawingBoard.Core.PageManager
{
    /// <summary>
    /// One page of the course: its item canvas, its ink strokes (kept here while another page is
    /// shown), its background, name, number and id.
    /// </summary>
    public class CourseBoard : ObservableObject, IDisposable
    {
        public CourseBoard()
        {
            DesingerCanvas = new DesignerCanvas();
        }

        public DesignerCanvas DesingerCanvas { get; private set; }

        public StrokeCollection Strokes { get; } = new StrokeCollection();

        /// <summary>
        /// Id a dropped resource names its page by.
        /// </summary>
        public string PageGuid { get; } = Guid.NewGuid().ToString();

        private string _pageName;
        public string PageName
        {
            get { return _pageName; }
            set
            {
                if (_pageName == value) return;
                _pageName = value;
                Notify("PageName");
            }
        }

        /// <summary>
        /// 1-based page number as text, shown on the thumbnail.
        /// </summary>
        private string _thumbnailsNumber;
        public string ThumbnailsNumber
        {
            get { return _thumbnailsNumber; }
            set
            {
                if (_thumbnailsNumber == value) return;
                _thumbnailsNumber = value;
                Notify("ThumbnailsNumber");
            }
        }

        private string _backgroundImagePath;
        public string BackgroundImagePath
        {
            get { return _backgroundImagePath; }
            set
            {
                if (_backgroundImagePath == value) return;
                _backgroundImagePath = value;
                Notify("BackgroundImagePath");
            }
        }

        /// <summary>
        /// True while this is the course's current page.
        /// </summary>
        private bool _hasMark;
        public bool HasMark
        {
            get { return _hasMark; }
            set
            {
                if (_hasMark == value) return;
                _hasMark = value;
                Notify("HasMark");
            }
        }

        /// <summary>
        /// Serial of the pen writing on this page. Every assignment notifies, so assigning the
        /// value to itself tells listeners again when the page becomes current.
        /// </summary>
        private string _penSerial;
        public string PenSerial
        {
            get { return _penSerial; }
            set
            {
                _penSerial = value;
                Notify("PenSerial");
            }
        }

        /// <summary>
        /// True when the page holds no item (its ink is checked separately by the callers).
        /// </summary>
        public bool IsEmpty()
        {
            return !DesingerCanvas.Children.OfType<DesignerItem>().Any();
        }

        /// <summary>
        /// Frees the media of the page's items and empties its canvas and ink.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in DesingerCanvas.Children.OfType<DesignerItem>().ToList())
            {
                (item.Content as IDeleteRelease)?.ReleaseObject();
                item.Content = null;
            }
            DesingerCanvas.Children.Clear();
            Strokes.Clear();
        }
    }
}
