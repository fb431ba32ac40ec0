using System.Windows;
using System.Windows.Controls;

namespace WelneVel.CommonUtils.Transitions
{
    /// <summary>
    /// One page of a <see cref="Transitioner"/>; <see cref="Wipe"/> animates the change to it.
    /// </summary>
    public class TransitionerSlide : ContentControl
    {
        public static readonly DependencyProperty WipeProperty = DependencyProperty.Register(
            nameof(Wipe), typeof(ITransitionWipe), typeof(TransitionerSlide), new PropertyMetadata(null));

        public ITransitionWipe Wipe
        {
            get => (ITransitionWipe)GetValue(WipeProperty);
            set => SetValue(WipeProperty, value);
        }
    }
}
