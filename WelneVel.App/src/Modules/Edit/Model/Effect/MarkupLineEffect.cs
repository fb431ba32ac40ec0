/*
 * Arrow markup: the shape's box, thickness and direction feed UpdateGeometry, which builds a
 * closed arrow outline inside the box and publishes it as Geometry. Every setter notifies on a
 * real change and then rebuilds. The outline points come from the toolkit's GeometryHelper, while
 * this class picks the endpoints and wing sizes.
 */
using System.Windows;
using System.Windows.Media;
using LiteDB;
using TY.WPF.ToolKit.Geometry;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class MarkupLineEffect : EffectMarkupModel
	{
		private double leftInCanvas;
		private double topInCanvas;
		private double width;
		private double height;
		private int markupThickness;
		/// <summary>
		/// Picks which corner the arrow points to; changing it rebuilds the geometry.
		/// </summary>
		private MarkupArrowLineCreateDirection arrowDirection;
		public override double LeftInCanvas
		{
			get => leftInCanvas;
			set
			{
				if (value != leftInCanvas)
				{
					leftInCanvas = value;
					OnPropertyChanged("LeftInCanvas");
					UpdateGeometry();
				}
			}
		}

		public override double TopInCanvas
		{
			get => topInCanvas;
			set
			{
				if (value != topInCanvas)
				{
					topInCanvas = value;
					OnPropertyChanged("TopInCanvas");
					UpdateGeometry();
				}
			}
		}

		public override double Width
		{
			get => width;
			set
			{
				if (value != width)
				{
					width = value;
					OnPropertyChanged("Width");
					UpdateGeometry();
				}
			}
		}

		public override double Height
		{
			get => height;
			set
			{
				if (value != height)
				{
					height = value;
					OnPropertyChanged("Height");
					UpdateGeometry();
				}
			}
		}

		public override int MarkupThickness
		{
			get => markupThickness;
			set
			{
				if (value != markupThickness)
				{
					markupThickness = value;
					OnPropertyChanged("MarkupThickness");
					UpdateGeometry();
				}
			}
		}

		/// <summary>箭头方向</summary>
		public MarkupArrowLineCreateDirection ArrowDirection
		{
			get => arrowDirection;
			set
			{
				if (value != arrowDirection)
				{
					arrowDirection = value;
					OnPropertyChanged("ArrowDirection");
					UpdateGeometry();
				}
			}
		}

		private PathGeometry geometry;

		[BsonIgnore]
		public PathGeometry Geometry
		{
			get => geometry;
			set
			{
				if (Equals(geometry, value))
				{
					return;
				}

				geometry = value;
				OnPropertyChanged("Geometry");
			}
		}

		private void UpdateGeometry()
		{
			// The box needs more than 40 in each direction because 20 is inset on every side
			// below.
			if (Width <= 40 || Height <= 40 || MarkupThickness <= 0)
			{
				return;
			}

			// With Width 140 and Height 100 the arrow bounds are (20,20) sized 100 by 60.
			var arrowBounds = new Rect(20, 20, Width - 40, Height - 40);

			Point arrowStartPoint = default;
			Point arrowEndPoint = default;
			// Each direction names the corner the arrow ends at; it starts at the opposite corner.
			// With the bounds above, TopRight runs from (20,80) to (120,20). A value outside these
			// four cases leaves both points at (0,0).
			switch (ArrowDirection)
			{
				case MarkupArrowLineCreateDirection.TopLeft:
					arrowStartPoint = new Point(arrowBounds.BottomRight.X, arrowBounds.BottomRight.Y);
					arrowEndPoint = new Point(arrowBounds.TopLeft.X, arrowBounds.TopLeft.Y);
					break;
				case MarkupArrowLineCreateDirection.TopRight:
					arrowStartPoint = new Point(arrowBounds.BottomLeft.X, arrowBounds.BottomLeft.Y);
					arrowEndPoint = new Point(arrowBounds.TopRight.X, arrowBounds.TopRight.Y);
					break;
				case MarkupArrowLineCreateDirection.BottomRight:
					arrowStartPoint = new Point(arrowBounds.TopLeft.X, arrowBounds.TopLeft.Y);
					arrowEndPoint = new Point(arrowBounds.BottomRight.X, arrowBounds.BottomRight.Y);
					break;
				case MarkupArrowLineCreateDirection.BottomLeft:
					arrowStartPoint = new Point(arrowBounds.TopRight.X, arrowBounds.TopRight.Y);
					arrowEndPoint = new Point(arrowBounds.BottomLeft.X, arrowBounds.BottomLeft.Y);
					break;
			}

			Point mStartPoint = default;
			Point[] mSubPoints = null;

			// The longer side of the bounds caps both the wing thickness and the extra wing
			// length.
			double arrowLineBoundsLen = System.Math.Max(arrowBounds.Width, arrowBounds.Height);
			double wingThickness = System.Math.Min(MarkupThickness, arrowLineBoundsLen);
			// With a longer side of 100 and thickness 4: wing thickness 4, wing length 4 + 16 =
			// 20, wing width 10.
			double wingLength = wingThickness + System.Math.Min(16, arrowLineBoundsLen);
			double wingWidth = wingLength / 2;

			// The helper returns the outline's first point and the remaining points through out
			// parameters.
			GeometryHelper.CreateArrowLinePoints(
				arrowStartPoint.X, arrowStartPoint.Y, arrowEndPoint.X, arrowEndPoint.Y,
				0, 0,
				wingLength, wingWidth, wingThickness,
				out mStartPoint, out mSubPoints);

			// One closed, stroked polyline figure draws the whole arrow.
			Geometry = new PathGeometry(new[]
			{
				new PathFigure(mStartPoint, new[]{new PolyLineSegment(mSubPoints, true) }, true)
			});
		}
	}
}
