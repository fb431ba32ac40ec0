/*
 * A TextBox that shows its Hint text in a "tbHint" TextBlock from its template while it is empty
 * and editable, checked once on load and again whenever keyboard focus leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelneVel.DrawingBoard.BasicElements.Text {
    public class TextBoxEx : TextBox {
        #region DependencyProperty

        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof (string),
            typeof (TextBoxEx), new PropertyMetadata());

        public string Hint {
            get { return (string) GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        #endregion

        public TextBoxEx() {
            // The style is looked up by key in the application resources, and its template is
            // expected to supply the "tbHint" element used below.
            Style = Application.Current.Resources["TextBoxDotStyle"] as Style;

            Loaded += TextBoxEx_Loaded;
        }

        private void TextBoxEx_Loaded(object sender, RoutedEventArgs e) {
            if (IsReadOnly) return;
            // The template is applied by Loaded, so FindName can resolve the hint element here.
            if (string.IsNullOrEmpty(Text))
                if (Template.FindName("tbHint", this) is TextBlock hint) {
                    hint.Text = Hint;
                }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            if (IsReadOnly) return;
            var hint = Template.FindName("tbHint", this) as TextBlock;
            if (string.IsNullOrEmpty(Text)) {
                hint.Text = Hint;
            }
            else {
                // Once text exists the hint is blanked so both don't overlap.
                hint.Text = "";
            }

            base.OnLostKeyboardFocus(e);
        }
    }
}
