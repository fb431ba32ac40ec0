using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WelneVel.DrawingBoard.BasicElements.Shapes.View;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel
{
    /// <summary>
    /// Puts shapes on the current page: ink the recogniser names (Circle, Ellipse, polygons by hot
    /// points) and the toolbar's shapes and lines (by their Chinese names), drawn by a drag on the
    /// page once CreateShapeByMouseMove has picked one.
    /// </summary>
    public class ShapeManager
    {
        private static readonly string[] LineNames = { "虚线", "直线", "单箭头", "双箭头", "贝塞尔单箭头", "贝塞尔双箭头", "弧线" };

        public static ShapeManager Instance { get; } = new ShapeManager();

        /// <summary>
        /// Called with each shape item created, so the toolbar can give it its colours.
        /// </summary>
        public Action<DesignerItem> PostShapeItem { get; set; }

        /// <summary>
        /// Makes the next drag on canvas draw the shape or line named shapeName.
        /// </summary>
        public void CreateShapeByMouseMove(string shapeName, DesignerCanvas canvas)
        {
            canvas.DrawShapeName = shapeName;
        }

        /// <summary>
        /// Adds the shape named shapeName over the hot points to the current page. Lines run from
        /// the first hot point to the last. Returns false when there is no page or the name draws
        /// nothing.
        /// </summary>
        public bool CreateShape(string shapeName, PointCollection hotPoints, Point center, Color color, double thickness)
        {
            var canvas = Course.Instance.CurrentBoard?.DesingerCanvas;
            if (canvas == null || hotPoints == null || hotPoints.Count == 0)
            {
                return false;
            }
            double left = hotPoints.Min(p => p.X), top = hotPoints.Min(p => p.Y);
            double width = Math.Max(hotPoints.Max(p => p.X) - left, 10), height = Math.Max(hotPoints.Max(p => p.Y) - top, 10);
            Vector offset = new Vector(left, top);
            DesignerItem item;
            if (LineNames.Contains(shapeName))
            {
                var vm = new NodeLineViewModel { LineName = shapeName };
                item = canvas.CreateDesignerItem(new TwoNodeLine { DataContext = vm }, DesignerItemType.twoNodesLine, Point.Add(new Point(left, top), new Vector(-vm.ThumbWidth / 2, -vm.ThumbWidth / 2)), shapeName);
                item.Width = width + vm.ThumbWidth;
                item.Height = height + vm.ThumbWidth;
                item.IsFixScale = false;
                vm.Item = item;
                vm.LineModel.LineStroke = new SolidColorBrush(color);
                vm.LineModel.LineStrokeThickness = thickness;
                vm.SetEnds(hotPoints[0] - offset, hotPoints[hotPoints.Count - 1] - offset);
            }
            else
            {
                var vm = new CommonShapeViewModel(shapeName);
                item = canvas.CreateDesignerItem(new CommonShape { DataContext = vm }, DesignerItemType.normalShape, new Point(left, top), shapeName);
                item.Width = width;
                item.Height = height;
                vm.Item = item;
                vm.CreateNormalPath(shapeName);
                if (vm.ShapeModel.ShapeGraph != null)
                {
                    vm.ApplyPen(color, thickness);
                }
                else
                {
                    var points = new PointCollection(hotPoints.Select(p => p - offset));
                    vm.CreateNormalPath(shapeName, points, center - offset, color, thickness);
                }
                if (vm.ShapeModel.ShapeGraph == null)
                {
                    canvas.SelectionService.SelectItem(item);
                    canvas.Delete_Executed(null, null);
                    return false;
                }
                // Regular shapes keep their height-to-width ratio (ItemSacle) when made and resized.
                item.IsFixScale = item.ItemSacle > 0;
                if (item.IsFixScale)
                {
                    item.Height = item.Width * item.ItemSacle;
                }
            }
            PostShapeItem?.Invoke(item);
            return true;
        }
    }
}
