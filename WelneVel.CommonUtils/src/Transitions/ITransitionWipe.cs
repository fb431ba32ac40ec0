using System.Windows;

namespace WelneVel.CommonUtils.Transitions
{
    /// <summary>
    /// Animates the change from one slide to the next.
    /// </summary>
    public interface ITransitionWipe
    {
        void Wipe(TransitionerSlide fromSlide, TransitionerSlide toSlide, Point origin, IZIndexController zIndexController);
    }

    /// <summary>
    /// Puts slides on top of each other, the first one highest.
    /// </summary>
    public interface IZIndexController
    {
        void Stack(params TransitionerSlide[] highestToLowest);
    }
}
