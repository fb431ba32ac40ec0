using System.Windows;

namespace WelneVel.Windows
{
    public static class FreezableExtensions
    {
        /// <summary>
        /// Freezes the object when it can be frozen and returns it, so it can be used inline.
        /// </summary>
        public static T Frozen<T>(this T freezable) where T : Freezable
        {
            if (freezable.CanFreeze)
                freezable.Freeze();
            return freezable;
        }
    }
}
