/*
 * A bindable course segment model that Newtonsoft.Json can read and write, with "name", "id" and
 * "attachments" as JSON keys. Each setter returns early when the new value equals the current one,
 * and otherwise raises a change notification through NotifyBase. DefaultThumbPath and ResCount are
 * computed from Attachments, so the Attachments setter also raises notifications for them.
 * SelectedResList is created on first read, while ValidResList is not.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelneVel.CommonUtils;

namespace WelneVel.App.Common.XueyouEdu
{
    [Serializable]
    public class XueyouCourseSegment : NotifyBase
    {
        private string _name;

        [JsonProperty("name")]
        public string Name {
            get {
                return _name;
            }
            set {
                // string.Equals compares text by value, so assigning the same name, or null over
                // null, raises no notification.
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string _id;
        [JsonProperty("id")]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (string.Equals(_id, value)) return;
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }


        private List<XueyouCourseRes> _attachments;

        [JsonProperty("attachments")]
        public List<XueyouCourseRes> Attachments
        {
            get
            {
                return _attachments;
            }
            set
            {
                // This Equals compares list references, so adding to or removing from the current
                // list raises nothing, and the derived properties refresh only when a different
                // list instance is assigned.
                if (Equals(_attachments, value)) return;
                _attachments = value;
                RaisePropertyChanged(nameof(DefaultThumbPath));
                RaisePropertyChanged(nameof(ResCount));
                RaisePropertyChanged(nameof(Attachments));
            }
        }

        private bool _isCheck;

        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }
            set
            {
                if (_isCheck == value) return;
                _isCheck = value;
                RaisePropertyChanged(nameof(IsCheck));
            }
        }

        private int _itemIndex;

        public int ItemIndex
        {
            get
            {
                return _itemIndex;
            }
            set
            {
                if (_itemIndex == value) return;
                _itemIndex = value;
                RaisePropertyChanged(nameof(ItemIndex));
            }
        }

        /// <summary>
        /// 默认展示图
        /// </summary>
        public string DefaultThumbPath
        {
            get
            {
                string res = null;
                if (Attachments != null)
                {
                    // Takes the first attachment in list order whose ThumPath is non-empty. For
                    // thumbnails "", "a.png" and "b.png" the result is "a.png"; the result is null
                    // when no attachment has one or Attachments is null.
                    XueyouCourseRes thumRes = Attachments.Find(attach => !string.IsNullOrEmpty(attach.ThumPath));
                    if (thumRes != null)
                    {
                        res = thumRes.ThumPath;
                    }

                }
                return res;
            }
        }
       
        /// <summary>
        /// 该章节下资源数量
        /// </summary>
        public int ResCount => Attachments?.Count ?? 0;

        private ObservableCollection<XueyouCourseRes> _selectedResList;     // 选中的资源集合

        public ObservableCollection<XueyouCourseRes> SelectedResList
        {
            get
            {
                // Because of lazy creation this getter never returns null; after null is assigned,
                // the next read creates a new empty collection without raising a notification.
                return _selectedResList ?? (_selectedResList = new ObservableCollection<XueyouCourseRes>());
            }

            set
            {
                if (Equals(_selectedResList, value)) return;
                _selectedResList = value;
                RaisePropertyChanged(nameof(SelectedResList));
                this.RaisePropertyChanged(r => r.SelectedResList);
            }
        }
        private ObservableCollection<IXueyouCourseRes> _validResList;     // 资源集合

        public ObservableCollection<IXueyouCourseRes> ValidResList
        {
            get
            {
                // Unlike SelectedResList, this collection is not created on demand, so it stays
                // null until it is assigned.
                return _validResList;
            }
            set
            {
                if (Equals(_validResList, value)) return;
                _validResList = value;
                RaisePropertyChanged(nameof(ValidResList));
            }
        }
    }
}
