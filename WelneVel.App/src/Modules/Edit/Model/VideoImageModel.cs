/*
 * Bindable thumbnail frame holding a source file name, a time in the video, the image, a start
 * position and a time unit. Only the image, start position and time unit raise PropertyChanged.
 * Each of those setters returns early on an equal value, comparing the image with object.Equals
 * and the doubles with ==.
 */
using System;
using System.Windows.Media.Imaging;

namespace WelneVel.App.Modules.Edit.Model
{
	public class VideoImageModel : System.ComponentModel.INotifyPropertyChanged
	{
		public VideoImageModel()
		{
		}
		/// <summary>
		/// FileName and AtVideoTime are plain auto-properties and raise no PropertyChanged.
		/// </summary>
		public string FileName { get; set; }

		public int AtVideoTime { get; set; }

		private BitmapImage bitmapImage;

		public BitmapImage BitmapImage
		{
			get => bitmapImage;
			set
			{
				if (object.Equals(bitmapImage, value))
				{
					return;
				}

				bitmapImage = value;
				this.OnPropertyChanged("BitmapImage");
			}
		}

		private double elementStartPosition;
		/// <summary>在视频中的起始位置-相对测试条的位置</summary>
		public double ElementStartPosition
		{
			get => elementStartPosition;
			set
			{
				if (elementStartPosition == value)
				{
					return;
				}

				elementStartPosition = value;
				this.OnPropertyChanged("ElementStartPosition");
			}
		}

		/// <summary>
		/// Starts at 20 until a caller sets another value.
		/// </summary>
		private double timeUnit = 20;
		/// <summary>时间单位</summary>
		public double TimeUnit
		{
			get => timeUnit;
			set
			{
				if (timeUnit == value)
				{
					return;
				}

				timeUnit = value;
				this.OnPropertyChanged("TimeUnit");
			}
		}

		#region INotifyPropertyChanged

		[field: NonSerialized] public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion INotifyPropertyChanged
	}
}
