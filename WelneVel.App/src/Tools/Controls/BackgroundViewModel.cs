/*
 * Holds the fixed list of background thumbnails that BackgroundControl pages and groups. Each
 * ThumbModel carries a tag, a group name and a pack-relative path to its thumbnail image. The view
 * model fills an observable collection once in its constructor and exposes it through a
 * getter-only property.
 */
using System.Collections.ObjectModel;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// 背景图model
    /// </summary>
    public sealed class ThumbModel
    {
        public string FilePath { get; private set; }
        public string Tag { get; private set; }
        public string GroupName { get; private set; }

        /// <summary>
        /// The properties have private setters and are assigned only here, so each item keeps its
        /// values after construction.
        /// </summary>
        public ThumbModel(string tag, string groupName, string filePath)
        {
            Tag = tag;
            GroupName = groupName;
            FilePath = filePath;
        }
    }
    /// <summary>
    /// Background VIewModel
    /// </summary>
    public class BackgroundViewModel
    {
        #region BackgroundModel
        /// <summary>
        /// Gets the BackgroundModel property.
        /// </summary>
        public ObservableCollection<ThumbModel> BackgroundModel
        {
            // Returns the same collection instance each time, so callers can still add or remove
            // items; the constructor fills it this way.
            get { return _backgroundModel; }
        }

        #endregion

        #region 私有 字段
        /// <summary>
        /// Created inline, so BackgroundModel is never null.
        /// </summary>
        private ObservableCollection<ThumbModel> _backgroundModel = new ObservableCollection<ThumbModel>();
        #endregion

        #region 构造函数
        /// <summary>
        /// Adds 20 items in group order: groups "1", "2" and "3" hold six each and group "4" holds
        /// two. This matches BackgroundControl's count of 4 pages at six per page. Each tag equals
        /// its thumbnail's file name.
        /// </summary>
        public BackgroundViewModel()
        {
            // Tags containing 纯 are the names that OnBackgroundClick maps to the thumbnail folder
            // instead of the large-image folder.
            BackgroundModel.Add(new ThumbModel("纯色4", "1", @"/WelneVel.App;component/Images/Background/缩略图/纯色4.png"));
            BackgroundModel.Add(new ThumbModel("15", "1", @"/WelneVel.App;component/Images/Background/缩略图/15.png"));
            BackgroundModel.Add(new ThumbModel("16", "1", @"/WelneVel.App;component/Images/Background/缩略图/16.png"));
            BackgroundModel.Add(new ThumbModel("纯色1", "1", @"/WelneVel.App;component/Images/Background/缩略图/纯色1.png"));
            BackgroundModel.Add(new ThumbModel("纯色2", "1", @"/WelneVel.App;component/Images/Background/缩略图/纯色2.png"));
            BackgroundModel.Add(new ThumbModel("纯色3", "1", @"/WelneVel.App;component/Images/Background/缩略图/纯色3.png"));

            BackgroundModel.Add(new ThumbModel("1", "2", @"/WelneVel.App;component/Images/Background/缩略图/1.png"));
            BackgroundModel.Add(new ThumbModel("2", "2", @"/WelneVel.App;component/Images/Background/缩略图/2.png"));
            BackgroundModel.Add(new ThumbModel("3", "2", @"/WelneVel.App;component/Images/Background/缩略图/3.png"));
            BackgroundModel.Add(new ThumbModel("4", "2", @"/WelneVel.App;component/Images/Background/缩略图/4.png"));
            BackgroundModel.Add(new ThumbModel("5", "2", @"/WelneVel.App;component/Images/Background/缩略图/5.png"));
            BackgroundModel.Add(new ThumbModel("6", "2", @"/WelneVel.App;component/Images/Background/缩略图/6.png"));

            BackgroundModel.Add(new ThumbModel("7", "3", @"/WelneVel.App;component/Images/Background/缩略图/7.png"));
            BackgroundModel.Add(new ThumbModel("8", "3", @"/WelneVel.App;component/Images/Background/缩略图/8.png"));
            BackgroundModel.Add(new ThumbModel("9", "3", @"/WelneVel.App;component/Images/Background/缩略图/9.png"));
            BackgroundModel.Add(new ThumbModel("10", "3", @"/WelneVel.App;component/Images/Background/缩略图/10.png"));
            BackgroundModel.Add(new ThumbModel("11", "3", @"/WelneVel.App;component/Images/Background/缩略图/11.png"));
            BackgroundModel.Add(new ThumbModel("12", "3", @"/WelneVel.App;component/Images/Background/缩略图/12.png"));

            BackgroundModel.Add(new ThumbModel("13", "4", @"/WelneVel.App;component/Images/Background/缩略图/13.png"));
            BackgroundModel.Add(new ThumbModel("14", "4", @"/WelneVel.App;component/Images/Background/缩略图/14.png"));
        }
        #endregion


    }
}
