/*
 * Mosaic image effect storing an image file URI with change notification; IsUniform is always
 * false and not stored.
 */
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class MosaicImageModel : CutEffectModel
	{
		private string imageFileUriString = string.Empty;
		public string ImageFileUriString
		{
			get => imageFileUriString;
			set
			{
				if (value != imageFileUriString)
				{
					imageFileUriString = value;
					OnPropertyChanged("ImageFileUriString");
				}
			}
		}

		[BsonIgnore]
		public override bool IsUniform => false;
	}
}
