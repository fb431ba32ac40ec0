/*
 * Ellipse markup whose outline geometry is rebuilt after each change to position, size or
 * thickness. Each of these properties keeps its own backing field and, on a real change, notifies
 * and then calls UpdateGeometry. Geometry is not stored by LiteDB.
 */
using System.Windows;
using System.Windows.Media;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class MarkupEllipseEffect : EffectMarkupModel
	{
		private double leftInCanvas;
		private double topInCanvas;
		private double width;
		private double height;
		/// <summary>
		/// Replaces the base class's thickness storage; the overridden property here reads and
		/// writes this field.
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

		private EllipseGeometry geometry;

		[BsonIgnore]
		public EllipseGeometry Geometry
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
			// Sizes that fail these checks keep the previous Geometry, which is null until a valid
			// size exists.
			if (Width <= 0 || Height <= 0 || MarkupThickness <= 0)
			{
				return;
			}
			// Keeps both radii below positive: a width of 10 with thickness 5 is rejected here.
			if (Width <= MarkupThickness * 2 || Height <= MarkupThickness * 2)
			{
				return;
			}

			// Coordinates are local to the shape's own box, so Left and Top do not enter it. Width
			// 100, Height 60 and thickness 5 give centre (50,30) and radii 45 and 25.
			Geometry = new EllipseGeometry(new Point(Width / 2, Height / 2), Width / 2 - MarkupThickness, Height / 2 - MarkupThickness);
		}
	}
}
