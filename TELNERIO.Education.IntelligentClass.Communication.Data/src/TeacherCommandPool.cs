/*
 * Keeps only the latest teacher command for later readers. Every Add wraps its input in a
 * TeacherCommandSet and pushes it into a one-slot MultiStack, which drops the previous entry
 * first. Every Get peeks without removing. A set carries either the two byte arrays or a
 * TeacherCommandData, since each constructor fills only its own fields. The shared pool is reached
 * through GetInstance, which creates it on the first call.
 */
using TELNERIO.Education.IntelligentClass.Communication.Data.Command;

namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 教师命令消息池
    /// </summary>
    public class TeacherCommandPool
    {
        private static TeacherCommandPool instance;
        public static TeacherCommandPool GetInstance()
        {
            if (instance == null)
            {
                instance = new TeacherCommandPool();
            }
            return instance;
        }

        /// <summary>
        /// Capacity 1 makes Push pop the existing entry before pushing, so after Add(a) and then
        /// Add(b) the pool holds only b and nothing queues.
        /// </summary>
        private MultiStack<TeacherCommandSet> pool = new MultiStack<TeacherCommandSet>(1);

        public void Add(TeacherCommandSet cmdSet)
        {
            pool.Push(cmdSet);
        }

        public void Add(byte[] data1, byte[] data2)
        {
            TeacherCommandSet cmdSet = new TeacherCommandSet(data1,data2);
            Add(cmdSet);
        }

        public void Add(TeacherCommandData teacherCommandData)
        {
            TeacherCommandSet cmdSet = new TeacherCommandSet(teacherCommandData);
            Add(cmdSet);
        }

        /// <summary>
        /// Because this peeks instead of popping, repeated calls return the same set until a newer
        /// Add replaces it. It returns false only if nothing has been added yet.
        /// </summary>
        public bool Get(out TeacherCommandSet cmdSet)
        {
            return pool.TryPeek(out cmdSet);
        }

        /// <summary>
        /// Returns true for any stored set, but if that set was built from TeacherCommandData, both
        /// arrays come back null.
        /// </summary>
        public bool Get(out byte[] data, out byte[] data2)
        {
            TeacherCommandSet cmdSet = null;
            if (Get(out cmdSet))
            {
                data = cmdSet.data;
                data2 = cmdSet.data2;
                return true;
            }
            data = null;
            data2 = null;
            return false;
        }

        /// <summary>
        /// Likewise returns true with a null result when the stored set holds the byte-array pair
        /// instead.
        /// </summary>
        public bool Get(out TeacherCommandData teacherCommandData)
        {
            TeacherCommandSet cmdSet = null;
            if (Get(out cmdSet))
            {
                teacherCommandData = cmdSet.teacherCommandData;
                return true;
            }
            teacherCommandData = null;
            return false;
        }
    }

    /// <summary>
    /// 教师操作命令数据对
    /// </summary>
    public class TeacherCommandSet
    {
        /// <summary>
        /// 命令数据包1
        /// </summary>
        public byte[] data { get; private set; }
        /// <summary>
        /// 命令数据包2，文件或json字符串
        /// </summary>
        public byte[] data2 { get; private set; }

        /// <summary>
        /// 命令数据包
        /// </summary>
        public TeacherCommandData teacherCommandData { get; private set; }

        public TeacherCommandSet(byte[] data, byte[] data2)
        {
            this.data = data;
            this.data2 = data2;
        }

        public TeacherCommandSet(TeacherCommandData teacherCommandData)
        {
            this.teacherCommandData = teacherCommandData;
        }
    }
}
