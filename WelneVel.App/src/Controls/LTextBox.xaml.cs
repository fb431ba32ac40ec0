/*
 * A three-part serial-key entry control: each of the text boxes tb1, tb2 and tb3 holds one
 * segment, and the segments joined with dashes are exposed through the LicenseText dependency
 * property. Typing is filtered to ASCII letters and digits, and focus moves between boxes when a
 * segment is full or emptied. Pasted keys are cleaned and split four characters per box by
 * SetTbValue. The TextChanged handlers push the joined text out after clearing _isNotify, while
 * the property-changed callback pushes outside values back into the boxes only when _isNotify is
 * true, so the two directions don't feed each other.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// LTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class LTextBox : UserControl, INotifyPropertyChanged
    {
        private bool _licenseValidate = false;
        /// <summary>
        /// The default is an empty string, so the callback doesn't run until a different value is
        /// set.
        /// </summary>
        public static readonly DependencyProperty LicenseTextProperty = DependencyProperty.Register("LicenseText"
                    , typeof(String)
                    , typeof(LTextBox)
                    , new PropertyMetadata("", LicenseTextPropertyChangedCallback));

        public string LicenseText
        {
            // Read from the boxes, not from the stored dependency value; three empty boxes give
            // "--".
            get { return tb1.Text + "-" + tb2.Text + "-" + tb3.Text; }
            set
            {
                // The comparison is against the current box contents, so a value equal to what is
                // already typed changes nothing.
                if (System.String.Equals(LicenseText, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                // This raises LicenseTextPropertyChangedCallback, which splits the value into the
                // boxes only while _isNotify is true.
                SetValue(LicenseTextProperty, value);

                OnPropertyChanged("LicenseText");
            }
        }

        /// <summary>
        /// Set by the TextChanged handlers: true when the joined text is 14 characters, i.e. the
        /// segments together hold 12, as in "ABCD-EFGH-IJKL".
        /// </summary>
        public bool IsLicenseValidate
        {
            set
            {
                if (_licenseValidate == value)
                {
                    return;
                }
                _licenseValidate = value;
                OnPropertyChanged("IsLicenseValidate");
            }
            get { return _licenseValidate; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // A local copy means a handler removed between the null check and the call can't cause
            // a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 值更改之前，吸附的时候使用
        /// </summary>
        private bool _isNotify = false;

        public LTextBox()
        {
            this.InitializeComponent();
            tb1.TextChanged += Tb1_TextChanged;
            tb2.TextChanged += Tb2_TextChanged;
            tb3.TextChanged += Tb3_TextChanged;
            tb1.KeyDown += Tb1_KeyDown;
            tb2.PreviewKeyDown += Tb2_PreviewKeyDown;
            tb3.PreviewKeyDown += Tb3_PreviewKeyDown;
            // Add the event handler for the paste command.
            DataObject.AddPastingHandler(tb1, OnPasteTb1);
            // tb2 and tb3 share OnPaste, which requires a full 12-character key, while tb1 accepts
            // any clean text.
            DataObject.AddPastingHandler(tb2, OnPaste);
            DataObject.AddPastingHandler(tb3, OnPaste);

            this.MouseMove += LTextBox_MouseMove;
        }

        private void LTextBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Marking the move as handled keeps it from bubbling to ancestors that don't listen
            // for handled events.
            e.Handled = true;
        }

        /// <summary>
        /// 此时文本框里面为空
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasteTb1(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)) { return; }

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            // For example "ty-ABCD-EFGH-IJKL" becomes "ABCDEFGHIJKL" after the prefix and dashes
            // are removed.
            if (text.StartsWith("ty-"))
            {
                text = text.Substring(3);
            }
            text = text.Replace("-", "").Trim();

            // No match means every character is a letter or digit, which also holds for an empty
            // string.
            if (!Regex.IsMatch(text, "[^a-zA-Z0-9]"))
            {
                // Send this cleaned text back to the textbox.
                SetTbValue(this, text);
            }
        }

        /// <summary>
        /// 此时有文本的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)) { return; }

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            if (text.StartsWith("ty-"))
            {
                text = text.Substring(3);
            }
            text = text.Replace("-", "").Trim();

            // Only a complete key is accepted here, e.g. "ABCD-EFGH-IJKL" with its dashes removed
            // gives exactly 12.
            if (!Regex.IsMatch(text, "[^a-zA-Z0-9]") && text.Length == 12)
            {
                SetTbValue(this, text);
            }
        }

        /// <summary>
        /// 设置文本框里面的值
        /// </summary>
        /// <param name="ltb">序列号文本框</param>
        /// <param name="text">粘贴的值</param>
        private void SetTbValue(LTextBox ltb, string text)
        {
            // The handlers are detached so writing the segments skips filtering, validation and
            // SetValue.
            ltb.tb1.TextChanged -= ltb.Tb1_TextChanged;
            ltb.tb2.TextChanged -= ltb.Tb2_TextChanged;
            ltb.tb3.TextChanged -= ltb.Tb3_TextChanged;
            ltb.tb1.Text = "";
            ltb.tb2.Text = "";
            ltb.tb3.Text = "";
            // Example: "ABCDEFGHIJ" gives tb1 "ABCD", tb2 "EFGH", tb3 "IJ"; characters past the
            // twelfth are dropped.
            int length = Math.Min(4, text.Length);
            ltb.tb1.Text = text.Substring(0, length);

            if (text.Length > 4)
            {
                length = Math.Min(4, text.Length - 4);
                ltb.tb2.Text = text.Substring(4, length);
            }

            if (text.Length > 8)
            {
                length = Math.Min(4, text.Length - 8);
                ltb.tb3.Text = text.Substring(8, length);
            }

            // After reattaching, IsLicenseValidate and the dependency value are left as they were
            // before this call.
            ltb.tb1.TextChanged += ltb.Tb1_TextChanged;
            ltb.tb2.TextChanged += ltb.Tb2_TextChanged;
            ltb.tb3.TextChanged += ltb.Tb3_TextChanged;
        }

        private void Tb3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace on an empty last segment returns to the end of the middle one.
            if (e.Key == Key.Back && tb3.Text.Length == 0)
            {
                tb2.Focus();
                tb2.SelectionStart = tb2.Text.Length;
            }
        }

        private void Tb2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key except Backspace on a full middle segment jumps to the start of tb3.
            if (tb2.Text.Length >= 4 && e.Key != Key.Back)
            {
                tb3.Focus();
                tb3.SelectionStart = 0;
                return;
            }

            if (e.Key == Key.Back && tb2.Text.Length == 0)
            {
                tb1.Focus();
                tb1.SelectionStart = tb1.Text.Length;
            }
        }

        private void Tb1_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike tb2's handler there is no Backspace exception here, and it is attached to
            // KeyDown instead of PreviewKeyDown.
            if (tb1.Text.Length >= 4)
            {
                tb2.Focus();
                tb2.SelectionStart = 0;
                return;
            }
        }

        private void Tb3_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An emptied box returns early, so clearing a segment doesn't update validity or the
            // dependency value.
            if (String.IsNullOrEmpty(tb3.Text))
            {
                return;
            }

            // Assigning Text re-raises this handler; the nested call sees clean text and runs the
            // steps below, then this call runs them again. The caret is moved to the end because
            // replacing the text resets it.
            if (Regex.IsMatch(tb3.Text, "[^a-zA-Z0-9]"))
            {
                tb3.Text = Regex.Replace(tb3.Text, "[^a-zA-Z0-9]", ""); //将除26个大小写英文字母+0-9的数字之外的其他字符过滤掉，只保留26个大小写英文字母+0-9数字
                tb3.SelectionStart = tb3.Text.Length;
            }

            // Example: segments of 4, 4 and 3 characters give 13 characters, so this is false.
            IsLicenseValidate = LicenseText.Length == 14;
            // Clearing the flag makes the callback skip re-splitting the text the user is typing;
            // the callback then sets it back to true.
            _isNotify = false;
            SetValue(LicenseTextProperty, tb1.Text + "-" + tb2.Text + "-" + tb3.Text);
        }

        private void Tb2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(tb2.Text))
            {
                return;
            }

            if (Regex.IsMatch(tb2.Text, "[^a-zA-Z0-9]"))
            {
                tb2.Text = Regex.Replace(tb2.Text, "[^a-zA-Z0-9]", ""); //将除26个大小写英文字母+0-9的数字之外的其他字符过滤掉，只保留26个大小写英文字母+0-9数字
                tb2.SelectionStart = tb2.Text.Length;
            }

            IsLicenseValidate = LicenseText.Length == 14;
            _isNotify = false;
            SetValue(LicenseTextProperty, tb1.Text + "-" + tb2.Text + "-" + tb3.Text);
        }

        private void Tb1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(tb1.Text))
            {
                return;
            }

            if (Regex.IsMatch(tb1.Text, "[^a-zA-Z0-9]"))
            {
                tb1.Text = Regex.Replace(tb1.Text, "[^a-zA-Z0-9]", ""); //将除26个大小写英文字母+0-9的数字之外的其他字符过滤掉，只保留26个大小写英文字母+0-9数字
                tb1.SelectionStart = tb1.Text.Length;
            }

            IsLicenseValidate = LicenseText.Length == 14;
            _isNotify = false;
            SetValue(LicenseTextProperty, tb1.Text + "-" + tb2.Text + "-" + tb3.Text);
        }

        /// <summary>
        /// 值更改时的回调方法
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">依赖属性值的新值和旧值信息</param>
        private static void LicenseTextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ltb = d as LTextBox;
            // A null value leaves the boxes and the flag unchanged.
            if (e.NewValue == null)
            {
                return;
            }

            // A change that came from the boxes themselves only rearms the flag, so the next
            // outside value is split into the boxes.
            if (!ltb._isNotify)
            {
                ltb._isNotify = true;
                return;
            }

            // "ABCD-EFGH-IJKL" becomes "ABCDEFGHIJKL" and is split four characters per box.
            string value = e.NewValue.ToString().Replace("-", "");
            ltb.SetTbValue(ltb, value);
        }
    }
}
