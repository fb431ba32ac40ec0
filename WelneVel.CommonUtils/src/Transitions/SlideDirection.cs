/*
 * Two directions, forward and backward, for moving between slides.
 */
namespace WelneVel.CommonUtils.Transitions
{
    public enum SlideDirection
    {
        Forward,
        Backward
    }
}
