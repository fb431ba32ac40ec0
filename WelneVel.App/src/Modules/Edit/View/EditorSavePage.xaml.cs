/*
 * Code-behind for a WPF page where the user sets export options: an export folder, a header image
 * chosen from six built-in resources or from user images copied into EditorModel.HeaderFolder, and
 * a watermark image copied into EditorModel.BaseFolder. The page binds to itself, and the commands
 * built in the EditorModel constructor all edit that shared EditorModel. HeaderListView shows the
 * built-ins, then EditorModel.HeaderList, then one trailing IsLast item. Header-adding and
 * header-editing flows end by opening a single HeaderWindow. The loading indicator is driven by
 * the "设置加载状态" global event: a message sets it and null clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Forms;
using WelneVel.App.Common;
using WelneVel.CommonUtils.Logger;
using Point = System.Windows.Point;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// EditorSavePage.xaml 的交互逻辑
    /// </summary>
    public partial class EditorSavePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Only loads the XAML; EditorModel, the commands and HeaderListView stay null unless the
        /// EditorModel overload is used.
        /// </summary>
        public EditorSavePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Commands must exist before DataContext is set at the end, so bindings find them on their
        /// first read.
        /// </summary>
        public EditorSavePage(EditorModel editorModel)
            : this()
        {
            EditorModel = editorModel;
            ChooseExportFolderCommand = new DelegateCommand(OnChooseExportFolderCommand);
            AddHeaderCommand = new DelegateCommand(OnAddHeaderCommand);
            DeleteHeaderCommand = new DelegateCommand<HeaderModel>(OnDeleteHeaderCommand);
            AddWatermarkCommand = new DelegateCommand(OnAddWatermarkCommand);
            DefaultWatermarkCommand = new DelegateCommand(OnDefaultWatermarkCommand);
            EditHeaderCommand = new DelegateCommand<HeaderModel>(OnEditHeaderCommand);
            
            // Built once here and used both as the source of the fallback image and as the head of
            // the header list.
            List<HeaderModel> defaultHeaders = _GetDefaultHeaders();
            // 同时写一份默认图片
            if (string.IsNullOrEmpty(EditorModel.HeaderGeneratedName) || EditorModel.HeaderGeneratedName.StartsWith("/WelneVel.App;Component"))
            {
                // A fresh GUID name means an existing header file is never overwritten;
                // FileMode.Create only truncates on a name collision.
                string fileName = "header_{0}.jpg".StringFormat(Guid.NewGuid().ToString());
                using (
                    FileStream fs = new FileStream(EditorModel.HeaderFolder.PathCombine(fileName), FileMode.Create)
                    )
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    BitmapImage bmp =
                        new BitmapImage(new Uri("pack://application:,,," + defaultHeaders.FirstOrDefault().OriginName));
                    // The PNG resource is re-encoded as a single JPEG frame to match the .jpg file
                    // name.
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    encoder.Save(fs);
                }
                // Only the bare file name is stored; readers combine it with HeaderFolder.
                EditorModel.HeaderGeneratedName = fileName;
            }


            // A single trailing entry with no file names, flagged IsLast so templates can tell it
            // apart from real headers.
            List<HeaderModel> appendList = new List<HeaderModel>
            {
                new HeaderModel()
                {
                    IsLast = true
                }
            };
            // Concat is deferred, so each HeaderListView.Refresh() re-enumerates
            // EditorModel.HeaderList and picks up added or removed headers. Order is built-ins at
            // indexes 0–5, custom headers, then the IsLast entry.
            HeaderListView = new CollectionViewSource
            {
                Source = defaultHeaders.Concat(EditorModel.HeaderList).Concat(appendList)
            }.View;
            // Bindings resolve against the page itself, so paths start at EditorModel,
            // HeaderListView or a command.
            this.DataContext = this;
        }

        #region 属性

        private EditorModel _editorModel;
        public EditorModel EditorModel
        {
            get { return _editorModel; }
            set
            {
                // Skips notification when the same instance is assigned again.
                if (Equals(_editorModel, value)) return;
                _editorModel = value;
                OnPropertyChanged("EditorModel");
            }
        }


        private ICollectionView _list;
        public ICollectionView HeaderListView
        {
            get { return _list; }
            set
            {
                if (Equals(_list, value)) return;
                _list = value;
                OnPropertyChanged("HeaderListView");
            }
        }

        #endregion

        #region 命令

        private ICommand _chooseexportforderCommand;
        public ICommand ChooseExportFolderCommand
        {
            get { return _chooseexportforderCommand; }
            set
            {
                if (Equals(_chooseexportforderCommand, value)) return;
                _chooseexportforderCommand = value;
                OnPropertyChanged("ChooseExportFolderCommand");
            }
        }

        private ICommand _addHeaderCommand;
        public ICommand AddHeaderCommand
        {
            get { return _addHeaderCommand; }
            set
            {
                if (Equals(_addHeaderCommand, value)) return;
                _addHeaderCommand = value;
                OnPropertyChanged("AddHeaderCommand");
            }
        }

        private ICommand _deleteHeaderCommand;
        public ICommand DeleteHeaderCommand
        {
            get { return _deleteHeaderCommand; }
            set
            {
                if (Equals(_deleteHeaderCommand, value)) return;
                _deleteHeaderCommand = value;
                OnPropertyChanged("DeleteHeaderCommand");
            }
        }

        private ICommand _addWatermarkCommand;
        public ICommand AddWatermarkCommand
        {
            get { return _addWatermarkCommand; }
            set
            {
                if (Equals(_addWatermarkCommand, value)) return;
                _addWatermarkCommand = value;
                OnPropertyChanged("AddWatermarkCommand");
            }
        }

        private ICommand _defaultWatermarkCommand;
        public ICommand DefaultWatermarkCommand
        {
            get { return _defaultWatermarkCommand; }
            set
            {
                if (Equals(_defaultWatermarkCommand, value)) return;
                _defaultWatermarkCommand = value;
                OnPropertyChanged("DefaultWatermarkCommand");
            }
        }

        private ICommand _editHeaderCommand;
        public ICommand EditHeaderCommand
        {
            get { return _editHeaderCommand; }
            set
            {
                if (Equals(_editHeaderCommand, value)) return;
                _editHeaderCommand = value;
                OnPropertyChanged("EditHeaderCommand");
            }
        }


        #endregion


        /// <summary>
        /// Cancelling leaves ExportFolder unchanged; a folder that fails HasFolderAuth shows a
        /// warning and is also not stored.
        /// </summary>
        public void OnChooseExportFolderCommand()
        {
            FolderBrowserDialog op = new FolderBrowserDialog();
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String path = op.SelectedPath.Trim();
                if (!path.HasFolderAuth())
                {
                    MessageNotifier.Warning("没有写入权限，请重新选择目录");
                    return;
                }

                this.EditorModel.ExportFolder = path;
            }
        }

        /// <summary>
        /// Runs as async void from a command, so the copy and resize are wrapped in try/catch to
        /// keep failures from escaping.
        /// </summary>
        async public void OnAddHeaderCommand()
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Title = "打开文件";
            op.Filter = "图片文件|*.jpg;*.png";
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                GlobalEvent.FireEvent<string>("设置加载状态", "正在打开文件…");
                string guid = Guid.NewGuid().ToString();// 此处必须使用新生成的guid
                // For "photo.png" this gives "<guid>.png" plus a thumbnail "<guid>_s.jpg"; the
                // original extension is kept, but the thumbnail is always .jpg.
                string fileName = guid + Path.GetExtension(op.FileName);
                string dstFilePath = EditorModel.HeaderFolder.PathCombine(fileName);

                try
                {
                    // Copy and resize run on a pool thread so the UI stays responsive while the
                    // loading message shows.
                    await Task.Run(() =>
                    {
                        File.Copy(op.FileName, dstFilePath, true);
                        // Writes a 144×81 reduced copy next to the original in HeaderFolder.
                        ImageHelper.ReduceImage(dstFilePath, EditorModel.HeaderFolder.PathCombine("{0}_s.jpg".StringFormat(guid)), 144, 81);
                    });

                }
                catch (Exception e)
                {
                    // The loading state is cleared before returning, otherwise the indicator would
                    // stay up after an error.
                    GlobalEvent.FireEvent<string>("设置加载状态", null);
                    MessageNotifier.Error("文件打开失败");
                    Log.Warning("EditorWindow.AddHeaderCommand操作失败：" + e);
                    return;
                }

                HeaderModel hMode = new HeaderModel()
                {
                    IsDefault = false,
                    IsLast = false,
                    OriginName = fileName,
                    ThumbnailName = "{0}_s.jpg".StringFormat(guid)
                };
                // The model list is the only place custom headers live; the view sees the addition
                // only after Refresh.
                EditorModel.HeaderList.Add(hMode);

                HeaderListView.Refresh();

                // Index is taken from the combined view, e.g. with six built-ins and no earlier
                // custom headers the new item lands at index 6.
                EditorModel.HeaderSelectedIndex = ((CollectionView)HeaderListView).IndexOf(hMode);
                GlobalEvent.FireEvent<string>("设置加载状态", null);

                // Opens the header editor for the new image immediately.
                OnEditHeaderCommand(hMode);
            }
        }

        public void OnDeleteHeaderCommand(HeaderModel headerModel)
        {
            EditorModel.DeleteHeaderAsync(headerModel);
            // Refresh makes the view re-read the concatenated sources.
            HeaderListView.Refresh();
        }

        async public void OnAddWatermarkCommand()
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Title = "打开文件";
            op.Filter = "图片文件|*.jpg;*.png";
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                GlobalEvent.FireEvent<string>("设置加载状态", "正在打开文件…");

                // A fixed name means a new watermark with the same extension overwrites the
                // previous file; File.Copy is told to overwrite.
                string fileName = "Watermark" + Path.GetExtension(op.FileName);
                string dstFilePath = EditorModel.BaseFolder.PathCombine(fileName);

                try
                {
                    await Task.Run(() =>
                    {
                        File.Copy(op.FileName, dstFilePath, true);
                    });

                }
                catch (Exception e)
                {
                    GlobalEvent.FireEvent<string>("设置加载状态", null);
                    MessageNotifier.Error("文件打开失败");
                    Log.Warning("EditorWindow.AddWatermarkCommand操作失败：" + e);
                    return;
                }

                // Stored relative to BaseFolder, the same combination OnDefaultWatermarkCommand
                // uses to delete it.
                EditorModel.WatermarkPath = fileName;

                GlobalEvent.FireEvent<string>("设置加载状态", null);
            }
        }

        public void OnDefaultWatermarkCommand()
        {
            // Deletes the copied watermark file before the path is cleared, since afterwards its
            // name would be unknown.
            this.EditorModel.BaseFolder.PathCombine(EditorModel.WatermarkPath).DeleteFileIfExist();
            EditorModel.WatermarkPath = null;
        }

        /// <summary>
        /// Built-ins are recognised by OriginName: "/…/Header/2-720.png" matches index 1 and is
        /// tracked as "编辑片头2"; custom headers have GUID names, never match, and are tracked as
        /// custom.
        /// </summary>
        async public void OnEditHeaderCommand(HeaderModel headerModel)
        {
            var defaultHeaders = _GetDefaultHeaders();
            int headerCount = defaultHeaders.Count;
            int indexOfSameHeader = -1;
            for (int i = 0; i < headerCount; i++)
            {
                if (string.Equals(headerModel.OriginName, defaultHeaders[i].OriginName))
                {
                    indexOfSameHeader = i;
                    break;
                }
            }
            BehaviorManager.Track("编辑-" + (indexOfSameHeader >= 0 ? string.Format("编辑片头{0}", indexOfSameHeader + 1) : "编辑片头-自定义"));

            // For a built-in this stores its resource thumbnail path, which starts with the prefix
            // the constructor replaces with a real file.
            EditorModel.HeaderGeneratedName = headerModel.ThumbnailName;
            await Task.Delay(10);
            //HeaderWindow频繁的打开关闭会引起程序崩溃（估计是内存引起的），故采取单例的方式打开
            if (Singleton<HeaderWindow>.HasInstance) return;
            // Owner is the window hosting this page, so the dialog stays on top of it.
            Singleton<HeaderWindow>.Instance.Owner = Window.GetWindow(this);
            // 初始化上次设置的图片
            Singleton<HeaderWindow>.Instance.SetImagePath(headerModel.OriginPath);
            // Opened modally, so this async method does not continue until the window closes.
            Singleton<HeaderWindow>.ShowDialog();
        }

        /// <summary>
        /// Returns fresh instances on each call, numbered 1 to 6.
        /// </summary>
        private List<HeaderModel> _GetDefaultHeaders()
        {
            List<HeaderModel> headers = new List<HeaderModel>();
            // These six paths start with "/WelneVel.App;Component", which is the prefix the
            // constructor tests for. OriginName is also what OnEditHeaderCommand matches to find a
            // built-in.
            for (int i = 1; i <= 6; i++)
            {
                headers.Add(new HeaderModel
                {
                    IsDefault = true,
                    IsLast = false,
                    OriginName = string.Format("/WelneVel.App;Component/Images/Edit/Header/{0}-720.png", i),
                    ThumbnailName = string.Format("/WelneVel.App;Component/Images/Edit/Header/{0}-缩小.png", i),
                });
            }
            return headers;
        }

        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks outside text boxes and combo boxes move focus to the tab control, so an
            // edited text box loses focus when the user clicks elsewhere.
            if (!(e.Source is System.Windows.Controls.TextBox) && !(e.Source is System.Windows.Controls.ComboBox))
            {
                this.tab.Focus();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
