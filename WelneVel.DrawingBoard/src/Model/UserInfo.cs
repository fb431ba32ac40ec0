/*
 * Holds the user's account details and the current grid, grade and chapter choices as bindable
 * properties. Every setter follows one pattern: it compares the incoming value with the stored one
 * and returns with no side effects when they match. Otherwise it stores the value, reports which
 * item changed to WebUrlCreator.Instance through OnUserInfoChanged, and finally calls Notify with
 * the property name. Because the field is written first, either call sees the new value if it
 * reads the property back.
 */
using System;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo : ObservableObject
    {
        /// <summary>
        /// 帐号
        /// </summary>
        private string _userAccount = "";
        public string UserAccount
        {
            get
            {
                return _userAccount;
            }
            set
            {
                // The ordinal comparison treats values that differ only in case as changes.
                // Assigning null over the initial "" also counts as a change, while assigning null
                // over null does not.
                if (!string.Equals(this._userAccount,value,StringComparison.Ordinal))
                {
                    _userAccount = value;
                    // Each setter passes its own ChangeName member, so a new property added here
                    // needs a matching ChangeName entry and this same call.
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.UserAccount);
                    // The compiler does not check this name string, so renaming the property also
                    // means renaming this literal.
                    Notify("UserAccount");
                }
            }
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        private string _userID = "";
        public string UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                if (!string.Equals(this._userID, value, StringComparison.Ordinal))
                {
                    _userID = value;
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.UserID);
                    Notify("UserID");
                }
            }
        }

        /// <summary>
        /// 用户姓名
        /// </summary>
        private string _userName = "";
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (!string.Equals(this._userName, value, StringComparison.Ordinal))
                {
                    _userName = value;
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.UserName);
                    Notify("UserName");
                }
            }
        }

        /// <summary>
        /// 版本
        /// </summary>
        private string _version = "";
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                if (!string.Equals(this._version, value, StringComparison.Ordinal))
                {
                    _version = value;
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.Version);
                    Notify("Version");
                }
            }
        }

        /// <summary>
        /// Logo地址
        /// </summary>
        private string _logoUrl = "";
        public string LogoUrl
        {
            get
            {
                return _logoUrl;
            }
            set
            {
                if (!string.Equals(this._logoUrl, value, StringComparison.Ordinal))
                {
                    _logoUrl = value;
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.LogoUrl);
                    Notify("LogoUrl");
                }
            }
        }

        /// <summary>
        /// 网格
        /// </summary>
        private int _gridID = 7;
        /// <summary>
        /// Defaults to 7, so assigning 7 to a fresh instance is a no-op that fires neither
        /// OnUserInfoChanged nor Notify.
        /// </summary>
        public int GridID
        {
            get
            {
                return _gridID;
            }

            set
            {
                // Value-type properties use plain equality, and the early return keeps a repeated
                // assignment of the same number from reaching OnUserInfoChanged again.
                if (this._gridID == value)
                {
                    return;
                }
                _gridID = value;
                WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.GridID);
                Notify("GridID");
            }
        }

        /// <summary>
        /// 年级
        /// </summary>
        private int _versionType = 1;
        /// <summary>
        /// Starts at 1, so assigning 1 before any other change does nothing.
        /// </summary>
        public int VersionType
        {
            get
            {
                return _versionType;
            }

            set
            {
                if (this._versionType == value)
                {
                    return;
                }
                _versionType = value;
                WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.VersionType);
                Notify("VersionType");
            }
        }

        /// <summary>
        /// 章节ID
        /// </summary>
        private string _chapterID = "cyw07101";
        /// <summary>
        /// The default chapter string is non-empty, so assigning "" is a real change that is passed
        /// on to OnUserInfoChanged and Notify.
        /// </summary>
        public string ChapterID
        {
            get
            {
                return _chapterID;
            }

            set
            {
                if (!string.Equals(this._chapterID, value, StringComparison.Ordinal))
                {
                    _chapterID = value;
                    WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.ChapterID);
                    Notify("ChapterID");
                }
            }
        }

        /// <summary>
        /// 是否显示引导页
        /// </summary>
        private bool _isShowGuidePage = true;
        /// <summary>
        /// Defaults to true, so only an assignment of false can produce the first reported change.
        /// </summary>
        public bool IsShowGuidePage
        {
            get
            {
                return _isShowGuidePage;
            }

            set
            {
                if (this._isShowGuidePage == value)
                {
                    return;
                }
                _isShowGuidePage = value;
                WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.IsShowGuidePage);
                Notify("IsShowGuidePage");
            }
        }

        /// <summary>
        /// 是否自动登录
        /// </summary>
        private bool _isAutoLogin;
        /// <summary>
        /// Has no initializer and so starts as false; the first assignment of true is the first
        /// change that gets reported.
        /// </summary>
        public bool IsAutoLogin
        {
            get
            {
                return _isAutoLogin;
            }
            set
            {
                if (this._isAutoLogin == value)
                {
                    return;
                }
                _isAutoLogin = value;
                WebUrlCreator.Instance.OnUserInfoChanged(ChangeName.IsAutoLogin);
                Notify("IsAutoLogin");
            }
        }
    }
}
