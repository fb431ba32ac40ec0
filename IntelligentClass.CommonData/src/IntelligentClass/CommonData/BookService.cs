/*
 * Fetches the user's textbooks over HTTP, loads every book's chapters concurrently, and stores the
 * whole list as JSON under the name "Books" through MManger. GetJson and SetJson convert between
 * that stored UTF-8 data and a string. GetJson returns null when the read yields null.
 */
using IntelligentClass.CommonData.Common;
using IntelligentClass.CommonData.Model;
using IntelligentClass.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData
{
    internal class BookService
    {
        private const string FileName = "Books";

        public static string? GetJson()
        {
            var bookStr = MManger.Read(FileName);
            return bookStr?.ToUTF8String();
        }

        public static void SetJson(string str)
        {
            MManger.Write(FileName, str.ToUTF8Bytes());
        }

        /// <summary>
        /// 加载教材及其所有章节
        /// </summary>
        /// <param name="userParam"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task LoadBooksAndChaptersAsync(UserParam userParam, CancellationToken token = default)
        {
            try
            {
                var books = await HttpFunctions.GetBooksAsync(userParam, token);
                // DBIndex records each book's position in the server's order (0, 1, 2…). It is set
                // before the chapters load, so it is saved with the JSON.
                var index = 0;
                foreach (var textBook in books!)
                {
                    textBook.DBIndex = index++;
                }

                var tasks = new List<Task>();
                foreach (var textBook in books!)
                {
                    // All chapter requests run at once. Each one catches and logs its own error,
                    // so a failed book keeps its old Chapters while the rest still finish and get
                    // saved.
                    tasks.Add(_LoadChapterByBookAsync(userParam, textBook, token));
                }
                await Task.WhenAll(tasks);
                SetJson(JsonConvert.SerializeObject(books));
                Log<Default>.Info("统一登录-教材章节加载成功");
            }
            catch (Exception ex)
            {
                // Any other exception is logged and swallowed, and then nothing is saved. This
                // includes a null book list or a failure inside GetBooksAsync.
                Log<Default>.Error($"统一登录-教材章节加载失败，异常：{ex}");
            }
        }

        private static async Task _LoadChapterByBookAsync(UserParam userParam, Book textBook, CancellationToken token = default)
        {
            try
            {
                textBook.Chapters = await HttpFunctions.GetChapterByBookAsync(userParam, textBook, token);
            }
            catch (Exception ex)
            {
                Log<Default>.Error($"{ex}");
            }
        }

    }
}
