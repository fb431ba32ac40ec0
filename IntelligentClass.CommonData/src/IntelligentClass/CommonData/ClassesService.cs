/*
 * Builds the teacher's class and student list from several platform requests and caches it as JSON
 * under the "Classes" key, which GetJson reads back. LoadClassesAndStudentsAsync first obtains
 * platform parameters and an access token, then starts four requests whose results
 * _MergeRealClassToTeacherClass combines into one teacher model. Merging has stages: fetched
 * classes are typed, interest classes missing from them are appended, card numbers are copied onto
 * students, and each class is then added to or merged into the teacher's ClassList. Stale classes
 * are pruned last. An exception before SetJson leaves the previous cache in place.
 */
using IntelligentClass.CommonData.Common;
using IntelligentClass.CommonData.Model;
using IntelligentClass.CommonData.Model.StudentManage;
using IntelligentClass.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData
{
    class ClassesService
    {
        public static string GetJson()
        {
            // Null means nothing has been stored yet, and callers get null instead of an empty
            // string.
            var bytes = MManger.Read("Classes");
            if (bytes == null) return null;
            return bytes.ToUTF8String();
        }
        public static void SetJson(string str)
        {
            MManger.Write("Classes", str.ToUTF8Bytes());
        }

        /// <summary>
        /// 从平台获取所有班级和班级下学生的信息，包括互动班级和平台班级
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static async Task LoadClassesAndStudentsAsync(UserParam user, CancellationToken token = default)
        {
            try
            {
                // Both requests start before either is awaited, so they run concurrently. Their
                // results must be on user before the class requests below are built from it.
                var platformParamsTask = HttpFunctions.GetLoginPlatformParamsAsync(user.PlatformCode, user.LoginPlatformCode, token);
                var accessTokenTask = HttpFunctions.GetAccessTokenAsync(user.LoginPlatformCode, token);

                await Task.WhenAll(platformParamsTask, accessTokenTask);

                // The tasks have already completed, so these awaits only unwrap the results.
                user.PlatformParams = await platformParamsTask;
                user.AccessToken = await accessTokenTask;

                //平台班级请求
                var classesTask = HttpFunctions.GetHDClassesAndStudentsAsync(user, token);
                //班牌班级
                var cardClassTask = HttpFunctions.GetCardClassAsync(user, token);
                //新动态班级(3.0)
                var interestClassTask = user.IsUse70 ? HttpFunctions.GetInterestClass7Aync(user, token) : HttpFunctions.GetInterestClassAsync(user, token);
                //获取真实班级
                var realClassTask = user.IsUse70 ? HttpFunctions.GetUser7ClassAndStudentsAsync(user, token) : HttpFunctions.GetAll3AClassAndStudentsAsync(user, token);

                // Only these two results are awaited here. The card and real-class tasks keep
                // running until they are awaited as arguments at the merge call.
                var (success, onlineTeacher) = await classesTask;
                var (isInterestClassSuccess, interestClasses) = await interestClassTask;

                // Returning without SetJson keeps whatever class cache was stored before.
                if (!success)
                {
                    Log<Default>.Error("统一登录，班级缓存失败：互动课堂虚拟班级学生获取失败");
                    return;
                }

                // A successful call may return no teacher; an empty one built from the user's
                // identity still gives the merge a target.
                if (onlineTeacher == null)
                {
                    onlineTeacher = new STeacherModel()
                    {
                        UserId = user.UserId,
                        PlatformCode = user.PlatformCode,
                        LoginPlatformCode = user.LoginPlatformCode
                    };
                }

                // Arguments are evaluated left to right, so cardClassTask is awaited before
                // realClassTask.
                _MergeRealClassToTeacherClass(onlineTeacher, await cardClassTask, isInterestClassSuccess, interestClasses, await realClassTask);

                SetJson(JsonConvert.SerializeObject(onlineTeacher, Formatting.None));
                Log<Default>.Info("统一登录-班级学生加载成功");
            }
            catch (Exception e)
            {
                Log<Default>.Error($"统一登录-班级学生加载失败，异常：{e}");
            }
        }

        /// <summary>
        /// Mutates teacher.ClassList in place and also mutates the fetched class objects, some of
        /// which end up inside the teacher.
        /// </summary>
        static void _MergeRealClassToTeacherClass(STeacherModel teacher, List<CardClassModel> cardClasses, bool isInterestClassSuccess, List<InterestClass> interestClasses, List<SClassModel> realClasses)
        {
            // A null list is treated as empty so interest classes can still be added.
            if (realClasses == null) realClasses = new List<SClassModel>();
            foreach (var realClass in realClasses)
            {
                realClass.ClassType = ClassType.行政班;
            }
            if (interestClasses != null && interestClasses.Count > 0)
            {
                foreach (var interestClass in interestClasses)
                {
                    // Ids are compared with string.Equals (ordinal). An interest class whose Id is
                    // already in realClasses is skipped, so that class keeps its own students and
                    // ClassType.行政班.
                    if (!(realClasses.FirstOrDefault(c => string.Equals(c.Id, interestClass.Id)) is SClassModel realClass)) //没有全匹配的班级
                    {
                        realClass = new SClassModel
                        {
                            Id = interestClass.Id,
                            Name = interestClass.Name,
                            Source = StoreSource.云端平台,
                            IsCloudLoaded = interestClass.IsCloudLoaded,
                            ClassType = ClassType.教学班
                        };

                        //班级存在，学生不一定存在
                        if (interestClass.Students != null)
                        {
                            foreach (var interestStudent in interestClass.Students)
                            {
                                // A failed parse leaves 0, and values above 1 become -1. For
                                // example "1" stays 1, "2" becomes -1, "abc" becomes 0 and "-3"
                                // stays -3 before the cast to SexType.
                                int.TryParse(interestStudent.Gender, out var st);
                                if (st > 1) st = -1;

                                realClass.Students.Add(new SStudentModel
                                {
                                    Id = interestStudent.Id,
                                    Name = interestStudent.Name,
                                    SexType = (SexType)st,
                                });
                            }
                        }
                        realClasses.Add(realClass);
                    }
                }
            }

            if (cardClasses != null && cardClasses.Count > 0)
            {
                foreach (var realClass in realClasses)
                {
                    // The first card class with the same ClassId wins.
                    var cardClass = cardClasses.FirstOrDefault(c => string.Equals(c.ClassId, realClass.Id));
                    if (cardClass != null && realClass.Students != null)//真实班级存在，且班牌里面也存在
                    {
                        foreach (var realStu in realClass.Students)
                        {
                            var cardStu = cardClass.CardStudents?.FirstOrDefault(s => string.Equals(s.StudentId, realStu.Id));
                            // CardNumber changes only when the card id parses as a long. "00123"
                            // becomes 123, and a non-numeric id leaves the old number.
                            if (cardStu != null && long.TryParse(cardStu.CardId, out var cardId))//班牌有这个学生
                            {
                                realStu.CardNumber = cardId;
                            }
                        }
                    }
                }
            }

            foreach (var realClass in realClasses)
            {
                if (!(teacher.ClassList.FirstOrDefault(c => string.Equals(c.Id, realClass.Id)) is SClassModel teaClass))//不存在这个班级，直接copy产品对应的班级到sTeacher。
                {
                    // The fetched object itself is added, after InitEmptyGroup prepares its
                    // groups.
                    realClass.InitEmptyGroup();
                    teacher.ClassList.Add(realClass);
                    continue;
                }
                else //存在这个班级， 老师是没有分组的
                {
                    // ClassType is always refreshed. Students are merged only for cloud-loaded
                    // classes, so other classes keep their cached students.
                    teaClass.ClassType = realClass.ClassType;
                    //是否使用缓存数据
                    if (!realClass.IsCloudLoaded)
                    {
                        continue;
                    }
                    //继续判断学生
                    //删除产品没有的学生,若是产品库没有， 就用老师的班级信息更新产品
                    //更新本租的学生信息，

                    _MergeRealStudents(teaClass, realClass);
                }
            }

            //如果互动班级获取失败， 则不删除该班级
            //删除产品没有的班级，把产品的班级数据赋值给老师班级数据
            if (isInterestClassSuccess)
            {
                // Iterating backwards keeps RemoveAt from skipping the next element. Pruning runs
                // only when the interest request succeeded. Classes with an empty Id are dropped,
                // and so are classes not from StoreSource.互动课堂平台 that the platform no longer
                // returned.
                for (int i = teacher.ClassList.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(teacher.ClassList[i].Id))
                    {
                        teacher.ClassList.RemoveAt(i);
                    }
                    else if (teacher.ClassList[i].Source != StoreSource.互动课堂平台)
                    {
                        var realClass = realClasses.FirstOrDefault(c => string.Equals(c.Id, teacher.ClassList[i].Id));
                        if (realClass == null) //缓存的班级被删掉了，而互动课堂的班级没有被删掉
                        {
                            teacher.ClassList.RemoveAt(i);
                            continue;
                        }

                    }

                }
            }
        }
        /// <summary>
        /// Brings the cached class in line with the fetched one while keeping local grouping.
        /// Students whose Source is StoreSource.互动课堂平台 are never removed here.
        /// </summary>
        private static void _MergeRealStudents(SClassModel localClass, SClassModel onlineClass)
        {
            if (localClass == null || onlineClass == null) return;
            localClass.Name = onlineClass.Name;
            var localStudents = localClass.Students;
            var onlineStudents = onlineClass.Students;
            var group = localClass.Groups.FirstOrDefault();

            // The first existing group is the default. If there is none, one is created with a
            // 32-hex-digit GUID id ("N" format).
            if (group == null)
            {
                group = new SGroupModel { Id = Guid.NewGuid().ToString("N"), Name = "第1组" };
                localClass.Groups.Add(group);
            }

            // Backwards iteration again keeps removals from skipping entries.
            for (int i = localStudents.Count - 1; i >= 0; i--)
            {
                if (localStudents[i].Source != StoreSource.互动课堂平台)
                {
                    var onlineStu = onlineStudents.FirstOrDefault(s => string.Equals(s.Id, localStudents[i].Id));

                    if (onlineStu == null)//如果缓存里面有的学生不在产品里面，则把这个学生删掉
                    {
                        localStudents.RemoveAt(i);
                        continue;
                    }
                    else //同标识符学生存在，更新其信息
                    {
                        localStudents[i].Name = onlineStu.Name;
                        localStudents[i].SexType = onlineStu.SexType;
                        //本地学生的组别要放到第一组
                        if (!localClass.Groups.Any(g => string.Equals(g.Id, localStudents[i].GroupId)))
                        {
                            // A student whose GroupId names no group in this class is moved to the
                            // default group.
                            localStudents[i].GroupId = group.Id;
                        }
                    }
                }
            }

            // Online students missing locally are added as the same objects and placed in the
            // default group. Matches, including StoreSource.互动课堂平台 students, only get name and sex
            // updated.
            foreach (var onlineStu in onlineStudents)
            {
                if (!(localStudents.FirstOrDefault(s => string.Equals(s.Id, onlineStu.Id)) is SStudentModel localStu))
                {
                    localStudents.Add(onlineStu);
                    onlineStu.GroupId = group.Id;
                }
                else
                {
                    localStu.Name = onlineStu.Name;
                    localStu.SexType = onlineStu.SexType;
                }
            }
        }
    }
}
