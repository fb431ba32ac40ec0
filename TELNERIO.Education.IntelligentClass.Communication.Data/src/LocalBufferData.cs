/*
 * Keeps one process-wide copy of the latest writing-board bytes and their background colour,
 * reached through GetInstance.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 本地缓存数据
    /// </summary>
    public class LocalBufferData
    {
        private static LocalBufferData instance;
        /// <summary>
        /// 获取本地缓存数据的实例对象
        /// </summary>
        /// <returns></returns>
        public static LocalBufferData GetInstance()
        {
            // The first call creates the instance and later calls return that same object, so
            // every reader shares one BoardData and BoardBgColor.
            if (instance == null)
            {
                instance = new LocalBufferData();
            }
            return instance;
        }

        /// <summary>
        /// 书写板数据
        /// </summary>
        public byte[] BoardData { get; set; }

        /// <summary>
        /// 是书写板背景颜色
        /// </summary>
        public string BoardBgColor { get; set; }
    }
}
