/*
 * Every change writes the store first, then the shared list, then raises the refresh event. The
 * list is only cleared and refilled, never replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// 微课历史：LiteDBW 中的 EditorModel 记录。EditorList 就是 LoadHistoryAsync 返回的列表，
    /// 主窗口的视图枚举它，所以增删改之后发出“刷新历史”。
    /// </summary>
    public class MainService
    {
        public static MainService Instance { get; } = new MainService();

        public List<EditorModel> EditorList { get; } = new List<EditorModel>();

        /// <summary>
        /// Waits for LiteDBW's start-up work (migration, folders), then reads every lesson.
        /// </summary>
        public async Task<List<EditorModel>> LoadHistoryAsync()
        {
            if (LiteDBW.InitTask != null)
                await LiteDBW.InitTask;
            // Queried on the thread pool, and the list is cleared and refilled in place so
            // existing references to it stay current.
            var all = await Task.Run(() => LiteDBW.DB.Query<EditorModel>().ToList());
            EditorList.Clear();
            EditorList.AddRange(all);
            return EditorList;
        }

        public void AddIfNotInHistory(EditorModel editorModel)
        {
            // A record already in the list by Id is updated instead of being inserted twice.
            if (EditorList.Any(m => m.Id == editorModel.Id))
            {
                UpdateHistory(editorModel);
                return;
            }
            LiteDBW.DB.Insert(editorModel);
            EditorList.Add(editorModel);
            GlobalEvent.FireEvent("刷新历史");
        }

        public void UpdateHistory(EditorModel editorModel)
        {
            // Upsert also inserts a record that is missing from the store, and the list itself is
            // not changed here.
            LiteDBW.DB.Upsert(editorModel);
            GlobalEvent.FireEvent("刷新历史");
        }

        /// <summary>
        /// Removes the record, its 4.0 entry and its folder.
        /// </summary>
        public void DeleteHistory(EditorModel editorModel)
        {
            LiteDBW.DB.Delete<EditorModel>(editorModel.Id);
            EditorList.RemoveAll(m => m.Id == editorModel.Id);
            LiteDBW.DeleteOldById(editorModel.Id);
            // A folder that cannot be deleted is only logged, so the record stays removed and the
            // refresh event still fires.
            try
            {
                if (Directory.Exists(editorModel.BaseFolder))
                    Directory.Delete(editorModel.BaseFolder, true);
            }
            catch (Exception ex)
            {
                Log.Error($"删除微课目录失败：{editorModel.BaseFolder}", ex);
            }
            GlobalEvent.FireEvent("刷新历史");
        }
    }
}
