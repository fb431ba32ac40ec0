/*
 * Category pairs an observable title with an observable list of picture paths. MaterialViewModel
 * builds one category per entry of a fixed title list, and each category starts with an
 * empty-string placeholder. It then appends every file found in the folder under the Material root
 * named after that title. The add command shows a file dialog while keeping the host's parent
 * popup open, then copies the chosen file into the current category's folder and appends the
 * copied path. Capture images go straight to the category at index 8.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Tools.Controls
{
    public class Category : ObservableObject
    {
        /// <summary>
        /// The setter raises Notify only when the value actually changes.
        /// </summary>
        private string _title = "";
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    Notify("Title");
                }
            }
        }

        /// <summary>
        /// Get-only, so bindings always see this one collection and pick up items added in place.
        /// </summary>
        private ObservableCollection<string> _pics = new ObservableCollection<string>();
        public ObservableCollection<string> Pics
        {
            get { return _pics; }
        }
    }

    public class MaterialViewModel
    {
        /// <summary>
        /// Each category's files live in a subfolder of this root named after the category title.
        /// </summary>
        private string MaterialDir = AppDomain.CurrentDomain.BaseDirectory + "Material\\";
        /// <summary>
        /// The order fixes category indexes: CurrentIndex and the literal 8 in AddCaptureMaterial
        /// both index into this list, so reordering it moves files to other categories.
        /// </summary>
        private string[] CategoryStr = new string[] { "常用图形", "化学", "物理", "地理", "生物", "数学", "英语", "语文", "高拍仪", "自定义" };

        private ObservableCollection<Category> _categorys = new ObservableCollection<Category>();
        public ObservableCollection<Category> Categorys
        {
            get { return _categorys; }
        }

        /// <summary>
        /// The setter raises no notification; the value only picks the target category for
        /// OnAddMaterial.
        /// </summary>
        private int _currentIndex = 0;
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                if (_currentIndex != value)
                {
                    _currentIndex = value;
                }
            }
        }

        private FrameworkElement _hostElement;

        public MaterialViewModel(FrameworkElement fe)
        {
            _hostElement = fe;

            for (int i = 0; i < CategoryStr.Length; i++)
            {
                Category category = new Category { Title = CategoryStr[i] };
                // The placeholder is added before any files, so it always stays the first entry in
                // the list.
                category.Pics.Add(string.Empty);
                Categorys.Add(category);
            }

            // Runs synchronously in the constructor, so the disk is read when the view model is
            // built.
            LoadLocalMaterial();
        }

        /// <summary>
        /// 加载本地素材
        /// </summary>
        private void LoadLocalMaterial()
        {
            foreach (var item in Categorys)
            {
              string path =  Path.Combine(MaterialDir, item.Title);
              if (Directory.Exists(path))
              {
                  // No extension filter is applied here, so every file in the folder becomes an
                  // entry.
                  string[] files = Directory.GetFiles(path);
                  if (files != null && files.Length > 0)
                  {
                      foreach (var file in files)
                      {
                          item.Pics.Add(file);
                      }
                  }
              }
            }
        }

        private void OnAddMaterial()
        {
            try
            {
                // The popup is kept open while the modal dialog has focus, and is set back to
                // closing on outside clicks after the dialog returns.
                if (_hostElement != null)
                {
                    (_hostElement.Parent as Popup).StaysOpen = true;
                }
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Title = "打开文件";
                dialog.Filter = "图片文件|*.jpg;*.png;*.gif;*.bmp";
                // If the dialog is cancelled, nothing is copied or added.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    AddMaterial(dialog.FileName, CurrentIndex);
                }

                if (_hostElement != null)
                {
                    (_hostElement.Parent as Popup).StaysOpen = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void AddMaterial(string filePath, int index)
        {
            string fileName = Path.GetFileName(filePath);
            // An index outside the category range is ignored without copying anything.
            if (index >= 0 && index < Categorys.Count)
            {
                string title = Categorys[index].Title;
                string parentPath = Path.Combine(MaterialDir, title);
                if (!Directory.Exists(parentPath))
                {
                    // The category folder is created on the first add to that category.
                    Directory.CreateDirectory(parentPath);
                }
                string destPath = Path.Combine(parentPath, fileName);
                // Adding a file whose name already exists overwrites the copy on disk and still
                // appends the destination path to Pics a second time.
                File.Copy(filePath, destPath, true); //拷贝文件
                Categorys[index].Pics.Add(destPath);
            }
        }

        public void AddCaptureMaterial(string filePath)
        {
            // 8 is the position of the ninth title in CategoryStr; copy errors here are not
            // caught.
            AddMaterial(filePath, 8);
        }

        public ICommand AddCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new DelegateCommand(() =>
                {
                    OnAddMaterial();
                });
            }
        }
    }
}
