/*
 * Cross-fades two transition slides. The outgoing slide dims from full opacity to 0.4 over 200 ms,
 * while the incoming one brightens from 0.4 to full over 600 ms, both with sine easing. The
 * z-index controller is then given the two slides, incoming one first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Transitions;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// 过渡切换效果
    /// </summary>
    public class GuidWipe : ITransitionWipe
    {
        /// <summary>
        /// One easing instance is shared by the easing key frames of every wipe this object runs.
        /// </summary>
        private readonly SineEase _sineEase = new SineEase();

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(.5);

        public SlideDirection Direction { get; set; }

        public void Wipe(TransitionerSlide fromSlide, TransitionerSlide toSlide, Point origin, IZIndexController zIndexController)
        {
            if (fromSlide == null)
                throw new ArgumentNullException("fromSlide");
            if (toSlide == null)
                throw new ArgumentNullException("toSlide");
            if (zIndexController == null)
                throw new ArgumentNullException("zIndexController");

            var firstKeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero);
          

            var fromStartOpacity = 1d;
            var fromEndOpacity = 0.4d;

            var toStartOpacity = 0.4d;
            var toEndOpacity = 1d;

            var fromAnimation = new DoubleAnimationUsingKeyFrames();
            fromAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(fromStartOpacity, firstKeyTime));
            // The frame at time zero fixes the start value. For example, the outgoing slide is at
            // 1 at 0 ms and eases to 0.4 at 200 ms, so it stays partly visible rather than
            // vanishing.
            fromAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(fromEndOpacity, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200)), _sineEase));

            var toAnimation = new DoubleAnimationUsingKeyFrames();
            toAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(toStartOpacity, firstKeyTime));
            toAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(toEndOpacity, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600)), _sineEase));

            // When each animation completes, its slide also receives the end opacity as a local
            // value.
            fromAnimation.Completed += (sender, args) =>
            {
                fromSlide.Opacity = fromEndOpacity;

            };
            toAnimation.Completed += (sender, args) =>
            {
                toSlide.Opacity = toEndOpacity;



            };

            fromSlide.BeginAnimation(UIElement.OpacityProperty, fromAnimation);
            toSlide.BeginAnimation(UIElement.OpacityProperty, toAnimation);

            // The array puts toSlide before fromSlide; what stacking that order produces is
            // decided by the controller.
            zIndexController.Stack(new[] { toSlide, fromSlide });
        }
    }
}
