/*
 * Polls a remote responder over UDP for versioned data. A timer sends the newest version this side
 * has seen, as 8 bytes, to respondorEp on every tick. An asynchronous receive chain accepts
 * replies only from that same endpoint. A reply must start with an 8-byte version and carry a body
 * after it. Only a version greater than the stored one raises ResponseDataUpdated and then becomes
 * the new stored version. localNewestDataVersion is read by the timer and written by the receive
 * callback.
 */
using System;



using System.Text;

using System.Net;

using System.Net.Sockets;

using TELNERIO.Toolkit.Timer;

using TELNERIO.Toolkit.Net;


using TELNERIO.Communication.Foundation.Logger;



namespace TELNERIO.Communication.Foundation.RequestResponse

{
    /// <summary>

    /// 请求者

    /// </summary>

    public class DataRequester : IDisposable

    {

        /// <summary>
        /// One socket both sends the requests and receives the replies, so replies come back to the
        /// port the requests left from.
        /// </summary>
        private UdpClient

            requestClient;

        /// <summary>
        /// Replies are accepted only from this exact address and port.
        /// </summary>
        private IPEndPoint

            respondorEp;

        private

            SingleThreadTimer

            requestSendTimer;

        /// <summary>
        /// Starts at 0, so the first reply carrying version 1 or higher is accepted.
        /// </summary>
        private ulong

            localNewestDataVersion;

        /// <summary>

        /// 响应的包头长度

        /// </summary>

        private const int lengthOfResponseDataHeader = 8;

        /// <summary>

        /// 构造函数

        /// </summary>

        /// <param name="respondorEp">响应服务的地址</param>

        /// <param name="intervalOfRequest">请求的最小时间间隔（毫秒）</param>

        public DataRequester(IPEndPoint

            respondorEp, uint

            intervalOfRequest = 200)

        {

            //记录响应者信息

            this.respondorEp = respondorEp;

            //创建请求者工具

            requestClient = NetClientHelper.CreateUdpClient(IPAddress.Any.ToString());

            //开始监听数据

            requestClient.BeginReceive(ReceivedCallback, null);

            //创建请求相应时间任务

            this.requestSendTimer = new SingleThreadTimer();

            // The interval is in milliseconds and sets how often the version is re-sent, even when
            // nothing has changed.
            requestSendTimer.Interval = intervalOfRequest;

            requestSendTimer.Elapsed += RequestSend_Elapsed;

            //启动时间

            requestSendTimer.Start();







        }



        /// <summary>

        /// 释放自身

        /// </summary>

        public void Dispose()

        {

            // The timer is stopped first, so no send is attempted while the client is being
            // closed.
            if (requestSendTimer != null)

            {

                requestSendTimer.Elapsed -= RequestSend_Elapsed;

                requestSendTimer.Stop();

                requestSendTimer = null;

            }

            if (requestClient != null)

            {

                try

                {

                    // Closing ends the pending BeginReceive; its callback then stops re-arming or
                    // fails silently.
                    requestClient.Close();

                }

                catch { }

                requestClient = null;

            }

        }

        /// <summary>

        /// 请求数据发送

        /// </summary>

        private void RequestSend_Elapsed()

        {

            // After Dispose the client is null and the tick sends nothing.
            if (requestClient != null)

            {

                //请求数据

                byte[]

                    requestData = BitConverter.GetBytes(localNewestDataVersion);

                // Send errors are ignored; the next tick simply tries again.
                try

                {

                    //发送数据

                    requestClient.Send(requestData, requestData.Length, this.respondorEp);



                }

                catch { }



            }

        }
        /// <summary>

        /// 接收响应数据回调

        /// </summary>

        private void ReceivedCallback(IAsyncResult

            ar)

        {

            // A null client means Dispose has run, so the receive chain ends here without
            // re-arming.
            if (requestClient != null)

            {

                //结果

                IPEndPoint

                    responseIPEp = null;

                byte[]

                    responseData = null;

                // A failed EndReceive leaves responseData null, so the packet is skipped but the
                // next receive is still armed below.
                try

                {

                    //读取数据

                    responseData = requestClient.EndReceive(ar, ref responseIPEp);



                }

                catch { }

                //解析

                if (responseData != null && responseData.Length > lengthOfResponseDataHeader
                    && responseIPEp != null && responseIPEp.Equals(this.respondorEp))

                {

                    //读取数据版本

                    var

                        dataVersion = BitConverter.ToUInt64(responseData, 0);

                    //完整性校验（数据版本是否发现了更新【较老数据自然抛弃】）

                    if (dataVersion > localNewestDataVersion)

                    {

                        // Handlers get the whole packet, including the 8-byte version header. The
                        // event is queued before the version is stored.
                        this.OnResponseDataUpdated(responseData);

                        //版本更新

                        localNewestDataVersion = dataVersion;


                    }

                }





                // Re-arms after every packet, accepted or not, so one bad datagram does not stop
                // reception.
                try

                {

                    //下一节数据

                    requestClient.BeginReceive(ReceivedCallback, null);

                }

                catch { }

            }

        }



        #region 事件

        /// <summary>

        /// 响应数据更新

        /// </summary>

        public event Action<byte[]> ResponseDataUpdated;
        /// <summary>

        /// 响应数据更新

        /// </summary>

        /// <param name="responseData"></param>

        private void OnResponseDataUpdated(byte[]

            responseData)

        {

            Action<byte[]>

                formUpdatedEvent = ResponseDataUpdated;

            // Copying the delegate first keeps a concurrent unsubscribe from turning it null
            // between the check and the call.
            if (formUpdatedEvent != null)

            {

                // Runs handlers on the thread pool so a slow handler never delays the receive
                // chain. Two updates may therefore reach handlers out of order.
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        // Handler exceptions are swallowed, so they cannot end the pool thread.
                        formUpdatedEvent(responseData);
                    }
                    catch
                    { }
                });

            }

        }



        #endregion

    }

}
