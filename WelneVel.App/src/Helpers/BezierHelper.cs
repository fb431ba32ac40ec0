using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Adds pen points to an InkCanvas as smoothed strokes: between two points a quadratic Bézier
    /// through their midpoints replaces the straight segment.
    /// </summary>
    public static class BezierHelper
    {
        public static void AddNewStroke(StylusPointCollection points, InkCanvas canvas)
        {
            if (points.Count == 0)
            {
                return;
            }
            canvas.Strokes.Add(new Stroke(Smooth(null, points), canvas.DefaultDrawingAttributes.Clone()));
        }

        /// <summary>
        /// Appends the points to the last stroke; with no stroke yet, starts one.
        /// </summary>
        public static void AddContinueStroke(StylusPointCollection points, InkCanvas canvas)
        {
            var last = canvas.Strokes.LastOrDefault();
            if (last == null)
            {
                AddNewStroke(points, canvas);
                return;
            }
            var previous = last.StylusPoints[last.StylusPoints.Count - 1];
            last.StylusPoints.Add(Smooth(previous, points));
        }

        private static StylusPointCollection Smooth(StylusPoint? previous, StylusPointCollection points)
        {
            var result = new StylusPointCollection();
            var all = new StylusPointCollection();
            if (previous.HasValue)
            {
                all.Add(previous.Value);
            }
            all.Add(points);
            if (!previous.HasValue)
            {
                result.Add(all[0]);
            }
            for (var i = 1; i < all.Count; i++)
            {
                var p0 = i > 1 ? Mid(all[i - 2], all[i - 1]) : all[i - 1];
                var control = all[i - 1];
                var p2 = Mid(all[i - 1], all[i]);
                for (var t = 0.25; t <= 1.0; t += 0.25)
                {
                    var x = (1 - t) * (1 - t) * p0.X + 2 * (1 - t) * t * control.X + t * t * p2.X;
                    var y = (1 - t) * (1 - t) * p0.Y + 2 * (1 - t) * t * control.Y + t * t * p2.Y;
                    result.Add(new StylusPoint(x, y, all[i].PressureFactor));
                }
            }
            if (all.Count > 1)
            {
                result.Add(all[all.Count - 1]);
            }
            return result;
        }

        private static StylusPoint Mid(StylusPoint a, StylusPoint b)
        {
            return new StylusPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.PressureFactor + b.PressureFactor) / 2);
        }
    }
}
