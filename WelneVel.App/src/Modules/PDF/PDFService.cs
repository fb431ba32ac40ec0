/*
 * Imports a PDF as a cached multi-frame TIFF of page images, exposes the frames to WPF and GDI+
 * callers, and hands printing and export to an external converter process. ImportAsync renders
 * pages on a worker thread through NewMethod into the Cache/Paper file. Invalidate then reloads
 * that file through LoadPaper into paperDecoder and refreshes Paper and PageCount. Frame 0 is a
 * blank sheet, so page numbers map directly to frame indexes. Print and export rely on the last
 * imported path in _pdfPath, and a kept PDFWindow makes later import calls reuse it instead of
 * importing again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using O2S.Components.PDFRender4NET;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.PDF
{
	internal sealed class PDFService : INotifyPropertyChanged
	{
		private string _pdfPath;

		/// <summary>
		/// Stays null when the constructor's Invalidate fails. A later failed Invalidate leaves the
		/// previous decoder in place, because BitmapDecoder.Create throws before the assignment.
		/// </summary>
		private BitmapDecoder paperDecoder;

		private ImageSource _paper;

		private int _pageCount;

		private bool _isImporting;

		private PDFWindow _pdfWindow;

		/// <summary>
		/// Rebuilds the path and creates the folder on every access, so a deleted Cache folder is
		/// recreated before the next read or write.
		/// </summary>
		private static string CACHE_FOLDER
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory.PathCombine("Cache").CreateFolderIfNotExist();
			}
		}

		private string PAPER_FILE_NAME
		{
			get
			{
				// The single cache file holding the imported paper as a Zip-compressed TIFF; each
				// import overwrites it.
				return CACHE_FOLDER.PathCombine("Paper");
			}
		}

		public string PDFPath
		{
			get
			{
				return this._pdfPath;
			}
		}

		public static PDFService Default { get; private set; }

		public ImageSource this[int pageNumber]
		{
			get
			{
				if (this.paperDecoder == null)
				{
					return null;
				}
				var frames = this.paperDecoder.Frames;
				// Out-of-range numbers fall back to frame 0, the blank sheet. For example, with 4
				// frames, both 4 and -1 return frame 0.
				if (pageNumber < 0 || pageNumber >= frames.Count)
				{
					pageNumber = 0;
				}
				return frames[pageNumber];
			}
		}

		public ImageSource Paper
		{
			get
			{
				return this._paper;
			}
			private set
			{
				if (!object.Equals(this._paper, value))
				{
					this._paper = value;
					this.OnPropertyChanged("Paper");
				}
			}
		}

		public int Maximum
		{
			get
			{
				return this.maxPaper;
			}
		}

		public int PageCount
		{
			get
			{
				return this._pageCount;
			}
			private set
			{
				if (this._pageCount != value)
				{
					this._pageCount = value;
					this.OnPropertyChanged("PageCount");
				}
			}
		}

		public bool IsImporting
		{
			get
			{
				return this._isImporting;
			}
			private set
			{
				if (this._isImporting != value)
				{
					this._isImporting = value;
					this.OnPropertyChanged("IsImporting");
				}
			}
		}

		public PDFWindow PDFWindow
		{
			get
			{
				return this._pdfWindow;
			}
			private set
			{
				if (!object.Equals(this._pdfWindow, value))
				{
					this._pdfWindow = value;
					this.OnPropertyChanged("PDFWindow");
				}
			}
		}

		static PDFService()
		{
			PDFService.Default = new PDFService();
		}

		readonly int maxPaper = 20;

		private PDFService()
		{
			// Loads any cached paper at startup without showing a message to the user. Field
			// initializers have already set maxPaper to 20, which LoadPaper needs.
			this.Invalidate(false);
		}

		internal Bitmap GetPage(int number)
		{
			return this.GetBitmap(number, false);
		}

		internal Bitmap GetThumbnail(int number)
		{
			return this.GetBitmap(number, true);
		}

		/// <summary>
		/// Hiding keeps the window reference, so the next ImportAsync shows it again without
		/// importing. ClosePDFWindow clears the reference instead.
		/// </summary>
		public void HidePDFWindow()
		{
			if (this.PDFWindow != null)
			{
				this.PDFWindow.Hide();
			}
		}

		public void ClosePDFWindow()
		{
			if(this.PDFWindow == null)
            {
				return;
            }

			this.PDFWindow.Close();
			// Clearing the reference makes the next ImportAsync import again and build a new
			// window.
			this.PDFWindow = null;
		}

		public async Task<bool> ImportAsync(string filePath)
		{
			// With no window, the file is imported first. With a window already open or hidden,
			// only its handle goes to App.SetHwnd, and the window is shown again.
			if (this.PDFWindow == null)
			{
				this.IsImporting = true;
				// Rendering runs on a pool thread. ImportCore catches its own errors and returns
				// false, so IsImporting is reset after every attempt.
				var result = await Task.Factory.StartNew(() => this.ImportCore(filePath));
				this.IsImporting = false;
				if (!result)
				{
					return false;
				}

				if (!this.Invalidate(true))
				{
					return false;
				}

				MessageNotifier.Show("已成功导入试卷！", NotifyType.Success);
				// Stored only after a successful load; print and export refuse to run while it is
				// empty.
				_pdfPath = filePath;
			}
			else
			{
				App.SetHwnd(new System.Windows.Interop.WindowInteropHelper(this.PDFWindow).Handle.ToInt32());
			}

			// PDFWindow is non-null here only in the reuse branch, so the event fires for an
			// existing window and a fresh import gets a new one.
			if (this.PDFWindow != null)
			{
				GlobalEvent.FireEvent("PDF全屏");
				
			}
			else
			{
				this.PDFWindow = new PDFWindow();
			}

			this.PDFWindow.Show();
			return true;
		}

		private bool CanImport()
		{
			return true;
		}

		private bool Invalidate(bool reimport)
		{
			try
			{
				this.paperDecoder = BitmapDecoder.Create(LoadPaper(), BitmapCreateOptions.None, BitmapCacheOption.Default);
				this.Paper = this.paperDecoder.Frames.FirstOrDefault();
				// The leading blank frame is not counted: a 3-page import yields 4 frames and a
				// PageCount of 3.
				this.PageCount = this.paperDecoder.Frames.Count - 1;
				return true;
			}
			catch (Exception ex)
			{
				try
				{
					if (reimport)
					{
						MessageNotifier.Show("操作失败，加载试卷时发生错误！请稍后重试...", NotifyType.Error);
					}
					Logger.Log.Error("加载试卷：", ex);
					// Removing the bad cache file makes the next LoadPaper fall back to blank
					// paper. Errors here are ignored, so the method still returns false.
					File.Delete(this.PAPER_FILE_NAME);
				}
				catch(Exception)
				{

				}
				return false;
			}
		}

		/// <summary>
		/// Writes the TIFF layout the rest of the class relies on: a blank white 256x362 frame
		/// first, then one frame per PDF page.
		/// </summary>
		static void NewMethod(string fileName, string exportFile)
		{
			using (PDFFile pdfFile = PDFFile.Open(fileName))
			{
				int pageCount = pdfFile.PageCount;

				var encoder = new TiffBitmapEncoder();
				using (var bmp = new Bitmap(256, 362, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
				{
					using (var g = System.Drawing.Graphics.FromImage(bmp))
					{
						g.Clear(System.Drawing.Color.White);
					}
					encoder.Frames.Add(BitmapFrame.Create(Screenshot.ToBitmapSource(bmp, true)));
				}

				for (int i = 0; i < pageCount; i++)
				{
					// Each page is rendered by PDFFile.GetPageImage with the argument 150 and
					// converted to a WPF bitmap source.
					encoder.Frames.Add(BitmapFrame.Create(Screenshot.ToBitmapSource(pdfFile.GetPageImage(i, 150), true)));
				}

				encoder.Compression = TiffCompressOption.Zip;

				using (var stream = File.Create(exportFile))
				{
					encoder.Save(stream);
				}
			}
		}

		private bool ImportCore(string fileName)
		{
			try
			{
				NewMethod(fileName, this.PAPER_FILE_NAME);
				
				return true;
			}
			catch (Exception ex)
			{
				Logger.Log.Error("导入试卷：", ex);

				if (ex is OutOfMemoryException)
				{
					MessageNotifier.Error("操作失败，内存不足，请关闭其他应用后重试");
				}
				else
				{
					MessageNotifier.Error("操作失败，导入试卷时发生错误！请稍后重试...");
				}

				return false;
			}
		}

		private Bitmap GetBitmap(int number, bool onlyThumbnail)
		{
			if (this.paperDecoder == null)
			{
				return null;
			}

			var frames = this.paperDecoder.Frames;
			if (number < 0 || number >= frames.Count)
			{
				number = 0;
			}

			// An imported page has no thumbnail of its own, so the page itself stands in.
			var sourceBitmap = onlyThumbnail ? frames[number].Thumbnail ?? frames[number] : frames[number];

			// Copies the chosen frame into a new 32bpp premultiplied GDI+ bitmap of the same size.
			// Int32Rect.Empty copies the whole frame, and the buffer size is rows times stride.
			// Each call returns a new Bitmap, which the caller is left to dispose.
			var bitmap = new Bitmap(sourceBitmap.PixelWidth, sourceBitmap.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
			sourceBitmap.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
			bitmap.UnlockBits(bitmapData);
			return bitmap;
		}

		private Stream LoadPaper()
		{
			// Reading the file fully into memory closes it at once. Invalidate can then delete it,
			// and the next import can overwrite it, while the decoder is still in use.
			MemoryStream memoryStream = new MemoryStream();
			if (File.Exists(PAPER_FILE_NAME))
			{
				using (var fs = File.OpenRead(this.PAPER_FILE_NAME))
				{
					fs.CopyTo(memoryStream);
				}
			}
			else
			{
				// With no cache file, maxPaper blank 256x362 frames are built in memory only;
				// nothing is written to disk.
				var paperEncoder = new TiffBitmapEncoder();
				paperEncoder.Compression = TiffCompressOption.Zip;
				using (var bmp = new Bitmap(256, 362, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
				{
					using (var g = System.Drawing.Graphics.FromImage(bmp))
					{
						g.Clear(System.Drawing.Color.White);
					}
					var paperSource = Screenshot.ToBitmapSource(bmp, false);

					for (int i = 0; i < this.maxPaper; i++)
					{
						paperEncoder.Frames.Add(BitmapFrame.Create(paperSource, paperSource));
					}
					paperEncoder.Save(memoryStream);
				}
			}

			memoryStream.Position = 0;
			return memoryStream;
		}

		public void ShowGuidIfNeed(string configStr)
		{
			try
			{
				// Shown while the ShowPDFGuid setting is on, which the guide's OK command can
				// switch off. The dialog is owned by the current PDFWindow, which may be null.
				if(Properties.Settings.Default.ShowPDFGuid)
                {
					Singleton<PDFGuidWindow>.Instance.Owner = this.PDFWindow;
					Singleton<PDFGuidWindow>.ShowDialog();
				}
			}
			catch (System.Exception ex)
			{
				Logger.Log.Error(ex);
			}
		}

		public async Task ExportPDFAsync(string exportFilePath, bool isHigh)
		{
			if (string.IsNullOrEmpty(this._pdfPath))
			{
				MessageNotifier.Error("请先导入PDF试卷");
				return;
			}

			try
			{
				await Task.Run(() =>
				{
					string p = AppDomain.CurrentDomain.BaseDirectory;
					var outputPDFFile = Path.Combine(p, "output.pdf");

					// Deleting a stale output.pdf first means that its presence after the
					// converter exits shows this run produced it.
					if (File.Exists(outputPDFFile))
					{
						File.Delete(outputPDFFile);
					}

					// The converter works with fixed file names: the source is copied to input.pdf
					// in the base directory, and output.pdf is read back from there. The second
					// argument is 0 when isHigh is true, otherwise 1.
					File.Copy(_pdfPath, Path.Combine(p, "input.pdf"), true);
					Process process = Process.Start(new ProcessStartInfo()
					{
						WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
						FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFConverter.exe"),
						Arguments = string.Format("0 {0}", isHigh ? 0 : 1),
						CreateNoWindow = true,
						UseShellExecute = false
					});

					// Blocks the pool thread until the converter exits, then waits another half
					// second before checking for its output.
					process.WaitForExit();
					Thread.Sleep(500);
					if (!File.Exists(outputPDFFile))
					{
						Logger.Log.Info("PDF未转换成功，" + _pdfPath);
						// This runs on a pool thread, so the message is sent to the UI through
						// PDFWindow's dispatcher.
						this.PDFWindow.Dispatcher.Invoke(new Action(() =>
						{
							MessageNotifier.Error("PDF未转换成功");
						}));

						return;
					}

					File.Copy(outputPDFFile, exportFilePath, true);
				});
			}
			catch (Exception ex)
			{
				// Exceptions from the worker, such as a failed start or copy, surface here through
				// the await.
				Logger.Log.Error("PrintPDF出现异常：" + ex.ToString());
				MessageNotifier.Error("PDF未转换成功");
			}
		}

		public async Task PrintPDFAsync(bool isHigh)
		{
			if (string.IsNullOrEmpty(this._pdfPath))
			{
				MessageNotifier.Error("请先导入PDF试卷");
				return;
			}

			// Looked up on the calling thread before the conversion starts; DoEvents then lets
			// pending UI messages run.
			var adobePath = GetAdobeReaderPath();
			WpfApplication.DoEvents();
			// Stays empty unless conversion and copying succeed, which lets the later check skip
			// printing.
			var printPdfPath = string.Empty;
			try
			{
				await Task.Run(() =>
				{
					string p = AppDomain.CurrentDomain.BaseDirectory;
					var outputPDFFile = Path.Combine(p, "output.pdf");

					if(File.Exists(outputPDFFile))
                    {
						File.Delete(outputPDFFile);
                    }

					File.Copy(_pdfPath, Path.Combine(p, "input.pdf"), true);
					Process process = Process.Start(new ProcessStartInfo()
					{
						FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFConverter.exe"),
						Arguments = string.Format("0 {0}", isHigh ? 0 : 1),
						CreateNoWindow = true,
						UseShellExecute = false
					});

					process.WaitForExit();
					Thread.Sleep(500);
					if(!File.Exists(outputPDFFile))
                    {
						Logger.Log.Info("PDF未转换成功，" + _pdfPath);
						this.PDFWindow.Dispatcher.Invoke(new Action(() =>
						{
							MessageNotifier.Error("PDF未转换成功");
						}));

						return;
					}

					string tempPrintFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tempPrint");
					tempPrintFolder.CreateFolderIfNotExist();
					// The GUID prefix keeps each print copy unique, so printing exam.pdf twice
					// gives two distinct files ending in exam.pdf.
					printPdfPath = Path.Combine(tempPrintFolder, Guid.NewGuid().ToString("N") + Path.GetFileName(_pdfPath));
					File.Copy(outputPDFFile,printPdfPath , true);
				});
			}
			catch (Exception ex)
			{
				Logger.Log.Error("PrintPDF出现异常：" + ex.ToString());
				MessageNotifier.Error("PDF未转换成功");
				return;
			}

			await Task.Delay(100);

			if (string.IsNullOrEmpty(printPdfPath))
			{
				return;
			}

			await Task.Run(() =>
			{
				try
				{
					Process.Start(adobePath, "/p \"" + printPdfPath + "\" ");
				}
				catch (Exception ex)
				{
					Logger.Log.Error("打印失败，调用命令：" + adobePath + "/p \"" + printPdfPath + "\" 异常信息" + ex.ToString());
					// Shown through the application dispatcher because this runs on a pool thread.
					System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						MessageNotifier.Error("打印失败，请重试");
					}));
				}
			});
		}

		/// <summary>
		/// Reads two HKLM keys in turn. Under each key, the first subkey with an InstallPath child
		/// gives the folder, which is joined with that key's executable name. Returns an empty
		/// string when neither key yields a path.
		/// </summary>
		public static string GetAdobeReaderPath()
		{
			string intstallPath = string.Empty;
			var key = Registry.LocalMachine.OpenSubKey(@"Software\Adobe\Acrobat Reader", false);
			if (key != null)
			{
				var subKeys = key.GetSubKeyNames();
				foreach (var subKey in subKeys)
				{
					var subKeyPathKey = key.OpenSubKey($@"{subKey}\InstallPath", false);
					if (subKeyPathKey != null)
					{
						intstallPath = Path.Combine(subKeyPathKey.GetValue("").ToString(), "AcroRd32.exe");
						break;
					}
				}
			}

			if (string.IsNullOrEmpty(intstallPath))
			{
				key = Registry.LocalMachine.OpenSubKey(@"Software\Adobe\Adobe Acrobat", false);
				if (key != null)
				{
					var subKeys = key.GetSubKeyNames();
					foreach (var subKey in subKeys)
					{
						var subKeyPathKey = key.OpenSubKey($@"{subKey}\InstallPath", false);
						if (subKeyPathKey != null)
						{
							intstallPath = Path.Combine(subKeyPathKey.GetValue("").ToString(), "Acrobat.exe");
							break;
						}
					}
				}
			}

			return Path.Combine(intstallPath);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
