/*
 * A serializable record of the last-used course, textbook, chapter, class and related selections,
 * held as public string fields.
 */
using System;
namespace WelneVel.Core.Config
{
	[Serializable]
	public class LastCourse
	{
		public string LastCourseId;
		public string TextBookId;
		public string ChapterId;
		public string ClassId;
		public string ClassName;
		public string ChapterName;
		public string GroupScore;
		public string LastVideoPath;
		public string LastRandomSelectStudent;
		public string LastChapterIdNotLogin;
	}

}
