/*
 * Models one node of a chapter tree: it is read from JSON, bound to a UI through change
 * notifications, and loads its own children lazily. The JSON-mapped properties hold the node's
 * data plus its parent's id and title. Children, IsExpanded and IsLoaded are kept out of JSON and
 * drive the lazy load. Setting IsExpanded to true on an unloaded node fetches its child chapters
 * for the current user through HttpFunctions, fills Children and marks the node loaded, and each
 * child repeats this when it is expanded. Every setter raises PropertyChanged only when the value
 * actually changes.
 */
namespace WelneVel.App.Modules.User.Model
{
    using System;
    using System.ComponentModel;
    using WelneVel.App.Modules.User;
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;

    [Serializable]
    public class Chapter : INotifyPropertyChanged
    {
        private string chapterId;

        private string chapterTitle;

        private string chapterPid;

        private string chapterPtitle;

        private string textbookId;

        private int depth;

        /// <summary>
        /// The leaf flag arrives as a string rather than a bool, so any test against it compares
        /// text, and the lazy loading below does not read it.
        /// </summary>
        private string isLeaf;

        private int sortNum;

        private string status;

        private string createTime;

        [JsonProperty("chapterId")]
        public string ChapterId
        {
            get
            {
                return chapterId;
            }
            set
            {
                // Ordinal comparison with an early return means assigning an equal string, or null
                // over null, raises no PropertyChanged. The other string setters follow the same
                // pattern, and the int setters use == the same way.
                if (string.Equals(chapterId, value, StringComparison.Ordinal))
                     return;
                chapterId = value;
                OnPropertyChanged("ChapterId");
            }
        }

        [JsonProperty("chapterTitle")]
        public string ChapterTitle
        {
            get
            {
                return chapterTitle;
            }
            set
            {
                if (string.Equals(chapterTitle, value, StringComparison.Ordinal))
                    return;
                chapterTitle = value;
                OnPropertyChanged("ChapterTitle");
            }
        }

        [JsonProperty("chapterPid")]
        public string ChapterPid
        {
            get
            {
                return chapterPid;
            }
            set
            {
                if (string.Equals(chapterPid, value, StringComparison.Ordinal))
                    return;
                chapterPid = value;
                OnPropertyChanged("ChapterPid");
            }
        }

        [JsonProperty("chapterPtitle")]
        public string ChapterPtitle
        {
            get
            {
                return chapterPtitle;
            }
            set
            {
                if (string.Equals(chapterPtitle, value, StringComparison.Ordinal))
                    return;
                chapterPtitle = value;
                OnPropertyChanged("ChapterPtitle");
            }
        }

        [JsonProperty("textbookId")]
        public string TextbookId
        {
            get
            {
                return textbookId;
            }
            set
            {
                if (string.Equals(textbookId, value, StringComparison.Ordinal))
                    return;
                textbookId = value;
                OnPropertyChanged("TextbookId");
            }
        }

        [JsonProperty("depth")]
        public int Depth
        {
            get
            {
                return depth;
            }
            set
            {
                if (depth == value)
                    return;
                depth = value;
                OnPropertyChanged("Depth");
            }
        }

        [JsonProperty("isLeaf")]
        public string IsLeaf
        {
            get
            {
                return isLeaf;
            }
            set
            {
                if (string.Equals(isLeaf, value, StringComparison.Ordinal))
                    return;
                isLeaf = value;
                OnPropertyChanged("IsLeaf");
            }
        }

        [JsonProperty("sortNum")]
        public int SortNum
        {
            get
            {
                return sortNum;
            }
            set
            {
                if (sortNum == value)
                    return;
                sortNum = value;
                OnPropertyChanged("SortNum");
            }
        }

        [JsonProperty("status")]
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                if (string.Equals(status, value, StringComparison.Ordinal))
                    return;
                status = value;
                OnPropertyChanged("Status");
            }
        }

        [JsonProperty("createTime")]
        public string CreateTime
        {
            get
            {
                return createTime;
            }
            set
            {
                if (string.Equals(createTime, value, StringComparison.Ordinal))
                    return;
                createTime = value;
                OnPropertyChanged("CreateTime");
            }
        }

        /// <summary>
        /// Holds the loaded child nodes. It stays null until the first successful load, and a node
        /// created by JSON deserialization also starts with it null because the property is ignored
        /// there.
        /// </summary>
        private ObservableCollection<Chapter> children;

        [JsonIgnore]
        public ObservableCollection<Chapter> Children
        {
            get
            {
                return children;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: a
                // new collection holding the same items still replaces the old one and notifies.
                if (object.Equals(children, value))
                    return;
                children = value;
                OnPropertyChanged("Children");
            }
        }

        private bool isExpanded;

        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                // The loader runs before PropertyChanged is raised, but being async void it
                // returns at its first await. Listeners therefore see IsExpanded change while
                // Children still holds the old value, which is null on the first expansion.
                OnIsExpandedChanged();
                OnPropertyChanged("IsExpanded");
            }
        }

        private bool isLoaded;

        [JsonIgnore]
        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
            set
            {
                if (isLoaded == value)
                    return;
                isLoaded = value;
                OnPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// 展开状态发生改变时
        /// </summary>
        private async void OnIsExpandedChanged()
        {
            if (IsExpanded && !IsLoaded)
            {
                // Children are requested by this node's ChapterId for the current user. If the
                // node is collapsed and expanded again before this completes, IsLoaded is still
                // false and a second request starts.
                var m = await HttpFunctions.GetCMSFolderAsync(UserService.Instance.CurrentUser, ChapterId);
                // A null result leaves IsLoaded false and Children unchanged, so a later expansion
                // fetches again. Because IsExpanded stays true, that retry needs a collapse first.
                if (m == null)
                    return;
                Children = new ObservableCollection<Chapter>(m);
                IsLoaded = true;
                // Re-asserts expansion after the await. If the node was collapsed meanwhile, this
                // opens it again and raises IsExpanded, and the re-entered handler returns at once
                // since IsLoaded is now true. If it is still expanded, the setter's equality check
                // makes this a no-op.
                IsExpanded = true;
            }
        }

        /// <summary>
        /// NonSerialized on the backing field keeps the delegate list, and so every subscriber, out
        /// of binary serialization of the node.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a subscriber removed on another thread between the null
            // check and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
