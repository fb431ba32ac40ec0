/*
 * Extension helpers for the edit module: two methods that map between a clip and its position in
 * the clip list ordered by StartPosition, an integer round-up, a 16:9 width calculator, and
 * file-name checks for audio and video extensions. Both list methods sort a fresh view on each
 * call and leave the collection's own order alone, so an index from ViewIndexOf matches
 * GetIndexOfView, not the collection's indexer.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using WelneVel.App.Modules.Edit.Model;

namespace WelneVel.App.Modules.Edit.Extensions
{
	public static class VideoModelExtension
	{
		/// <summary>判断模型在列表中的位置</summary>
		public static int ViewIndexOf(this ObservableCollection<CutVideoModel> cutVideoList, BaseTimeModel cutVideoModel)
		{
			// Stays -1 when the model is not found, including on an empty list.
			var searchIndex = -1;
			var i = 0;
			foreach (var item in cutVideoList.OrderBy(c => c.StartPosition))
			{
				if (cutVideoModel == item)
				{
					searchIndex = i;
					break;
				}

				i++;
			}

			return searchIndex;
		}

		/// <summary>获取列表中的某一index处的模型</summary>
		public static BaseTimeModel GetIndexOfView(this ObservableCollection<CutVideoModel> cutVideoList, int index)
		{
			// Stays null for a negative index or one at or past the count.
			BaseTimeModel searchBase = null;
			var i = 0;
			foreach (var item in cutVideoList.OrderBy(c => c.StartPosition))
			{
				if (index == i)
				{
					searchBase = item;
					break;
				}

				i++;
			}

			return searchBase;
		}

		/// <summary>整除100，不被整除加100</summary>
		public static int GetDivisibleInt(this int src, int divisor = 100)
		{
			// Always adds at least one divisor: 250 gives 100 - 50 + 250 = 300, and 300 gives 400.
			// A divisor of 0 throws DivideByZeroException.
			return divisor - (src % divisor) + src;
		}

		/// <summary>根据高度获取16:9宽度</summary>
		public static int Get16v9Width(this int height)
		{
			// The float product is truncated, then raised to even: height 100 gives 177.7, then
			// 177, then 178.
			var width = (int)(16.0f / 9 * height);
			if (width % 2 != 0)
			{
				width++;
			}
			return width;
		}

		/// <summary>是否为音频文件</summary>
		public static bool IsAudio(this string fileName)
		{
			var list = new System.Collections.Generic.List<string>()
			{
				"*.mp3",
				"*.wma",
				"*.aac",
				"*.wav",
				"*.m4a",
				"*.ogg",
				"*.flac"
			};
			var ext = Path.GetExtension(fileName);
			// A null name, or one with no extension, counts as not audio.
			if (string.IsNullOrEmpty(ext))
			{
				return false;
			}
			// The extension keeps its dot, e.g. ".mp3", and must end a pattern, in any case.
			return list.Find(a => a.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) != null;
		}

		/// <summary>是否为视频文件</summary>
		public static bool IsVideo(this string fileName)
		{
			var list = new System.Collections.Generic.List<string>()
			{
				"*.rm",
				"*.rmvb",
				"*.flv",
				"*.avi",
				"*.mp4",
				"*.mkv",
				"*.wmv",
				"*.mpg",
				"*.asf",
				"*.webm",
				"*.mov",
				"*.f4v",
				"*.3gp",
			};
			var ext = Path.GetExtension(fileName);
			if (string.IsNullOrEmpty(ext))
			{
				return false;
			}
			return list.Find(a => a.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) != null;
		}
	}
}
