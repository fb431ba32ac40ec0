using System;
using System.Windows;

namespace TY.WPF.ToolKit.Geometry
{
    public static class GeometryHelper
    {
        /// <summary>
        /// Outline of an arrow from (x1, y1) to the tip (x2, y2): a shaft startWidth wide at the
        /// tail and endWidth wide where it meets the head, and a head wingLength long and
        /// 2 × wingWidth wide whose back edge is notched wingThickness deep. startPoint is the
        /// first point, subPoints the rest of the closed figure.
        /// </summary>
        public static void CreateArrowLinePoints(double x1, double y1, double x2, double y2,
            double startWidth, double endWidth,
            double wingLength, double wingWidth, double wingThickness,
            out Point startPoint, out Point[] subPoints)
        {
            var length = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            var ux = length > 0 ? (x2 - x1) / length : 1;
            var uy = length > 0 ? (y2 - y1) / length : 0;
            var nx = -uy;
            var ny = ux;

            var baseX = x2 - ux * wingLength;
            var baseY = y2 - uy * wingLength;
            var neckX = baseX + ux * Math.Min(wingThickness, wingLength);
            var neckY = baseY + uy * Math.Min(wingThickness, wingLength);

            startPoint = new Point(x1 + nx * startWidth / 2, y1 + ny * startWidth / 2);
            subPoints = new[]
            {
                new Point(neckX + nx * endWidth / 2, neckY + ny * endWidth / 2),
                new Point(baseX + nx * wingWidth, baseY + ny * wingWidth),
                new Point(x2, y2),
                new Point(baseX - nx * wingWidth, baseY - ny * wingWidth),
                new Point(neckX - nx * endWidth / 2, neckY - ny * endWidth / 2),
                new Point(x1 - nx * startWidth / 2, y1 - ny * startWidth / 2),
            };
        }
    }
}
