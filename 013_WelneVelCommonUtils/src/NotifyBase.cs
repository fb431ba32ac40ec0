using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Base for data models that raise PropertyChanged by name or by a property expression.
    /// </summary>
    public class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(ObjectExtensions.GetMemberName(property.Body));
        }
    }
}
