using System;
using System.Linq.Expressions;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Base for data models that raise PropertyChanged by name or by a property expression.
    /// </summary>
    public class NotifyBase : ObservableObject
    {
        public void RaisePropertyChanged(string propertyName)
        {
            Notify(propertyName);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(property);
        }
    }
}
