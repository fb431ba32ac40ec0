/*
 * Serves the newest version of a data snapshot to UDP clients that ask with the version they
 * already have. One timer pulls bytes from the DataRequested handler. When those bytes differ from
 * the stored snapshot, it replaces the snapshot and increments serverDataVersion under a lock. A
 * second timer reads one request from the socket per tick. It answers any 8-byte request whose
 * version is lower than serverDataVersion with the 8-byte version followed by the content,
 * XOR-encrypted if that is enabled. The wire format matches what DataRequester sends and parses.
 */
using System;



using System.Text;

using System.Net;

using TELNERIO.Toolkit.Net;

using System.Net.Sockets;

using TELNERIO.Toolkit.Timer;

using TELNERIO.Toolkit.Extension;

using TELNERIO.Toolkit.Encrypt;



namespace TELNERIO.Communication.Foundation.RequestResponse

{
    /// <summary>

    /// 响应者

    /// </summary>

    public class DataResponsor : IDisposable

    {



        /// <summary>

        /// 响应客户端

        /// </summary>

        private UdpClient

            responseClient;

        /// <summary>

        /// 响应者计时器

        /// </summary>

        private SingleThreadTimer

            responseTimer;
        /// <summary>

        /// 远程数据源检查计时器

        /// </summary>

        private

            SingleThreadTimer

            dataSourceUpdateTimer;



        /// <summary>

        /// 当前更新的版本

        /// </summary>

        private ulong

         serverDataVersion;
        /// <summary>

        /// 客户端数据请求的包头长度

        /// </summary>

        private const int lengthOfRequestData = 8;



        /// <summary>
        /// Guards serverDataContent and serverDataVersion as a pair, so a reply never carries a new
        /// version with old content.
        /// </summary>
        private object serverDataOpSynLock = new object();

        /// <summary>

        /// 被请求的数据

        /// </summary>

        private byte[]

            serverDataContent;

        /// <summary>

        /// 是否开启按位异或加密

        /// </summary>

        private bool

            isEnableEnXOREncrypt;
        /// <summary>

        /// 构造函数

        /// </summary>

        /// <param name="intervalOfDataSourceUpdate">请求数据间隔（毫秒）</param>

        public DataResponsor(uint

            intervalOfDataSourceUpdate = 100)

        {



            //应答者

            //创建响应客户端

            responseClient = NetClientHelper.CreateUdpClient(IPAddress.Any.ToString());

            //创建响应客户端计时器

            responseTimer = new SingleThreadTimer();

            // Polls for requests every 3 ms; each tick handles at most one received datagram.
            responseTimer.Interval = 3;

            responseTimer.Elapsed += ResponseTimer_Elapsed;

            //启动时间

            responseTimer.Start();

            //创建远程数据服务更新计时器

            dataSourceUpdateTimer = new SingleThreadTimer();

            // Sets how often, in milliseconds, the data source is asked for fresh bytes.
            dataSourceUpdateTimer.Interval = intervalOfDataSourceUpdate;

            dataSourceUpdateTimer.Elapsed += DataSourceUpdateTimer_Elapsed;

            //启动时间

            dataSourceUpdateTimer.Start();





        }

        /// <summary>

        /// 获取本地端点

        /// </summary>

        public IPEndPoint LocalIPEndPoint

        {

            get

            {

                try

                {

                    // Any failure, including a null client after Dispose, is turned into a null
                    // result by the catch below.
                    return this.responseClient.Client.LocalEndPoint as IPEndPoint;

                }

                catch

                {

                    // Callers must expect null when the endpoint can't be read.
                    return null;

                }

            }

        }
        /// <summary>

        /// 是否开启按位异或加密

        /// </summary>

        public bool IsEnableEnXOREncrypt { get { return this.isEnableEnXOREncrypt; } set { this.isEnableEnXOREncrypt = value; } }

        #region 方法

        /// <summary>

        /// 释放自身

        /// </summary>

        public void Dispose()

        {

            // Both timers are stopped before the socket is closed, so no tick uses a half-closed
            // client.
            if (responseTimer != null)

            {

                responseTimer.Elapsed -= ResponseTimer_Elapsed;

                responseTimer.Stop();

                responseTimer = null;

            }

            if (dataSourceUpdateTimer != null)

            {

                dataSourceUpdateTimer.Elapsed -= DataSourceUpdateTimer_Elapsed;

                dataSourceUpdateTimer.Stop();

                dataSourceUpdateTimer = null;

            }

            if (responseClient != null)

            {

                try

                {

                    // Closing ends any blocked Receive; the resulting exception is swallowed
                    // inside ResponseTimer_Elapsed.
                    responseClient.Close();

                }

                catch { }

                responseClient = null;

            }

        }

        /// <summary>

        /// 时间计时器消耗完

        /// </summary>

        private void DataSourceUpdateTimer_Elapsed()

        {

            //请求远程一次数据

            //并检验数据是否有更新

            var

                curData = this.OnDataRequested();

            //比较数据是否一致

            if (curData != null && curData.CompareBytes(serverDataContent) == false)

            {

                // A null result from the source keeps the old snapshot and version.
                lock (serverDataOpSynLock)
                {                //更新数据版本
                    // The stored reference is replaced, not written into, so replies built earlier
                    // keep their own bytes.
                    serverDataContent = curData;

                    // The version changes only when the content changes. The first non-null data
                    // gives version 1, which a requester still at 0 will then receive.
                    serverDataVersion++;
                }

            }


        }

        /// <summary>

        /// 响应数据包

        /// </summary>

        private void ResponseTimer_Elapsed()

        {

            // A null client means Dispose has already run, so the tick does nothing.
            if (responseClient != null)

            {

                //请求

                IPEndPoint

                    requestIPEp = null;

                // Stays null if Receive throws, and the tick then ends without a reply.
                byte[]

                    requestData = null;

                //捕捉客户端发送的数据返回时应带上IPEndPoint

                try

                {

                    //读取意图包

                    requestData = responseClient.Receive(ref requestIPEp);



                }
                catch { }



                //解析

                if (requestData != null && requestData.Length == lengthOfRequestData)

                {

                    //读取数据版本

                    //最新的数据版本从0开始

                    var

                        dataVersion = BitConverter.ToUInt64(requestData, 0);



                    // The check and the reply build happen under the lock. For example, with
                    // serverDataVersion 3, a request for 2 gets version 3 back, and a request for
                    // 3 gets no reply.
                    lock (serverDataOpSynLock)
                    {

                        //完整性校验（数据版本是否发现了更新【较老数据自然抛弃】）

                        if (serverDataVersion  >  dataVersion && serverDataContent != null && serverDataContent.Length > 0 && requestIPEp != null)
                        {

                            //发送对应的数据

                            byte[]

                                responseDataContent = null;

                            // Only the body is encrypted; the version header stays plain so the
                            // requester can compare it.
                            if (isEnableEnXOREncrypt)
                            {

                                 responseDataContent = EnXOREncryptAndDecryptHelper.Encrypt(serverDataContent);
                            }

                            else

                            {

                                 // With encryption off, the body is the stored snapshot itself.
                                 responseDataContent = serverDataContent;
                            }

                            //加入数据头部标注数据版本

                            byte[]

                                responseData = new byte[lengthOfRequestData + responseDataContent.Length];

                            // Header size and request size are both 8 bytes, so the same constant
                            // serves for both.
                            Buffer.BlockCopy(BitConverter.GetBytes(serverDataVersion), 0, responseData, 0, lengthOfRequestData);

                            Buffer.BlockCopy(responseDataContent, 0, responseData, lengthOfRequestData, responseDataContent.Length);


                            // Sent asynchronously to the address the request came from; an error
                            // when starting the send is ignored.
                            try

                            {

                                //发送响应数据

                                responseClient.BeginSend(responseData, responseData.Length, requestIPEp, null, null);

                            }

                            catch { }

                        }

                    }





                }




            }

        }
        #endregion





        #region 事件
        /// <summary>

        /// 数据请求

        /// </summary>

        public event Func<byte[]> DataRequested;
        /// <summary>

        /// 数据请求

        /// </summary>

        private byte[]

            OnDataRequested()

        {

            // Copies the delegate first so a concurrent unsubscribe cannot make it null mid-call.
            Func<byte[]>

                respEvent = DataRequested;

            if (respEvent != null)

            {

                // With several subscribers, a multicast Func returns only the last handler's
                // bytes.
                return respEvent();

            }





            // No subscriber means null, which the update timer treats as no new data.
            return null;

        }



        #endregion

    }

}
