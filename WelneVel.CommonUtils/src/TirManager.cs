/*
 * Keeps one shared catalog of question and classroom-tool type descriptors, and from it derives a
 * list of type ids that a caller-supplied filter string does not name. CreateTir must run first.
 * It refills the private TirList and then rebuilds TirIds from it, so both reflect only the latest
 * call. Before any CreateTir call, GetTirByName finds nothing and always returns the fallback
 * descriptor. Callers normally go through the static Instance property, so they all share the same
 * list state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneVel.CommonUtils
{
    public class TirManager
    {
        /// <summary>
        /// The backing field is already created when the class loads, so the lazy branch only runs
        /// after the setter has stored null. The next read then builds a fresh, empty manager.
        /// </summary>
        public static TirManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TirManager();
                }
                return TirManager._instance;
            }
            set
            {
                // Assigning another instance replaces the shared one, including its lists, for all
                // later readers of Instance.
                if (_instance != value)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// supportSend is a '|'-separated list of names. Passing null throws a
        /// NullReferenceException at the Split call, after TirList has already been refilled and
        /// TirIds emptied.
        /// </summary>
        public void CreateTir(string supportSend)
        {
            // Clearing first lets repeated calls rebuild the catalog instead of appending
            // duplicates.
            TirList.Clear();
            //习题
            TirList.Add(new TirModel("t0", "singleChoice", "单选题", "2.3.2", StatisticalCategory.Single, TirCategory.InterQuestion, AnswersCategory.selected));
            TirList.Add(new TirModel("t1", "multiChoice", "多选题", "2.3.2", StatisticalCategory.Multil, TirCategory.InterQuestion, AnswersCategory.selected));
            TirList.Add(new TirModel("t2", "objFillTest", "客观填空题", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.optionList));
            TirList.Add(new TirModel("t3", "judgement", "判断题", "2.3.2", StatisticalCategory.Judge, TirCategory.InterQuestion, AnswersCategory.ans));
            TirList.Add(new TirModel("t4", "lineItem", "连线题", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.ans));
            TirList.Add(new TirModel("t5", "classification", "分类题", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.classificationList));
            TirList.Add(new TirModel("t6", "sortQuestion", "排序题", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.ans));
            TirList.Add(new TirModel("t7", "clozeTest", "完形填空", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t8", "selFillTest", "选词填空", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.optionList));
            TirList.Add(new TirModel("t9", "makeSentence", "连词成句", "2.3.2", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.sentenceList));
            //课堂小工具
            TirList.Add(new TirModel("t10", "knowledgeMap", "知识导图", "2.3.3", StatisticalCategory.None, TirCategory.CommonTool, AnswersCategory.none));
            TirList.Add(new TirModel("t11", "chineseCard", "汉字卡片", "2.3.3", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.none));
            TirList.Add(new TirModel("t12", "wordCard", "单词卡片", "2.3.3", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.none));
            TirList.Add(new TirModel("t13", "englishDict", "英语词典", "2.3.3", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.none));
            TirList.Add(new TirModel("t14", "chnWriter", "汉字书写", "2.3.3", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.resultList));
            TirList.Add(new TirModel("t15", "chineseDictation", "汉字听写", "2.4", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.answerList));
            //添加口算题
            TirList.Add(new TirModel("t18", "mentalExercise", "口算训练", "2.4", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.userAnswerList));
            //添加诗词卡片
            TirList.Add(new TirModel("t21", "poemCard", "诗词卡片", "2.4", StatisticalCategory.None, TirCategory.SubjectTool, AnswersCategory.answerList));
            //互动题库题型扩充（数轴，拼图，猜词，分式加减等）
            TirList.Add(new TirModel("t16", "guessWords", "猜词", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t17", "axisTitle", "数轴", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t19", "fractionAdd", "分式加减", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t20", "jigsaw", "拼图", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t22", "punctuation", "标点题", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t23", "tagQuestion", "标签题", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t24", "subjective", "主观题", "2.4", StatisticalCategory.Subjective, TirCategory.InterQuestion, AnswersCategory.optionTextCon));

            TirList.Add(new TirModel("t25", "numCompare", "比大小", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t26", "conjuncToPoem", "连字成诗", "2.4", StatisticalCategory.Link, TirCategory.InterQuestion, AnswersCategory.answerCon));
            TirList.Add(new TirModel("t27", "verticalAdd", "竖式计算", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t28", "tableClassify", "表格分类", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t29", "linkGame", "连连看", "2.4", StatisticalCategory.Link, TirCategory.InterQuestion, AnswersCategory.userAnswerList));
            TirList.Add(new TirModel("t30", "rubiksCube", "魔方盒", "2.4", StatisticalCategory.Classify, TirCategory.InterQuestion, AnswersCategory.userAnswerList));


            TirIds.Clear();

            // Each segment is matched exactly and case-sensitively, with no trimming. For example,
            // "A| B" excludes entries named "A" or " B" but not one named "B".
            List<string> supportSends = supportSend.Split('|').ToList();
            foreach (var item in TirList)
            {
                // An id is kept only when its TypeChineseName is absent from the filter. TirIds
                // therefore holds the types that were not named, in TirList insertion order; for
                // instance, t18 and t21 come before t16.
                if (!supportSends.Contains(item.TypeChineseName))
                {
                    TirIds.Add(item.TirId);
                }
            }
        }

        public TirModel GetTirByName(string typename)
        {
            // The first entry whose TypeName equals typename exactly wins, found by a linear scan
            // of the catalog.
            TirModel retModel = TirList.FirstOrDefault(x => x.TypeName == typename);
            if (retModel != null)
            {
                return retModel;
            }
            
            else
            {
                // A new fallback object is built on each miss and is not added to TirList.
                // Separate misses therefore return distinct instances, and TirIds never lists
                // their id.
                return new TirModel("tt", "unkown", "未知题型", "2.x", StatisticalCategory.None, TirCategory.Other, AnswersCategory.none);
            }
        }

        /// <summary>
        /// Holds the full catalog in insertion order, and only CreateTir fills it.
        /// </summary>
        private List<TirModel> TirList = new List<TirModel>();
        /// <summary>
        /// This list is public and mutable, so callers can change it between CreateTir calls. The
        /// next CreateTir discards those changes.
        /// </summary>
        public List<string> TirIds = new List<string>();
        private static TirManager _instance = new TirManager();
    }
}
