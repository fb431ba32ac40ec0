/*
 * Holds one entry of a context menu: a display name, a hot-key label, and enabled and visible
 * flags that raise PropertyChanged so a bound menu item updates when they change.
 */
namespace WelneVel.App.Modules.Edit.View
{
    using System.ComponentModel;

    public class MenuType : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string HotKey { get; set; }

        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Equal values return early so that repeated assignments raise no change
                // notification; IsVisible follows the same rule.
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                this.OnPropertyChanged(nameof(this.IsEnabled));
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                this.OnPropertyChanged(nameof(this.IsVisible));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
