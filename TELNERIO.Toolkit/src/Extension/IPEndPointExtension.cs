/*
 * Compares two endpoints by port and by address value; a null argument makes the result false,
 * even when both are null.
 */
using System.Net;

namespace TELNERIO.Toolkit.Extension
{
    public static class IPEndPointExtension
    {
        /// <summary>
        /// 地址与端口都相同
        /// </summary>
        public static bool IsSameIpEndPoint(IPEndPoint first, IPEndPoint second)
        {
            if (first == null || second == null)
                return false;
            return first.Port == second.Port && first.Address.Equals(second.Address);
        }
    }
}
