/*
 * Shows one slide at a time in a Grid where every slide shares one cell, so visibility and Z index
 * decide what is seen. Each selection change, from the commands, from Loaded or from code, reaches
 * Show with the old and new slide. Show either hands both to the new slide's wipe, with the centre
 * as origin and itself as Z-index controller, or puts the new slide on top at full opacity and
 * hides the old one.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WelneVel.CommonUtils.Transitions
{
    /// <summary>
    /// Shows one <see cref="TransitionerSlide"/> at a time; the selected slide is shown, the others
    /// are hidden. Changing the selection runs the new slide's <see cref="TransitionerSlide.Wipe"/>.
    /// <see cref="MoveNextCommand"/> and <see cref="MovePreviousCommand"/> step through the slides.
    /// </summary>
    public class Transitioner : Selector, IZIndexController
    {
        public static readonly RoutedCommand MoveNextCommand = new RoutedCommand(nameof(MoveNextCommand), typeof(Transitioner));
        public static readonly RoutedCommand MovePreviousCommand = new RoutedCommand(nameof(MovePreviousCommand), typeof(Transitioner));

        static Transitioner()
        {
            // A Grid panel puts every slide container in the same cell, on top of one another.
            ItemsPanelProperty.OverrideMetadata(typeof(Transitioner),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }

        public Transitioner()
        {
            CommandBindings.Add(new CommandBinding(MoveNextCommand, (s, e) => Move(1)));
            CommandBindings.Add(new CommandBinding(MovePreviousCommand, (s, e) => Move(-1)));
            Loaded += (s, e) =>
            {
                // Picks the first slide when none is selected, then shows it with no slide to come
                // from, so no wipe runs.
                if (SelectedIndex < 0 && Items.Count > 0)
                    SelectedIndex = 0;
                Show(null, Slide(SelectedIndex));
            };
        }

        private void Move(int step)
        {
            // Out-of-range steps are ignored: with three items at index 2, Move(1) gives 3, which
            // fails the check, so the selection stays.
            var index = SelectedIndex + step;
            if (index >= 0 && index < Items.Count)
                SelectedIndex = index;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TransitionerSlide;

        /// <summary>
        /// Items that are not slides get a new slide as container; it has no Wipe, so changing to
        /// it never animates.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() => new TransitionerSlide();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The old slide is the first removed item's container; if that item is gone from
            // Items, IndexOf gives -1 and Slide returns null.
            var from = e.RemovedItems.Count > 0 ? Slide(Items.IndexOf(e.RemovedItems[0])) : null;
            Show(from, Slide(SelectedIndex));
        }

        private TransitionerSlide Slide(int index)
        {
            return index < 0 ? null : ItemContainerGenerator.ContainerFromIndex(index) as TransitionerSlide;
        }

        private void Show(TransitionerSlide from, TransitionerSlide to)
        {
            foreach (var slide in Enumerable.Range(0, Items.Count).Select(Slide).Where(s => s != null))
                slide.Visibility = slide == to || slide == from ? Visibility.Visible : Visibility.Hidden;
            if (to == null)
                return;
            if (from != null && to.Wipe != null)
                to.Wipe.Wipe(from, to, new Point(ActualWidth / 2, ActualHeight / 2), this);
            else
            {
                // A slide left by a wipe may still hold that wipe's opacity.
                to.BeginAnimation(OpacityProperty, null);
                to.Opacity = 1;
                Stack(to);
                if (from != null)
                    from.Visibility = Visibility.Hidden;
            }
        }

        public void Stack(params TransitionerSlide[] highestToLowest)
        {
            // A higher Z index draws on top: for (a, b), a gets 2 and b gets 1.
            for (var i = 0; i < highestToLowest.Length; i++)
                Panel.SetZIndex(highestToLowest[i], highestToLowest.Length - i);
        }
    }
}
