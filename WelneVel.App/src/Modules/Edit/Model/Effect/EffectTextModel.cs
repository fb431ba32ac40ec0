/*
 * Text effect model: stroke colour and thickness, fill colour and font size are stored with change
 * notification, while the select-all and drag flags are UI state that LiteDB skips. Changing the
 * font size also rewrites the stroke thickness, so the stroke always ends up derived from the
 * latest font size.
 */
using System;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model.Effect
{
	public class EffectTextModel : CutEffectModel
	{
		private string characterStrokenColorString = string.Empty;
		public string CharacterStrokenColorString
		{
			get => characterStrokenColorString;
			set
			{
				if (value != characterStrokenColorString)
				{
					characterStrokenColorString = value;
					OnPropertyChanged("CharacterStrokenColorString");
				}
			}
		}

		private double characterStrokenThickness;
		public double CharacterStrokenThickness
		{
			get => characterStrokenThickness;
			set
			{
				if (value != characterStrokenThickness)
				{
					characterStrokenThickness = value;
					OnPropertyChanged("CharacterStrokenThickness");
				}
			}
		}

		private string characterFillColorString = string.Empty;
		public string CharacterFillColorString
		{
			get => characterFillColorString;
			set
			{
				if (value != characterFillColorString)
				{
					characterFillColorString = value;
					OnPropertyChanged("CharacterFillColorString");
				}
			}
		}

		private int characterFontSize;
		public int CharacterFontSize
		{
			get => characterFontSize;
			set
			{
				if (value != characterFontSize)
				{
					characterFontSize = value;
					OnPropertyChanged("CharacterFontSize");

					// Stroke follows (size / 20)², capped at 2: size 10 gives 0.25, 20 gives 1, 28
					// gives 1.96, 29 or more gives 2. It goes through the property, so its own
					// notification fires and any stroke thickness set earlier is replaced.
					var w = System.Math.Min(Math.Pow(characterFontSize / 20.0, 2), 2);
					CharacterStrokenThickness = w;
				}
			}
		}

		private bool isSelectAllText;
		/// <summary>选中所有文字</summary>
		[BsonIgnore]
		public bool IsSelectAllText
		{
			get => isSelectAllText;
			set
			{
				if (value != isSelectAllText)
				{
					isSelectAllText = value;
					OnPropertyChanged("IsSelectAllText");
				}
			}
		}

		/// <summary>
		/// Starts true, and since LiteDB skips it, every reloaded model starts true again.
		/// </summary>
		private bool isIgnoreDrag = true;
		/// <summary>Grid.TouchDown时设置为false(为了解决拖拽文字时TextBox会取得焦点问题)，Grid.MouseLeftButtonUp时还原</summary>
		[BsonIgnore]
		public bool IsIgnoreDrag
		{
			get => isIgnoreDrag;
			set
			{
				if (isIgnoreDrag == value)
				{
					return;
				}

				isIgnoreDrag = value;
				OnPropertyChanged("IsIgnoreDrag");
			}
		}
	}
}
