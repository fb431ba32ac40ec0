using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Base for view models that raise PropertyChanged by name (Notify) or by a property
    /// expression (OnPropertyChanged).
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            Notify(ObjectExtensions.GetMemberName(property.Body));
        }
    }
}
