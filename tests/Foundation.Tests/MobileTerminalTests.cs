/*
 * Drives FileReceiver and RemoteAutoConnector over loopback TCP from the client side. PhoneClient
 * speaks FileReceiver's framing with the tags below: it sends the encrypted 902 command, reads the
 * offset the receiver asks for, and sends data frames marked with the file id. The file test
 * uploads over two connections to check that the receiver resumes after the bytes it already has.
 * The connector test checks the length-prefixed push and what follows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using TELNERIO.MobileTerminal.Common;
using TELNERIO.MobileTerminal.FileTransfer;
using TELNERIO.MobileTerminal.RemoteConnect;
using Xunit;

namespace Foundation.Tests
{
    public class MobileTerminalTests
    {
        /// <summary>
        /// Frame tags: JSON command, file data, and the progress reports the receiver sends back.
        /// </summary>
        private const ushort JsonCommand = 1, Files = 2, ProgressResult = 3;

        /// <summary>
        /// A phone-side client of FileReceiver's framing: 2-byte tag, 4-byte length, data.
        /// </summary>
        private class PhoneClient : IDisposable
        {
            private readonly TcpClient client;
            private readonly NetworkStream stream;

            public PhoneClient(IPEndPoint receiver)
            {
                client = Loopback.Connect(receiver, out stream);
            }

            public void Send(ushort tag, byte[] data)
            {
                // BitConverter writes the tag, and WriteFrame the length, in the host's byte
                // order.
                Loopback.WriteFrame(stream, BitConverter.GetBytes(tag), data);
            }

            /// <summary>
            /// The 902 command, DES-encrypted with the shared key; returns the offset the receiver wants.
            /// </summary>
            public uint StartSendFile(int fid, string md5, int size)
            {
                string json = new JObject
                {
                    ["command"] = 902,
                    ["params"] = new JArray(new JObject { ["fid"] = fid, ["fileName"] = "board.png", ["fileExt"] = ".png", ["fileSize"] = size, ["md5"] = md5, ["source"] = 1 })
                }.ToString();
                // Key and IV are the UTF-8 bytes of the shared constants, and DES.Create uses CBC
                // mode with PKCS7 padding by default.
                using (DES des = DES.Create())
                using (ICryptoTransform encryptor = des.CreateEncryptor(Encoding.UTF8.GetBytes(EncryptConstant.DesSecretKey), Encoding.UTF8.GetBytes(EncryptConstant.DesInitialVector)))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(json);
                    Send(JsonCommand, encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
                // The reply is parsed as plain UTF-8 JSON, since Read does no decryption.
                JObject reply = Read(JsonCommand);
                Assert.Equal(902, (int)reply["command"]);
                JToken item = reply["params"].Single();
                Assert.Equal(fid, (int)item["fid"]);
                return (uint)item["filePos"];
            }

            public void SendFileData(int fid, byte[] content, int offset, int count)
            {
                // Layout is the file id in bytes 0-3, bytes 4-7 left zero, then the content slice.
                // Sending 2000 bytes gives a 2008-byte frame body.
                byte[] data = new byte[8 + count];
                Buffer.BlockCopy(BitConverter.GetBytes(fid), 0, data, 0, 4);
                Buffer.BlockCopy(content, offset, data, 8, count);
                Send(Files, data);
            }

            /// <summary>
            /// Reads frames until one with the tag whose JSON satisfies the condition arrives.
            /// </summary>
            public JObject Read(ushort tag, Func<JObject, bool> condition = null)
            {
                // Frames with another tag, or ones the condition rejects such as earlier progress
                // reports, are read and dropped.
                while (true)
                {
                    byte[] header = Loopback.ReadExactly(stream, 6);
                    // Null means the connection closed or the 10-second read timeout passed, which
                    // fails the test.
                    Assert.NotNull(header);
                    byte[] body = Loopback.ReadExactly(stream, BitConverter.ToInt32(header, 2));
                    JObject json = JObject.Parse(Encoding.UTF8.GetString(body));
                    if (BitConverter.ToUInt16(header, 0) == tag && (condition == null || condition(json)))
                        return json;
                }
            }

            public void Dispose()
            {
                client.Close();
            }
        }

        [Fact]
        public void FileReceiver_ReceivesAFileAndResumesItOnANewConnection()
        {
            // Content is random from a time seed, and the md5 is sent as lowercase hex.
            byte[] content = Loopback.Bytes(5000, Environment.TickCount);
            string md5;
            using (MD5 hash = MD5.Create())
                md5 = string.Concat(hash.ComputeHash(content).Select(b => b.ToString("x2")));
            List<FileReceiveData> progress = null;

            FileReceiver receiver = new FileReceiver();
            receiver.FileReceiveProgressUpdated += list => progress = list;
            receiver.Start();
            try
            {
                using (PhoneClient phone = new PhoneClient(receiver.LocalEp))
                {
                    // A file id the receiver has not seen starts at offset 0. After 2000 bytes it
                    // reports current 2000 of total 5000, not complete.
                    Assert.Equal(0u, phone.StartSendFile(7, md5, content.Length));
                    phone.SendFileData(7, content, 0, 2000);
                    JObject partial = phone.Read(ProgressResult, p => (uint)p["fileParams"]["current"] == 2000);
                    Assert.Equal(5000u, (uint)partial["fileParams"]["total"]);
                    Assert.False((bool)partial["fileParams"]["isComplete"]);
                }

                using (PhoneClient phone = new PhoneClient(receiver.LocalEp))
                {
                    // A new connection with the same id and md5 is told to resume at 2000, and two
                    // 1500-byte frames bring the file to 5000.
                    Assert.Equal(2000u, phone.StartSendFile(7, md5, content.Length));
                    phone.SendFileData(7, content, 2000, 1500);
                    phone.SendFileData(7, content, 3500, 1500);
                    phone.Read(ProgressResult, p => (bool)p["fileParams"]["isComplete"]);
                }

                // The progress event arrives on the receiver's side on its own schedule. It is
                // polled until the whole file is counted, and only then is the saved file compared
                // and deleted.
                Assert.True(Loopback.Wait(() => progress != null && progress.Single().HasReceivedSize == 5000));
                FileReceiveData file = progress.Single();
                Assert.Equal(".png", file.FileExtension);
                Assert.Equal(content, File.ReadAllBytes(file.LocalFilePath));
                File.Delete(file.LocalFilePath);
            }
            finally
            {
                // Stops the receiver even when an assertion fails.
                receiver.Stop();
            }
        }

        [Fact]
        public void RemoteAutoConnector_PushesOneLengthPrefixedMessageToTheConnectedClient()
        {
            RemoteAutoConnector connector = new RemoteAutoConnector();
            string exMsg = null;
            Assert.True(connector.Start(ref exMsg));
            ManualResetEvent connected = new ManualResetEvent(false);
            // Subscribed before the client connects, so the event cannot be missed.
            connector.ClientConnected += () => connected.Set();
            try
            {
                NetworkStream stream;
                using (TcpClient client = Loopback.Connect(connector.LocalEndPoint, out stream))
                {
                    // Waits until the connector reports the client before pushing.
                    Assert.True(connected.WaitOne(Loopback.Timeout));

                    byte[] message = Encoding.UTF8.GetBytes("{\"ip\":\"127.0.0.1\"}");
                    Assert.True(connector.NotifyClient(message, ref exMsg));
                    // The message arrives as a 4-byte length followed by the bytes.
                    Assert.Equal(message.Length, BitConverter.ToInt32(Loopback.ReadExactly(stream, 4), 0));
                    Assert.Equal(message, Loopback.ReadExactly(stream, message.Length));
                    // Nothing follows the one message: ReadExactly returns null on close or after
                    // the read timeout, and a second NotifyClient then returns false.
                    Assert.Null(Loopback.ReadExactly(stream, 1));
                    Assert.False(connector.NotifyClient(message, ref exMsg));
                }
            }
            finally
            {
                connector.Stop();
            }
        }
    }
}
