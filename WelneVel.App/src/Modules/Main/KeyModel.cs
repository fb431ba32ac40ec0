using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// 授权文件
    /// licence.cer
    /// </summary>
    [System.Serializable]
    public class KeyModel
    {
        /// <summary>
        /// 16位随机数，base64字符串
        /// </summary>
        public string Random { get; set; }
        /// <summary>
        /// 点阵笔sn磁卡码
        /// </summary>
        public string DigitalPenSN { get; set; }

        /// <summary>
        /// 授权信息码
        /// </summary>
        public string Identifycode { get; set; }
    }
}
