using System;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.Model
{
    /// <summary>
    /// Laser-pointer ink: a glowing line (a wide, faint halo under the line). Only one exists at a
    /// time; the ink canvas disposes the old one and removes it, and a disposed one draws nothing.
    /// </summary>
    public class CustomStrokeLaserPen : Stroke, IDisposable
    {
        private bool _disposed;

        public CustomStrokeLaserPen(StylusPointCollection points) : base(points)
        {
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (_disposed) return;
            var halo = drawingAttributes.Clone();
            halo.Width *= 3;
            halo.Height *= 3;
            var color = halo.Color;
            color.A = 0x50;
            halo.Color = color;
            base.DrawCore(drawingContext, halo);
            base.DrawCore(drawingContext, drawingAttributes);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
