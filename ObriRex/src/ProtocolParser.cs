using System.Collections.Generic;

namespace ObriRex
{
    /// <summary>
    /// Cuts a byte stream into frames laid out as the commands are: 0xcf, the length of what
    /// follows, the code, the payload length, the payload. Bytes outside a frame (report ids,
    /// padding) are skipped. Each frame is handed to the listener as a Packet.
    /// </summary>
    public class ProtocolParser
    {
        private const byte START = 0xcf;

        private PacketListener listener;
        private List<byte> body = new List<byte>();
        private int bodyLength = -1; // -1: looking for START, 0: the length byte is next

        public ProtocolParser(PacketListener listener)
        {
            this.listener = listener;
        }

        public void Put(byte[] buffer, int size)
        {
            for (int i = 0; i < size; i++)
            {
                byte b = buffer[i];
                if (bodyLength < 0)
                {
                    if (b == START)
                    {
                        bodyLength = 0;
                    }
                }
                else if (bodyLength == 0)
                {
                    // A frame holds at least its code and payload length.
                    bodyLength = b >= 2 ? b : -1;
                    body.Clear();
                }
                else
                {
                    body.Add(b);
                    if (body.Count == bodyLength)
                    {
                        bodyLength = -1;
                        int dataLength = System.Math.Min(body[1], body.Count - 2);
                        listener.onCreatePacket(new Packet(body[0], body.GetRange(2, dataLength).ToArray()));
                    }
                }
            }
        }
    }
}
