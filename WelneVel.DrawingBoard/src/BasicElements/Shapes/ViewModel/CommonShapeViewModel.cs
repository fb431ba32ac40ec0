/*
 * Turns a shape label into a WPF Geometry stored in ShapeModel.ShapeGraph, and records four
 * coefficients through SetShapeTextControl. One overload also takes hot points: it builds a
 * circle, an ellipse or a closed polygon from them and then calls ApplyPen. The label-only
 * overload picks a fixed path-markup string and, for some labels, also sets Item.ItemSacle. Both
 * overwrite ShapeName and the same model on this instance, so the latest call wins, and the
 * label-only overload returns this so calls can be chained.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Model.Shape;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel
{
    public partial class CommonShapeViewModel
    {
        #region 字段

        public double HeightDividedWidth;
        /// <summary>
        /// The four coefficients start at Left 0, Top 0, Width 1.0 and Height 1.0, and change only
        /// through SetShapeTextControl. The circle and ellipse branches of the point-based
        /// CreateNormalPath never call it, so those shapes keep whatever values were set before.
        /// </summary>
        public double LeftCoefficient;

        public string ShapeName = "";
        /// <summary>
        /// Created with the field so ShapeModel.ShapeGraph can be assigned right after
        /// construction; the public setter can replace it, including with null.
        /// </summary>
        private CommonShapeDataModel shapeModel = new CommonShapeDataModel();
        public double TopCoefficient;
        public double WidthCoefficient = 1.0, HeightCoefficient = 1.0;

        #endregion

        #region 构造方法

        public CommonShapeViewModel(string shapeName)
        {
        }

        public CommonShapeViewModel()
        {
        }

        #endregion


        #region 工程属性

        public DesignerItem Item { get; set; }
        public CommonShapeDataModel ShapeModel
        {
            get { return shapeModel; }
            set { shapeModel = value; }
        }

        #endregion

        /// <summary>
        /// Stores the values exactly as given, with no range check. Every call in this class passes
        /// fractions between 0 and 1, for example 0.5, 0.5, 0, 0.5 for a polygon built from hot
        /// points.
        /// </summary>
        public void SetShapeTextControl(double width, double height, double left, double top)
        {
            WidthCoefficient = width;
            HeightCoefficient = height;
            LeftCoefficient = left;
            TopCoefficient = top;
        }

        /// <summary>
        /// Reads the first four hot points as left, up, right and down, in that order. Each radius
        /// is half the distance between one opposite pair and is computed separately, so unequal
        /// pairs give an ellipse around the given center.
        /// </summary>
        private Geometry CreateCircle(PointCollection hotPoints, Point Center)
        {
            // With fewer than four points it returns null, and CreateNormalPath stores that null
            // in ShapeGraph; points after the fourth are ignored.
            if (hotPoints.Count < 4)
            {
                return null;
            }
            double rx = 0.0, ry = 0.0;
            Point left = hotPoints[0];
            Point up = hotPoints[1];
            Point right = hotPoints[2];
            Point down = hotPoints[3];
            Vector X = new Vector(left.X, left.Y) - new Vector(right.X, right.Y);
            Vector Y = new Vector(up.X, up.Y) - new Vector(down.X, down.Y);
            // Example: left (0,5) and right (10,5) give X = (-10,0), whose length is 10, so rx is
            // 5. Up (5,0) and down (5,6) give ry 3.
            rx = X.Length / 2;
            ry = Y.Length / 2;
            return new EllipseGeometry(Center, rx, ry);
        }

        /// <summary>
        /// The labels "Circle" and "Ellipse" get dedicated builders, and any other label becomes a
        /// closed polygon through the points in their given order. ApplyPen runs after the geometry
        /// on every branch.
        /// </summary>
        public void CreateNormalPath(string pathName, PointCollection hotPoints, Point center, Color color, double thickness)
        {
            ShapeName = pathName;
            switch (pathName)
            {
                case "Circle":
                    ShapeModel.ShapeGraph = CreateCircle(hotPoints, center);
                    break;
                case "Ellipse":
                    ShapeModel.ShapeGraph = CreateEllipse(hotPoints, center);
                    break;
                default:
                    // Example: points (0,0), (10,0) and (5,8) produce "M 0,0 10,0 5,8 Z", a closed
                    // triangle.
                    string dataString = "M ";
                    foreach (var item in hotPoints)
                    {
                        // InvariantCulture keeps '.' as the decimal mark and ',' between X and Y,
                        // so Geometry.Parse reads the string the same way under any system locale.
                        dataString += item.ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    dataString += "Z";
                    ShapeModel.ShapeGraph = Geometry.Parse(dataString);
                    SetShapeTextControl(0.5, 0.5, 0, 0.5);
                    break;
            }
            ApplyPen(color, thickness);
        }

        /// <summary>
        ///     在已有类的基础上添加静态方式的创建形状
        /// </summary>
        public CommonShapeViewModel CreateNormalPath(string pathName)
        {
            // A label that matches no case leaves ShapeGraph, the coefficients and Item untouched,
            // but ShapeName is still replaced and this is still returned.
            ShapeName = pathName;
            switch (pathName)
            {
                case "空心箭头":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,5 0,15 40,15 40,20 50,10 40,0 40,5 Z");
                    SetShapeTextControl(0.9, 0.5, 0.0, 0.25);
                    break;
                case "圆形":
                    // The arc starts at (0,10) and ends one unit lower at (0,11) with the
                    // large-arc flag set, so it sweeps almost a full circle before Z closes the
                    // gap.
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,10 A 10,10 6.3 1 1 0,11 Z");
                    // Item is dereferenced without a null check, so for this label and every other
                    // label that sets ItemSacle, Item must be assigned first or a
                    // NullReferenceException is thrown.
                    Item.ItemSacle = 1;
                    SetShapeTextControl(0.7, 0.7, 0.15, 0.15);
                    break;
                case "正方形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,0 17,0 17,17 0,17 Z");
                    Item.ItemSacle = 1;
                    SetShapeTextControl(1, 1, 0, 0);
                    break;
                case "正三角形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,5.1 3,0 6,5.1 Z");
                    Item.ItemSacle = 0.8660254038;
                    SetShapeTextControl(0.5, 0.5, 0.25, 0.5);
                    break;
                case "正五边形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 9,2 17,7 14,15 4,15 1,7 Z");
                    Item.ItemSacle = 0.9510565163;
                    SetShapeTextControl(0.6, 0.64, 0.2, 0.36);
                    break;
                case "正六边形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 3,0 8,0 10.5,4.33 8,8.66 3,8.66 0.5,4.33 Z");
                    Item.ItemSacle = 0.8660254038;
                    SetShapeTextControl(0.75, 0.5, 0.125, 0.25);
                    break;
                case "等腰直角三角形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,0 0,5 5,5 Z");
                    Item.ItemSacle = 1;
                    SetShapeTextControl(0.5, 0.5, 0, 0.5);
                    break;
                case "椭圆":
                    ShapeModel.ShapeGraph = Geometry.Parse("M12.834,12.448 C12.834,19.046698 10.07294,24.396 6.667,24.396 C3.2610599,24.396 0.5,19.046698 0.5,12.448 C0.5,5.8493018 3.2610599,0.5 6.667,0.5 C10.07294,0.5 12.834,5.8493018 12.834,12.448 z");
                    SetShapeTextControl(0.7, 0.7, 0.15, 0.15);
                    break;
                case "圆角矩形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M0.5,4.667 C0.5,2.3656294 2.3656294,0.5 4.667,0.5 L19.666,0.5 C21.967371,0.5 23.833,2.3656294 23.833,4.667 L23.833,19.666 C23.833,21.967371 21.967371,23.833 19.666,23.833 L4.667,23.833 C2.3656294,23.833 0.5,21.967371 0.5,19.666 z");
                    SetShapeTextControl(0.9, 0.9, 0.05, 0.05);
                    break;
                case "矩形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M0.5,0.5 L13.167,0.5 L13.167,23.833 L0.5,23.833 z");
                    SetShapeTextControl(1, 1, 0, 0);
                    break;
                case "直角三角形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,0 0,3 5,3 Z");
                    SetShapeTextControl(0.5, 0.5, 0, 0.5);
                    break;
                case "三角形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M482.83333,8 L488.125,31.5 506.83339,31.5 z");
                    SetShapeTextControl(0.25, 0.5, 0.25, 0.5);
                    break;
                case "半圆形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 0,10 A 5,5 3.1415 0 1 10,10 Z");
                    SetShapeTextControl(0.7, 0.7, 0.15, 0.3);
                    break;
                case "菱形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 5,0 10,5 5,10 0,5 Z");
                    SetShapeTextControl(0.5, 0.5, 0.25, 0.25);
                    break;
                case "梯形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 11,7 14,15 4,15 7,7 Z");
                    SetShapeTextControl(0.5, 0.75, 0.25, 0.25);

                    break;
                case "平行四边形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 17,7 14,15 4,15 7,7 Z");
                    SetShapeTextControl(0.5, 1, 0.25, 0);
                    break;
                case "五角星形":
                    ShapeModel.ShapeGraph = Geometry.Parse("M 9,2 11,7 17,7 12,10 14,15 9,12 4,15 6,10 1,7 7,7 Z");
                    Item.ItemSacle = 0.9510565163;
                    SetShapeTextControl(0.378, 0.38, 0.311, 0.378);
                    break;
                case "对号":
                    ShapeModel.ShapeGraph = Geometry.Parse("M286.62504,60.042034 L293.23289,69.799349 311.04231,52.708538 308.59587,50.03056 293.5454,64.331288 289.30397,57.903002 z");
                    SetShapeTextControl(0, 0, 0,0);
                    break;
                case "错号":
                    ShapeModel.ShapeGraph = Geometry.Parse("M330.50003,47.582679 L339.54614,56.415969 348.83379,47.539492 351.43378,50.276054 342.42594,59.499171 351.36881,68.628744 348.74894,71.415313 339.5359,62.342582 330.50003,71.498309 327.58357,68.667392 336.62489,59.561492 327.66687,50.416225 z");
                    SetShapeTextControl(0, 0, 0, 0);
                    break;
                case "椭圆气泡":
                    ShapeModel.ShapeGraph = Geometry.Parse("M24.5,12.5 C24.5,18.130107 19.938064,22.796162 14.708,24.090582 14.708,24.090582 9.9996667,32.345253 9.9996667,32.345253 9.9996667,32.345253 9.5864626,24.143857 9.5864626,24.143857 4.3669666,22.842041 0.5,18.12261 0.5,12.5 0.5,5.872583 5.872583,0.5 12.5,0.5 19.127417,0.5 24.5,5.872583 24.5,12.5 z");
                    SetShapeTextControl(0.8, 0.42, 0.1, 0.16);
                    break;
            }
            // Returning the same instance allows chaining, for example new CommonShapeViewModel {
            // Item = item }.CreateNormalPath(label).
            return this;
        }
    }
}
