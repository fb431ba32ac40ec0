/*
 * Fetches a paged list of education-cloud resources by building a JSON body and sending a signed
 * POST, blocking until the response arrives. It also caches the textbook and chapter lists in
 * local files through DatEx. Each cache method stores its data under a key inside a named group,
 * and the save and load methods share default keys so that they match.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Services;
using WelneVel.App.Tools.Controls.Resource;
using WelneVel.App;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using System.IO;
using System.Reflection;
using WelneVel.CommonUtils.ManageFileFolder;

namespace WelneVel.Services
{
	public class CloudResManager
	{
		/// <summary>
		/// Created eagerly when the class is first used. The setter replaces the instance only when
		/// given a different reference, and null is accepted.
		/// </summary>
		private static CloudResManager _instance = new CloudResManager();
		public static CloudResManager Instance
		{
			get { return CloudResManager._instance; }
			set
			{
				if (value != CloudResManager._instance)
					CloudResManager._instance = value;
			}
		}

		/// <summary>
		/// 获取教育云资源列表
		/// </summary>
		public List<EduCloudResourceModel> GetEduCloudResList ( string chapterId, string classificationId, string resType, string orderBy, UserQuery query, int pageIndex, int pageSize, out PageInfoAgent pageInfo )
		{
			try
			{
				var requestPara = new JObject ();
				// The body is {query:{...}, page:{curPage, numPerPage}, src, version, userId,
				// userSessionId, platformCode, loginPlatformCode}. keyword is always empty and
				// isCollect is fixed. A null query makes the field reads throw, which ends in the
				// catch block.
				var queryRes = new JObject ( new JProperty ( "chapterId", chapterId ),
					new JProperty ( "classificationId", classificationId ),
					new JProperty ( "resType", resType ),
					new JProperty ( "orderBy", orderBy ),
					new JProperty ( "keyword", "" ),
					new JProperty ( "isCollect", "2,3,5" ) );
				var page = new JObject ( new JProperty ( "curPage", pageIndex ), new JProperty ( "numPerPage", pageSize ) );
				requestPara.Add ( "query", queryRes );
				requestPara.Add ( "page", page );
				requestPara.Add ( new JProperty ( "src", query.Src ) );
				requestPara.Add ( new JProperty ( "version", query.Version ) );
				requestPara.Add ( new JProperty ( "userId", query.UserId ) );
				requestPara.Add ( new JProperty ( "userSessionId", query.SessionId ) );
				requestPara.Add ( new JProperty ( "platformCode", query.PlatformCode ) ); //跟平板端同意20160226添加平台标识
				requestPara.Add ( new JProperty ( "loginPlatformCode", query.LoginPlatformCode ) );

				// Blocks on the async calls with GetResult, which rethrows failures directly
				// rather than wrapped in AggregateException.
				HttpRequestMessage request = HttpFunctions.CreateSignRequest ( HttpMethod.Post, App.App.QueryEduResourceListUrl,
					new StringContent ( requestPara.ToString (), Encoding.UTF8, "application/json" ) ).ConfigureAwait ( false ).GetAwaiter ().GetResult ();
				var response = App.App.HttpClient.SendAsync ( request ).ConfigureAwait ( false ).GetAwaiter ().GetResult ();
				string result = response.ReadAsStringAsync ().ConfigureAwait ( false ).GetAwaiter ().GetResult ();

				var resList = new List<EduCloudResourceModel> ();
				// The out parameter must be definitely assigned before it is read into the
				// anonymous template on the next line.
				pageInfo = null;

				// The anonymous object only supplies the shape, list plus pageInfo, that
				// DeserializResultJson fills in.
				var model = new { list = resList, pageInfo };
				model = HttpHelperEx.DeserializResultJson ( result, model );
				pageInfo = model.pageInfo;

				return model.list;
			}
			catch ( Exception ex )
			{
				Log.Error ( ex );
				// Every failure is logged. The caller then gets an ApplicationException with a
				// fixed message, and the original exception is not attached.
				throw new ApplicationException ( "获取教育云资源失败！" );
			}
		}


		#region 缓存教材列表和章节列表到本地
		/// <summary>
		/// 本地缓存的教材信息文件路径
		/// </summary>
		public string LastTextBookPath = Path.Combine ( Path.GetDirectoryName ( Assembly.GetExecutingAssembly ().Location ), ConfigAppPath.USERS, ConfigAppPath.FileName_TextbooksInfo );
		/// <summary>
		/// 本地缓存的章节信息文件路径
		/// </summary>
		public string LastChapterPath = Path.Combine ( Path.GetDirectoryName ( Assembly.GetExecutingAssembly ().Location ), ConfigAppPath.USERS, ConfigAppPath.FileName_ChaptersInfo );

		/// <summary>
		/// Creates the cache directory if it is missing, stores the book in the "bookInfo" group
		/// under the key, and then writes that group to the file. Errors are logged and not
		/// rethrown.
		/// </summary>
		public void SaveBookInfo ( TextBook book, string Book_DatKey = "888888" )
		{
			try
			{
				string filePath = LastTextBookPath;
				if ( !Directory.Exists ( Path.GetDirectoryName ( filePath ) ) )
				{
					Directory.CreateDirectory ( Path.GetDirectoryName ( filePath ) );
				}
				#region
				DatEx.SetData ( "bookInfo", Book_DatKey, book );
				DatEx.SaveDataInfo1 ( "bookInfo", filePath );
				#endregion
			}
			catch ( Exception ex )
			{
				Log.Error ( "保存教材列表信息到本地发生异常！", ex );
			}
		}

		/// <summary>
		/// Has three outcomes. It returns an empty TextBook when the file or key is missing, the
		/// stored object when it is a TextBook (otherwise null from the as cast), and null on an
		/// exception.
		/// </summary>
		public TextBook GetLocalBookInfo ( string Book_DatKey = "888888" )
		{
			TextBook book = new TextBook ();
			try
			{
				string filePath = LastTextBookPath;
				if ( File.Exists ( filePath ) )
				{
					DatEx.LoadDataInfo ( "bookInfo", filePath );
					if ( DatEx.IsExist ( "bookInfo", Book_DatKey ) )
					{
						book = DatEx.GetData ( "bookInfo", Book_DatKey ) as TextBook;
					}
				}
			}
			catch ( Exception ex )
			{
				Log.Error ( "获取本地教材列表信息发生异常！", ex );
				book = null;
			}
			return book;
		}

		/// <summary>
		/// Unlike GetLocalBookInfo, this returns null when the file or key is missing, or when an
		/// exception occurs.
		/// </summary>
		public List<Chapter> GetLocalChapterInfo ( string TeachingChapter_DatKey = "888888" )
		{
			List<Chapter> teachingChapterList = null;
			try
			{
				string filePath = LastChapterPath;
				if ( File.Exists ( filePath ) )
				{
					DatEx.LoadDataInfo ( "teachingChaptersInfo", filePath );
					if ( DatEx.IsExist ( "teachingChaptersInfo", TeachingChapter_DatKey ) )
					{
						teachingChapterList = DatEx.GetData ( "teachingChaptersInfo", TeachingChapter_DatKey ) as List<Chapter>;
					}
				}
			}
			catch ( Exception ex )
			{
				Log.Error ( ex );
			}
			return teachingChapterList;
		}


		/// <summary>
		/// Mirrors SaveBookInfo for the "teachingChaptersInfo" group. Errors are logged and not
		/// rethrown.
		/// </summary>
		public void SaveChapterInfo ( List<Chapter> teachingChapterList, string TeachingChapter_DatKey = "888888" )
		{
			#region 保存本地

			try
			{
				if ( !Directory.Exists ( Path.GetDirectoryName ( LastChapterPath ) ) )
				{
					Directory.CreateDirectory ( Path.GetDirectoryName ( LastChapterPath ) );
				}
				                var filePath = LastChapterPath;
				DatEx.SetData ( "teachingChaptersInfo", TeachingChapter_DatKey, teachingChapterList );
				DatEx.SaveDataInfo1 ( "teachingChaptersInfo", filePath );
			}
			catch ( Exception ex )
			{
				Log.Error ( "保存章节信息到本地发生异常！", ex );
			}

			#endregion
		}
		#endregion


	}
}
