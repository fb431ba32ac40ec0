/*
 * Holds the display state of one file on the board as bindable properties: index, product label,
 * source path and name, selection, popup, bottom toolbar, scaling mode and progress. Each setter
 * first checks whether the value really changed. Only then does it store the value and raise
 * notifications twice, once through the lambda-based OnPropertyChanged and once through Notify
 * with the property name. Setting Index also drives IsShowBottom, and setting ProgressPercentage
 * also announces IsDownloading, so views bound to those dependent properties refresh together with
 * their source.
 */
using System;
using System.Net.NetworkInformation;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Common;
using System.Windows;
using WelneVel.DrawingBoard.Model.Insert;

namespace WelneVel.DrawingBoard.Model.FileControls
{
    public partial class FileModel : ObservableObject, IFileModel
    {
        /// <summary>
        /// 文件放置。
        /// </summary>
        private ArrangementModel _arrangeVM;
        public ArrangementModel ArrangeVM
        {
            get { return _arrangeVM; }
            set
            {
                // Static Equals handles null on either side, so assigning null when the field is
                // already null raises nothing; otherwise ArrangementModel's own equality decides.
                if (Equals(_arrangeVM, value)) return;
                _arrangeVM = value;
                OnPropertyChanged(() => ArrangeVM);
                Notify("ArrangeVM");
            }
        }

        /// <summary>
        /// Starts as an empty string, which matches the false default of IsShowBottom, so a new
        /// model shows no bottom toolbar.
        /// </summary>
        private string _index = "";
        /// <summary>
        /// 文件序号。IndexCtrl
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                // Going from "" to null still counts as a change; IsShowBottom then stays false,
                // and its setter raises nothing.
                if (_index != value)
                {
                    _index = value;
                    this.OnPropertyChanged(() => this.Index);
                    // Null and empty both hide the toolbar. For example, Index "3" shows it and
                    // setting it back to "" hides it again. Index is announced before IsShowBottom
                    // changes, so listeners see the Index change first.
                    if (string.IsNullOrEmpty(_index))
                    {
                        //隐藏底部工具栏
                        IsShowBottom = false;
                    }
                    else
                    {
                        IsShowBottom = true;
                    }
                    Notify("Index");
                }
            }
        }

        private string _productName = "";
        /// <summary>
        /// 文件产品信息，角标。
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set {
                if (_productName != value)
                {

                    _productName = value;
                    this.OnPropertyChanged(() => this.ProductName);
                    Notify("ProductName");
                }
            }
        }

        /// <summary>
        /// 文件源地址。
        /// </summary>
        private string _sourcePath;
        public string SourcePath
        {
            get { return _sourcePath; }
            set
            {
                // Ordinal comparison means a change only in letter case, such as "a.png" to
                // "A.png", counts as new and raises notifications.
                if (string.Equals(_sourcePath, value, StringComparison.Ordinal)) return;
                _sourcePath = value;
                OnPropertyChanged(() => SourcePath);
                Notify("SourcePath");
            }
        }

        /// <summary>
        /// 展示动画。
        /// </summary>
        private bool _isPopupShow;
        public bool IsPopupShow
        {
            get { return _isPopupShow; }
            set
            {
                if (_isPopupShow == value) return;
                _isPopupShow = value;
                OnPropertyChanged(() => IsPopupShow);
                Notify("IsPopupShow");
            }
        }

        /// <summary>
        /// 文件名称。
        /// </summary>
        private string _sourceName;
        public string SourceName
        {
            get { return _sourceName; }
            set
            {
                // Same ordinal rule as SourcePath: any difference in characters or case notifies,
                // and identical text does not.
                if (string.Equals(_sourceName, value, StringComparison.Ordinal)) return;
                _sourceName = value;
                OnPropertyChanged(() => SourceName);
                Notify("SourceName");
            }
        }

        /// <summary>
        /// 是否正在被选中。
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.OnPropertyChanged(() => this.IsSelected);
                    Notify(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// 是否显示底部工具栏=放大、缩小、进度条、Index。
        /// </summary>
        private bool _isShowBottom;
        public bool IsShowBottom
        {
            get { return _isShowBottom; }
            set
            {
                if (_isShowBottom != value)
                {
                    _isShowBottom = value;
                    this.OnPropertyChanged(() => this.IsShowBottom);
                    Notify(nameof(IsShowBottom));
                }
            }
        }

        /// <summary>
        /// 指示器缩放模式
        /// </summary>
        private bool _intelliScale = false;

        public bool IntelliScale
        {
            get { return _intelliScale; }
            set
            {
                if (_intelliScale != value)
                {
                    _intelliScale = value;
                    this.OnPropertyChanged(() => this.IntelliScale);
                    Notify(nameof(IntelliScale));
                }

            }
        }
        #region 进度条

        //进度
        private double _progressPercentage;

        public double ProgressPercentage
        {
            get { return _progressPercentage; }
            set
            {
                // Exact double comparison: reporting the same percentage again, such as 42.0
                // twice, raises nothing, while any tiny difference notifies.
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    // IsDownloading is announced before ProgressPercentage in both notification
                    // paths, so bindings on it re-read it whenever the percentage moves.
                    this.OnPropertyChanged(() => this.IsDownloading);
                    this.OnPropertyChanged(() => this.ProgressPercentage);
                    Notify(nameof(ProgressPercentage));
                    Notify(nameof(IsDownloading));
                }
            }
        }

        #endregion
    }
}
