/*
 * Holds the signed-in user's profile, credentials and platform settings as a JSON-mapped model
 * that raises change notifications, and loads the textbook, chapter and cloud disk data shown for
 * that user. Most profile values map straight to JSON keys. Values such as AAMUrl, the net disk
 * flags and the CMS domains are read live from LoginPlatform, and its setter raises their change
 * notifications. LoadTextBookAsync fills TextBookList and clears the selection; setting
 * SelectedTextbook then loads chapters in the background and drops results for a selection that
 * has since changed. SetNetDiskInfo reads or creates the user's cloud disk and sets capacity and
 * usage, which feed the rate and text properties.
 */
namespace WelneVel.App.Modules.User.Model
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using WelneVel.App.Common;
    using WelneVel.App.Modules.User.Model.Platform;
    using WelneVel.App.Modules.User.Model.User70;
    using WelneVel.CommonUtils.Crypto;
    using WelneVel.CommonUtils.Logger;

    #endregion

    public class UserModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty collection, so TeachingInfoList is non-null until JSON or code
        /// assigns null to it.
        /// </summary>
        private ObservableCollection<TeachingInfo> _teachingInfoList =
            new ObservableCollection<TeachingInfo>();

        private string _accessToken;

        /// <summary>
        /// Local-clock ticks of the most recent AccessToken assignment, written by the AccessToken
        /// setter on every set.
        /// </summary>
        private long _accessTokenTicks;

        private string _email;

        private string _idCardno;

        private string _loginName;

        private DateTime _loginTime;

        private LoginPlatform _loginPlatform;

        /// <summary>
        /// Backing delegate for PropertyChanged; the event accessors replace it without locks, and
        /// OnPropertyChanged reads it once per raise. NonSerialized keeps the subscriber list out
        /// of field-based serialization.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        private string _userName;

        private string _password;

        private bool _isRemember;
        private string _mobileNumber;
        private bool _hasPay;

        /// <summary>
        /// AAM 中用户的信息，也就是，用户数据在 AAM 中 所映射的实体。
        /// 可以通过该信息转换到教材端用户信息
        /// </summary>
        public User7 User7 { get; set; }

        /// <summary>
        /// 需要通过 登录平台和 aam openapi 标识来判断进行7.0 还是 8.0 的二选一
        /// </summary>
        [JsonIgnore]
        public bool IsUse70 => LoginPlatform?.IsUse70 ?? false;

        /// <summary>
        /// True only when the AAM security status, lowercased, equals "open"; a missing platform,
        /// params object or status gives false, because string.Equals with null is false.
        /// </summary>
        [JsonIgnore]
        public bool IsSecurity => string.Equals("open", LoginPlatform?.PlatformParams?.Aam.SecurityStatus?.ToLower());

        /// <summary>
        /// 是否使用 openApi ，aam 中关于修改密码请求的 openstate 为 1
        /// </summary>
        [JsonIgnore]
        public bool IsOpenApi => LoginPlatform?.PlatformParams?.Aam.IsOpenApi ?? false;

        /// <summary>
        /// Chooses which platform code UpdateAccessTokenAsync sends: AuthPlatformCode when true,
        /// LoginPlatformCode otherwise.
        /// </summary>
        [JsonIgnore]
        public bool IsYun => LoginPlatform?.IsYun ?? false;

        /// <summary>
        /// Picks the AAM base address from two switches, IsUse70 and IsOpenApi. Both OpenApi cases
        /// return Aam.OpenUrl. Without OpenApi, 6.0 takes the prefix of Aam.AamUrl and 7.0 takes
        /// Aam.UserDomain. For example, IsUse70 true with IsOpenApi false yields UserDomain.
        /// </summary>
        public string AAMUrl
        {
            get
            {
                // With no LoginPlatform, every flag above is false and the getter returns an empty
                // string rather than null.
                if (LoginPlatform != null)
                {
                    // 根据6/7.0 和 是否使用openApi修改AAMUrl
                    if (!IsUse70)
                    {
                        if (!IsOpenApi)
                        {
                            // 6.0 非OpenApi
                            return LoginPlatform.PlatformParams?.Aam.AamUrl?.GetPrefixUrl();
                        }
                        else
                        {
                            // 6.0 OpenApi
                            return LoginPlatform.PlatformParams.Aam.OpenUrl;
                        }
                    }
                    else
                    {
                        if (!IsOpenApi)
                        {
                            // 7.0 非OpenApi
                            return LoginPlatform.PlatformParams?.Aam?.UserDomain;
                        }
                        else
                        {
                            // 7.0 OpenApi
                            return LoginPlatform.PlatformParams.Aam.OpenUrl;
                        }
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// The id is read from the JSON key "personid". SetNetDiskInfo and net disk creation put it
        /// into their requests.
        /// </summary>
        [JsonProperty("personid")]
        public string UserId { get; set; }

        [Newtonsoft.Json.JsonProperty("loginName")]
        public string LoginName
        {
            get => _loginName;
            set
            {
                // Ordinal comparison, so an unchanged value raises no notification. The other
                // notifying string setters in this class use the same guard.
                if (string.Equals(_loginName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _loginName = value;
                OnPropertyChanged(nameof(LoginName));
            }
        }

        /// <summary>
        /// 用户名（显示名）
        /// </summary>
        [JsonProperty("account")]
        public string UserName
        {
            get => _userName;

            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// 密码原文
        /// </summary>
        [JsonProperty("password")]
        public string Password
        {
            get => _password;

            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                // Base64EncryptPassword is computed from Password, so bindings to it are told to
                // re-read it whenever the plain password changes.
                OnPropertyChanged(nameof(Base64EncryptPassword));
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// 加密密码
        /// </summary>
        [JsonProperty("Base64EncryptPassword")]
        public string Base64EncryptPassword
        {
            // Password as UTF-8, AES-encrypted with UserService.AesKey, then Base64. It is null
            // while Password is null or empty (ToUTF8Bytes gives null for an empty string).
            get => Password?.ToUTF8Bytes()?.ToAESEncryptBytes(UserService.AesKey).ToBase64String();
            set
            {
                // Compares against the encryption of the current Password, so assigning the same
                // ciphertext back changes nothing.
                if (string.Equals(Base64EncryptPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Reverses the getter's steps: Base64 decode, AES decrypt with UserService.AesKey,
                // UTF-8 decode. Assigning Password already raises both notifications, and the next
                // line raises Base64EncryptPassword a second time.
                Password = value.ToBase64Bytes().ToAESDecryptBytes(UserService.AesKey).ToUTF8String();

                OnPropertyChanged(nameof(Base64EncryptPassword));
            }
        }

        /// <summary>
        /// 记住密码
        /// </summary>
        [JsonProperty("isRemember")]
        public bool IsRemember
        {
            get => _isRemember;

            set
            {
                if (_isRemember == value)
                {
                    return;
                }

                _isRemember = value;
                OnPropertyChanged(nameof(IsRemember));
            }
        }

        /// <summary>
        /// 用户真实姓名
        /// </summary>
        [JsonProperty("name")]
        public string TrueName { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// 状态：0-正常、1-临时冻结、3-1-删除
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// 1-学生、2-老师、3-家长、9-其它，对应平台如下：0-校管理员、1-学生、2-老师、3-家长、4-系统管理员、5-资源开发者、6-学校管理员、7-区管理员
        /// </summary>
        [JsonProperty("usertype")]
        public string UserType { get; set; }

        /// <summary>
        /// 登录认证成功标识。如果有该节点就表示登陆成功，失败则没有。
        /// </summary>
        [JsonProperty("usessionid")]
        public string SessionId { get; set; }

        /// <summary>
        /// 出生年月
        /// </summary>
        [JsonProperty("birthday")]
        public string Birthday { get; set; }

        /// <summary>
        /// 区域编码
        /// </summary>
        [JsonProperty("areacode")]
        public string Areacode { get; set; }

        /// <summary>
        /// 区域名
        /// </summary>
        [JsonProperty("areaname")]
        public string Areaname { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        [JsonProperty("regiTime")]
        public string RegiTime { get; set; }

        /// <summary>
        /// 学科
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// 学段
        /// </summary>
        [JsonProperty("studySection")]
        public string StudySection { get; set; }

        [JsonProperty("professional")]
        public string Professional { get; set; }

        [JsonProperty("comefrom")]
        public string Comefrom { get; set; }

        /// <summary>
        /// 登录源标识
        /// </summary>
        [JsonProperty("dataExFrom")]
        public string DataExFrom { get; set; }

        [JsonProperty("fnascount")]
        public string Fnascount { get; set; }

        /// <summary>
        /// 是否是备课组长 0 非1 是
        /// </summary>
        [JsonProperty("isleader")]
        public string Isleader { get; set; }

        /// <summary>
        /// 是否名师 0 非1 是
        /// </summary>
        [JsonProperty("isfamousteacher")]
        public string Isfamousteacher { get; set; }

        /// <summary>
        /// 后台数据库保存时间（本地修改后，再登陆就没用了）
        /// </summary>
        [JsonProperty("lastlogintime")]
        public string Lastlogintime { get; set; }

        /// <summary>
        /// 本地登陆时间
        /// </summary>
        [JsonIgnore]
        public DateTime LocalLoginTime
        {
            get => _loginTime;
            set
            {
                if (Equals(_loginTime, value))
                {
                    return;
                }

                _loginTime = value;
                OnPropertyChanged("LocalLoginTime");
            }
        }

        /// <summary>
        /// 登陆次数
        /// </summary>
        [JsonProperty("logincount")]
        public string Logincount { get; set; }

        /// <summary>
        /// 学段id
        /// </summary>
        [JsonProperty("orgaid")]
        public string Orgaid { get; set; }

        /// <summary>
        /// 学段名称
        /// </summary>
        [JsonProperty("organame")]
        public string Organame { get; set; }

        /// <summary>
        /// 省名
        /// </summary>
        [JsonProperty("provicename")]
        public string Provicename { get; set; }

        /// <summary>
        /// 市名
        /// </summary>
        [JsonProperty("cityname")]
        public string Cityname { get; set; }

        /// <summary>
        /// 省代码
        /// </summary>
        [JsonProperty("provicecode")]
        public string Provicecode { get; set; }

        /// <summary>
        /// 市代码
        /// </summary>
        [JsonProperty("citycode")]
        public string Citycode { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        [JsonProperty("mobnum")]
        public string MobileNumber
        {
            get => _mobileNumber;

            set
            {
                if (string.Equals(_mobileNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _mobileNumber = value;
                OnPropertyChanged(nameof(MobileNumber));
            }
        }

        [JsonProperty("idCardno")]
        public string IdCardno
        {
            get => _idCardno;
            set
            {
                if (string.Equals(_idCardno, value, StringComparison.Ordinal))
                {
                    return;
                }

                _idCardno = value;
                OnPropertyChanged(nameof(IdCardno));
            }
        }

        [JsonProperty("email")]
        public string Email
        {
            get => _email;

            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                {
                    return;
                }

                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// 平台 代码，用于做数据隔离。
        /// 登录统一平台的时候，从登陆返回结果中得到
        /// </summary>
        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        [JsonProperty("loginToken")]
        public string LoginToken { get; set; }

        /// <summary>
        /// Null when LoginPlatform is null. Otherwise it expects PlatformParams and Space to be
        /// set, since neither is null-checked.
        /// </summary>
        [JsonIgnore]
        public string WorkSpaceUrl => LoginPlatform?.PlatformParams.Space.WorkspaceUrl;

        [JsonIgnore]
        public long SessionTicks { get; set; }

        /// <summary>
        /// 头像列表
        /// </summary>
        [JsonProperty("userlogolist")]
        public List<Userlogo> Userlogolist { get; set; }

        /// <summary>
        /// 授课信息列表
        /// </summary>
        [JsonProperty("teachesubjectlist")]
        public ObservableCollection<TeachingInfo> TeachingInfoList
        {
            get => _teachingInfoList;

            set
            {
                if (Equals(_teachingInfoList, value))
                {
                    return;
                }

                _teachingInfoList = value;
                OnPropertyChanged(nameof(TeachingInfoList));
            }
        }

        /// <summary>
        /// For 6.0 it takes the first entry's Logourl from Userlogolist, whatever that entry's
        /// type. For 7.0 it takes the Small image of User7's avatar. For example, with IsUse70 true
        /// and User7 null, urlStr is null and the default image path is used.
        /// </summary>
        [JsonIgnore]
        public string UserlogoUrl
        {
            get
            {
                // aam 6.0 和 aam 7.0  需要分开

                var urlStr = !IsUse70
                                 ? Userlogolist?.FirstOrDefault()?.Logourl
                                 : User7?.Avatar7?.Small;
                // Both null and empty strings fall back to the default image, so bindings always
                // get a usable path.
                if (string.IsNullOrEmpty(urlStr))
                {
                    // WPF pack path to the default avatar image built into the WelneVel.App
                    // assembly.
                    urlStr = "/WelneVel.App;Component/Images/User/用户.默认头像.png";
                }

                return urlStr;
            }
        }

        /// <summary>
        /// 是否付费
        /// </summary>
        [JsonProperty("HasPay")]
        public bool HasPay
        {
            get => _hasPay;

            set
            {
                if (_hasPay == value)
                {
                    return;
                }

                _hasPay = value;
                OnPropertyChanged("HasPay");
            }
        }

        /// <summary>
        /// 登录访问token 原理 : app --> client.登录获得 accessToken（一次性） --> 使用 accessToken 获取真正的 Token（时效性，有过期时间）
        /// 获取 云盘、网课平台、等平台API的所有请求需要携带该Token
        /// </summary>
        [JsonIgnore]
        public string AccessToken
        {
            get => _accessToken;
            set
            {
                // Each assignment stamps the time, even when the token is unchanged. The property
                // has no equality check and raises no notification.
                _accessTokenTicks = DateTime.Now.Ticks;
                _accessToken = value;
            }
        }

        private ObservableCollection<TextBook> _textbookList;

        /// <summary>
        /// LoadTextBookAsync replaces this whole collection each time, so it is never edited in
        /// place there.
        /// </summary>
        [JsonProperty("TextBookList")]
        public ObservableCollection<TextBook> TextBookList
        {
            get
            {
                return _textbookList;
            }
            set
            {
                if (Equals(_textbookList, value))
                {
                    return;
                }

                _textbookList = value;
                this.OnPropertyChanged("TextBookList");
            }
        }

        private TextBook _selectedTextbook;
        [JsonIgnore]
        public TextBook SelectedTextbook
        {
            get
            {
                return _selectedTextbook;
            }
            set
            {
                if (Equals(_selectedTextbook, value))
                {
                    return;
                }

                // The previous book is captured before the field changes so the handler receives
                // both the old and the new selection.
                var old = this.SelectedTextbook;
                _selectedTextbook = value;

                // The handler is async void, so this call returns at its first await. The
                // SelectedTextbook notification below fires before the chapters arrive, and errors
                // from the handler do not reach this setter.
                this.OnSelectedTextbookChanged(old, this.SelectedTextbook);

                this.OnPropertyChanged("SelectedTextbook");
            }
        }

        /// <summary>
        /// Fills SelectedChapterList, SelectedChapterTreeData and SelectedChapter for the newly
        /// selected book. After each await it checks that the book is still selected, so a slow
        /// reply for an earlier book cannot overwrite chapters of a later one.
        /// </summary>
        private async void OnSelectedTextbookChanged(object oldValue, object newValue)
        {
            // Clearing the selection also clears all chapter state, so views show nothing instead
            // of the previous book's chapters.
            if (newValue == null)
            {
                SelectedChapterList = null;
                SelectedChapterTreeData = null;
                SelectedChapter = null;
                return;
            }

            // 我的云盘没有章节，获取根目录下所有的文件夹即可
            if (string.Equals("-1", SelectedTextbook.Id))
            {
                // Id "-1" is the "我的云盘" entry that LoadTextBookAsync appends. Folders under the
                // root id "0" stand in for chapters.
                var chapters = await HttpFunctions.GetCMSFolderAsync(this, "0");
                // Compares with newValue because this branch did not keep its own copy of the book
                // before the await.
                if (!ReferenceEquals(newValue, SelectedTextbook))
                {
                    return;
                }

                // The folders are wrapped under a single root node with id "-1" that is already
                // loaded and expanded. A null folder result leaves that root with null Children.
                var chaptersTree = new ObservableCollection<Chapter>()
                                       {
                                           new Chapter()
                                               {
                                                   ChapterId = "-1",
                                                   ChapterTitle = "云盘根目录",
                                                   Children = chapters == null ? null : new ObservableCollection<Chapter>(chapters),
                                                   IsLoaded = true,
                                                   IsExpanded = true
                                               }
                                       };
                // The flat list and the tree are the same one-node collection here, unlike the
                // textbook branch.
                SelectedChapterList = chaptersTree;
                SelectedChapterTreeData = chaptersTree;
            }
            else
            {
                try
                {
                    // The book is captured so each await can be checked against the selection at
                    // that time.
                    var book = SelectedTextbook;
                    var chapterList = await UserService.Instance.GetChaptersByBookAsync(book);
                    // If another book was selected during the request, this result is dropped, and
                    // the newer call fills the chapter properties.
                    if (!ReferenceEquals(book, SelectedTextbook))
                    {
                        return;
                    }

                    // The flat list is published before the tree is built, so the tree still shows
                    // the previous value until the second request finishes.
                    SelectedChapterList = new ObservableCollection<Chapter>(chapterList);
                    var chapters = await UserService.Instance.GenTreeForChaptersAsync(chapterList);
                    if (!ReferenceEquals(book, SelectedTextbook))
                    {
                        return;
                    }

                    SelectedChapterTreeData = new ObservableCollection<Chapter>(chapters);
                }
                catch (Exception ex)
                {
                    // A failure only logs a warning and returns, leaving SelectedChapter and any
                    // chapter data already set unchanged.
                    Log.Warning("获取章节操作失败：" + ex);
                    return;
                }
            }

            // Selects the first root node. Both branches that reach this line have assigned the
            // tree, so it is not null here.
            SelectedChapter = SelectedChapterTreeData.FirstOrDefault();
        }

        private ObservableCollection<Chapter> _selectedChapterList;
        [JsonIgnore]
        public ObservableCollection<Chapter> SelectedChapterList
        {
            get
            {
                return _selectedChapterList;
            }
            set
            {
                if (Equals(_selectedChapterList, value))
                {
                    return;
                }

                _selectedChapterList = value;
                this.OnPropertyChanged("SelectedChapterList");
            }
        }

        private Chapter _selectedChapter;
        [JsonIgnore]
        public Chapter SelectedChapter
        {
            get
            {
                return _selectedChapter;
            }
            set
            {
                if (Equals(_selectedChapter, value))
                {
                    return;
                }

                _selectedChapter = value;
                this.OnPropertyChanged("SelectedChapter");
            }
        }

        private ObservableCollection<Chapter> _selectedChapterTreeData;
        [JsonIgnore]
        public ObservableCollection<Chapter> SelectedChapterTreeData
        {
            get
            {
                return _selectedChapterTreeData;
            }
            set
            {
                if (Equals(_selectedChapterTreeData, value))
                {
                    return;
                }

                _selectedChapterTreeData = value;
                this.OnPropertyChanged("SelectedChapterTreeData");
            }
        }

        /// <summary>
        /// Fetches the user's textbooks and adds the cloud disk pseudo-book. Failures are logged,
        /// not thrown, and TextBookList then keeps its previous value.
        /// </summary>
        public async Task LoadTextBookAsync(CancellationToken token = default(CancellationToken))
        {
            try
            {
                var bookList = await HttpFunctions.GetBooksAsync(this, token);
                // The pseudo-book is added unless WktFileToCmsDisk is exactly "0". A null
                // LoginPlatform or Jxzs also gives a value other than "0", so it is added then as
                // well.
                if (LoginPlatform?.PlatformParams.Jxzs?.WktFileToCmsDisk != "0")
                {
                    bookList.Add(new TextBook() { Id = "-1", TextbookName = "我的云盘" });
                }
                TextBookList = new ObservableCollection<TextBook>(bookList);
                // Resetting the selection runs the change handler, which clears the chapter state,
                // but only if a book was selected before. Setting null over null returns early.
                SelectedTextbook = null;
            }
            catch (Exception ex)
            {
                // Cancellation is expected when the caller aborts, so it is logged at info level
                // without the exception.
                if (ex is OperationCanceledException)
                {
                    Log.Info("获取教材操作被取消");
                    return;
                }

                Log.Warning("获取教材操作失败：" + ex);
            }
        }


        /// <summary>
        /// Requires the CMS PersonDiskOpen value to be exactly "1". SetNetDiskInfo returns early
        /// unless this is true.
        /// </summary>
        public bool HasNetDisk => string.Equals(LoginPlatform?.PlatformParams?.Cms.PersonDiskOpen, "1");

        /// <summary>
        /// Capacity text is shown only when the disk is enabled and a positive capacity has been
        /// set.
        /// </summary>
        public bool IsShowCapacity => HasNetDisk && CloudDiskCapacity > 0;

        /// <summary>
        /// Defaults to "cos" when the platform, its params or CmsType is missing.
        /// </summary>
        public string NetDiskType => LoginPlatform?.PlatformParams?.Jxzs.CmsType ?? "cos";

        private double _cloudDiskUsedAmount;

        public double CloudDiskUsedAmount
        {
            get => _cloudDiskUsedAmount;
            set
            {
                // Exact double comparison; only a value that differs triggers the dependent
                // notifications.
                if (_cloudDiskUsedAmount == value)
                {
                    return;
                }

                _cloudDiskUsedAmount = value;

                // The rate and description depend on this amount, so they are notified together
                // with it.
                OnPropertyChanged(nameof(CloudDiskUsedRate));
                OnPropertyChanged(nameof(CloudDiskSpaceDesc));
                OnPropertyChanged(nameof(CloudDiskUsedAmount));
            }
        }

        private double _cloudDiskCapacity;

        public double CloudDiskCapacity
        {
            get => _cloudDiskCapacity;
            set
            {
                if (_cloudDiskCapacity == value)
                {
                    return;
                }

                _cloudDiskCapacity = value;

                OnPropertyChanged(nameof(IsShowCapacity));
                OnPropertyChanged(nameof(CloudDiskUsedRate));
                OnPropertyChanged(nameof(CloudDiskSpaceDesc));
                OnPropertyChanged(nameof(CloudDiskCapacity));
            }
        }

        /// <summary>
        /// Usage as a fraction of capacity. For example, 5 GB used of 15 GB gives 5/15 ≈ 0.333.
        /// With a capacity of 0 it returns 0 instead of dividing by zero.
        /// </summary>
        public double CloudDiskUsedRate
        {
            get
            {
                if (CloudDiskCapacity > 0)
                {
                    return CloudDiskUsedAmount / CloudDiskCapacity;
                }

                return 0;
            }
        }

        /// <summary>
        /// Formats used/capacity, each rounded to two decimals, as gigabytes or, from 1024 GB up,
        /// terabytes. For example, 512 MiB used of 15 GiB gives 0.5 and 15, so "0.5G/15G". 2048 GiB
        /// would show as "2T".
        /// </summary>
        public string CloudDiskSpaceDesc
        {
            get
            {
                // Long arithmetic keeps 1024*1024*1024, and the later 1024 * gb, from overflowing
                // int.
                var gb = 1024L * 1024 * 1024;

                var curSpaceDesc = CloudDiskUsedAmount >= 1024 * gb
                                       ? $"{Math.Round(CloudDiskUsedAmount / 1024 / gb, 2)}T"
                                       : $"{Math.Round(CloudDiskUsedAmount / gb, 2)}G";
                var diskSpaceDesc = CloudDiskCapacity >= 1024 * gb
                                        ? $"{Math.Round(CloudDiskCapacity / 1024 / gb, 2)}T"
                                        : $"{Math.Round(CloudDiskCapacity / gb, 2)}G";
                return curSpaceDesc + "/" + diskSpaceDesc;
            }
        }

        public string CmsGatewayDomain => LoginPlatform?.PlatformParams?.Cms.CmsGatewayDomain;

        public string CmsFtDomain => LoginPlatform?.PlatformParams?.Cms.CmsFtDomain;

        public string LocalCmsGatewayDomain => LoginPlatform?.PlatformParams?.Cms.LocalCmsGateway;

        public string LocalCmsFtDomain => LoginPlatform?.PlatformParams?.Cms.LocalCmsFt;

        /// <summary>
        /// Queries the CMS for the user's disk. If the reply shows no capacity record, it creates a
        /// disk of 15 GB; otherwise it parses the reported sizes. Only then does it set
        /// CloudDiskCapacity and CloudDiskUsedAmount, which notify the dependent properties.
        /// </summary>
        public async Task SetNetDiskInfo(CancellationToken token = default)
        {
            if (!HasNetDisk)
            {
                return;
            }

            // 由于AAM的网盘大小信息不是实时的，所以需要先获得网盘大小，然后再判断是否与返回的大小一样
            double diskUsedAmount = 0;
            double diskCapacity = 0;

            // 调用CMS接口获得网盘大小
            var diskUrl = LoginPlatform.PlatformParams?.Cms.CmsGetCapacity + "/" + UserId;

            diskUrl += "?accessToken=" + AccessToken;
            try
            {
                var diskJson = await HttpFunctions.GetDiskSpaceInfoAsync(diskUrl, token);
                //网盘信息未上传
                if (diskJson.Value<JObject>("data")?.Value<string>("isCapacity") == "0")
                {
                    // Reached when data.isCapacity is "0". A CmsOpenApi value other than "close"
                    // (case-insensitive) adds the access token to the create URL; a null value
                    // counts as "close".
                    string urlPrefix = string.Empty;
                    // 进行文件上传若果是 openapi 方式访问进行拼接
                    if ((LoginPlatform.PlatformParams?.Cms.CmsOpenApi?.ToLower() ?? "close") != "close")
                    {
                        urlPrefix = "accessToken=" + AccessToken;
                    }

                    // The address becomes CmsGatewayDomain + "/cms-gateway/createNetdisk", plus
                    // "?accessToken=…" only when a prefix was built above.
                    if (await HttpFunctions.CreateNetDiskAsync(UserId, this.CmsGatewayDomain + "/cms-gateway/createNetdisk"+(string.IsNullOrEmpty(urlPrefix)?"":"?"+urlPrefix), token))
                    {
                        // Capacity is set before usage so both dependent recalculations see the
                        // new capacity.
                        CloudDiskCapacity = 1024L * 1024 * 1024 * 15; //15G
                        CloudDiskUsedAmount = 0;
                    }
                    else
                    {
                        Log.Error($"开通用户({UserId}/{UserName})个人网盘失败！");
                    }
                }
                else
                {
                    // Sizes are parsed after removing the "kb" text. A failed TryParse logs an
                    // error and leaves the out value at 0, so a bad capacity skips the update
                    // further down.
                    if (diskJson.Value<JObject>("data")?.Value<string>("maxCapacity") != null
                        && !double.TryParse(
                            diskJson.Value<JObject>("data").Value<string>("maxCapacity").Replace("kb", ""),
                            out diskCapacity))
                    {
                        Log.Error($"HttpFunctions.GetDiskSpaceInfo({UserId})数据格式错误：" + diskJson);
                    }

                    if (diskJson.Value<JObject>("data").Value<string>("usedCapacity") != null && !double.TryParse(
                            diskJson.Value<JObject>("data").Value<string>("usedCapacity").Replace("kb", ""),
                            out diskUsedAmount))
                    {
                        Log.Error($"HttpFunctions.GetDiskSpaceInfo({UserId})数据格式错误：" + diskJson);
                    }

                    // A zero or missing capacity leaves the existing CloudDisk values unchanged.
                    if (diskCapacity > 0)
                    {
                        if (diskUsedAmount >= diskCapacity)
                        {
                            Log.Warning($"获取云盘大小，云盘空间已满,{diskUsedAmount}/{diskCapacity}");
                            // Usage is capped at capacity, so the used rate shown does not go
                            // above 1.
                            diskUsedAmount = diskCapacity;
                        }
                        CloudDiskCapacity = diskCapacity;
                        CloudDiskUsedAmount = diskUsedAmount;
                    }
                }

            }
            catch (Exception ex)
            {
                // Cancellation ends the update silently; any other error is logged at info level
                // and not rethrown.
                if (!(ex is OperationCanceledException))
                {
                    Log.Info(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Always refreshes the access token first, then runs the 7.0 or 6.0 session update chosen
        /// by IsUse70, and returns that update's result.
        /// </summary>
        public async Task<bool> RefreshSessionIfNeed(CancellationToken token = default)
        {
            // 先刷新 accesstoken,不能和重复刷新sesssion存在依赖
            await UpdateAccessTokenAsync(token);

            return await (IsUse70 ? HttpFunctions.UpdateSession7Async(this, token) : HttpFunctions.UpdateSession6Async(this, null, token));
        }

        /// <summary>
        /// Builds a personal disk address that carries a one-time ticket. It returns null when no
        /// CmsPersonDisk address is configured, when the ticket request does not report success, or
        /// on any exception.
        /// </summary>
        public async Task<string> GetNetdiskUrl(CancellationToken token = default)
        {
            var netdiskUrl = LoginPlatform?.PlatformParams?.Cms?.CmsPersonDisk;
            var ticketThUrl = LoginPlatform?.PlatformParams?.Aam.TempTicket;
            if (string.IsNullOrEmpty(netdiskUrl))
            {
                return null;
            }

            try
            {
                // The ticket is requested from Aam.TempTicket + "/" + SessionId, so a valid
                // SessionId from login is needed.
                var result = await HttpHelper.EasySendAsync(HttpMethod.Get, ticketThUrl + "/" + SessionId, "", token);
                var jobj = JObject.Parse(result);
                // Only a "result" of "000000" is accepted; the "ticket" value is then appended as
                // a query parameter.
                if (jobj.Value<string>("result") == "000000")
                {
                    var ticket = jobj.Value<string>("ticket");
                    return netdiskUrl + "?ticket=" + ticket;
                }

                return null;
            }
            catch
            {
                // Every exception, including cancellation and JSON parse errors, gives null.
                return null;
            }
        }

        /// <summary>
        /// Several properties are computed from the platform object, so the setter notifies AAMUrl,
        /// the net disk values and the four CMS domains before LoginPlatform itself.
        /// </summary>
        [JsonProperty("loginPlatform")]
        public LoginPlatform LoginPlatform
        {
            get => _loginPlatform;
            set
            {
                if (Equals(_loginPlatform, value))
                {
                    return;
                }

                _loginPlatform = value;
                OnPropertyChanged(nameof(AAMUrl));
                OnPropertyChanged(nameof(HasNetDisk));
                OnPropertyChanged(nameof(IsShowCapacity));
                OnPropertyChanged(nameof(NetDiskType));
                OnPropertyChanged(nameof(CmsGatewayDomain));
                OnPropertyChanged(nameof(CmsFtDomain));
                OnPropertyChanged(nameof(LocalCmsGatewayDomain));
                OnPropertyChanged(nameof(LocalCmsFtDomain));
                OnPropertyChanged(nameof(LoginPlatform));
            }
        }

        /// <summary>
        /// Requests a new access token using the auth code on Yun platforms and the login code
        /// otherwise. LoginPlatform must be set, since it is dereferenced directly. The token is
        /// stored through the AccessToken setter, which records when it was set, and is returned.
        /// </summary>
        public async Task<string> UpdateAccessTokenAsync(CancellationToken token = default)
        {
            var accessToken = await HttpFunctions.GetAccessTokenAsync(
                                  IsYun ? LoginPlatform.AuthPlatformCode : LoginPlatform.LoginPlatformCode,
                                  token);

            AccessToken = accessToken;

            return AccessToken;
        }

        /// <summary>
        /// Adding or removing a handler builds a new combined delegate and stores it with a
        /// compare-exchange. If another thread changed the field in between, the loop retries with
        /// the fresh value, so concurrent subscriptions are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = propertyChangedEventHandler;
                    var newValue = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    propertyChangedEventHandler =
                        Interlocked.CompareExchange(ref _propertyChanged, newValue, comparand);
                }
                while (propertyChangedEventHandler != comparand);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = propertyChangedEventHandler;
                    var newValue = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    propertyChangedEventHandler =
                        Interlocked.CompareExchange(ref _propertyChanged, newValue, comparand);
                }
                while (propertyChangedEventHandler != comparand);
            }
        }



        public virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the field into a local means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = _propertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// One avatar entry from "userlogolist". For 6.0 users, UserlogoUrl reads Logourl from the
    /// first entry.
    /// </summary>
    public class Userlogo
    {
        /// <summary>
        /// 头像类型：1.大头像 2.中头像 3.小头像
        /// </summary>
        [JsonProperty("logotype")]
        public string Logotype { get; set; }

        [JsonProperty("logourl")]
        public string Logourl { get; set; }
    }

    /// <summary>
    /// One class taught by the user, from the "teachesubjectlist" JSON array that fills
    /// TeachingInfoList.
    /// </summary>
    [Serializable]
    public sealed class TeachingInfo
    {
        /// <summary>
        /// 班级ID
        /// </summary>
        [JsonProperty("classid")]
        public string ClassId { get; set; }

        /// <summary>
        /// 班级标识
        /// </summary>
        [JsonProperty("classname")]
        public string ClassName { get; set; }

        /// <summary>
        /// 年级号
        /// </summary>
        [JsonProperty("grade")]
        public string GradeNum { get; set; }

        /// <summary>
        /// 班级标识
        /// </summary>
        [JsonProperty("classidentity")]
        public string[] ClassIdentity { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("foundtime")]
        public string FoundTime { get; set; }

        /// <summary>
        /// 班级人数
        /// </summary>
        [JsonProperty("classNum")]
        public int ClassNum { get; set; }

        /// <summary>
        /// 班级类型
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
