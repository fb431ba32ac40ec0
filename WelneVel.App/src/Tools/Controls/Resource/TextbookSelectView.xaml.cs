/*
 * Drives a cascading textbook picker: checking a period loads its subjects, and
 * Subject_SelectionChanged and Edition_SelectionChanged carry the chain on to editions and then
 * volumes. Each load calls AssociateBookManager inside AsyncHelper.DoAsync and applies its result
 * to the controls through Dispatcher.BeginInvoke, picking the first item of each new list. The
 * chosen Period, Subject, Edition and Volume accumulate in one TextbookSelectOption that OK hands
 * to OnOkNotify. The view is its own DataContext and raises PropertyChanged for its three list
 * properties. An empty or failed load writes a tip into tbTip, and a non-empty tip makes OK close
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User;
using WelneVel.App.Services;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// Holds the current selection for each level; every getter lazily creates an empty instance,
    /// so a level never chosen reads as a blank object rather than null.
    /// </summary>
    public class TextbookSelectOption
    {
        private Period period;
        public Period Period {
            get {
                if (period == null) {
                    period = new Period();
                }
                return period;
            }
            set {
                period = value;
            }
        }

        private Subject subject;
        public Subject Subject {
            get {
                if (subject == null) {
                    subject = new Subject();
                }
                return subject;
            }
            set {
                subject = value;
            }
        }

        private Edition edition;
        public Edition Edition {
            get {
                if (edition == null) {
                    edition = new Edition();
                }
                return edition;
            }
            set {
                edition = value;
            }
        }

        private Volume volume;
        public Volume Volume {
            get {
                if (volume == null) {
                    volume = new Volume();
                }
                return volume;
            }
            set {
                volume = value;
            }
        }
    }

    public partial class TextbookSelectView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notity and OnPropertyChanged both raise PropertyChanged with the given name, and the
        /// list setters call both.
        /// </summary>
        public void Notity(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Session parameters for every server query, built in LoadData and read by the Load
        /// methods.
        /// </summary>
        private UserQuery query;

        /// <summary>
        /// OnCloseNotify is raised by the close button and by OK while a tip is shown; OnOkNotify
        /// receives the accumulated selection.
        /// </summary>
        public event Action OnCloseNotify;
        public event Action<TextbookSelectOption> OnOkNotify;

        /// <summary>
        /// Shown in tbTip when a query returns no items; any non-empty tip also changes what OK
        /// does.
        /// </summary>
        private string TipEmpty = "获取数据为空,请稍后重试";
        private string TipNotConnect = "无法连接服务器,请保证网络畅通后再重试";

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so one removed between the null check and the call
            // cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private IList<Period> _periodList;

        private IList<Subject> _subjectList;
        public IList<Subject> SubjectList
        {
            get
            {
                // Created lazily so the getter returns an empty list rather than null before the
                // first load.
                if (_subjectList == null)
                {
                    _subjectList = new List<Subject>();
                }
                return _subjectList;
            }
            set
            {
                // object.Equals on lists compares references, so reassigning the same instance is
                // skipped while a new list with equal contents still notifies.
                if (object.Equals(_subjectList, value))
                {
                    return;
                }
                _subjectList = value;
                OnPropertyChanged("SubjectList");
                Notity("SubjectList");
            }
        }

        private IList<Edition> _editionList;
        public IList<Edition> EditionList
        {
            get
            {
                if (_editionList == null)
                {
                    _editionList = new List<Edition>();
                }
                return _editionList;
            }
            set
            {
                if (object.Equals(_editionList, value))
                {
                    return;
                }
                _editionList = value;
                OnPropertyChanged("EditionList");
                Notity("EditionList");
            }
        }

        private IList<Volume> _volumeList;
        public IList<Volume> VolumeList
        {
            get
            {
                if (_volumeList == null)
                {
                    _volumeList = new List<Volume>();
                }
                return _volumeList;
            }
            set
            {
                if (object.Equals(_volumeList, value))
                {
                    return;
                }
                _volumeList = value;
                OnPropertyChanged("VolumeList");
                Notity("VolumeList");
            }
        }

        /// <summary>
        /// One selection object, changed by the handlers below and passed as a reference to
        /// OnOkNotify.
        /// </summary>
        private TextbookSelectOption CurrentSelectOption = new TextbookSelectOption();

        public TextbookSelectView()
        {
            InitializeComponent();

            // The period buttons get their captions and Tag ids before LoadData checks rbXX, since
            // rbPeriod_Checked looks the period up by that Tag.
            SetPeriodButton();
            this.DataContext = this;

            // Builds query and checks the first period, which starts the subject load.
            LoadData(false);
        }

        public void LoadData(bool isLogin)
        {
            UserModel user = UserService.Instance.CurrentUser;
            // A logged-in user supplies its own ids and platform codes; otherwise
            // App.AnyParamNoEmpty fills both id fields and App.DefaultPlatform both platform
            // fields.
            if (UserService.Instance.IsLogin)
            {
                query = new UserQuery(user.UserId, user.SessionId, user.PlatformCode, user.LoginPlatform.LoginPlatformCode);
            }
            else
            {
                query = new UserQuery(App.AnyParamNoEmpty, App.AnyParamNoEmpty, App.DefaultPlatform, App.DefaultPlatform);
            }

            // Checked is raised only if rbXX was not already checked, so calling LoadData again
            // while the first period is selected rebuilds query but reloads nothing.
            rbXX.IsChecked = true;
            CurrentSelectOption.Period = App.PeriodList[0];
        }

        /// <summary>
        /// App.PeriodList needs at least three entries, mapped in order to rbXX, rbCZ and rbGZ.
        /// </summary>
        private void SetPeriodButton()
        {
            rbXX.Content = App.PeriodList[0].PeriodName;
            rbXX.Tag = App.PeriodList[0].PeriodId;

            rbCZ.Content = App.PeriodList[1].PeriodName;
            rbCZ.Tag = App.PeriodList[1].PeriodId;

            rbGZ.Content = App.PeriodList[2].PeriodName;
            rbGZ.Tag = App.PeriodList[2].PeriodId;
        }

        private void rbPeriod_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            CurrentSelectOption.Period = App.PeriodList.FirstOrDefault(x => (x.PeriodId == rb.Tag.ToString()));

            LoadSubject();
        }

        private void Subject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Subject sb = cbSubject.SelectedItem as Subject;

            if (sb == null)
                return;

            // A subject with an empty SubjectId is ignored, leaving the previous subject and its
            // editions in place.
            if (!string.IsNullOrEmpty(sb.SubjectId))
            {
                CurrentSelectOption.Subject = sb;

                LoadEdtion();
            }
        }

        private void Edition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as after SelectedIndex is set to -1 for an empty reply, leaves
            // CurrentSelectOption unchanged.
            Edition edt = cbEdition.SelectedItem as Edition;
            if (edt == null)
                return;

            CurrentSelectOption.Edition = edt;

            LoadVolume();
        }

        private void Volume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Volume vlum = cbVolume.SelectedItem as Volume;
            if (vlum == null)
                return;

            // Choosing a volume ends the cascade; nothing further is loaded.
            CurrentSelectOption.Volume = vlum;
        }

        #region 数据获取

        /// <summary>
        /// 获取学科
        /// </summary>
        private void LoadSubject()
        {
            try
            {
                // list is filled by the work delegate and read in the completion callback, which
                // checks e.Error before using it.
                IList<Subject> list = null;
                AsyncHelper.DoAsync(() =>
                {
                    // GetSubject throws on failure rather than returning an empty list, so the
                    // Count check below only sees successful replies.
                    list = AssociateBookManager.Instance.GetSubject(CurrentSelectOption.Period.PeriodId, query);
                }, (e) =>
                {
                    if (e.Error == null)
                    {
                        if (list.Count > 0)
                        {
                            // Assigning the list raises PropertyChanged; index 0 is then selected
                            // on the dispatcher, which makes the first subject current and moves
                            // on to editions.
                            SubjectList = list;


                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                cbSubject.SelectedIndex = 0;
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // Clearing the selection and showing TipEmpty makes OK close
                                // rather than confirm.
                                cbSubject.SelectedIndex = -1;
                                tbTip.Text = TipEmpty;
                            }));

                            Logger.Log.Info("获取的学科列表为空");
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // Any error shows the connection tip; the previous list and selection
                            // stay as they were.
                            tbTip.Text = TipNotConnect;
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        private void LoadEdtion()
        {
            try
            {
                IList<Edition> list = null;
                AsyncHelper.DoAsync(() =>
                {
                    // The edition query needs both the current subject id and period id.
                    list = AssociateBookManager.Instance.GetEdition(CurrentSelectOption.Subject.SubjectId,
                        CurrentSelectOption.Period.PeriodId, query);
                }, (e) =>
                {
                    if (e.Error == null)
                    {
                        if (list.Count > 0)
                        {
                            EditionList = list;
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                cbEdition.SelectedIndex = 0;
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                cbEdition.SelectedIndex = -1;
                                tbTip.Text = TipEmpty;
                            }));
                            Logger.Log.Info("获取的版本列表为空");
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            tbTip.Text = TipNotConnect;
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        private void LoadVolume()
        {
            try
            {
                IList<Volume> list = null;
                AsyncHelper.DoAsync(() =>
                {
                    // Uses all three ids chosen so far, so Edition must already be set by
                    // Edition_SelectionChanged.
                    list = AssociateBookManager.Instance.GetVolume(CurrentSelectOption.Subject.SubjectId,
                  CurrentSelectOption.Period.PeriodId, CurrentSelectOption.Edition.EditionId, query);
                }, (e) =>
                {
                    if (e.Error == null)
                    {
                        if (list.Count > 0)
                        {
                            VolumeList = list;

                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // Subject and edition loads never clear the tip even on success;
                                // only this step removes it.
                                tbTip.Text = "";
                                cbVolume.SelectedIndex = 0;
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                cbVolume.SelectedIndex = -1;
                                tbTip.Text = TipEmpty;
                            }));
                            Logger.Log.Info("获取的册别列表为空");
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            tbTip.Text = TipNotConnect;
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
        #endregion

        #region 事件

        /// <summary>
        /// Only raises OnCloseNotify; hiding or removing the view is left to the subscriber.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (OnCloseNotify != null)
            {
                OnCloseNotify();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Any tip from an empty or failed load makes OK close the dialog instead of
            // confirming. A later successful volume load clears tbTip.
            if (tbTip.Text.Trim() != "")
            {
                if (OnCloseNotify != null)
                {
                    OnCloseNotify();
                }

                return;
            }

            // Hands over the selection object itself; with no subscriber, OK does nothing.
            if (OnOkNotify != null)
            {
                OnOkNotify(CurrentSelectOption);
            }
        }

        #endregion
    }
}
