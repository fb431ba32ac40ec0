/*
 * Wraps four native lookups between processes and their TCP or UDP ports, each returning 0 on
 * success, and turns that code into a bool. The list versions pass a fixed 1024-entry buffer and a
 * count that the native side fills, then copy that many entries into the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TELNERIO.MobileTerminal.Utils
{
    /// <summary>
    /// 根据端口获取进程ID操作类
    /// </summary>
    public static class ProcessPortHelper
    {
        /// <summary>
        /// 根据tcp端口获取对应的进程ID，成功返回0
        /// </summary>
        /// <param name="tcpPort"></param>
        /// <param name="processPid"></param>
        /// <returns></returns>
        [DllImport("ProcessPortHelper.dll", EntryPoint = "GetProcessIdByTcpPort", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetProcessIdByTcpPort_Internal(UInt16 tcpPort, ref UInt64 processPid);

        /// <summary>
        /// 根据udp端口获取对应的进程ID，成功返回0
        /// </summary>
        /// <param name="udpPort"></param>
        /// <param name="processPid"></param>
        /// <returns></returns>
        [DllImport("ProcessPortHelper.dll", EntryPoint = "GetProcessIdByUdpPort", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetProcessIdByUdpPort_Internal(UInt16 udpPort, ref UInt64 processPid);

        /// <summary>
        /// 根据进程Pid获取对应的所有的tcp端口
        /// </summary>
        /// <param name="processPid"></param>
        /// <param name="tcpPorts"></param>
        /// <param name="countOfTcpPort"></param>
        /// <returns></returns>
        [DllImport("ProcessPortHelper.dll", EntryPoint = "GetTcpPortsByProcessId", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetTcpPortsByProcessId_Internal(UInt64 processPid, UInt16[] tcpPorts, ref int countOfTcpPort);

        /// <summary>
        /// 根据进程Pid获取对应的所有的Udp端口
        /// </summary>
        /// <param name="processPid"></param>
        /// <param name="udpPorts"></param>
        /// <param name="countOfUdpPort"></param>
        /// <returns></returns>
        [DllImport("ProcessPortHelper.dll", EntryPoint = "GetUdpPortsByProcessId", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetUdpPortsByProcessId_Internal(UInt64 processPid, UInt16[] udpPorts, ref int countOfUdpPort);

        public static bool GetProcessIdByTcpPort(UInt16 tcpPort, ref UInt64 processPid)
        {
            // Result code 0 maps to true and any other value to false; processPid is passed by
            // reference for the native side to fill.
            return (0 == GetProcessIdByTcpPort_Internal(tcpPort, ref processPid));
        }

        public static bool GetProcessIdByUdpPort(UInt16 udpPort, ref UInt64 processPid)
        {
            return (0 == GetProcessIdByUdpPort_Internal(udpPort, ref processPid));
        }

        public static bool GetTcpPortsByProcessId(UInt64 processPid, ref List<UInt16> tcpPortList)
        {
            // The list must be non-null. It is cleared first, so on failure the caller gets an
            // empty list. For example, a return of 0 with count 3 copies ports[0] through
            // ports[2].
            tcpPortList.Clear();

            // 1024 is the buffer capacity handed to the native side; countOfPort starts at 0 and
            // is set by the call.
            UInt16[] ports = new UInt16[1024];
            int countOfPort = 0;
            int ret = GetTcpPortsByProcessId_Internal(processPid, ports, ref countOfPort);
            if (0 == ret)
            {
                for (int i = 0; i < countOfPort; i++)
                    tcpPortList.Add(ports[i]);
            }
            return (0 == ret);
        }

        public static bool GetUdpPortsByProcessId(UInt64 processPid, ref List<UInt16> udpPortList)
        {
            // Same shape as the TCP version: cleared first and filled only on a 0 result.
            udpPortList.Clear();

            UInt16[] ports = new UInt16[1024];
            int countOfPort = 0;
            int ret = GetUdpPortsByProcessId_Internal(processPid, ports, ref countOfPort);
            if (0 == ret)
            {
                for (int i = 0; i < countOfPort; i++)
                    udpPortList.Add(ports[i]);
            }
            return (0 == ret);
        }
    }
}
