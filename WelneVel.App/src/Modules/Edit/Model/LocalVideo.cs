/*
 * Bindable record of a local video: file name, duration in milliseconds, rotation in degrees,
 * width and height, with IsLast and ThumbnailPath kept out of LiteDB storage. The thumbnail name
 * is derived from the file name on each read.
 */
using System;
using System.IO;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model
{
	public class LocalVideo : System.ComponentModel.INotifyPropertyChanged
	{
		public LocalVideo()
		{
		}
		private bool isLast;
		/// <summary>最后添加视频</summary>
		[BsonIgnore]
		public bool IsLast
		{
			get => isLast;
			set
			{
				if (isLast == value)
				{
					return;
				}

				isLast = value;
				this.OnPropertyChanged("IsLast");
			}
		}

		private string fileName;
		/// <summary>文件名</summary>
		public string FileName
		{
			get => fileName;
			set
			{
				if (string.Equals(fileName, value, StringComparison.Ordinal))
				{
					return;
				}

				fileName = value;
				// ThumbnailPath depends on FileName, so its change is raised first.
				this.OnPropertyChanged("ThumbnailPath");
				this.OnPropertyChanged("FileName");
			}
		}

		/// <summary>
		/// "v\clip.mp4" gives "clip.jpg", dropping folder and extension; a null FileName gives
		/// ".jpg".
		/// </summary>
		[BsonIgnore]
		public string ThumbnailPath => Path.GetFileNameWithoutExtension(this.FileName) + ".jpg";

		private int duration;
		/// <summary>视频总时长，单位：（毫秒）</summary>
		public int Duration
		{
			get => duration;
			set
			{
				if (duration == value)
				{
					return;
				}

				duration = value;
				this.OnPropertyChanged("Duration");
			}
		}

		private int rotate;
		/// <summary>加工旋转视频，单位：（度）</summary>
		public int Rotate
		{
			get => rotate;
			set
			{
				if (rotate == value)
				{
					return;
				}

				rotate = value;
				this.OnPropertyChanged("Rotate");
			}
		}

		/// <summary>
		/// Width and Height are plain auto-properties and raise no PropertyChanged.
		/// </summary>
		public int Width { get; set; }

		public int Height { get; set; }

		#region INotifyPropertyChanged

		[field: NonSerialized] public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion INotifyPropertyChanged
	}
}
