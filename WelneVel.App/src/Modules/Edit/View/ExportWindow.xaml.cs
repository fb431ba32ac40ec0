/*
 * Drives a dialog that renders the editor's timeline into one output file and can then upload it.
 * When the window loads, ExportAsync runs _GenerateVideoAsync. That method either copies the first
 * clip as it is, or builds a VikeInterface job from the video, audio, music, effect, mosaic,
 * watermark and header data in the shared EditorModel and polls its progress callback until the
 * job reports done or failed. CurrentState moves through the VisualState values and the bound XAML
 * follows it, while the commands handle retrying, uploading to a chosen chapter, opening the
 * output folder and opening the user's online space. Closing during generation asks for
 * confirmation, interrupts the generator and awaits the task before cancelling _cts, which also
 * stops a running upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TY.WPF.ToolKit;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Edit.Model.Effect;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.View;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Edit.View
{
	#region ExportWindow
	public partial class ExportWindow : Window, INotifyPropertyChanged
	{
		#region Property
		public string WindowTitle
		{
			get { return $"微课通 V{App.DisplayVersionStr}"; }
		}

		/// <summary>
		/// Taken from the EditorWindow singleton in the constructor, so that window must already
		/// exist; every export and upload reads its lists and paths.
		/// </summary>
		private EditorModel EditorModel;
		private double generateProgressValue;
		/// <summary>
		/// Like the other bound properties here, the setter skips PropertyChanged when the value is
		/// unchanged; generation writes progress as a fraction from 0 to 1.
		/// </summary>
		public double GenerateProgressValue
		{
			get { return generateProgressValue; }
			set
			{
				if (generateProgressValue == value) return;
				generateProgressValue = value;
				OnPropertyChanged("GenerateProgressValue");
			}
		}

		private VisualState currentState;
		public VisualState CurrentState
		{
			get { return currentState; }
			set
			{
				if (currentState == value) return;
				currentState = value;
				OnPropertyChanged("CurrentState");
			}
		}

		private string generateErrorText;
		public string GenerateErrorText
		{
			get { return generateErrorText; }
			set
			{
				// Ordinal comparison, so null and an empty string count as different values and
				// switching between them notifies.
				if (string.Equals(generateErrorText, value, StringComparison.Ordinal)) return;
				generateErrorText = value;
				OnPropertyChanged("GenerateErrorText");
			}
		}

		private string generateText;
		public string GenerateText
		{
			get { return generateText; }
			set
			{
				if (string.Equals(generateText, value, StringComparison.Ordinal)) return;
				generateText = value;
				OnPropertyChanged("GenerateText");
			}
		}

		private double uploadProgressValue;
		/// <summary>
		/// Written by the progress callback handed to Upload.UploadAsync and reset to 0 before each
		/// upload.
		/// </summary>
		public double UploadProgressValue
		{
			get { return uploadProgressValue; }
			set
			{
				if (uploadProgressValue == value) return;
				uploadProgressValue = value;
				OnPropertyChanged("UploadProgressValue");
			}
		}

		private string uploadErrorText;
		public string UploadErrorText
		{
			get { return uploadErrorText; }
			set
			{
				if (string.Equals(uploadErrorText, value, StringComparison.Ordinal)) return;
				uploadErrorText = value;
				OnPropertyChanged("UploadErrorText");
			}
		}

		/// <summary>
		/// Cleared while OnOpenNetdiskCommand is working, and restored when it finishes or the
		/// session refresh fails.
		/// </summary>
		private bool canOpendisk = true;
		public bool CanOpendisk
		{
			get { return canOpendisk; }
			set
			{
				if (canOpendisk == value) return;
				canOpendisk = value;
				OnPropertyChanged("CanOpendisk");
			}
		}

		public bool NoLogin => false;//备用

		/// <summary>
		/// Recomputed from the user's platform parameters each time a chapter is chosen for upload.
		/// </summary>
		private bool hasCmsDisk = true;
		public bool HasCmsDisk
		{
			get { return hasCmsDisk; }
			set
			{
				if (hasCmsDisk == value) return;
				hasCmsDisk = value;
				OnPropertyChanged("HasCmsDisk");
			}
		}
		#endregion

		private VikeInterface.OnProgress __callback;
		private Task<bool> __generateTask;
		private ICommand __reGenerateCommand;
		private ICommand __uploadCommand;
		private ICommand __openFolderCommand;
		private ICommand __reUploadCommand;
		private ICommand __openNetdiskCommand;

		/// <summary>
		/// Stored in a field so the delegate passed to StartGenerate stays referenced by the window
		/// while the window lives; the lambda set in _GenerateVideoAsync writes into that call's
		/// locals.
		/// </summary>
		private VikeInterface.OnProgress _callback
		{
			get { return __callback; }
			set
			{
				if (Equals(__callback, value)) return;
				__callback = value;
				OnPropertyChanged("_callback");
			}
		}

		/// <summary>
		/// Held so CloseCommand can tell whether generation is still running and await it before
		/// closing.
		/// </summary>
		private Task<bool> _generateTask
		{
			get { return __generateTask; }
			set
			{
				if (Equals(__generateTask, value)) return;
				__generateTask = value;
				OnPropertyChanged("_generateTask");
			}
		}

		/// <summary>
		/// Cancelled only when the window closes and never recreated; its token is passed to every
		/// upload.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		private string _combinePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", "combine.mp4");

		public ICommand ReGenerateCommand
		{
			get { return __reGenerateCommand; }
			set
			{
				if (Equals(__reGenerateCommand, value)) return;
				__reGenerateCommand = value;
				OnPropertyChanged("ReGenerateCommand");
			}
		}
		public ICommand UploadCommand
		{
			get { return __uploadCommand; }
			set
			{
				if (Equals(__uploadCommand, value)) return;
				__uploadCommand = value;
				OnPropertyChanged("UploadCommand");
			}
		}
		public ICommand OpenFolderCommand
		{
			get { return __openFolderCommand; }
			set
			{
				if (Equals(__openFolderCommand, value)) return;
				__openFolderCommand = value;
				OnPropertyChanged("OpenFolderCommand");
			}
		}
		public ICommand ReUploadCommand
		{
			get { return __reUploadCommand; }
			set
			{
				if (Equals(__reUploadCommand, value)) return;
				__reUploadCommand = value;
				OnPropertyChanged("ReUploadCommand");
			}
		}
		public ICommand OpenNetdiskCommand
		{
			get { return __openNetdiskCommand; }
			set
			{
				if (Equals(__openNetdiskCommand, value)) return;
				__openNetdiskCommand = value;
				OnPropertyChanged("OpenNetdiskCommand");
			}
		}
		public ICommand CloseCommand
		{
			get
			{
				// A new command object is built on every read of the property.
				return new DelegateCommand(async () =>
				{
					// Only an unfinished generation needs confirmation; with no task yet, or a
					// completed one, the window closes straight away.
					if(_generateTask?.IsCompleted == false)
					{
						var win = Singleton<ConfirmWindow>.Instance;
						win.ConfirmText = "是否终止导出？";
						win.Owner = this;
						var result = win.ShowDialog();
						if (result != true) return;
						// Disabling the window blocks further input while the interrupted
						// generation winds down.
						this.IsEnabled = false;
						FFmpegTool.Vike_InterruptDispatch();  //主动中断
						try
						{
							// Waiting lets _GenerateVideoAsync see the interrupt and return before
							// the window closes; an exception from it is logged and closing still
							// goes on.
							await _generateTask;
						}
						catch (Exception e)
						{
							Log.Error(e);
							AppCenter.TrackException(e, "已捕获的异常");
						}
					}
					// Cancelling after the wait also stops an upload started from this window.
					this._cts.Cancel();
					Close();
				});
			}
		}

		#region Ctor
		public ExportWindow()
		{
			InitializeComponent();

			EditorModel = Singleton<EditorWindow>.Instance.EditorModel;

			// Starts in the generating state so the first layout shows progress before Loaded
			// fires.
			CurrentState = VisualState.正在生成;
			ReGenerateCommand = new DelegateCommand(OnReGenerateCommand);
			UploadCommand = new DelegateCommand(OnUploadCommand);
			OpenFolderCommand = new DelegateCommand<Button>(OnOpenFolderCommand);
			ReUploadCommand = new DelegateCommand(OnReUploadCommand);
			OpenNetdiskCommand = new DelegateCommand(OnOpenNetdiskCommand);
			// The window is its own binding source, which is why it implements
			// INotifyPropertyChanged.
			this.DataContext = this;
			this.Loaded += ExportWindow_Loaded;
		}

		private async void ExportWindow_Loaded(object sender, RoutedEventArgs e)
		{
			//打点-导出-开始导出
			BehaviorManager.Track("导出-开始导出");
			// Generation starts by itself once, on first load; later runs come only from
			// ReGenerateCommand.
			await ExportAsync();
		} 
		#endregion

		#region Method
		/// <summary>
		/// 合成视频
		/// </summary>
		private async Task ExportAsync()
		{
			CurrentState = VisualState.正在生成;
			// An empty timeline fails at once without creating a task, so _generateTask keeps its
			// previous value.
			if (EditorModel.CutVideoList.Count == 0)
			{
				Log.Info("ExportAsync(),没有视频片断");
				MessageNotifier.Info("没有视频片断");
				CurrentState = VisualState.生成失败;
				return;
			}
			GenerateProgressValue = 0;
			_generateTask = _GenerateVideoAsync();
			if (!await _generateTask)
			{
				CurrentState = VisualState.生成失败;
				GenerateText = null;
				return;
			}
			// Polling stops as soon as completion is reported, so the last sampled progress can be
			// under 100; a last sample of 97 leaves 0.97, which is raised to 1 here.
			if (GenerateProgressValue < 1)
			{
				GenerateProgressValue = 1;
			}
			CurrentState = VisualState.生成成功;
		}

		private async Task<bool> _GenerateVideoAsync()
		{
			var win = this;
			System.Diagnostics.Debug.Assert(win.EditorModel.CutVideoList.Count > 0, "至少有1个视频");
			// ntype and progress are shared between the callback and the polling loop below; -1
			// means no report has arrived yet.
			var ntype = -1;
			var progress = 0;
			_callback = (n, p) =>
			{
				ntype = n;
				progress = p;
				GC.KeepAlive(_callback);
			};
			// ExportSize 0 skips rendering: only the first clip in CutVideoList, in list order, is
			// copied over the export path, and all other clips, effects and audio are ignored.
			if ((int)win.EditorModel.ExportSize == 0)
			{
				var firstItem = win.EditorModel.CutVideoList.First();
				var videoPath = win.EditorModel.LocalVideoFolder.PathCombine(firstItem.FileName);
				if (!File.Exists(videoPath))
				{
					Log.Error($"文件{firstItem.FileName}在文件夹LocalVideoFolder中未找到");
					MessageNotifier.Error("视频片断缺失！");
					return false;
				}
				// The copy runs on the thread pool so the UI stays responsive; any I/O error is
				// logged and becomes a false result instead of an exception.
				if (!await Task.Run(() =>
				{
					try
					{
						File.Copy(videoPath, win.EditorModel.ExportPath, true);
						// Timestamps are set to now, so the exported file does not keep the source
						// clip's dates.
						File.SetCreationTime(win.EditorModel.ExportPath, DateTime.Now);
						File.SetLastWriteTime(win.EditorModel.ExportPath, DateTime.Now);
						File.SetLastAccessTime(win.EditorModel.ExportPath, DateTime.Now);
						return true;
					}
					catch (Exception e)
					{
						Log.Error(e);
						return false;
					}
				}))
				{
					return false;
				}
			}
			else
			{
				var vike = new VikeInterface();
				// The combined effects are computed once and reused for every clip; each tuple
				// gives a rectangle, a start and end on the timeline, and an image path.
				var effectMosics = win.EditorModel.CombineEffect();
				// Clips are handled in timeline order, so the generator's VideoList follows
				// StartPosition.
				foreach (var item in win.EditorModel.CutVideoList.OrderBy(c => c.StartPosition))
				{
					var originStart = item.OriginStartPosition;
					// originStart to originEnd is the part of the source file used, while
					// intersect is the clip's span on the timeline; the two lengths can differ
					// when the speed is changed.
					var originEnd = item.OriginStartPosition + (int)item.Duration;
					var intersect = new TELNERIO.Toolkit.MathCompute.ValueRegion { StartValue = item.StartPosition, EndValue = item.StartPosition + item.AxisDuration };
					var segments = new List<EditSegment>();
					foreach (var effect in effectMosics)
					{
						var itemPicn = new TELNERIO.Toolkit.MathCompute.ValueRegion { StartValue = effect.Item2, EndValue = effect.Item3 };
						// Each effect overlapping the clip on the timeline becomes an EditSegment
						// in source-file time: for a clip placed at 10000 with OriginStartPosition
						// 2000 and an effect on 12000–15000, the overlap maps to 4000–7000 in the
						// source.
						var rang = TELNERIO.Toolkit.MathCompute.ValueRegion.Intersect(intersect, itemPicn);
						if (rang == TELNERIO.Toolkit.MathCompute.ValueRegion.EmptyRegion) continue;
						var effectStart = rang.StartValue - item.StartPosition + originStart;
						var effectEnd = effectStart + (rang.EndValue - rang.StartValue);
						var editg = new EditSegment
						{
							x = (int)effect.Item1.Left,
							y = (int)effect.Item1.Top,
							startPosition = (int)effectStart,
							endPosition = (int)effectEnd,
							picPath = effect.Item4
						};
						segments.Add(editg);
					}
					var masics = new List<MosaicSegment>();
					// Keeps the mosaics that start inside the clip, end inside it, or cover it
					// fully, sorted by start.
					var mosaics = win.EditorModel.CutEffectList
						.Where(e => e is MosaicImageModel)
						.Where(e =>
						{
							return e.StartPosition > item.StartPosition && e.StartPosition < item.StartPosition + item.AxisDuration
							|| e.StartPosition + e.AxisDuration > item.StartPosition && e.StartPosition + e.AxisDuration < item.StartPosition + item.AxisDuration
							|| e.StartPosition <= item.StartPosition && e.StartPosition + e.AxisDuration >= item.StartPosition + item.AxisDuration;
						})
						.OrderBy(e => e.StartPosition);
					if (mosaics.Count() > 0)
					{
						var firstMosic = mosaics.FirstOrDefault();
						var currentMosicStart = firstMosic.StartPosition;
						if (currentMosicStart < item.StartPosition)
							currentMosicStart = item.StartPosition;

						var outWidth = 1280;//预览区的长款，因为工程文件有可能不同设备大小不一致，所以设置工程文件默认长宽
						var outHeight = 720;
						var scale = (int)win.EditorModel.ExportSize / 720d;//导出视频的缩放倍数
						// Sweeps the clip span, cutting it at every mosaic start and end so each
						// slice has a fixed set of mosaics. With the clip on 0–100, mosaic A on
						// 10–50 and B on 30–80, the slices are 10–30 (A), 30–50 (A and B) and
						// 50–80 (B); 80–100 has no mosaic and adds nothing.
						while (currentMosicStart < item.StartPosition + item.AxisDuration)
						{
							var nextMosicStart = item.StartPosition + item.AxisDuration;
							var nextEffect = mosaics.FirstOrDefault(e => e.StartPosition > currentMosicStart);
							var curMosiceffectList = mosaics.Where(e => e.StartPosition + e.AxisDuration > currentMosicStart);
							if (nextEffect != null)
							{
								nextMosicStart = nextEffect.StartPosition;
							}
							if (curMosiceffectList.Count() > 0)
							{
								// The slice ends at the next mosaic start or at the earliest end
								// of a mosaic still running, whichever comes first.
								var curMinEnd = curMosiceffectList.Min(e => e.StartPosition + e.AxisDuration);
								if (curMinEnd < nextMosicStart)
								{
									nextMosicStart = curMinEnd;
								}
							}
							// Slice bounds move from timeline time to source time the same way as
							// the effect segments above.
							var curAxisStart = currentMosicStart - item.StartPosition + item.OriginStartPosition;
							var curAxisEnd = nextMosicStart - item.StartPosition + item.OriginStartPosition;
							// Only mosaics that span the whole slice are drawn in it.
							var curEffectList = mosaics.Where(e => e.StartPosition <= currentMosicStart && e.StartPosition + e.AxisDuration >= nextMosicStart);
							var strList = new List<string>();
							curEffectList?.ToList().ForEach(e =>
							{
								var left = (int)e.LeftInCanvas;
								var top = (int)e.TopInCanvas;
								var w = (int)e.Width;
								var h = (int)e.Height;
								// Rectangles are clipped to the 1280x720 canvas with a one-pixel
								// margin: a mosaic at left -30 with width 200 becomes left 1,
								// width 170.
								if (e.LeftInCanvas <= 0)
								{
									left = 1;
									w = (int)(e.Width + e.LeftInCanvas);
									if (w > outWidth - 2)
										w = outWidth - 2;
								}
								if (e.TopInCanvas <= 0)
								{
									top = 1;
									h = (int)(e.Height + e.TopInCanvas);
									if (h > outHeight)
										h = outHeight - 1;
								}
								if (left >= 1 && left + e.Width > outWidth)
								{
									w = outWidth - left - 1;
								}
								if (top >= 1 && top + e.Height > outHeight)
								{
									h = outHeight - top - 1;
								}
								// Canvas coordinates are scaled to the export height; for
								// ExportSize 1080 the scale is 1.5, so left 100 becomes 150. The
								// mosaics of one slice are joined with commas.
								strList.Add($"mosaic=x={left * scale}:y={top * scale}:w={w * scale}:h={h * scale}");
							});
							if (strList.Count > 0)
							{
								masics.Add(new MosaicSegment
								{
									startPosition = (int)curAxisStart,
									endPosition = (int)curAxisEnd,
									masaics = string.Join(",", strList)
								});
							}
							currentMosicStart = nextMosicStart;
						}
					}
					// multiple is the inverse of SpeedRatio, so a ratio of 2 gives 0.5; type is 1
					// for a detached clip; a volume of 0.8 becomes 80.
					var videoInfo = new VideoInfo
					{
						filepath = win.EditorModel.LocalVideoFolder.PathCombine(item.FileName),
						startTime = (int)originStart,
						endTime = (int)originEnd,
						multiple = (float)(1 / item.SpeedRatio),
						type = (item.IsDetached ? 1 : 0),
						volume = (int)(item.Volume * 100)
					};
					// Both segment arrays always have 100 slots; only the first 100 entries are
					// copied, and the count fields say how many slots are filled.
					videoInfo.editsegments = new EditSegment[100];
					var segCount = Math.Min(100, segments.Count);
					videoInfo.segmentCnt = segCount;
					for (int i = 0; i < segCount; i++)
					{
						videoInfo.editsegments[i] = segments[i];
					}

					videoInfo.mosaicSegments = new MosaicSegment[100];
					var masicCount = Math.Min(100, masics.Count);
					videoInfo.mosaicCnt = masicCount;
					for (int i = 0; i < masicCount; i++)
					{
						videoInfo.mosaicSegments[i] = masics[i];
					}

					vike.VideoList.Add(videoInfo);
				}
				// Audio and music clips pass their source range and their timeline span, which is
				// Duration times SpeedRatio: Duration 4000 at ratio 1.5 placed at 1000 ends at
				// 7000. Audio files are found in the music folder, anything else in the video
				// folder.
				foreach (var item in win.EditorModel.CutAudioList.OrderBy(c => c.StartPosition))
				{
					vike.AudioList.Add(new AudioInfo
					{
						filepath = item.FileName.IsAudio() ? win.EditorModel.MusicFolder.PathCombine(item.FileName) : win.EditorModel.LocalVideoFolder.PathCombine(item.FileName),//音频片断使用使用音乐资源，其他使用视频资源
						startTime = (int)item.OriginStartPosition,
						endTime = (int)(item.OriginStartPosition + item.Duration),
						startPosition = (int)item.StartPosition,
						endPosition = (int)(item.StartPosition + item.Duration * item.SpeedRatio),
						volume = (int)(item.Volume * 100)
					});
				}
				foreach (var item in win.EditorModel.CutMusicList.OrderBy(c => c.StartPosition))
				{
					vike.MusicList.Add(new AudioInfo
					{
						filepath = item.FileName.IsAudio() ? win.EditorModel.MusicFolder.PathCombine(item.FileName) : win.EditorModel.LocalVideoFolder.PathCombine(item.FileName),
						startTime = (int)item.OriginStartPosition,
						endTime = (int)(item.OriginStartPosition + item.Duration),
						startPosition = (int)item.StartPosition,
						endPosition = (int)(item.StartPosition + item.Duration * item.SpeedRatio),
						volume = (int)(item.Volume * 100)
					});
				}
				if (win.EditorModel.IsUseTextWatermark || win.EditorModel.IsUseImageWatermark)
				{
					// The image path is set before the event that creates the image is fired with
					// the export height.
					var wm = new WaterMark { x = 0, y = 0, filepath = win.EditorModel.WatermarkImageGenFullPath };
					//在视频导出时生成水印图片
					//生成导出尺寸的水印图片
					GlobalEvent.FireEvent("生成水印图片", (int)win.EditorModel.ExportSize);
					vike.WaterMark = wm;
				}
				// A header sets a header duration of 5; the output height is ExportSize and the
				// width comes from Get16v9Width on it.
				var header = new VideoOutInfo
				{
					headerFilepath = win.EditorModel.IsUseHeader ? win.EditorModel.HeaderGeneratedPath : null,
					headerduration = win.EditorModel.IsUseHeader ? 5 : 0,
					outBitrate = 0,
					outWidth = ((int)win.EditorModel.ExportSize).Get16v9Width(),  //横竖屏属性会影响生成时输出长度
					outHeight = (int)win.EditorModel.ExportSize,
					outDuration = (int)win.EditorModel.MaxTotalDuration,
					outPath = win.EditorModel.ExportPath,
				};
				vike.VideoOutInfo = header;

				// A non-zero return code fails the export at once, without polling.
				var res = vike.StartGenerate(win._callback);
				if (res != 0)
				{
					Log.Error($"StartGenerate调用失败，返回码：{res}，参数:{vike}");
					return false;
				}
				// Polls every 100 ms until the callback reports 2 or 3, turning the progress
				// percent into a fraction for the bar, so 57 becomes 0.57.
				while (ntype != 2 && ntype != 3)//转换完成或者失败
				{
					win.GenerateProgressValue = Math.Min(1d, progress / 100d);
					await Task.Delay(100);
				}
				if (ntype == 3)
				{
					Log.Error($"StartGenerate调用成功，但转换失败，ntype=3，参数:{vike}");
					return false;
				}
				// A reported success is still rejected when no file exists at the export path.
				if (!File.Exists(win.EditorModel.ExportPath))
				{
					Log.Error($"StartGenerate调用成功，但未生成视频，参数:{vike}");
					return false;
				}
				File.SetCreationTime(win.EditorModel.ExportPath, DateTime.Now);
				File.SetLastWriteTime(win.EditorModel.ExportPath, DateTime.Now);
				File.SetLastAccessTime(win.EditorModel.ExportPath, DateTime.Now);
			}
			return true;
		}
		#endregion

		#region Command
		/// <summary>
		/// Reruns the whole export with the current EditorModel state.
		/// </summary>
		public async void OnReGenerateCommand()
		{
			await ExportAsync();
		}

		public async void OnUploadCommand()
		{
			// Upload is refused for any format other than MP4, and the state is left as it is.
			if (EditorModel.ExportVideoType != ExportVideoType.MP4)
			{
				Singleton<InfoWindow>.Instance.InfoText = "只有导出格式为MP4才能上传";
				Singleton<InfoWindow>.Instance.Owner = this;
				Singleton<InfoWindow>.ShowDialog();
				return;
			}
			//没登录的话，打开登录窗口
			if (UserService.Instance.CurrentUser == null)
			{
				// If a login dialog is already open nothing happens; once the dialog closes, the
				// upload goes on only if a user is now signed in.
				if (Singleton<LoginWindow>.HasInstance) return;
				Singleton<LoginWindow>.Instance.Owner = this;
				Singleton<LoginWindow>.ShowDialog();
				//登录成功后
				if (UserService.Instance.CurrentUser == null) return;
			}

			// The chapter dialog must confirm; otherwise the upload is dropped before any state
			// change.
			if (Singleton<ChapterWindow>.HasInstance) return;
			Singleton<ChapterWindow>.Instance.Owner = this;
			if (!Singleton<ChapterWindow>.ShowDialog())
			{
				return;
			}
			// The flag is true only when the parameter is exactly "1".
			HasCmsDisk = UserService.Instance.CurrentUser.LoginPlatform.PlatformParams.Jxzs.WktFileToCmsDisk == "1";

			//选择章节成功,开始上传文件
			CurrentState = VisualState.正在上传;
			UploadProgressValue = 0;
			try
			{
				await Upload.UploadAsync(UserService.Instance.CurrentUser?.SelectedTextbook,
					UserService.Instance.CurrentUser?.SelectedChapter,
					EditorModel.ExportPath,
					c => UploadProgressValue = c,
					_cts.Token);
				// On success the exported file's size is added to the user's used cloud space.
				UserService.Instance.CurrentUser.CloudDiskUsedAmount += new FileInfo(EditorModel.ExportPath).Length;
			}
			catch (Exception e)
			{
				// The two space errors are recognised by comparing the exception message with the
				// enum names. They show a dialog unless an InfoWindow is already open, in which
				// case only the state changes.
				if (e.Message == UploadErrorType.云盘剩余空间不足.ToString() || e.Message == UploadErrorType.未获取到云盘空间.ToString())
				{
					Log.Info($"上传失败：{e.Message}");
					if (Singleton<InfoWindow>.HasInstance) { CurrentState = VisualState.上传失败; return; }
					Singleton<InfoWindow>.Instance.InfoText = "云盘空间不足，请清理空间或者购买更大存储";
					if(e.Message == UploadErrorType.未获取到云盘空间.ToString()) Singleton<InfoWindow>.Instance.InfoText = "获取云盘空间失败";
					Singleton<InfoWindow>.Instance.Owner = this;
					Singleton<InfoWindow>.Instance.OKText = "确定";
					Singleton<InfoWindow>.Instance.ShowDialog();
					CurrentState = VisualState.上传失败;
					return;
				}

				// Any other error is only logged, and the view shows the failed state.
				Log.Error($"上传失败：{e.ToString()}");
				CurrentState = VisualState.上传失败;
				return;
			}

			CurrentState = VisualState.上传成功;
		}
		/// <summary>
		/// 打开文件所在文件夹
		/// </summary>
		public async void OnOpenFolderCommand(Button btn)
		{
			// The button stays disabled while Explorer is launched on a background thread, which
			// blocks repeat clicks.
			btn.IsEnabled = false;
			await Task.Run(() =>
			{
				try
				{
					var sui = new System.Diagnostics.ProcessStartInfo
					{
						FileName = "Explorer.exe",
						Arguments = "/select,\"" + EditorModel.ExportPath + "\"",
						UseShellExecute = false
					};
					System.Diagnostics.Process.Start(sui);
				}
				catch (Exception e)
				{
					AppCenter.TrackException(e, "已捕获的异常");
					Log.Error(e.ToString());
				}
			});
			btn.IsEnabled = true;
		}

		public void OnReUploadCommand()
		{
			// Retrying runs the full upload flow again, including the format, login and chapter
			// checks.
			OnUploadCommand();
		}

		/// <summary>
		/// 打开个人资源界面
		/// </summary>
		public async void OnOpenNetdiskCommand()
		{
			CanOpendisk = false;
			try
			{
				// A refresh that returns false is turned into an exception, so both kinds of
				// failure share the timeout handling below.
				if (!await UserService.Instance.CurrentUser.RefreshSessionIfNeed()) throw new Exception("刷新session失败");
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString());
				CanOpendisk = true; 
				// If an InfoWindow is already open, both the prompt and the login window are
				// skipped.
				if (Singleton<InfoWindow>.HasInstance) return;
				Singleton<InfoWindow>.Instance.Owner = this;
				Singleton<InfoWindow>.Instance.InfoText = "登录超时，请重新登录";
				Singleton<InfoWindow>.Instance.OKText = "确定";
				Singleton<InfoWindow>.ShowDialog();//弹出提示窗口
				Singleton<LoginWindow>.Show();
				return;
			}
			var user = UserService.Instance.CurrentUser;
			var url = user.WorkSpaceUrl;
			if (!string.IsNullOrEmpty(url))
			{
				// The placeholders "111" and "222" in the address are replaced with the user id
				// and the session id.
				url = url.Replace("111", user.UserId);
				url = url.Replace("222", user.SessionId);
			}else
			{
				url = "about:blank";
				Log.Info($"{user.UserName}未获取到空间地址，将打开空白页面");
			}
			Utils.OpenBrowser(url);
			CanOpendisk = true;
		}
		#endregion

		#region INotify
		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means that a subscriber removed between the check and the
			// call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Drives what the window shows: an export moves from 正在生成 to 生成失败 or 生成成功, and an upload
		/// moves to 正在上传 and then to 上传失败 or 上传成功.
		/// </summary>
		public enum VisualState
		{
			/// <summary>
			/// 正在生成，模糊+加载
			/// </summary>
			正在生成,
			/// <summary>
			/// 生成失败提示
			/// </summary>
			生成失败,
			/// <summary>
			/// 生成成功，显示操作按钮
			/// </summary>
			生成成功,
			/// <summary>
			/// 正在上传，模糊+加载
			/// </summary>
			正在上传,
			/// <summary>
			/// 上传失败提示
			/// </summary>
			上传失败,
			/// <summary>
			/// 上传成功
			/// </summary>
			上传成功,

		}
	}
	#endregion
}
