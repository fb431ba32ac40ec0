/*
 * Bindable description of one function entry: a title, an image path, two integer fields, a
 * checked state and three commands the entry can run. Every setter first compares the new value
 * with the stored one. It calls Notify with the property name only when the value actually
 * changed, so writing the same value again does nothing.
 */
using WelneVel.CommonUtils;
using System.Windows.Input;

namespace WelneVel.DrawingBoard.Core.Model
{
    public class FuncModel : ObservableObject
    {
        public FuncModel()
        {
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value)) return;
                _title = value;
                Notify("Title");
            }
        }

        private string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // string.Equals treats two nulls as equal, so clearing an already empty path
                // raises nothing.
                if (string.Equals(_imagePath, value)) return;
                _imagePath = value;
                Notify("ImagePath");
            }
        }

        private int _kind;
        /// <summary>
        /// No range is checked here; any int is stored, including zero and negatives.
        /// </summary>
        public int Kind
        {
            get { return _kind; }
            set
            {
                if (_kind == value) return;
                _kind = value;
                Notify("Kind");
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                Notify("IsChecked");
            }
        }

        /// <summary>
        /// All three command properties stay null until assigned, since the getters create nothing.
        /// </summary>
        private ICommand _funcCommand;
        public ICommand FuncCommand
        {
            get
            {
                return _funcCommand;
            }
            set
            {
                // Static Equals copes with null on either side, so assigning null to an unset
                // command returns early.
                if (Equals(_funcCommand, value)) return;
                _funcCommand = value;
                Notify("FuncCommand");
            }
        }

        private ICommand _sendPictureCommand;
        public ICommand SendPictureCommand
        {
            get
            {
                return _sendPictureCommand;
            }
            set
            {
                if (Equals(_sendPictureCommand, value)) return;
                _sendPictureCommand = value;
                Notify("SendPictureCommand");
            }
        }

        private ICommand _workObservateCommand;
        public ICommand WorkObservateCommand
        {
            get
            {
                return _workObservateCommand;
            }
            set
            {
                if (Equals(_workObservateCommand, value)) return;
                _workObservateCommand = value;
                Notify("WorkObservateCommand");
            }
        }

        private int tag;
        /// <summary>
        /// Like Kind, any int is accepted, and only a changed value reaches Notify.
        /// </summary>
        public int Tag
        {
            get { return tag; }
            set
            {
                if (tag == value) return;
                tag = value;
                Notify("Tag");
            }
        }

    }
}
