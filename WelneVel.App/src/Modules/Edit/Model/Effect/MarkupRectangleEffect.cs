/*
 * Rectangle markup drawn as a frame: a group of the full box and a box inset by the thickness.
 * Because a GeometryGroup fills with the even-odd rule by default, only the band between the two
 * boxes is filled. Position, size and thickness setters notify on a real change and then rebuild.
 */
using System.Windows;
using System.Windows.Media;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class MarkupRectangleEffect : EffectMarkupModel
	{
		private double leftInCanvas;
		private double topInCanvas;
		private double width;
		private double height;
		/// <summary>
		/// This field, not the base class's, backs the overridden thickness.
		/// </summary>
		private int markupThickness;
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

		private GeometryGroup geometry;

		[BsonIgnore]
		public GeometryGroup Geometry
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
			// Sizes at or below twice the thickness keep the previous Geometry. A zero thickness
			// with positive size passes and yields two identical rectangles.
			if (Width <= 2 * MarkupThickness || Height <= 2 * MarkupThickness)
			{
				return;
			}

			// PropertyChanged fires when the empty group is assigned; the two rectangles are added
			// afterwards through the getter.
			Geometry = new GeometryGroup();
			Geometry.Children.Add(new RectangleGeometry(new Rect(new Point(0, 0), new Size(Width, Height))));
			// Width 100, Height 50, thickness 4 gives an outer box 100 by 50 and an inner box at
			// (4,4) sized 92 by 42.
			Geometry.Children.Add(new RectangleGeometry(new Rect(new Point(MarkupThickness, MarkupThickness), new Size(Width - 2 * MarkupThickness, Height - 2 * MarkupThickness))));
		}
	}
}
