/*
 * Common base for markup shapes, holding colour, thickness and opacity with change notification;
 * MarkupThickness is virtual so the shape subclasses can replace it with their own storage and
 * redraw on change.
 */
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class EffectMarkupModel : CutEffectModel
	{
		private int markupThickness;
		public string MarkupColorString
		{
			get => markupColorString;
			set
			{
				if (value != markupColorString)
				{
					markupColorString = value;
					OnPropertyChanged("MarkupColorString");
				}
			}
		}

		public virtual int MarkupThickness
		{
			get => markupThickness;
			set
			{
				if (value != markupThickness)
				{
					markupThickness = value;
					OnPropertyChanged("MarkupThickness");
				}
			}
		}
		private string markupColorString = string.Empty;

		private double markupOpacity;
		public double MarkupOpacity
		{
			get => markupOpacity;
			set
			{
				if (value != markupOpacity)
				{
					markupOpacity = value;
					OnPropertyChanged("MarkupOpacity");
				}
			}
		}
	}
}
