/*
 * Image effect that stores an image file URI and notifies only on a real change; IsUniform is
 * fixed true and LiteDB does not store it.
 */
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class EffectImageModel : CutEffectModel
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
		public override bool IsUniform { get; } = true;
	}
}
