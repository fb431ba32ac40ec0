/*
 * Holds the state of one open courseware document in a shared Course: its ordered list of boards,
 * the current board and its 1-based index, drawing and editing settings, zoom values and the paths
 * it works with. Most setters return early on an unchanged value, pass their property key to
 * tc.ReportChanged, and many also call Notify with the property name. A board is selected through
 * BoardIndex or CurrentBoard, which moves the HasMark flag and raises before-change and
 * after-change events around Notify. CourseID supplies the default WorkingPath and AutoSavePath,
 * and Clear, ClearcurrentBoard and DeleteFile tear down boards, canvas items and files on disk.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Interface;
using WelneVel.DrawingBoard.Model.Course;
using WelneVel.DrawingBoard.Model.Drawing;

#endregion

namespace WelneVel.DrawingBoard.Core.PageManager
{
    public partial class Course : ObservableObject

    {
        #region 自定义全局静态实例

        #region Instance开启事务

        /// <summary>
        /// The shared instance is created eagerly. The setter can swap in another Course, and
        /// assigning the instance already held does nothing.
        /// </summary>
        private static Course _instance = new Course();

        public static Course Instance
        {
            get
            {
                // If Instance was set to null, the next read builds a fresh Course, so readers of
                // Instance never receive null.
                if (_instance == null)
                {
                    _instance = new Course();
                }
                return _instance;
            }
            set
            {
                if (_instance == value)
                {
                    return;
                }
                _instance = value;
            }
        }

        #region CanSave开启事务

        /// <summary>
        /// Starts as true. The setter reports through tc but does not call Notify.
        /// </summary>
        private bool _canSave = true;

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (_canSave == value)
                {
                    return;
                }
                _canSave = value;
                tc.ReportChanged(cn.CanSave);
            }
        }

        #endregion

        #endregion

        public Course()
        {
            // Going through the CourseID setter means the new id, which differs from Guid.Empty,
            // also reports WorkingPath and AutoSavePath, because both default paths are built from
            // it.
            CourseID = Guid.NewGuid();
            
        }
        #endregion

        #region CurrentBoard 和 BoardChanged


        /// <summary>
        /// Handlers receive (previous board, new board). The previous board is null the first time
        /// a board is selected.
        /// </summary>
        public event Action<CourseBoard, CourseBoard> CurrentBoardChanged; //回调

        protected void OnCurrentBoardChanged(CourseBoard lastBoard, CourseBoard currentBoard)
        {
            // A null check comes before invoking, so raising the event with no subscribers is a
            // no-op. OnCurrentBoardBeforeChanged follows the same pattern.
            if (CurrentBoardChanged != null)
            {
                CurrentBoardChanged(lastBoard, currentBoard);
            }
        }

        public event Action<CourseBoard, CourseBoard> CurrentBoardBeforeChanged; //回调

        protected void OnCurrentBoardBeforeChanged(CourseBoard lastBoard, CourseBoard currentBoard)
        {
            if (CurrentBoardBeforeChanged != null)
            {
                CurrentBoardBeforeChanged(lastBoard, currentBoard);
            }
        }

        #endregion 
        #region CurrentBoard定义变量

        #region CurrentBoard开启事务

        private CourseBoard currentBoard;

        public CourseBoard CurrentBoard
        {
            get
            {
                return currentBoard;
            }
            set
            {
                // Assigning null or the board already current changes nothing, so once a board is
                // selected this setter never returns CurrentBoard to null.
                if (value != currentBoard && value != null)
                {
                    if (currentBoard != null)
                    {
                        // Clearing the old board's HasMark before setting it on the new one keeps
                        // the flag on one board at a time.
                        currentBoard.HasMark = false;
                    }
                    // The previous board is captured before the field is overwritten so both
                    // events can pass it along.
                    CourseBoard lastBoard = currentBoard;
                    currentBoard = value;
                    tc.ReportChanged(cn.CurrentBoard);
                    currentBoard.HasMark = true;
                    // Fixed order: BeforeChanged subscribers run after the new board is stored and
                    // marked but before Notify. Changed subscribers run after Notify.
                    OnCurrentBoardBeforeChanged(lastBoard, currentBoard);
                    Notify("CurrentBoard");
                    OnCurrentBoardChanged(lastBoard, currentBoard);
                }
            }
        }

        #endregion

        #region ImgPath开启事务

        private string _imgPath = "";

        public string ImgPath
        {
            get { return _imgPath; }
            set
            {
                if (_imgPath != value)
                {
                    _imgPath = value;
                    tc.ReportChanged(cn.ImgPath);
                    Notify("ImgPath");
                }
            }
        }

        #endregion

        #region PModel开启事务

        private PenModel _pModel = new PenModel();

        public PenModel PModel
        {
            get { return _pModel; }
            set
            {
                if (_pModel != value)
                {
                    _pModel = value;
                    tc.ReportChanged(cn.PModel);
                    Notify("PModel");
                }
            }
        }

        #endregion

        #region IsHitTest开启事务

        private bool _isHitTest = false;

        public bool IsHitTest
        {
            get
            {
                return _isHitTest;
            }
            set
            {
                if (_isHitTest != value)
                {
                    _isHitTest = value;
                    tc.ReportChanged(cn.IsHitTest);
                    Notify("IsHitTest");
                }
            }
        }

        #endregion

        #region IsClear开启事务

        private bool _isClear = false;

        public bool IsClear
        {
            get
            {
                return _isClear;
            }
            set
            {
                if (_isClear != value)
                {
                    _isClear = value;
                    tc.ReportChanged(cn.IsClear);
                    Notify("IsClear");
                }
            }
        }

        #endregion

        #region IsDrawing开启事务

        private bool _isDrawing = false;

        public bool IsDrawing
        {
            get
            {
                return _isDrawing;
            }
            set
            {
                if (_isDrawing != value)
                {
                    _isDrawing = value;
                    tc.ReportChanged(cn.IsDrawing);
                    Notify("IsDrawing");
                }
            }
        }

        #endregion

        #region ArrowType开启事务

        /// <summary>
        /// Plain int with default 1. The setter does no range checking.
        /// </summary>
        private int _arrowtype = 1;

        public int ArrowType
        {
            get
            {
                return _arrowtype;
            }
            set
            {
                if (_arrowtype != value)
                {
                    _arrowtype = value;
                    tc.ReportChanged(cn.ArrowType);
                    Notify("ArrowType");
                }
            }
        }

        #endregion

        #region EraserType开启事务

        private EraseType _erasertype = EraseType.Smear;

        public EraseType EraserType
        {
            get
            {
                return _erasertype;
            }
            set
            {
                if (_erasertype != value)
                {
                    _erasertype = value;
                    tc.ReportChanged(cn.EraserType);
                    Notify("EraserType");
                }
            }
        }

        #endregion

        #region EditingModeType 开启事务

        private EditingModeType _editingmodetype = EditingModeType.Select;

        public EditingModeType EditingModeType
        {
            get
            {
                return _editingmodetype;
            }
            set
            {
                if (_editingmodetype != value)
                {
                    _editingmodetype = value;
                    tc.ReportChanged(cn.EditingModeType);
                    Notify("EditingModeType");
                }
            }
        }

        #endregion

        #region BackgroundImagePath开启事务

        //设置背景图片Path变量值
        private string backgroundImagePath;

        /// <summary>
        /// Unlike most setters, this one reports and notifies even when the value is unchanged.
        /// </summary>
        public string BackgroundImagePath
        {
            get
            {
                return backgroundImagePath;
            }
            set
            {
                backgroundImagePath = value;
                tc.ReportChanged(cn.BackgroundImagePath);
                if (backgroundImagePath != null)
                {
                    // A non-null path is copied onto the current board, so a board must already be
                    // selected before a non-null BackgroundImagePath is assigned. A null value is
                    // stored here only.
                    CurrentBoard.BackgroundImagePath = backgroundImagePath;
                }
                Notify("BackgroundImagePath");
            }
        }

        #endregion

        #region BoardList开启事务

        private ObservableCollection<CourseBoard> _boardList = new ObservableCollection<CourseBoard>();

        public ObservableCollection<CourseBoard> BoardList
        {
            get { return _boardList; }
            // The collection is replaced only when a different instance is given, but tc is told
            // of a change on every assignment. Notify is not called.
            set
            {
                if (_boardList != value)
                {
                    _boardList = value;
                }
                tc.ReportChanged(cn.BoardList);
            }
        }

        #endregion

        #region SlideType开启事务

        /// <summary>
        /// Starts as Local. The setter reports through tc but does not call Notify.
        /// </summary>
        private CourseSlideType _slideType = CourseSlideType.Local;

        public CourseSlideType SlideType
        {
            get { return _slideType; }
            set
            {
                if (_slideType == value)
                {
                    return;
                }
                _slideType = value;
                tc.ReportChanged(cn.SlideType);
            }
        }

        #endregion

        #region BoardIndex开启事务

        private int _boardIndex;

        public int BoardIndex
        {
            get
            {
                return _boardIndex;
            }
            set
            {
                // The index is 1-based and is accepted only in 1..BoardCount. With 3 boards, 2
                // selects _boardList[1]; 0, 4 or any negative value is ignored and leaves the
                // current board unchanged.
                if (value>0 && value <= BoardCount)
                {
                    _boardIndex = value;
                    tc.ReportChanged(cn.BoardIndex);
                        if (_boardList.Count >= _boardIndex)
                        {
                            CurrentBoard = _boardList[_boardIndex - 1];
                        }
                        // Writing the field directly resets the slide type to Local without going
                        // through SlideType, so no SlideType change is reported to tc.
                        _slideType = CourseSlideType.Local;
                    CurrentBoard.PenSerial = CurrentBoard.PenSerial;
                    Notify("BoardIndex");
                }

            }
        }

        #endregion

        #region BoardCount开启事务

        /// <summary>
        /// Computed from the list on each read, so it always matches _boardList.Count and has no
        /// setter.
        /// </summary>
        public int BoardCount
        {
            get
            {
                return _boardList.Count;
            }
        }

        #endregion

        #region ThemeIndex开启事务

        private int _themeIndex;

        public int ThemeIndex
        {
            get
            {
                return _themeIndex;
            }
            set
            {
                if (_themeIndex != value)
                {
                    _themeIndex = value;
                    tc.ReportChanged(cn.ThemeIndex);
                    Notify("ThemeIndex");
                }
            }
        }

        #endregion

        #region Scale开启事务

        private double _scale = 1;


        public double Scale
        {
            get { return _scale; }
            set
            {
                // Only positive scales are accepted. With the scale at 1, assigning 0 or -0.5
                // leaves it at 1 and reports nothing.
                if (_scale != value && value > 0)
                {
                    _scale = value;
                    tc.ReportChanged(cn.Scale);
                    Notify("Scale");
                }
            }
        }

        #endregion

        #region CourseName开启事务

        private string _courseName;

        public string CourseName
        {
            get
            {
                return _courseName;
            }
            set
            {
                // Ordinal comparison treats two nulls as equal, so setting null on an unset name
                // is a no-op.
                if (string.Equals(_courseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _courseName = value;
                tc.ReportChanged(cn.CourseName);
                Notify("CourseName");
            }
        }

        #endregion

        #region SavePath开启事务

        private string _savedPath;

        public string SavePath //课件的保存路径
        {
            get
            {
                return _savedPath;
            }
            set
            {
                if (_savedPath != value)
                {
                    _savedPath = value;
                    tc.ReportChanged(cn.SavePath);
                    Notify("SavePath");
                }
            }
        }

        #endregion

        #region WorkingPath开启事务

        private string _workingPath;

        /// <summary>
        /// Public delegate field with no invocation in this class. Callers assign and invoke it
        /// themselves.
        /// </summary>
        public System.Action NotifyCountFlow;

        public string WorkingPath //临时路径文件，打开的课件保存在临时文件夹
        {
            get
            {
                // An explicitly stored path wins. Otherwise the path is derived as
                // "<CourseID>\WorkingCopy" and follows any later CourseID change.
                if (_workingPath != null)
                {
                    return _workingPath;
                }
                return CourseID.ToString() + @"\WorkingCopy";
            }
            set
            {
                if (string.Equals(_workingPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guid id;
                // Only the text before the first backslash is tested as a Guid.
                var yy = value.Split('\\');
                if (Guid.TryParse(yy[0], out id))
                {
                    // A value such as "<guid>\WorkingCopy" adopts that guid as CourseID rather
                    // than storing the string. A value such as "D:\Temp\x" fails the Guid parse
                    // and is stored as given.
                    CourseID = id;
                }
                else
                {
                    _workingPath = value;
                    // AutoSavePath is reported alongside WorkingPath here. CourseID is changed
                    // separately in the branch above.
                    tc.ReportChanged(cn.AutoSavePath);
                    tc.ReportChanged(cn.WorkingPath);
                }
            }
        }

        #endregion

        #region RootPath开启事务

        /// <summary>
        /// Defaults to empty. DeleteFile uses it as the directory to delete.
        /// </summary>
        private string rootPath = "";

        public string RootPath
        {
            get
            {
                return rootPath;
            }
            set
            {
                if (rootPath != value)
                {
                    rootPath = value;
                    tc.ReportChanged(cn.RootPath);
                }
            }
        }
        #endregion

        #endregion
        #region IsScale开启事务

        private bool _isScale = false;

        public bool IsScale
        {
            get
            {
                return _isScale;
            }
            set
            {
                if (_isScale != value)
                {
                    _isScale = value;
                    tc.ReportChanged(cn.IsScale);
                    Notify("IsScale");
                }
            }
        }

        #endregion

        #region ScaleType开启事务

        private ScaleType _scaleType;

        public ScaleType ScaleType
        {
            get
            {
                return _scaleType;
            }
            set
            {
                if (_scaleType != value)
                {
                    _scaleType = value;
                    tc.ReportChanged(cn.ScaleType);
                    Notify("ScaleType");
                }
            }
        }

        #endregion

        #region ScaleNum开启事务

        /// <summary>
        /// Kept independently of Scale. Neither setter updates the other.
        /// </summary>
        private double _scaleNum = 100;

        public double ScaleNum
        {
            get
            {
                return _scaleNum;
            }
            set
            {
                if (_scaleNum != value)
                {
                    _scaleNum = value;
                    tc.ReportChanged(cn.ScaleNum);
                    Notify("ScaleNum");
                }
            }
        }

        #endregion

        #region ClearPage

        public void ClearcurrentBoard(bool _isClearCourseware = false)
        {
            // The children are copied to a list first, so removing items from the canvas does not
            // change the sequence being iterated.
            var list = currentBoard.DesingerCanvas.Children.OfType<DesignerItem>().ToList();
            foreach (DesignerItem item in list)
            {
                // ReleaseObject runs for every item whose content implements IDeleteRelease,
                // whether or not the items are then removed.
                if (item.Content is IDeleteRelease)
                {
                    (item.Content as IDeleteRelease).ReleaseObject();
                }

                // Only with _isClearCourseware true is the content detached and the item taken off
                // the canvas. With the default false, items stay in place after release.
                if (_isClearCourseware)
                {
                    //移除删除的DesignerItem的添加的内容
                    item.Content = null;
                    currentBoard.DesingerCanvas.Children.Remove(item);
                }
            }
            list.Clear();
        }

        #endregion

        #region Clear课件

        public void Clear()
        {
            // The field is written directly because the BoardIndex setter rejects 0.
            _boardIndex = 0;
            foreach (var item in BoardList)
            {
                // Each board is disposed before the list is emptied, while the boards are still
                // reachable through BoardList.
                item.Dispose();
            }
            if (BoardList.Count > 0)
            {
                BoardList.Clear();
            }
            CurrentBoard = null;
            IsDrawing = false;

            // Forces a full garbage collection, then another explicitly for generation 2.
            GC.Collect();
            GC.Collect(2);
        }

        #endregion

        #region DeleteFile

        public void DeleteFile()
        {
            try
            {
                // If RootPath names no existing directory, the method does nothing.
                string path = RootPath;
                if (Directory.Exists(path))
                {
                    foreach (var file in Directory.GetFiles(path))
                    {
                        try
                        {

                            // Each file is rechecked because it may vanish between the listing and
                            // the delete. A failure on one file is swallowed, and the loop
                            // continues with the next.
                            if (File.Exists(file))
                            {
                                //去掉文件只读属性
                                FileInfo fileInfo = new FileInfo(file);
                                // File.Delete fails on read-only files, so when the attribute text
                                // contains ReadOnly, the attributes are reset to Normal first.
                                if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                                    fileInfo.Attributes = FileAttributes.Normal;
                                File.Delete(file);
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // The recursive delete removes subdirectories and any files left over. Any
                        // exception here or around the loop is swallowed, so DeleteFile reports no
                        // failure to its caller.
                        Directory.Delete(path, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region CourseID开启事务

        /// <summary>
        /// Starts empty and is filled on first read, or by the constructor.
        /// </summary>
        Guid _courseID = Guid.Empty;

        public Guid CourseID
        {
            set
            {
                if (_courseID == value)
                {
                    return;
                }
                _courseID = value;
                // WorkingPath and AutoSavePath are reported along with CourseID because their
                // defaults are built from the id.
                tc.ReportChanged(cn.WorkingPath);
                tc.ReportChanged(cn.AutoSavePath);
                tc.ReportChanged(cn.CourseID);
            }
            get
            {
                // Lazily assigns a new id, so CourseID never reads as Guid.Empty. Setting it to
                // Guid.Empty makes the next read generate a fresh id.
                if (_courseID == Guid.Empty)
                {
                    CourseID = Guid.NewGuid();
                }
                return _courseID;
            }
        }

        #endregion   

        #region AutoSavePath开启事务

        private string _autoSavePath;

        public string AutoSavePath
        {
            get
            {
                // A stored path wins. Otherwise the default is "<CourseID>\AutoSave", which
                // follows CourseID.
                if (_autoSavePath != null)
                {
                    return _autoSavePath;
                }
                return CourseID.ToString() + @"\AutoSave";
            }
            set
            {
                if (string.Equals(_autoSavePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _autoSavePath = value;
                tc.ReportChanged(cn.AutoSavePath);
            }
        }

        #endregion
        #region ClearCouresResource

        public void ClearBoardListResource()
        {
            foreach (var board in BoardList)
            {
            }
        }

        #endregion
    }
}
