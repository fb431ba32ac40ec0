/*
 * Decodes pen traffic from a USB HID link. Open starts a background thread that reads 65-byte
 * reports and feeds them to a ProtocolParser. The parser is built with this manager as its
 * PacketListener, so decoded frames come back through onCreatePacket, which dispatches each code
 * to a PenToApp_* handler or to SplitData. An offline transfer runs in order: 0xc3 empties the
 * record store, each 0xc4 appends one record, and 0xc5 replaces gOfflineDot before the end handler
 * runs. The offline decoders turn a record into a Dot, and AddOfflineDot types it and appends it.
 * Live and offline stroke state sit in parallel fields, so the two paths keep separate state.
 */
using System;
using System.Threading;
using UsbHid;

namespace ObriRex
{
    /// <summary>
    /// The pen's USB link: the state the decoders share, opening and closing the HID device, and
    /// the read loop that hands each report to the PenToApp_* handler for its code.
    /// </summary>
    public partial class PenCommManager : PacketListener
    {
        // One HID report: the report id byte and 64 bytes of data.
        private const int MAXINPUTLENGTH = 65;
        /// <summary>
        /// Slot count shared by the packet ring, the record ring, and the per-slot flag and count
        /// arrays beside them.
        /// </summary>
        private const int RING_SIZE = 4096;
        /// <summary>
        /// Length of a dot record laid out by Constants.PenDotIndex, the layout GetOfflineDots_OID4
        /// reads.
        /// </summary>
        private const int RECORD_LENGTH = 21;
        /// <summary>
        /// An offline record is kept at full report length. StoreOfflineData pads shorter payloads
        /// with zeros.
        /// </summary>
        private const int OFFLINE_RECORD_LENGTH = 65;

        private PenEvent cb;
        private ProtocolParser parser;
        private Thread gReadThread;

        // USB device
        private int g_hUSBDevice = -1;
        private int g_WriteNum;
        private byte[] g_InputByte = new byte[MAXINPUTLENGTH];
        private byte[] g_DataByte = new byte[10];
        private byte[] g_CompressData = new byte[RECORD_LENGTH];
        private byte[] g_OCompressData = new byte[RECORD_LENGTH];

        // Pen settings. The tip geometry is set by the pen type; until a type with a known
        // geometry is reported there is no tip offset.
        private Int16 gSensitivityLevel = 2;
        private Int16 gtmpSLevel;
        private byte gColorIndex;
        private int gXYDataFormat;
        private double PENLEN_DISTANCE = 0;
        private int ANGLEOFFSET = 0;
        private double XDIST_PERUNIT = 1;
        private double YDIST_PERUNIT = 1;
        private bool gbDebug;
        private bool gbDebug1;

        // Live packet decoding (SplitData)
        private int gAbsX, gAbsY, gAbsXM, gAbsYM, gAbsfx, gAbsfy, gAbsXT, gAbsYT;
        private int gxSID, gySID, gxOID, gyOID, gxBID, gyBID, gxPID, gyPID;
        private int gSID, gBID, gOID, gPID;
        private long gTimeLong;
        private bool gbPenUpGot, gbUpInvalid, gbDownGot, gbUpGot;
        private int gPenUpPtNo;
        private string gPreStatus = "";
        private int gPreCX, gPreCY, gPreCfx, gPreCfy;

        // Stroke filter shared by the live and offline decoders
        private int gPtPos, gMPrevCounter, gMCurCounter, gMCounter, gMCounterDiff, gUCounter;
        private float gx1, gy1, gx2, gy2, gx3, gy3, gMUpX, gMUpY;
        private float[] gSPtX = new float[4];
        private float[] gSPtY = new float[4];
        private int gSPtCnt;
        private int[] gAngleDiff = new int[2];
        private int gThresholdAngle = 30;
        private int gThresholdUpAngle = 90;
        private double gThresholdTimes = 3;
        private double gThresholdDist = 0.1;
        private double gFlyDist = 10;
        private int gLongFlyState;
        private bool gbPt3Remain;
        private byte gPt3Counter;
        private int gPt3X, gPt3Y, gPt3fx, gPt3fy, gPt3Force, gPt3Angle;
        private long gPt3TimeLong;
        /// <summary>
        /// Filled with four Dot objects rather than nulls, so each slot can be read or written
        /// before any dot has arrived.
        /// </summary>
        private Dot[] gFirstDots = NewDots(4);
        private int gFirstDotsCnt, gFirstDotsCheckState;
        private bool[] gbFirstDotsFly = new bool[5];
        private bool gbFirstDotsUp;
        private float[] pointX123 = new float[4];
        private float[] pointY123 = new float[4];
        private bool gbFirst3DotsChecked, gbNormal, gbPt1Fly, gbPt2Fly;
        private int gFirstPtCount, gFirstPtIndex, g2ndAngle;
        private byte[][] gtxtValue = NewRows(3, RECORD_LENGTH);

        // Packet and record rings with their consumer threads
        private byte[][] gSplitBuffer = NewRows(RING_SIZE, 10);
        private int gSplitIndex;
        private int gSProcessIndex = -1;
        private Thread gSplitThread;
        private bool gbSplitThreadStart;
        private byte[][] gDotBuffer = NewRows(RING_SIZE, RECORD_LENGTH);
        private int gReceiveIndex;
        private int gProcessIndex = -1;
        private Thread gReceiveThread;
        private bool gbReceiveThreadStart;
        private int gDotCount, gLoopCnt, gPreBufferIndex, gPreProcessDotsIndex;
        private int gPreDotCount = -1;
        private int[] gDotCountDiff = new int[RING_SIZE];

        // Jump filter on 17-byte records (PreprocessDots)
        private bool[] gbDotInvalidate = new bool[RING_SIZE];
        private int[] gFlyIndex = new int[RING_SIZE];
        private int gFlyCnt, gFlyPtMode, gFirstBackPtIndex, gFlyPtCount;
        private bool gbNoFlyPt, gbAddUpPt, gbFlyPtExist, gb12DistanceFail;
        private float gCur_x, gCur_y, gPre_x, gPre_y, gPre1_x, gPre1_y;
        private double gPPreDistance, gPCurDistance, gPOrgDistance, gDistanceMDiff1, gDistanceMDiff2;
        private double gMaxRange = 6.0;
        private double gMinRange = 0.166666;
        private int gPPreAngle, gPCurAngle, gPOrgAngle, gCurPressure, gPrePressure;
        private bool gbPrePtExist, gbPreDistanceExist, gbPreAngleExist;
        private bool[] gbAddPrePtBack = new bool[RING_SIZE];
        private int gAddPrePtBackIndex;

        // Dot building (ProcessEachDot*)
        private StrokeCorrector sc = new StrokeCorrector();
        private StrokeCorrector sc1 = new StrokeCorrector();
        private int gInitAngle, gCurAngle, gPAngle;
        private double gAngleOffsetX, gAngleOffsetY;
        private int gxa, gxb, gya, gyb;
        private bool gbFirstDown, gbFirstPtSkiped, gbLastMove, gbFirstPenUp, gbFirstOriginalDotDown, gbFirstOPtSkiped;
        private int gLastMoveDist, gUpCnt, gPreForce, gCurForce, gPenState, gPrePenState, gCount, pointZ;
        private float gLastMoveX, gLastMoveY, omov_x, omov_y, gDownPtX, gDownPtY;
        private float gPreFlyDistance = 6;
        private Dot gLastMoveDot = new Dot();
        private Dot gPreDot = new Dot();
        private bool gbCalAllAngle, gbBlackBoxMode;
        private float gThreshDist;

        // Offline packet decoding (SplitOfflineData)
        private int gOAbsX, gOAbsY, gOAbsXM, gOAbsYM, gOAbsfx, gOAbsfy, gOAbsXT, gOAbsYT;
        private int gOxSID, gOySID, gOxOID, gOyOID, gOxBID, gOyBID, gOxPID, gOyPID;
        private int gOSID, gOBID, gOOID, gOPID, gOfflineColorIndex;
        private long gOfflineTimeLong;
        private bool gbOPenUpGot;
        private int gOPenUpPtNo;
        private int gOPreCX, gOPreCY, gOPreCfx, gOPreCfy;
        private float gox1, goy1, gox2, goy2, gox3, goy3;
        private float[] gOSPtX = new float[4];
        private float[] gOSPtY = new float[4];
        private int gOSPtCnt;
        private int[] gOAngleDiff = new int[2];
        private Dot[] gFirstOfflineDots = NewDots(4);
        private int gFirstOfflineDotsCnt, gFirstOfflineDotsCheckState;
        private bool[] gbFirstOfflineDotsFly = new bool[5];
        private bool gbFirstOfflineDotsUp;
        private float[] OfflinepointX123 = new float[4];
        private float[] OfflinepointY123 = new float[4];

        // Offline dot filter (PreprocessOfflineDots)
        private float gOCur_x, gOCur_y, gOPre_x, gOPre_y, gOPre1_x, gOPre1_y;
        private int gOCurFlyDistance, gOPreFlyDistance, gOPressureDiff, gOCurPressure, gOPrePressure;
        private int gOPPreAngle, gOPCurAngle, gOPOrgAngle, gOPPre1Angle, goangleDiff1, goangleDiff2;
        private bool gbOPressureDown, gbOPreAngleExist, gbOPrePtExist, gbO12AngleFail;
        private bool gbODotInvalidate, gbPreODotInvalidate, gbOAddPrePtBack, gbOFlyDotInvalidate;
        private bool gbFirstOfflinePenUp, gbOfflineFirstDown;
        private int gFlyOfflinePtCount;

        // Offline transfer: the records as received, and the dots decoded from them
        private byte[,] gOfflineDataByte1 = new byte[256, OFFLINE_RECORD_LENGTH];
        private int gOfflineDataCount;
        /// <summary>
        /// Starts empty. Code 0xc5 replaces it with an array of one null slot per stored record.
        /// </summary>
        private Dot[] gOfflineDot = new Dot[0];
        /// <summary>
        /// The capacity AddOfflineDot counts on. When the write index reaches this value, the array
        /// grows by 64 slots and this value rises by 64 with it.
        /// </summary>
        private long gOfflineDotCount;
        private int gOfflineDotIndex;
        private Dot gPreOfflineDot = new Dot();

        /// <summary>
        /// penEvent must not be null, because Open calls onHIDGetReady on it every time.
        /// </summary>
        public PenCommManager(PenEvent penEvent)
        {
            cb = penEvent;
            parser = new ProtocolParser(this);
        }

        /// <summary>
        /// Opens the pen's HID device and starts reading its reports. Reports readiness through
        /// onHIDGetReady.
        /// </summary>
        public bool Open()
        {
            // A device is opened only when no handle is held. A second Open on a working link
            // therefore starts no second read thread and just reports ready again.
            if (g_hUSBDevice == -1)
            {
                g_hUSBDevice = HidLink.OpenUSB();
                if (g_hUSBDevice != -1)
                {
                    gReadThread = new Thread(ReadRun);
                    gReadThread.Name = "AppReadThread";
                    gReadThread.IsBackground = true;
                    // The handle travels as the thread argument, so the loop keeps reading that
                    // handle even after Close resets g_hUSBDevice. The thread is a background
                    // thread, so it does not keep the process alive.
                    gReadThread.Start(g_hUSBDevice);
                }
            }
            bool bReady = g_hUSBDevice != -1;
            // Readiness is reported on every call, including a failure, which reports false.
            cb.onHIDGetReady(bReady);
            return bReady;
        }

        public void Close()
        {
            if (g_hUSBDevice != -1)
            {
                // The field is cleared before closing, so a second Close does nothing. ReadRun's
                // loop ends once ReadUSB returns false.
                int hDevice = g_hUSBDevice;
                g_hUSBDevice = -1;
                HidLink.CloseUSB(hDevice);
            }
        }

        private static bool WriteUSB(int hDevice, byte[] buffer, int length, out int written)
        {
            return HidLink.WriteUSB(hDevice, buffer, length, out written);
        }

        /// <summary>
        /// Runs until the device is closed. Each report carries one frame laid out like the
        /// commands: 0xcf, length, code, payload length, payload.
        /// </summary>
        private void ReadRun(object hDevice)
        {
            // One buffer is reused for every read. Anything Put keeps from it must be copied out
            // before the next read overwrites it.
            byte[] report = new byte[MAXINPUTLENGTH];
            int readNum;
            while (HidLink.ReadUSB((int)hDevice, report, MAXINPUTLENGTH, out readNum))
            {
                parser.Put(report, readNum);
            }
        }

        /// <summary>
        /// A reply carries the code of its command plus one. Dots, offline records, the end of a
        /// transfer, the connection state and the current pen colour come unasked.
        /// </summary>
        void PacketListener.onCreatePacket(Packet packet)
        {
            byte[] data = packet.Data;
            switch (packet.Cmd)
            {
                // Each reply code is its command code plus one; for example, 0xa1 answers 0xa0. A
                // get reply passes its payload as text or as a 16-bit or 32-bit number, and a set
                // reply passes only its first payload byte.
                case 0xa1: PenToApp_GetLocalName(packet.GetString()); break;
                case 0xa3: PenToApp_SetLocalName(data[0]); break;
                case 0xa5: PenToApp_GetMacAddress(packet.GetString()); break;
                case 0xa7: PenToApp_GetFWVersion(packet.GetString()); break;
                // Numbers are read low byte first: payload bytes 0x10 0x27 give 0x2710 = 10000.
                case 0xa9: PenToApp_GetBatteryPower(packet.GetShort(0)); break;
                case 0xab: PenToApp_GetRTCSet(packet.GetInt(0)); break;
                case 0xad: PenToApp_WriteRTC(data[0]); break;
                case 0xb1: PenToApp_GetPowerOffTime(packet.GetShort(0)); break;
                case 0xb3: PenToApp_SetPowerOffTime(data[0]); break;
                case 0xb7: PenToApp_GetUsedMemory(packet.GetShort(0)); break;
                case 0xb9: PenToApp_GetPMode(packet.GetShort(0)); break;
                case 0xbb: PenToApp_SetPMode(data[0]); break;
                case 0xbd: PenToApp_GetBeepStatus(packet.GetShort(0)); break;
                case 0xbf: PenToApp_SetBeepStatus(data[0]); break;
                case 0xc1: PenToApp_GetOfflineDataNum(packet.GetInt(0)); break;
                case 0xc3:
                    // A new transfer starts with an empty record store.
                    gOfflineDataCount = 0;
                    PenToApp_StartToTransferOfflineData(data[0]);
                    break;
                case 0xc4: StoreOfflineData(data); break;
                case 0xc5:
                    // The array is replaced before PenToApp_EndOfTransferOfflineData runs, so that
                    // handler sees one empty slot per stored record.
                    gOfflineDot = new Dot[gOfflineDataCount];
                    PenToApp_EndOfTransferOfflineData(data[0]);
                    break;
                case 0xc7: PenToApp_ConfirmRecvOfflineData(data[0]); break;
                case 0xc9: PenToApp_DeleteOfflineData(data[0]); break;
                case 0xd1: PenToApp_GetSensitivityLevel(packet.GetShort(0)); break;
                case 0xd3: PenToApp_SetSensitivityLevel(data[0]); break;
                case 0xd5: PenToApp_GetPenColor(packet.GetShort(0)); break;
                case 0xd7: PenToApp_SetPenColor(data[0]); break;
                // Two 32-bit values come from bytes 0-3 and 4-7. They are cast to uint so a set
                // top bit is not read as negative: 0xFFFFFFFF gives 4294967295, not -1.
                case 0xd9: PenToApp_GetPressureCalibrationData((uint)packet.GetInt(0), (uint)packet.GetInt(4)); break;
                case 0xdb: PenToApp_GetMCUFWVersion(packet.GetString()); break;
                // The ushort casts keep 16-bit values at 32768 and above positive.
                case 0xdd: PenToApp_GetCustomerID((ushort)packet.GetShort(0), (ushort)packet.GetShort(2)); break;
                case 0xdf: PenToApp_SetCustomerID(data[0]); break;
                case 0xe1:
                    // Laid out as SetElementCode sends it: size, OID, SID; an OID4 pen answers
                    // with its element index instead.
                    if (data.Length == 4)
                    {
                        PenToApp_GetElementCode(data[1], (ushort)packet.GetShort(2), data[0]);
                    }
                    else
                    {
                        PenToApp_GetElementCode(packet.GetLong());
                    }
                    break;
                case 0xe3: PenToApp_SetElementCode(data[0]); break;
                case 0xe5: PenToApp_GetSmartPenType(packet.GetShort(0)); break;
                case 0xe7: PenToApp_GetOIDType(data[0]); break;
                case 0xe9: PenToApp_SetOIDType(data[0]); break;
                case 0xf0: SplitData(data); break;
                case 0xf2: PenToApp_ConnectionStatus(data[0]); break;
                case 0xf4: PenToApp_SetCurrentPenColor(data[0]); break;
                // Unknown codes are dropped silently.
                default: break;
            }
        }

        /// <summary>
        /// Keeps one offline record until the transfer ends; the store doubles when full.
        /// </summary>
        private void StoreOfflineData(byte[] data)
        {
            // Starting from 256, the store grows to 512, then 1024, and so on. Both arrays have
            // the same row width, so a flat block copy puts each old record in the same row of the
            // larger array.
            if (gOfflineDataCount == gOfflineDataByte1.GetLength(0))
            {
                byte[,] grown = new byte[gOfflineDataCount * 2, OFFLINE_RECORD_LENGTH];
                Buffer.BlockCopy(gOfflineDataByte1, 0, grown, 0, gOfflineDataByte1.Length);
                gOfflineDataByte1 = grown;
            }
            for (int i = 0; i < OFFLINE_RECORD_LENGTH; i++)
            {
                // Payloads shorter than 65 bytes are padded with zeros and longer ones are cut at
                // 65, so every row holds a full-length record.
                gOfflineDataByte1[gOfflineDataCount, i] = i < data.Length ? data[i] : (byte)0;
            }
            gOfflineDataCount++;
        }

        /// <summary>
        /// The live twin of CheckFirstOfflinePtValidate_SplitData_4P: the same four-dot check on
        /// the live stroke. The live and offline state trade places around the offline check, so
        /// one copy of the rules serves both.
        /// </summary>
        private void CheckFirstPtValidate_SplitData_4P()
        {
            SwapLiveAndOfflineFirstDots();
            CheckFirstOfflinePtValidate_SplitData_4P();
            SwapLiveAndOfflineFirstDots();
        }

        /// <summary>
        /// Every field the offline four-dot check uses must be listed here. If one is left out, the
        /// live check reads and writes the offline copy of that field.
        /// </summary>
        private void SwapLiveAndOfflineFirstDots()
        {
            // Arrays are swapped by reference, so neither side's contents are copied. Value fields
            // such as gSPtCnt are swapped by value.
            Swap(ref gFirstDots, ref gFirstOfflineDots);
            Swap(ref gbFirstDotsFly, ref gbFirstOfflineDotsFly);
            Swap(ref gbFirstDotsUp, ref gbFirstOfflineDotsUp);
            Swap(ref pointX123, ref OfflinepointX123);
            Swap(ref pointY123, ref OfflinepointY123);
            Swap(ref gSPtX, ref gOSPtX);
            Swap(ref gSPtY, ref gOSPtY);
            Swap(ref gSPtCnt, ref gOSPtCnt);
            Swap(ref gx1, ref gox1);
            Swap(ref gy1, ref goy1);
            Swap(ref gx2, ref gox2);
            Swap(ref gy2, ref goy2);
            Swap(ref gx3, ref gox3);
            Swap(ref gy3, ref goy3);
            Swap(ref gAbsXM, ref gOAbsXM);
            Swap(ref gAbsYM, ref gOAbsYM);
            Swap(ref gAbsfx, ref gOAbsfx);
            Swap(ref gAbsfy, ref gOAbsfy);
        }

        private static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// Offline twin of ProcessEachDot: one 17-byte record, its tile merged into x and y as
        /// PreprocessOfflineDots reads it.
        /// </summary>
        private void GetOfflineDots(byte[] lpData)
        {
            Dot dot = new Dot();
            dot.count = lpData[0] & 0xFF;
            // Bytes 1 and 2 form the tile number high byte first, unlike the low-byte-first fields
            // after them.
            int tile = (lpData[1] & 0xFF) * 256 + (lpData[2] & 0xFF);
            // tile % 74 picks the column and tile / 74 the row, and each is scaled. For example,
            // tile 150 gives 150 % 74 = 2, so x gains 2 * 221 = 442, and 150 / 74 = 2, so y gains
            // 2 * 217 = 434.
            dot.x = (lpData[3] & 0xFF) + tile % 74 * 221;
            // The fraction byte counts 128ths and becomes the hundredths Dot uses: 64 gives 64 *
            // 100 / 128 = 50, and 127 gives 99.
            dot.fx = (lpData[4] & 0xFF) * 100 / 128;
            dot.y = (lpData[5] & 0xFF) + tile / 74 * 217;
            dot.fy = (lpData[6] & 0xFF) * 100 / 128;
            dot.force = (lpData[7] & 0xFF) + ((lpData[8] & 0xFF) << 8);
            // Seconds are four bytes, low byte first. The top byte is widened to long before its
            // shift, so a top byte of 128 or more doesn't turn the value negative in int
            // arithmetic.
            long sec = (lpData[9] & 0xFF) + ((lpData[10] & 0xFF) << 8) + ((lpData[11] & 0xFF) << 16) + ((long)(lpData[12] & 0xFF) << 24);
            // Milliseconds are added to seconds times 1000; for example, 100 s and 250 ms give
            // 100250.
            dot.timeLong = sec * 1000L + (lpData[13] & 0xFF) + ((lpData[14] & 0xFF) << 8);
            dot.angle = (lpData[15] & 0xFF) + (lpData[16] & 0xFF) * 256;
            AddOfflineDot(dot);
        }

        /// <summary>
        /// Offline twin of ProcessEachDot_OID4: one 21-byte record laid out by
        /// Constants.PenDotIndex.
        /// </summary>
        private void GetOfflineDots_OID4(byte[] lpData)
        {
            Dot dot = new Dot();
            dot.count = lpData[0] & 0xFF;
            // Byte 1 (high) and byte 3 (low) form one code holding both section and note. For
            // example, 0x0C and 0x05 give 3077, so section is 3077 / 1024 = 3 and note is 3077 %
            // 1024 = 5.
            int sectionNoteCode = (lpData[1] & 0xFF) * 256 + (lpData[3] & 0xFF);
            dot.sectionId = sectionNoteCode / 1024;
            dot.ownerId = lpData[2] & 0xFF;
            dot.noteId = sectionNoteCode % 1024;
            dot.pageId = lpData[4] & 0xFF;
            // x and y are full 16-bit values here, with no tile to merge as in GetOfflineDots.
            dot.x = (lpData[5] & 0xFF) + (lpData[6] & 0xFF) * 256;
            dot.fx = (lpData[7] & 0xFF) * 100 / 128;
            dot.y = (lpData[8] & 0xFF) + (lpData[9] & 0xFF) * 256;
            dot.fy = (lpData[10] & 0xFF) * 100 / 128;
            dot.force = (lpData[11] & 0xFF) + ((lpData[12] & 0xFF) << 8);
            long sec = (lpData[13] & 0xFF) + ((lpData[14] & 0xFF) << 8) + ((lpData[15] & 0xFF) << 16) + ((long)(lpData[16] & 0xFF) << 24);
            dot.timeLong = sec * 1000L + (lpData[17] & 0xFF) + ((lpData[18] & 0xFF) << 8);
            dot.angle = (lpData[19] & 0xFF) + (lpData[20] & 0xFF) * 256;
            // The colour is whatever gOfflineColorIndex holds when the record is decoded, not a
            // field of the record.
            dot.color = gOfflineColorIndex;
            AddOfflineDot(dot);
        }

        /// <summary>
        /// Types the dot by force (the first pressed dot is the pen down, the first unpressed one
        /// after it the pen up; other unpressed dots are dropped) and appends it to gOfflineDot,
        /// which grows by 64 when full.
        /// </summary>
        private void AddOfflineDot(Dot dot)
        {
            // Take forces 0, 5, 7, 0, 0 in turn. The first 0 is dropped, 5 becomes PEN_DOWN, 7
            // PEN_MOVE, the next 0 PEN_UP, and the last 0 is dropped.
            if (dot.force > 0)
            {
                dot.type = gbOfflineFirstDown ? DotType.PEN_MOVE : DotType.PEN_DOWN;
                if (!gbOfflineFirstDown)
                {
                    gbOfflineFirstDown = true;
                    gbFirstOfflinePenUp = false;
                }
            }
            else
            {
                if (!gbOfflineFirstDown)
                {
                    return;
                }
                dot.type = DotType.PEN_UP;
                gbOfflineFirstDown = false;
            }
            if (gOfflineDotCount == gOfflineDotIndex)
            {
                // Array.Resize copies the stored dots into an array 64 slots longer, so the next
                // 63 appends need no resize.
                Array.Resize<Dot>(ref gOfflineDot, gOfflineDot.Length + 64);
                gOfflineDotCount += 64L;
            }
            gOfflineDot[gOfflineDotIndex++] = dot;
            // Holds the last dot stored; dropped unpressed dots never reach it.
            gPreOfflineDot = dot;
        }

        /// <summary>
        /// Gives each slot its own Dot so that callers can set fields at once; a plain new
        /// Dot[count] would hold only nulls.
        /// </summary>
        private static Dot[] NewDots(int count)
        {
            Dot[] dots = new Dot[count];
            for (int i = 0; i < count; i++)
            {
                dots[i] = new Dot();
            }
            return dots;
        }

        /// <summary>
        /// Allocates every row as its own array of length bytes up front, so ring slots can be
        /// written without allocating.
        /// </summary>
        private static byte[][] NewRows(int count, int length)
        {
            byte[][] rows = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                rows[i] = new byte[length];
            }
            return rows;
        }
    }
}
