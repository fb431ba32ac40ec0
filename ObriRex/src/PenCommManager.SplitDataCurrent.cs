/*
 * Decodes one raw pen packet, keeps position and pen-up state across calls in shared fields, and
 * for packets that yield a dot builds a 17-byte record and passes it on. A 0xFE/0x01 packet sets
 * the absolute base position and the top bits of the fine Y offset. A 0xFE/0x02 pen-down packet
 * completes that offset and resets pen-up tracking. 0xFC/0x01 packets carry moves relative to the
 * base, or pen-up markers, so a 0xFE/0x01 packet must come before the moves it anchors. Each
 * emitted dot is also reported as text lines through cb.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Reads lpData[0] and lpData[1] as the packet kind and reads up to lpData[9], so a 0xFC
        /// packet needs at least ten bytes; bDotEntered decides at the end whether a dot record is
        /// built.
        /// </summary>
        private void SplitData_Current(byte[] lpData)
        {
            bool bDotEntered = false;
            UInt16 AngleInt16 = 0;
            UInt16 ForceInt16 = 0;
            UInt16 TimeInt16 = 0;
            byte PenID = 0;
            string stype = "";

            int DotType = lpData[0] & 0xff;

            // A first byte other than 0xFE or 0xFC, or an unmatched second byte, leaves
            // bDotEntered false, so nothing is produced.
            switch (DotType)
            {
                case 0xFE:
                    switch (lpData[1] & 0xff)
                    {
                        case 0x01:
                            bDotEntered = false;

                            // Only the Flag6X variant carries a position. X is 14 bits (low 6 bits
                            // of byte 4 above byte 5) and Y is 14 bits (byte 8 above the top 6
                            // bits of byte 9); byte 7 and the low bit of byte 6 are not read.
                            if ((lpData[2] & 0xf0) == Constants.Flag6X)
                            {
                                gAbsX = ((lpData[4] & 0x3f) << 8) + (lpData[5] & 0xff);//x1
                                gAbsfx = (lpData[6] & 0xfe) >> 1;
                                //skip gabsd
                                gAbsY = ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);//y1
                                // Only the top 2 of the 7 fine Y bits arrive here, placed at bits
                                // 5-6, and the pen-down packet adds the low 5 bits; e.g. low bits
                                // 2 give 64, and a later field of 10 makes gAbsfy 74.
                                gAbsfy = (lpData[9] & 0x03) << 5;
                                //skip gabsd

                                gAbsXM = gAbsX;
                                // The base is copied into the current position, so a pen-down dot
                                // before any move is placed at the absolute point.
                                gAbsYM = gAbsY;

                                bDotEntered = false;
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag4X)
                            { }
                            else if ((lpData[2] & 0xf0) == Constants.Flag8X)
                            { }
                            else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                            {
                                //Empty packet
                            }
                            break;
                        case 0x02:
                            {
                                // The pen-down dot uses gAbsXM/gAbsYM from the last position
                                // packet; force is 9 bits (low 3 of byte 2, top 6 of byte 3) and
                                // time is 10 bits (low 2 of byte 3, then byte 4).
                                bDotEntered = true;
                                // The += relies on gAbsfy holding only the two bits set by the
                                // preceding 0xFE/0x01 packet.
                                gAbsfy += (lpData[2] & 0xf8) >> 3;
                                ForceInt16 = (UInt16)(((lpData[2] & 0x07) << 6) + ((lpData[3] & 0xfc) >> 2));
                                TimeInt16 = (UInt16)(((lpData[3] & 0x03) << 8) + (lpData[4] & 0xff));
                                PenID = lpData[5];
                                stype = "Pen Down";
                                // Resetting these starts a fresh pen-up detection for the new
                                // stroke.
                                gbPenUpGot = false;
                                gPenUpPtNo = 0;
                            }
                            break;
                    }
                    break;
                case 0xFC:
                    {
                        if ((lpData[1] & 0xff) == 0x01)
                        {
                            bDotEntered = false;
                            if ((lpData[2] & 0xf0) == Constants.Flag6X)
                            {
                                // Offsets apply to the base gAbsX/gAbsY, not to the previous move.
                                // Bit 2 of byte 2 (byte 4 for Y) is the sign: set adds and clear
                                // subtracts an 8-bit magnitude; e.g. base 1000, sign clear and
                                // magnitude 40 give gAbsXM 960.
                                bDotEntered = true;
                                // just calculate the delta coordinate
                                if ((lpData[2] & 0x04) == 0x04)
                                    gAbsXM = gAbsX + ((lpData[2] & 0x03) << 6) + ((lpData[3] & 0xfc) >> 2);//x2
                                else if ((lpData[2] & 0x04) == 0x00)
                                    gAbsXM = gAbsX - (((lpData[2] & 0x03) << 6) + ((lpData[3] & 0xfc) >> 2));//x2

                                // Here fx and fy are full 7-bit values that replace the fine
                                // offsets rather than adding to them.
                                gAbsfx = ((lpData[3] & 0x03) << 5) + ((lpData[4] & 0xf8) >> 3);//fx2

                                if ((lpData[4] & 0x04) == 0x04)
                                    gAbsYM = gAbsY + ((lpData[4] & 0x03) << 6) + ((lpData[5] & 0xfc) >> 2);//y2
                                else if ((lpData[4] & 0x04) == 0x00)
                                    gAbsYM = gAbsY - (((lpData[4] & 0x03) << 6) + ((lpData[5] & 0xfc) >> 2));//y2

                                gAbsfy = ((lpData[5] & 0x03) << 5) + ((lpData[6] & 0xf8) >> 3);//fy2

                                ForceInt16 = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xfc) >> 2));//f
                                TimeInt16 = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xff));//t
                                PenID = lpData[9]; //penno
                                // Time zero marks pen up. The first one is emitted and sets
                                // gbPenUpGot, after which zero-time packets of either flag are
                                // dropped; a repeat here leaves through break, which exits the
                                // outer switch with no dot.
                                if (TimeInt16 == 0x000)
                                {
                                    if (!gbPenUpGot)
                                    {
                                        gbPenUpGot = true;
                                        gPenUpPtNo = 3;
                                    }
                                    else
                                    {
                                        bDotEntered = false;
                                        break;
                                    }
                                    stype = "Pen Up";
                                }
                                else
                                    stype = "Pen Move";
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag7X)
                            {
                                // Flag7X carries no position, so its dot reuses the last
                                // gAbsXM/gAbsYM and fine offsets. Only zero-time packets can emit:
                                // after a pen-down the first two are counted and dropped, and the
                                // third is emitted as pen up.
                                bDotEntered = true;
                                PenID = lpData[9];//penno
                                ForceInt16 = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xfc) >> 2));//f
                                TimeInt16 = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xff));//t
                                if (TimeInt16 > 0x000)
                                    bDotEntered = false;
                                else if (TimeInt16 == 0x000)
                                {
                                    stype = "Pen Up 000";
                                    if (!gbPenUpGot)
                                    {
                                        if (gPenUpPtNo < 2)
                                        {
                                            gPenUpPtNo++;
                                            bDotEntered = false;
                                        }
                                        else
                                            gbPenUpGot = true;
                                    }
                                    else
                                        bDotEntered = false;
                                }
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag4X)
                            {
                                //Empty packet
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag8X)
                            {
                                //Empty packet
                            }
                            else if((lpData[2] & 0xf0) == Constants.FlagAX)
                            {
                                //Empty packet
                            }
                        }
                    }
                    break; //case 0xFC:
            }

            // Position is split into cells of 221 by 217 with 74 per row. The cell index gives
            // block (high byte) and page (low byte), and the remainders give the offset in the
            // cell; e.g. gAbsXM 500 and gAbsYM 300 give column 2, row 1, index 76, block 0, page
            // 76, u 58, v 83.
            if (true == bDotEntered)
            {
                int lpoint = 0;
                int t = 0;

                int gAbsAX = gAbsXM / 221;
                int gAbsAY = gAbsYM / 217;
                lpoint = gAbsAY * 74 + gAbsAX;
                lpoint = lpoint / 256;
                t = lpoint;
                byte x = (byte)(t);//block
                lpoint = gAbsAY * 74 + gAbsAX;
                lpoint = lpoint % 256;
                t = lpoint;
                byte y = (byte)(t);//page
                byte u = (byte)(gAbsXM % 221);//x
                byte v = (byte)(gAbsYM % 217);//y

                // Force fills the angle field. Bytes 7-8 hold time and bytes 15-16 hold this
                // value, both low byte first; bytes 9-14 stay zero, and g_CompressData must hold
                // at least 17 bytes.
                AngleInt16 = ForceInt16;
     
                g_CompressData[0] = PenID;
                g_CompressData[1] = x;
                g_CompressData[2] = y;
                g_CompressData[3] = u;
                g_CompressData[4] = (byte)gAbsfx;
                g_CompressData[5] = v;
                g_CompressData[6] = (byte)gAbsfy;
                g_CompressData[7] = (byte)(TimeInt16 % 256);
                g_CompressData[8] = (byte)(TimeInt16 / 256);
                g_CompressData[9] = (byte)0;
                g_CompressData[10] = (byte)0;
                g_CompressData[11] = (byte)0;
                g_CompressData[12] = (byte)0;
                g_CompressData[13] = (byte)0;
                g_CompressData[14] = (byte)0;
                g_CompressData[15] = (byte)(AngleInt16 % 256);
                g_CompressData[16] = (byte)(AngleInt16 / 256);

                PenToApp_GetStrokeData(g_CompressData);

                // The text report labels u and v as X1 and Y1, so it shows offsets inside the
                // cell, not absolute coordinates.
                cb.onReceiveDotTest("DotType=" + stype);
                cb.onReceiveDotTest("X1=" + u.ToString());
                cb.onReceiveDotTest("Y1=" + v.ToString());
                cb.onReceiveDotTest("FX1=" + gAbsfx.ToString());
                cb.onReceiveDotTest("FY1=" + gAbsfy.ToString());
                cb.onReceiveDotTest("Angle=" + AngleInt16.ToString());
            }
        }
    }
}
