/*
 * Attached VisualState string property that moves an element to the visual state of that name
 * whenever the value changes.
 */
using System.Windows;

namespace WelneVel.App.Common
{
    /// <summary>
    /// 用于控制视觉样式
    /// </summary>
    public static class StateManager
    {
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.RegisterAttached("VisualState", typeof(string), typeof(StateManager), new PropertyMetadata(OnVisualStatePropertyChanged));

        public static string GetVisualState(DependencyObject obj)
        {
            return (string)obj.GetValue(VisualStateProperty);
        }

        public static void SetVisualState(DependencyObject obj, string value)
        {
            obj.SetValue(VisualStateProperty, value);
        }


        /// <summary>
        /// 
        /// VisualState属性触发函数
        /// 
        /// 获取路由目标对象、获取新的样式属性，
        /// 
        /// 转到旧的样式 到  新的样式定义
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnVisualStatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null value is ignored, so clearing the property leaves the element in its last
            // state.
            if (e.NewValue == null)
                return;
            // GoToElementState looks up states defined on the element itself rather than in a
            // control template, and plays transitions.
            VisualStateManager.GoToElementState(sender as FrameworkElement, e.NewValue.ToString(), true);
        }
    }
}
