/*
 * Hosts the video editor window: it creates or receives an EditorModel, shows an EditorCutPage in
 * the frame, and exposes bindable properties and keyboard commands that forward to the model's
 * timeline commands or to the media player. Loading imports the temporary recording when no model
 * was supplied, or refreshes audio waveform images for an existing one, then watches CutVideoList
 * so CanNextStep stays current. The frame's back history picks the mode: with nothing to go back
 * to, timeline hotkeys work and Next Step moves to EditorSavePage; after that, timeline hotkeys
 * are ignored and Next Step checks the export path and opens the export dialog. GlobalEvent
 * handlers registered in the constructor are removed when the window closes, which also clears
 * undo/redo state and saves the model to history.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Main;
using WelneVel.App.Modules.Record.Model;
using WelneVel.App.Properties;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Edit.View
{
	/// <summary>
	/// EditorWindow.xaml 的交互逻辑
	/// </summary>
	public partial class EditorWindow : Window, INotifyPropertyChanged
	{
		#region Model

		private double validHeight = 720;
		public double ValidHeight
		{
			get { return validHeight; }
			set
			{
				if (validHeight == value)
					return;
				validHeight = value;
				OnPropertyChanged("ValidHeight");
			}
		}

		private double validWidth = 1280;
		public double ValidWidth
		{
			get { return validWidth; }
			set
			{
				if (validWidth == value)
					return;
				validWidth = value;
				OnPropertyChanged("ValidWidth");
			}
		}

		private string maskStr;
		/// <summary>
		/// Holds the loading text; the code sets it while importing and clears it to null once
		/// loading or reimport finishes.
		/// </summary>
		public string MaskStr
		{
			get { return maskStr; }
			set
			{
				if (maskStr == value || string.Equals(maskStr, value, StringComparison.Ordinal))
					return;

				maskStr = value;
				OnPropertyChanged("MaskStr");
			}
		}

		private EditorModel editorModel;
		public EditorModel EditorModel
		{
			get { return editorModel; }
			set
			{
				if (Equals(editorModel, value))
					return;

				editorModel = value;
				// CanNextStep and the timeline hotkey commands all read EditorModel, so they are
				// re-notified when the model is replaced; the player hotkeys do not depend on it
				// and are not raised.
				OnPropertyChanged("CanNextStep");
				OnPropertyChanged("HotkeyCopyCommand");
				OnPropertyChanged("HotkeyUndoCommand");
				OnPropertyChanged("HotkeyRedoCommand");
				OnPropertyChanged("HotkeyCutCommand");
				OnPropertyChanged("HotkeyDeleteCommand");
				OnPropertyChanged("EditorModel");
			}
		}

		private ICommand nextStepCommand;
		public ICommand NextStepCommand
		{
			get { return nextStepCommand; }
			set
			{
				if (Equals(nextStepCommand, value))
					return;

				nextStepCommand = value;
				OnPropertyChanged("NextStepCommand");
			}
		}

		/// <summary>
		/// True only when a model exists and has at least one video clip; it is re-raised on every
		/// CutVideoList change and once at the end of loading.
		/// </summary>
		public bool CanNextStep
		{
			get { return EditorModel != null && EditorModel.CutVideoList.Count > 0; }
		}

		/// <summary>
		/// Each read builds a new DelegateCommand, and the lambda reads frame and EditorModel only
		/// when executed. While the frame can go back, meaning a later page is shown, the command
		/// returns without tracking or acting.
		/// </summary>
		public ICommand HotkeyCopyCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// 片头修改状态不接受快捷键
					if (frame.CanGoBack)
						return;

					BehaviorManager.Track("时间轴-复制(快捷键)");
					EditorModel.AxisCopyCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyUndoCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// 片头修改状态不接受快捷键
					if (frame.CanGoBack)
						return;

					BehaviorManager.Track("时间轴-撤消(快捷键)");
					EditorModel.AxisUndoCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyRedoCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// 片头修改状态不接受快捷键
					if (frame.CanGoBack)
						return;

					BehaviorManager.Track("时间轴-恢复(快捷键)");
					EditorModel.AxisRedoCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyCutCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// 片头修改状态不接受快捷键
					if (frame.CanGoBack)
						return;

					BehaviorManager.Track("时间轴-分割(快捷键)");
					EditorModel.AxisCutCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyDeleteCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// 片头修改状态不接受快捷键
					if (frame.CanGoBack)
						return;

					BehaviorManager.Track("时间轴-删除(快捷键)");
					EditorModel.AxisDeleteCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyPlayCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// The tracked action is chosen from the state before toggling, and IsPlay is
					// flipped before PlayCommand runs so the player sees the new state.
					if (mediaPlayer.IsPlay)
						BehaviorManager.Track("播放器-暂停(快捷键)");
					else
						BehaviorManager.Track("播放器-播放(快捷键)");

					mediaPlayer.IsPlay = !mediaPlayer.IsPlay;
					mediaPlayer.PlayCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyBackwardCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					BehaviorManager.Track("播放器-后退一帧(快捷键)");
					mediaPlayer.BackwardCommand.Execute(null);
				});
			}
		}

		public ICommand HotkeyForwardCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					BehaviorManager.Track("播放器-前进一帧(快捷键)");
					mediaPlayer.ForwardCommand.Execute(null);
				});
			}
		}
		#endregion

		#region Init

		public EditorWindow()
		{
			InitializeComponent();

			// Set before Loaded fires, so the loading text shows for the whole import.
			MaskStr = "加载中…";
			NextStepCommand = new DelegateCommand(OnNextStepCommand);

			// Bindings resolve against this window's own properties.
			DataContext = this;
			Loaded += EditorWindow_Loaded;
			SizeChanged += EditorWindow_SizeChanged;
			Closed += EditorWindow_Closed;
			PreviewKeyDown += EditorWindow_PreviewKeyDown;

			// These handlers stay registered until Closed removes them with GlobalEvent.Un(name,
			// this).
			GlobalEvent.On("结束录制", OnFinishedRecord);
			GlobalEvent.On<string>("设置加载状态", (maskStr) =>
			{
				MaskStr = maskStr;
			});

			// Speed-change handler. For a selected video clip it resets the video position and
			// prefetches images from StartPosition passed through GetDivisibleInt(100), over 6.25
			// × TimeUnit seconds in milliseconds (TimeUnit 2 gives 12500 ms). It then re-raises
			// the size properties, stops the player, rewinds the axis to 0, resets playback on all
			// three tracks and tracks which list the selection came from.
			GlobalEvent.On("调速", async () =>
			{
				var selectedModel = EditorModel.SelectedTimeModel;

				if (selectedModel is CutVideoModel)
				{
					EditorModel.ResetVideoPosition();
					await ImageCacheManager.Instance.FetchImageAsync(EditorModel, ((int)selectedModel.StartPosition).GetDivisibleInt(100), (int)(6.25 * selectedModel.TimeUnit * 1000));
				}

				EditorModel.RaisePropertyChanged(r => r.MaxElementWidth);
				EditorModel.RaisePropertyChanged(r => r.MaxTotalDuration);
				EditorModel.RaisePropertyChanged(r => r.TimeUnitList);

				GlobalEvent.FireEvent("设置播放器状态", false);

				EditorModel.CurrentAxisTime = 0;
				EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);

				if (selectedModel is CutVideoModel)
					BehaviorManager.Track("时间轴-调速(视频)");
				else if (EditorModel.CutAudioList.IndexOf(selectedModel as CutAudioModel) >= 0)
					BehaviorManager.Track("时间轴-调速(音频)");
				else if (EditorModel.CutMusicList.IndexOf(selectedModel as CutAudioModel) >= 0)
					BehaviorManager.Track("时间轴-调速(音乐)");
			});
		}

		/// <summary>
		/// 关闭编辑窗口
		/// </summary>
		private void EditorWindow_Closed(object sender, EventArgs e)
		{
			BehaviorManager.Track("编辑窗口关闭");

			// Set true here and set false only at the end of loading.
			EditorModel.IsFinishEffectEdit = true;
			EditorModel.CutVideoList.CollectionChanged -= CutVideoList_CollectionChanged;
			EditorModel.UndoStack.Clear();
			EditorModel.RedoStack.Clear();
			EditorModel.WatermarkTextAdjust = null;
			// History is saved after undo/redo stacks and the watermark adjustment are cleared, so
			// none of them are stored.
			MainService.Instance.UpdateHistory(EditorModel);

			GlobalEvent.Un("结束录制", this);
			GlobalEvent.Un("设置加载状态", this);
			GlobalEvent.Un("调速", this);

			// Fired after unsubscribing, so this closed window no longer handles global events.
			GlobalEvent.FireEvent("重建主窗口");
		}

		/// <summary>
		/// 拦截鼠标左键下的按键事件
		/// </summary>
		private void EditorWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Any key pressed while the left mouse button is held is swallowed, so no hotkey or
			// text input runs during a drag.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
				return;
			}

			// Space toggles playback unless it came from a TextBox, where it must still type a
			// space.
			if (e.Key == Key.Space && !(e.OriginalSource is TextBox))
			{
				e.Handled = true;
				HotkeyPlayCommand.Execute(null);
			}
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// 设置最外层容器位置
		/// </summary>
		private void EditorWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// When maximized, ActualWidth can exceed the primary screen width; half the excess is
			// applied as a uniform margin, e.g. 1936 on a 1920 screen gives 8 on every side.
			if (WindowState == WindowState.Maximized)
			{
				var rightMargin = ActualWidth - SystemParameters.PrimaryScreenWidth;
				if (rightMargin > 0)
					mainGrid.Margin = new Thickness(rightMargin / 2);
			}
			else
			{
				mainGrid.Margin = new Thickness(0);
			}
		}

		#region Public

		/// <summary>
		/// 加载编辑页
		/// </summary>
		private async void EditorWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// No model means a fresh recording to import; a supplied model is reopened from
			// history and only needs its waveforms refreshed.
			if (EditorModel == null)
			{
				EditorModel = new EditorModel();
				EditorModel.InitImages();
				var editorModel = await EditorModel.ImportVideoAsync(FFmpegTool.TEMPVIDEOPATH);
				if (editorModel != null)
				{
					// Thumbnail is taken at 2000 ms when the video is at least that long,
					// otherwise at 0, sized 288×162.
					ImageHelper.GenThumbnailPath(FFmpegTool.TEMPVIDEOPATH, EditorModel.BaseFolder.PathCombine(EditorModel.ThumbnailPath), editorModel.Duration >= 1000 * 2 ? 1000 * 2 : 0, 288, 162);
					EditorModel.RaisePropertyChanged(r => r.ThumbnailPath);
					MainService.Instance.AddIfNotInHistory(EditorModel);
				}
			}
			else
			{
				await _RefreshAudioPicAsync(EditorModel.CutMusicList);
				await _RefreshAudioPicAsync(EditorModel.CutAudioList);
			}

			frame.Navigate(new EditorCutPage(EditorModel));

			// Clips with zero or negative duration are dropped and the count is logged with the
			// model id.
			var removeCount = EditorModel.CutVideoList.RemoveAll(c => c.Duration <= 0);
			if (removeCount > 0)
				Log.Warning($"历史({EditorModel.Id})移除了{removeCount}个时长<=0的片断");

			MaskStr = null;

			// If the app property parses as true, the app shuts down right after loading; a value
			// that is not a boolean string makes bool.Parse throw.
			if (Application.Current.Properties["exiting"] != null && bool.Parse(Application.Current.Properties["exiting"].ToString()))
			{
				Application.Current.Shutdown();
			}

			// Subscribed only after the zero-duration cleanup; CanNextStep is raised explicitly
			// below instead.
			EditorModel.CutVideoList.CollectionChanged += CutVideoList_CollectionChanged;
			// Yields 10 ms to the dispatcher before the watermark notifications are raised.
			await Task.Delay(10);
			EditorModel.RaisePropertyChanged(r => r.WatermarkTextAdjust);
			EditorModel.RaisePropertyChanged(r => r.ImageWatermarkPosition);
			this.RaisePropertyChanged(r => r.CanNextStep);
			EditorModel.CurrentAxisTime = 0;
			EditorModel.RefreshTimeScale();
			EditorModel.IsFinishEffectEdit = false;

			BehaviorManager.Track("编辑窗口加载");
		}

		/// <summary>
		/// 获取音频的波形图
		/// </summary>
		/// <param name="cutAudioList">音频集合</param>
		private async Task _RefreshAudioPicAsync(ObservableCollection<CutAudioModel> cutAudioList)
		{
			foreach (var cutAudio in cutAudioList)
			{
				// Audio files are looked up in MusicFolder and anything else in LocalVideoFolder;
				// the waveform image always lives in MusicFolder.
				var musicPath = cutAudio.FileName.IsAudio() ? EditorModel.MusicFolder.PathCombine(cutAudio.FileName) : EditorModel.LocalVideoFolder.PathCombine(cutAudio.FileName);
				var picPath = EditorModel.MusicFolder.PathCombine(cutAudio.PicName);
				int duration;
				// Regenerates when the source exists but its image is missing, or whenever
				// OriginDuration is 0, even if both files exist.
				if ((File.Exists(musicPath) && !File.Exists(picPath)) || cutAudio.OriginDuration == 0)
				{
					// The native call fills duration by ref, drawing a 4800×40 waveform; a
					// negative return writes the default music image as PNG instead. A duration
					// still below 0 leaves the clip unchanged.
					duration = -1;
					await Task.Run(() =>
					{
						if (FFmpegTool.Vike_getWavesPic(musicPath, picPath, 120 * 40, 40, 0xff425c75, ref duration) < 0)
							WelneVel.App.Properties.Resources.DefaultMusic.Save(picPath, System.Drawing.Imaging.ImageFormat.Png);
					});

					if (duration < 0)
						Log.Warning($"从文件{musicPath}获取到音频时长<0");
					else
					{
						// Both Duration and OriginDuration take the measured length, replacing any
						// shorter trimmed Duration; raising PicName makes bindings reload the
						// image.
						cutAudio.Duration = duration;
						cutAudio.OriginDuration = duration;

						cutAudio.RaisePropertyChanged(r => r.PicName);
					}
				}
			}
		}

		private void CutVideoList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.RaisePropertyChanged(r => r.CanNextStep);
		}

		/// <summary>
		/// Reimports the temporary recording into the existing model, so EditorModel must already
		/// be set.
		/// </summary>
		private async void OnFinishedRecord()
		{
			Show();
			Activate();
			WindowState = WindowState.Normal;
			MaskStr = "加载中…";
			await EditorModel.ImportVideoAsync(FFmpegTool.TEMPVIDEOPATH);
			mediaPlayer.IsPlay = false;
			MaskStr = null;
		}

		/// <summary>
		/// 处理下一步按钮的点击事件.
		/// </summary>
		public void OnNextStepCommand()
		{
			frame.Focus();
			// On the cut page, GoForward reuses a save page already in the journal; otherwise a
			// new one is created.
			if (!frame.CanGoBack)
			{
				EditorModel.RaisePropertyChanged(r => r.IsShowDefaultSize);
				if (frame.CanGoForward)
					frame.GoForward();
				else
					frame.Navigate(new EditorSavePage(EditorModel));

				BehaviorManager.Track("编辑-下一步");
				return;
			}

			BehaviorManager.Track("编辑-导出");
			// The folder is created first, and the check then confirms it exists; failure shows a
			// dialog and stops the export.
			if (!Directory.Exists(Path.GetDirectoryName(EditorModel.ExportPath).CreateFolderIfNotExist()))
			{
				var info = Singleton<InfoWindow>.Instance;
				info.InfoText = "无法创建导出目录\n请更换导出目录后重试";
				info.Owner = this;
				info.OKText = "确定";
				info.ShowDialog();
				return;
			}

			// Playback is stopped before any dialog opens.
			GlobalEvent.FireEvent("设置播放器状态", false);
			if (File.Exists(EditorModel.ExportPath))
			{
				var shortFileName = Path.GetFileName(EditorModel.ExportPath);
				// Names longer than 15 characters become the first 14 plus "...", so a
				// 20-character name shows as 17 characters.
				if (shortFileName.Length > 15)
					shortFileName = shortFileName.Substring(0, 14) + "...";

				// If a confirm dialog already exists, nothing happens.
				if (Singleton<ConfirmWindow>.HasInstance)
					return;
				Singleton<ConfirmWindow>.Instance.Owner = this;
				Singleton<ConfirmWindow>.Instance.ConfirmText = $"文件“{shortFileName}”\n已存在，是否覆盖？";
				if (!Singleton<ConfirmWindow>.ShowDialog())
					return;

				// A failed delete is only logged; the existence check below then reports the file
				// as in use.
				try
				{
					if (File.Exists(EditorModel.ExportPath))
						File.Delete(EditorModel.ExportPath);
				}
				catch (Exception ex)
				{
					Log.Error(ex.ToString());
				}

				if (File.Exists(EditorModel.ExportPath))
				{
					if (Singleton<InfoWindow>.HasInstance)
						return;
					Singleton<InfoWindow>.Instance.Owner = this;
					Singleton<InfoWindow>.Instance.InfoText = $"文件“{shortFileName}”\n被占用，请更改名称再重试";
					Singleton<InfoWindow>.ShowDialog();
					return;
				}
			}

			// Stamps the export with the local time as yyyyMMdd-HHmmss.
			EditorModel.NameDateStr = DateTime.Now.ToString("yyyyMMdd-HHmmss");
			// The export dialog opens modally only when no instance exists.
			if (Singleton<ExportWindow>.HasInstance)
				return;
			Singleton<ExportWindow>.Instance.Owner = this;
			Singleton<ExportWindow>.ShowDialog();
		}
		#endregion
	}
}
