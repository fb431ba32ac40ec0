/*
 * A WPF value converter that returns Uniform stretch for null, unparsable or narrow widths and
 * None for wider ones.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using WelneVel.Windows.Data;

namespace WelneVel.App.Modules.Camera
{
	public class WidthToStretchConverterExtension : ValueConverterExtension
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return Stretch.Uniform;
			}

			double width = 0;
			if (!double.TryParse(value.ToString(), out width))
			{
				return Stretch.Uniform;
			}

			// Widths under 580 are scaled to fit, so 579.9 gives Uniform and 580 gives None.
			if (width < 580)
			{
				return Stretch.Uniform;
			}

			return Stretch.None;
		}
	}
}
