/*
 * Gives tests the raw bytes to drive a pen over HID, plus a PenEvent listener to observe the
 * outcome. Anchor and Move pack one stroke's points into byte packets, Report puts a packet behind
 * a command code and length, and Feed pushes each wrapped packet into HidLink in order. The
 * callbacks that tests check store their data in public fields and then set an event, so a test
 * waits on the event before reading the field.
 */
using System.Collections.Generic;
using System.Threading;
using ObriRex;
using UsbHid;

namespace ObriRex.Tests
{
    /// <summary>
    /// Builds the pen's reports (a frame as the commands are laid out, in a 65-byte report) and
    /// records what PenCommManager reports back.
    /// </summary>
    class PenLink : PenEvent
    {
        public readonly List<Dot> Dots = new List<Dot>();
        public readonly ManualResetEventSlim PenUp = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
        public readonly ManualResetEventSlim NameReceived = new ManualResetEventSlim();
        public string Name;
        public Dot[] OfflineDots;
        public int OfflineCount;

        public static byte[] Report(byte code, params byte[] payload)
        {
            // Byte 0 stays zero. Byte 2 counts the payload plus the code and length bytes, so a
            // 10-byte payload gives 12 there and 10 in byte 4. A payload longer than 60 bytes does
            // not fit after byte 5, and CopyTo throws.
            byte[] report = new byte[65];
            report[1] = 0xcf;
            report[2] = (byte)(payload.Length + 2);
            report[3] = code;
            report[4] = (byte)payload.Length;
            payload.CopyTo(report, 5);
            return report;
        }

        // Start of a stroke, layout 0xAX with sheet id 3 (12-bit x and y).
        public static byte[] Anchor(byte type, int oid, int bid, int pid, int x, int y, int fx)
        {
            // Values are split across bytes. For example, x puts bits 8-11 in the low nibble of
            // byte 4 and bits 0-7 in byte 5, so x = 0x123 gives 0x1 and 0x23. y puts bits 6-11 in
            // byte 8 and bits 0-5 in the top of byte 9. oid, bid and pid are split the same way
            // over bytes 3, 4, 7 and 8.
            return new byte[] { 0xfe, type, 0xa0,
                (byte)(0x40 | (oid & 0xf) << 2 | bid & 3), (byte)((pid & 0xf) << 4 | x >> 8 & 0xf), (byte)x,
                (byte)(fx << 1 | 1), (byte)((oid >> 4) << 4 | (bid >> 2 & 3) << 2 | pid >> 6 & 3),
                (byte)((pid >> 4 & 3) << 6 | y >> 6 & 0x3f), (byte)((y & 0x3f) << 2) };
        }

        // A point offset from the anchor (either way), with its force and counter.
        public static byte[] Move(int dx, int dy, int fx, int force, byte counter)
        {
            // Each offset is sent as a magnitude of up to 8 bits plus a 0x4 bit that is set when
            // the offset is zero or positive. For dx = -70, byte 2 is 0xa1 and byte 3 is 0x18 plus
            // fx bits 5-6. Force keeps 10 bits, split over bytes 7 and 8.
            int ax = System.Math.Abs(dx), ay = System.Math.Abs(dy);
            return new byte[] { 0xfc, 1, (byte)(0xa0 | (dx < 0 ? 0 : 4) | ax >> 6 & 3), (byte)((ax & 0x3f) << 2 | fx >> 5 & 3),
                (byte)((fx & 0x1f) << 3 | (dy < 0 ? 0 : 4) | ay >> 6 & 3), (byte)((ay & 0x3f) << 2), 0,
                (byte)(force >> 8 & 3), (byte)force, counter };
        }

        public static void Feed(byte code, params byte[][] packets)
        {
            foreach (byte[] packet in packets)
            {
                HidLink.Feed(Report(code, packet));
            }
        }

        public void onReceiveDot(Dot dot, int count)
        {
            // Locked so that a test can take the same lock to read the list while callbacks may
            // still be adding to it.
            lock (Dots)
            {
                Dots.Add(dot);
            }
            // PenUp stays set after the first pen-up dot, so later strokes do not reset it.
            if (dot.type == DotType.PEN_UP)
            {
                PenUp.Set();
            }
        }

        public void onFinishDownloadOfflineData(Dot[] lpdot, int count)
        {
            // The fields are written before the event is set, so a test returning from
            // Finished.Wait reads the finished values. onGetPenLocalName follows the same order.
            OfflineDots = lpdot;
            OfflineCount = count;
            Finished.Set();
        }

        public void onGetPenLocalName(string localName)
        {
            Name = localName;
            NameReceived.Set();
        }

        /// <summary>
        /// The remaining callbacks record nothing.
        /// </summary>
        public void onHIDGetReady(bool bReady) { }
        public void onConnectionStatus(bool bConnected) { }
        public void onGetMacAddress(string macAddress) { }
        public void onGetBatteryPower(short Data) { }
        public void onGetUsedMemory(short Data) { }
        public void onGetFWVersion(string strData) { }
        public void onGetMCUFWVersion(string strData) { }
        public void onGetAutoPowerOnMode(bool bSetOn) { }
        public void onGetAutoPowerOffTime(short Data) { }
        public void onGetBeepStatus(bool bSetOn) { }
        public void onGetSensitivityLevel(short Data) { }
        public void onGetPenColor(short Data) { }
        public void onGetRTC(int Data) { }
        public void onGetOfflineDataNo(int Data) { }
        public void onStartDownloadOfflineData(bool bStart) { }
        public void onEndOfDownloadOfflineData(bool bEnd) { }
        public void onConfirmReceiveOfflineData(bool bSuccess) { }
        public void onRemoveOfflineData(bool bRemoved) { }
        public void onSetPenLocalName(bool bsuccess) { }
        public void onSetAutoPowerOnMode(bool bsuccess) { }
        public void onSetAutoPowerOffTime(bool bsuccess) { }
        public void onSetBeepStatus(bool bsuccess) { }
        public void onSetSensitivityLevel(bool bsuccess) { }
        public void onSetPenColor(bool bsuccess) { }
        public void onWriteRTC(bool bsuccess) { }
        public void onReceiveDotTest(string DotData) { }
        public void onGetPressureCalibrationData(uint LData, uint HData) { }
        public void onGetCustomerID(uint ID1, uint ID2) { }
        public void onGetElementCode(uint OID, uint SID, int Size) { }
        public void onGetOID4ElementCode(long index) { }
        public void onSetElementCode(bool bSuccess) { }
        public void OnGetOIDType(uint oType) { }
        public void OnSetOIDType(bool bSuccess) { }
        public void onUpDown(bool isUp, int count) { }
    }
}
