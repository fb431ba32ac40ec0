/*
 * Runs a TCP listener that keeps one remote client at a time and sends it a single length-prefixed
 * message. Start and Stop toggle isStarted under syncRoot. NewClientArrived, running as the accept
 * callback, replaces any previous client with the new one, raises ClientConnected and immediately
 * waits for the next client. NotifyClient writes to the current client and then closes it, so each
 * connection carries one message. Accept errors are reported through ExceptionOccured.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TELNERIO.Toolkit.Net;

namespace TELNERIO.MobileTerminal.RemoteConnect
{
    /// <summary>
    /// 远程连接Mac手机助手
    /// </summary>
    public class RemoteAutoConnector
    {
        public bool IsStart
        {
            get { return isStarted; }
        }

        #region 远程服务器操作

        /// <summary>
        /// A second call returns true without creating another listener. On failure exMsg is
        /// filled, the listener reference is dropped and isStarted stays false.
        /// </summary>
        public bool Start(ref string exMsg)
        {
            lock (syncRoot)
            {
                if (isStarted)
                    return true;

                try
                {
                    // The listening port is whatever CreateTcpListener chooses; LocalEndPoint
                    // exposes it to callers.
                    tcpListener = NetClientHelper.CreateTcpListener(IPAddress.Any);
                    tcpListener.Start();
                    tcpListener.BeginAcceptTcpClient(NewClientArrived, tcpListener);

                    isStarted = true;
                    
                    return true;
                }
                catch (Exception ex)
                {
                    exMsg = "启动监听远程控制异常,异常信息:" + ex.ToString();
                    tcpListener = null;
                }
                return false;
            }
        }
        #region 控制客户端的请求

        /// <summary>
        /// 有新的客户端请求来到
        /// </summary>
        /// <param name="ar"></param>
        private void NewClientArrived(IAsyncResult ar)
        {
            TcpListener listener = ar.AsyncState as TcpListener;
            // Stop clears isStarted before stopping the listener, so the callback raised by that
            // stop skips EndAcceptTcpClient and does not re-arm.
            if ((null != listener) && (IsStart))
            {
                try
                {
                    // Only one client is kept: a new connection closes and replaces the previous
                    // one.
                    if (null != currentClient)
                    {
                        try
                        {
                            currentClient.Close();
                        }
                        catch { }
                        currentClient = null;
                    }

                    currentClient = listener.EndAcceptTcpClient(ar);
                    OnClientConnected();
                }
                catch(Exception ex)
                {
                    OnExceptionOccured(ex);
                }
                finally
                {
                    try
                    {
                        // Re-arming in finally means a failed accept still leaves the listener
                        // waiting for the next client.
                        listener.BeginAcceptTcpClient(NewClientArrived, listener);
                    }
                    catch(Exception ex)
                    {
                        OnExceptionOccured(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 通知客户端有链接手机
        /// </summary>
        /// <param name="data"></param>
        public bool NotifyClient(byte[] data, ref string exMsg)
        {
            // Runs without syncRoot. The client is closed and cleared after one send, so a second
            // call fails until a new client connects.
            if (null == currentClient)
            {
                exMsg = "客户端连接已关闭,无法发送数据";
                return false;
            }

            try
            {
                using (NetworkStream ns = currentClient.GetStream())
                {
                    using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ns))
                    {
                        // The frame is a 4-byte little-endian length followed by the bytes. For
                        // example, 5 bytes of data send 05 00 00 00 and then the payload, 9 bytes
                        // in total. A null array throws inside the try and is reported through
                        // exMsg.
                        bw.Write(data.Length);
                        bw.Write(data);
                    }
                    ns.Flush();
                }
                try
                {
                    currentClient.Close();
                }
                catch
                {

                }
                currentClient = null;

                return true;
            }
            catch(Exception ex)
            {
                exMsg = "发送数据时异常,异常信息:" + ex.ToString();
            }
            return false;
        }
        #endregion

        public void Stop()
        {
            lock (syncRoot)
            {
                if (false == isStarted)
                    return;

                isStarted = false;

                if(null != tcpListener)
                {
                    try
                    {
                        tcpListener.Stop();
                    }
                    catch { }
                    tcpListener = null;
                }

                if(null != currentClient)
                {
                    try
                    {
                        currentClient.Close();
                    }
                    catch { }
                    currentClient = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取当前的本地的监听IP
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                if (null != tcpListener)
                    return tcpListener.LocalEndpoint as IPEndPoint;
                return null;
            }
        }

        #region 通知触发
        public event Action ClientConnected;
        /// <summary>
        /// Handlers are started with BeginInvoke, so the accept callback does not wait for them to
        /// finish.
        /// </summary>
        private void OnClientConnected()
        {
            if (null != ClientConnected)
                ClientConnected.BeginInvoke(null, null);
        }

        public event Action<Exception> ExceptionOccured;
        private void OnExceptionOccured(Exception ex)
        {
            if (null != ExceptionOccured)
                ExceptionOccured.BeginInvoke(ex, null, null);
        }
        #endregion

        private object syncRoot = new object();
        private TcpListener tcpListener = null;
        private TcpClient currentClient = null;//当前的客户端连接
        private Boolean isStarted = false;
    }
}
