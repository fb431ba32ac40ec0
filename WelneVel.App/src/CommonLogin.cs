/*
 * Shares the logged-in account between processes through a named memory-mapped region guarded by a
 * named mutex. SaveUser serializes, compresses and encrypts a UserModel, writes it as a 4-byte
 * length prefix followed by the payload, and raises an IPC update event. DeleteUser writes a zero
 * length and raises a delete event. CommonLoginLaunch handles those events on the UI thread: it
 * reads the stored user through GetUser and asks before switching or logging out. _WriteMemory
 * uses the static handles that SaveUser opens, while _ReadMemory opens its own by name on each
 * call.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using WelneVel.App.Common;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;

namespace WelneVel.App
{
	/// <summary>
	/// 公共登录
	/// </summary>
	public partial class CommonLogin
	{
		/// <summary>
		/// 最大长度 2M
		/// </summary>
		const int MaxLength = 2 * 1024 * 1024;


		/// <summary>
		/// 当前进程登录数据池内存文件
		/// </summary>
		private static MemoryMappedFile _memoryMappedFile;
		/// <summary>
		/// Named system mutex shared with other processes; every read or write of the mapped region
		/// is done while holding it.
		/// </summary>
		private static Mutex _readwriteMutex;
		/// <summary>
		/// Key passed to ToAESEncryptBytes in SaveUser; it is computed once in the static
		/// constructor, so every call in the process uses the same key.
		/// </summary>
		private static byte[] _aesKey;

		static CommonLogin()
		{
			_aesKey = new System.Guid ( "00000000-0000-0000-0000-000000000000" ).ToByteArray ().ToSHA256Bytes ();
		}

		/// <summary>
		/// 保存账户登录
		/// </summary>
		public static void SaveUser ( UserModel user )
		{
			// 判断运行桌面版，保证桌面版不主动发广播
			var any = Process.GetProcessesByName ( "IntelligentDesktop" ).Count () > 0;
			if ( any ) return;

			// The handles are created on first use and kept in static fields, so the named mapping
			// stays open for as long as this process holds it. Capacity is MaxLength + 4 =
			// 2,097,156 bytes: a 4-byte length prefix plus up to 2 MB of payload.
			if ( _memoryMappedFile == null )
			{
				_memoryMappedFile = MemoryMappedFile.CreateOrOpen ( "MemoryMappedFile_TY_CommonLogin", MaxLength + 4 );
			}
			if ( _readwriteMutex == null )
			{
				_readwriteMutex = new Mutex ( false, "TY_CommonLogin_ReadWriteLock" );
			}

			var device = GetUser ();
			// Skips the write and the event when the account is unchanged. If GetUser returns
			// null, device?.UserId is null, so the write goes ahead unless user.UserId is also
			// null.
			if ( ( user.UserId == device?.UserId ) ) { return; }
			// JSON without indentation, then UTF-8 bytes, then compression, then encryption. Any
			// reader has to undo these steps in reverse order.
			var bytes = JsonConvert.SerializeObject ( user, Formatting.None ).ToUTF8Bytes ().ToCompressBytes ().ToAESEncryptBytes ( _aesKey );
			_WriteMemory ( bytes );

			// The event is raised only after the write finishes, so a listener that reacts to it
			// reads the new data.
			global::IntelligentDesktop.Ipc.IpcMemory.FireEventAsync ( "CommonLogin/Update/All" );
		}


		/// <summary>
		/// 清理登录信息
		/// </summary>
		public static void ClearUser ()
		{

			// Dispose errors are ignored. The finally block always nulls both fields, so the next
			// SaveUser creates fresh handles.
			try
			{
				_memoryMappedFile?.Dispose ();
				_readwriteMutex?.Dispose ();
			}
			catch { }
			finally
			{
				_memoryMappedFile = null;
				_readwriteMutex = null;
			}
		}

		/// <summary>
		/// 清理登录
		/// </summary>
		public static void DeleteUser ()
		{

			// Writing a length of 0 marks the region as empty. The old payload bytes stay in
			// place, but _ReadMemory returns null for any length that is not positive.
			_WriteMemory ( null );
			global::IntelligentDesktop.Ipc.IpcMemory.FireEventAsync ( "CommonLogin/Delete/All" );
		}

		/// <summary>
		/// Returns the raw payload. For example, a stored length of 300 reads 300 bytes starting at
		/// offset 4. It returns null for a non-positive length and for any exception, including a
		/// failure to open the mutex or the mapping.
		/// </summary>
		private static byte[] _ReadMemory ()
		{
			try
			{
				using ( var mutex = new Mutex ( false, "TY_CommonLogin_ReadWriteLock" ) )
					try
					{
						mutex.WaitOne ();

						using ( var mmf = MemoryMappedFile.CreateOrOpen ( "MemoryMappedFile_TY_CommonLogin", MaxLength + 4 ) )
						using ( var accessor = mmf.CreateViewAccessor () )
						{
							int length = accessor.ReadInt32 ( 0 );
							if ( length > 0 )
							{
								var bytes = new byte[length];
								accessor.ReadArray<byte> ( 4, bytes, 0, length );
								return bytes;
							}
							return null;
						}
					}
					catch { }
					finally
					{
						// Release is attempted even when WaitOne did not succeed; the error that
						// causes is discarded.
						try { mutex.ReleaseMutex (); } catch { }
					}
			}
			catch { }
			return null;
		}

		private static void _WriteMemory ( byte[] message )
		{
			try
			{
				_readwriteMutex.WaitOne ();
				using ( var accessor = _memoryMappedFile.CreateViewAccessor () )
				{
					if ( message == null )
						accessor.Write ( 0, 0 );
					else
					{
						// Layout is an Int32 length at offset 0 and the payload from offset 4. A
						// 300-byte message fills offsets 4 through 303.
						accessor.Write ( 0, message.Length );
						accessor.WriteArray ( 4, message, 0, message.Length );
					}
				}
			}
			catch { }
			finally
			{
				// Runs after every write attempt. Any exception from the write or from the release
				// is swallowed, so callers never see a failure.
				try { _readwriteMutex.ReleaseMutex (); } catch { }
			}
		}
	}

	public class CommonLoginLaunch
	{
		/// <summary>
		/// 主动接收桌面端发送的账户登录 切换账户
		/// </summary>
		public static void Update ( byte[] b )
		{
			// Returns when nothing is stored, or when the stored account is already the current
			// one.
			var user = CommonLogin.GetUser ();
			if ( user == null ) { return; }

			//  同一个账号直接退出消息发送与接收
			if ( ( UserService.Instance.CurrentUser?.UserId == user.UserId ) )
			{ return; }

			// 判断运行桌面版
			var any = Process.GetProcessesByName ( "IntelligentDesktop" ).Count () > 0;

			// Invoke blocks the calling thread until the UI work finishes. Window and user-service
			// access has to run on the dispatcher thread.
			App.Current.Dispatcher.Invoke ( () =>
			{
				// When logged in, the user is only prompted if the main window exists. When not
				// logged in, the stored user is adopted without a prompt.
				if ( UserService.Instance.IsLogin )
				{
					if ( Singleton<MainWindow>.HasInstance )
					{
						// Any confirm window that is already shown is closed before this prompt is
						// set up and shown.
						if ( Singleton<Controls.ConfirmWindow>.HasInstance )
							Singleton<Controls.ConfirmWindow>.Instance.Close ();
						// The prompt text depends on whether the desktop process was found
						// running.
						Singleton<Controls.ConfirmWindow>.Instance.ConfirmText =
							any ? "人人通空间桌面登录账号信息变更，是否切换账号？" :
							"当前登录账号变更，是否切换账号？";
						Singleton<Controls.ConfirmWindow>.Instance.Owner =
							Singleton<MainWindow>.Instance;


						// 切换账户  必须保证无导出和编辑窗口
						if ( Singleton<Controls.ConfirmWindow>.ShowDialog () )
						{
							// While an export window exists the account is not switched, even
							// though the user confirmed.
							if ( Singleton<Modules.Edit.View.ExportWindow>.HasInstance )
							{
								Singleton<Controls.InfoWindow>.Instance.InfoText = "请先关闭导出上传窗口再切换账号";
								Singleton<Controls.InfoWindow>.ShowDialog ();
							}
							else
							{
								UserService.Instance.CurrentUser = user;
							}
						}
					}
				}
				else
				{
					// Assigning CurrentUser performs the login; the open login window is then
					// closed.
					UserService.Instance.CurrentUser = user;
					//关闭该登录窗口。
					if ( Singleton<Modules.User.View.LoginWindow>.HasInstance )
					{
						Singleton<Modules.User.View.LoginWindow>.Instance.Close ();
					}
				}
			} );
		}

		/// <summary>
		/// Restores the main window from the minimized or maximized state, shows it and brings it
		/// to the front, then runs the same handling as Update.
		/// </summary>
		public static void UpdateMine ( byte[] b )
		{
			App.Current.Dispatcher.Invoke ( () =>
			{
				if ( Singleton<MainWindow>.HasInstance )
				{
					var wnd = Singleton<MainWindow>.Instance;
					if ( wnd.WindowState != System.Windows.WindowState.Normal )
						wnd.WindowState = System.Windows.WindowState.Normal;
					wnd.Show ();
					wnd.Activate ();
				}
			} );
			Update ( b );
		}

		/// <summary>
		/// 主动接收桌面端发送的退出登录
		/// </summary>
		public static void Delete ( byte[] b )
		{
			// 判断运行桌面版
			var any = Process.GetProcessesByName ( "IntelligentDesktop" ).Count () == 0;
			// The variable is true when no such process exists, so the logout is handled only
			// while the desktop process is running.
			if ( any ) return;

			// 无登录
			if ( !UserService.Instance.IsLogin ) return;


			App.Current.Dispatcher.Invoke ( () =>
			{
				if ( Singleton<Controls.ConfirmWindow>.HasInstance )
					Singleton<Controls.ConfirmWindow>.Instance.Close ();
				Singleton<Controls.ConfirmWindow>.Instance.ConfirmText = "人人通空间桌面登录账号已退出，是否退出登录？";
				Singleton<Controls.ConfirmWindow>.Instance.Owner = Singleton<MainWindow>.Instance;

				// 切换账户  必须保证无导出和编辑窗口
				if ( Singleton<Controls.ConfirmWindow>.ShowDialog () )
				{
					// In forced-login mode, logout is refused while an editor or tool window
					// exists. The return statements exit only the dispatcher lambda. Otherwise the
					// tray icon and the main window are hidden before the login window is shown.
					if ( App.IsForceLogin )
					{
						if ( Singleton<Modules.Edit.View.EditorWindow>.HasInstance )
						{
							Singleton<Controls.InfoWindow>.Instance.InfoText = "请先关闭编辑窗口再退出登录";
							Singleton<Controls.InfoWindow>.ShowDialog ();
							return;
						}
						if ( Singleton<Tools.ToolWindow>.HasInstance )
						{
							Singleton<Controls.InfoWindow>.Instance.InfoText = "请先关闭工具窗口再退出登录";
							Singleton<Controls.InfoWindow>.ShowDialog ();
							return;
						}
						TrayIt.Hide ();
						Singleton<MainWindow>.Instance.Hide ();
					}
					// ReSharper disable once RedundantAssignment
					UserService.Instance.CurrentUser = null;
					Singleton<Modules.User.View.LoginWindow>.Show ();
					BehaviorManager.Track ( "切换账号" );
				}
			} );
		}
	}
}
