using System;
using Newtonsoft.Json;
using WelneVel.App.Modules.User.Model;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App
{
	public partial class CommonLogin
	{
		/// <summary>
		/// 读取共享内存中的登录账户（SaveUser 写入的格式：JSON、压缩、AES）；无账户或无法读出时为 null
		/// </summary>
		public static UserModel GetUser ()
		{
			var bytes = _ReadMemory ();
			if ( bytes == null ) return null;
			try
			{
				return JsonConvert.DeserializeObject<UserModel> ( bytes.ToAESDecryptBytes ( _aesKey ).ToDecompressBytes ().ToUTF8String () );
			}
			catch ( Exception ex )
			{
				// Failures are logged and returned as null, so callers cannot tell unreadable data
				// from no stored account.
				Log.Error ( "读取共享登录账户失败：", ex );
				return null;
			}
		}
	}
}
