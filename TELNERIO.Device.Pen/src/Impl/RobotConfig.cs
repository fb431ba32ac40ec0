/*
 * Supplies the board configurations for the TelmeVex pen: a new list with one entry whose 13700 by
 * 8100 board is valid in full from the origin, taken as element 0.
 */
using System.Collections.Generic;

namespace TELNERIO.Device.Pen.Impl
{
    public class RobotConfig
    {
        /// <summary>
        /// 获取罗博板配置
        /// </summary>
        /// <returns></returns>
        public static List<PenConfig> GetConfigList()
        {
            List<PenConfig> paraList = new List<PenConfig>();
            var villageBookConfig = new PenConfig()
            {
                BookWidth = 13700,
                BookHeight = 8100,
                ValidX = 0,
                ValidY = 0,
                ValidWidth = 13700,
                ValidHeight = 8100
            };
            paraList.Add(villageBookConfig);
            return paraList;
        }
    }
}
