/*
 * Bindable avatar record saved with LiteDB: only ThumbnailName and OriginName are stored, while
 * IsLast, IsDefault and both path properties are skipped. The paths are computed on each read from
 * the names, the two flags and the EditorWindow singleton, so each setter also raises
 * PropertyChanged for the paths that depend on it.
 */
using System;
using LiteDB;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.View;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.Edit.Model
{
	public class HeaderModel : System.ComponentModel.INotifyPropertyChanged
	{
		public HeaderModel()
		{
		}
		private bool isLast;
		/// <summary>最后添加头像</summary>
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
				// A last entry has no thumbnail path, so bindings to it must refresh too.
				this.OnPropertyChanged(nameof(ThumbnailPath));
				this.OnPropertyChanged(nameof(IsLast));
			}
		}

		private bool isDefault;
		/// <summary>默认头像</summary>
		[BsonIgnore]
		public bool IsDefault
		{
			get => isDefault;
			set
			{
				if (isDefault == value)
				{
					return;
				}

				isDefault = value;
				// IsDefault changes how both paths are computed.
				this.OnPropertyChanged(nameof(ThumbnailPath));
				this.OnPropertyChanged(nameof(OriginPath));
				this.OnPropertyChanged(nameof(IsDefault));
			}
		}

		private string thumbnailName;
		/// <summary>缩略图文件名</summary>
		public string ThumbnailName
		{
			get => thumbnailName;
			set
			{
				// Ordinal comparison; two nulls count as equal and raise nothing.
				if (string.Equals(thumbnailName, value, StringComparison.Ordinal))
				{
					return;
				}

				thumbnailName = value;
				this.OnPropertyChanged(nameof(ThumbnailPath));
				this.OnPropertyChanged(nameof(ThumbnailName));
			}
		}

		/// <summary>缩略图路径</summary>
		[BsonIgnore]
		public string ThumbnailPath
		{
			get
			{
				// Default entries return the stored name unchanged as their path.
				if (this.IsDefault)
				{
					return this.ThumbnailName;
				}

				// Without an editor window there is no folder to resolve against, so the result is
				// null; a last entry is null as well.
				if (!Singleton<EditorWindow>.HasInstance || this.IsLast)
				{
					return null;
				}

				// Other names are resolved against the editor model's HeaderFolder.
				return Singleton<EditorWindow>.Instance.EditorModel.HeaderFolder.PathCombine(this.ThumbnailName);
			}
		}

		private string originName;
		/// <summary>原图文件名</summary>
		public string OriginName
		{
			get => originName;
			set
			{
				if (string.Equals(originName, value, StringComparison.Ordinal))
				{
					return;
				}

				originName = value;
				this.OnPropertyChanged(nameof(OriginPath));
				this.OnPropertyChanged(nameof(OriginName));
			}
		}

		/// <summary>原图路径</summary>
		[BsonIgnore]
		public string OriginPath
		{
			get
			{
				if (this.IsDefault)
				{
					return this.OriginName;
				}

				// IsLast is not checked here, so a last entry still gets an origin path when the
				// window exists.
				if (!Singleton<EditorWindow>.HasInstance)
				{
					return null;
				}

				return Singleton<EditorWindow>.Instance.EditorModel.HeaderFolder.PathCombine(this.OriginName);
			}
		}

		#region INotifyPropertyChanged

		/// <summary>
		/// The field target puts NonSerialized on the event's hidden delegate field, keeping
		/// subscribers out of binary serialization.
		/// </summary>
		[field: NonSerialized] public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion INotifyPropertyChanged
	}
}
