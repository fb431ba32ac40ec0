/*
 * Turns each raw pen packet into a position, a 1/128 fraction, a tilt angle, a force and a point
 * counter, then filters the dot against the stroke so far and packs every dot it keeps into the
 * shared g_CompressData buffer, which goes to PenToApp_GetStrokeData_OID4. A 0xFE packet on page 1
 * sets the base coordinates and the OID, SID, BID and PID fields. A 0xFE packet on page 2
 * completes the pen-down. 0xFC packets carry a move as an offset from that base, or a pen-up.
 * Every call reads and writes instance fields (base position, the gSPtX/gSPtY window, the
 * first-dots buffer, the held point 3 and the up flags), so packets must be passed in stream
 * order.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Reads lpData[0] to pick the packet kind and reads up to lpData[9], so each packet needs
        /// at least ten bytes; a leading byte other than 0xFE or 0xFC changes nothing. The first
        /// half decodes fields and chooses sPenStatus, the second half updates stroke state for
        /// that status, and the end packs and sends zero or more dots.
        /// </summary>
        private void SplitData(byte[] lpData)
        {
            // Gates the whole second half. Decoding sets it true only when the packet should feed
            // the stroke; paths that only store a base position, or that drop a repeated pen-up or
            // a stray up-layout packet, leave it false.
            bool bReadData = false;
            // The angle is 9 bits wide (0 to 511) and the force 10 bits wide (0 to 1023), as the
            // masks below build them; a force of 0 is what marks a pen-up.
            UInt16 angle = 0;
            UInt16 force = 0;
            // The raw counter byte from the packet; the code treats counters as running from 0 to
            // 246 and wrapping at 247.
            Byte pointCounter = 0;
            // Used only on pen-up: it holds the turn angle at the last filtered point between the
            // last segment and the up point.
            int AngleThreshold = 0;
            // Length of the earlier segment, the later segment per counter step, and their ratio;
            // a large ratio means the newest point jumped far compared with the step before it.
            double distPt1 = 0.0;
            double distPt2 = 0.0;
            double dtimes = 0.0;
            // The hundredths of an extrapolated float coordinate, used to split it into an integer
            // part and a 1/128 fraction.
            int mx = 0;
            int my = 0;
            int upCounterDiff = 0;
            // Selects the stroke branch below; when it stays empty the default case returns and no
            // dot is sent.
            string sPenStatus = "";
            System.DateTime dt1;
            System.DateTime dt2;
            // 0xFE packets carry the base position and the pen-down, and 0xFC packets carry moves
            // and pen-ups.
            switch (lpData[0])
            {
                case 0xFE:
                    {
                        // Only the low nibble of byte 1 names the page; the high nibble is
                        // ignored.
                        int page = lpData[1] & 0x0F;
                        switch (page)
                        {
                            case 1:
                                {
                                    // Both decoded layouts reset this to false, so a page-1 packet
                                    // only stores the base and never emits a dot; a page-1 packet
                                    // with another layout reaches the default case with an empty
                                    // status.
                                    bReadData = true;

                                    // In this layout X and Y are 14-bit integers. The X fraction
                                    // is a full 7 bits, but the Y fraction arrives only as its top
                                    // 2 bits here, and page 2 adds the low 5 bits later.
                                    if ((lpData[2] & 0xF0) == Constants.Flag6X)  //0110 xxxx
                                    {
                                        // Low 6 bits of byte 4 are the high part and byte 5 the
                                        // low part; for example bytes 0x12 and 0x34 give (0x12 <<
                                        // 8) + 0x34 = 4660.
                                        gAbsX = ((lpData[4] & 0x3F) << 8) + (lpData[5] & 0xFF);
                                        gAbsfx = (lpData[6] & 0xFE) >> 1;
                                        // Byte 8 supplies the high 8 bits and the top 6 bits of
                                        // byte 9 the low 6 bits, giving a 14-bit Y.
                                        gAbsY = ((lpData[8] & 0xFF) << 6) + ((lpData[9] & 0xFC) >> 2);
                                        gAbsfy = ((lpData[9] & 0x03) << 5);
                                        // The current point starts at the base, so the pen-down
                                        // dot is reported at exactly the decoded base position.
                                        gAbsXM = gAbsX;
                                        gAbsYM = gAbsY;

                                        bReadData = false;
                                    }
                                    else
                                        if ((lpData[2] & 0xF0) == Constants.Flag4X)  //0100 xxxx
                                        {
                                        }
                                        else
                                            if ((lpData[2] & 0xF0) == Constants.Flag8X)  //1000 xxxx
                                            {
                                            }
                                            else
                                                if ((lpData[2] & 0xF0) == Constants.FlagAX)  //1010 xxxx
                                                {
                                                    // The raw 23-bit X and Y codes; the fields below are
                                                    // cut from the same bits and are the values used
                                                    // later.
                                                    gAbsXT = ((lpData[3] & 0x7F) << 16) + ((lpData[4] & 0xFF) << 8) + (lpData[5] & 0xFF);
                                                    gAbsYT = ((lpData[6] & 0x01) << 22) + ((lpData[7] & 0xFF) << 14) + ((lpData[8] & 0xFF) << 6) + ((lpData[9] & 0xFC) >> 2);
                                                    // Two single bits form the SID and four-bit pieces
                                                    // form the OID, for example gyOID 2 and gxOID 5 give
                                                    // gOID 2 * 16 + 5 = 37.
                                                    gxSID = ((lpData[3] & 0x40) >> 6);
                                                    gySID = lpData[6] & 0x01;
                                                    gxOID = (lpData[3] & 0x3C) >> 2;
                                                    gyOID = ((lpData[7] & 0xF0) >> 4);
                                                    gOID = gyOID * 16 + gxOID;
                                                    // Only 0 to 3 can result, since both SID bits are
                                                    // single bits.
                                                    gSID = gySID * 2 + gxSID;
                                                    // The SID decides how the remaining bits are split:
                                                    // SID 0 to 2 gives 5-bit block halves with 9-bit
                                                    // coordinates (0 to 511), and SID 3 gives 2-bit
                                                    // block halves with 12-bit coordinates (0 to 4095).
                                                    switch (gSID)
                                                    {
                                                        case 0:
                                                        case 1:
                                                        case 2:
                                                            gxBID = ((lpData[3] & 0x03) << 3) + ((lpData[4] & 0xE0) >> 5);
                                                            gyBID = ((lpData[7] & 0x0F) << 1) + ((lpData[8] & 0x80) >> 7);
                                                            gxPID = ((lpData[4] & 0x1E) >> 1);
                                                            gyPID = ((lpData[8] & 0x78) >> 3);
                                                            // The block halves combine row-major: gyBID 3 and
                                                            // gxBID 7 give 3 * 32 + 7 = 103; for SID 3 below the
                                                            // row width is 4 instead of 32.
                                                            gBID = gyBID * 32 + gxBID;
                                                            gPID = gyPID * 16 + gxPID;
                                                            gAbsX = ((lpData[4] & 0x01) << 8) + (lpData[5] & 0xFF);
                                                            gAbsY = ((lpData[8] & 0x07) << 6) + ((lpData[9] & 0xFC) >> 2);
                                                            break;
                                                        case 3:
                                                            gxBID = (lpData[3] & 0x03);
                                                            gyBID = ((lpData[7] & 0x0C) >> 2);
                                                            gxPID = ((lpData[4] & 0xF0) >> 4);
                                                            gyPID = ((lpData[7] & 0x03) << 2) + ((lpData[8] & 0xC0) >> 6);
                                                            gBID = gyBID * 4 + gxBID;
                                                            gPID = gyPID * 16 + gxPID;
                                                            gAbsX = ((lpData[4] & 0x0F) << 8) + (lpData[5] & 0xFF);
                                                            gAbsY = ((lpData[8] & 0x3F) << 6) + ((lpData[9] & 0xFC) >> 2);
                                                            break;
                                                        default:
                                                            break;
                                                    }

                                                    // The fraction bits sit in the same places as in the
                                                    // 0x6X layout, so they are decoded once for every
                                                    // SID.
                                                    gAbsfx = (lpData[6] & 0xFE) >> 1;
                                                    gAbsfy = (((lpData[9] & 0x03)) << 5);
                                                    gAbsXM = gAbsX;
                                                    gAbsYM = gAbsY;
                                                    bReadData = false;
                                                }

                                    break;
                                }
                            case 2:
                                {
                                    // Page 2 is the second half of a pen-down: it completes the Y
                                    // fraction and supplies the angle, force, counter and start
                                    // time.
                                    bReadData = true;
                                    // Adds the low 5 bits to the 2 high bits stored by page 1, for
                                    // example 64 + ((0x58 & 0xF8) >> 3) = 64 + 11 = 75; this only
                                    // gives a valid fraction when page 1 of the same pen-down came
                                    // just before.
                                    gAbsfy = gAbsfy + ((lpData[2] & 0xF8) >> 3);
                                    angle = (ushort)(((lpData[2] & 0x07) << 6) + ((lpData[3] & 0xFC) >> 2));
                                    force = (ushort)(((lpData[3] & 0x03) << 8) + (lpData[4] & 0xFF));
                                    pointCounter = lpData[5];
                                    // Builds the stroke's millisecond timestamp from the wall
                                    // clock: the DateDiff result from a fixed reference date,
                                    // parsed with the current culture, is scaled by 1000, and the
                                    // current millisecond is added. Later 0xFC packets add their
                                    // own delta byte to this value.
                                    dt1 = System.DateTime.Now;
                                    dt2 = Convert.ToDateTime("2010-1-1");
                                    gTimeLong = DateDiff(dt1, dt2);
                                    gTimeLong = gTimeLong * 1000 + dt1.Millisecond;

                                    // Clears the up flags so that the first zero-force packet of
                                    // this stroke counts as its pen-up.
                                    sPenStatus = "Pen Down";
                                    gbPenUpGot = false;
                                    gPenUpPtNo = 0;
                                    gbUpInvalid = false;
                                    break;
                                }
                        }
                        break;
                    }
                case 0xFC:
                    {
                        // 0xFC packets are moves or pen-ups; the inner branches pick the layout
                        // from the high nibble of byte 2.
                        bReadData = true;
                        // Byte 1 is a time step of 0 to 255 added to the running timestamp, so
                        // every dot's time builds on the pen-down stamp.
                        gTimeLong = gTimeLong + (lpData[1] & 0xFF);
                        // Moves are offsets from the page-1 base, not from the previous dot: bit 2
                        // of byte 2 is the sign, and an 8-bit magnitude is made from byte 2's low
                        // 2 bits and byte 3's top 6 bits.
                        if ((lpData[2] & 0xF0) == Constants.Flag6X)  //0110 xxxx
                        {
                            // Example: bytes 0x66 and 0x28 have the sign bit set and a magnitude
                            // of (2 << 6) + 10 = 138, so gAbsXM = gAbsX + 138.
                            if ((lpData[2] & 0x04) == 0x04) //xxxx x1xx
                                gAbsXM = gAbsX + (((lpData[2] & 0x03) << 6) + (((lpData[3] & 0xFC) >> 2)));
                            else if ((lpData[2] & 0x04) == 0x00) //xxxx x0xx
                                gAbsXM = gAbsX - (((lpData[2] & 0x03) << 6) + (((lpData[3] & 0xFC) >> 2)));

                            // Unlike on pen-down, the whole 7-bit fraction arrives here, so it
                            // replaces the old value instead of adding to it.
                            gAbsfx = (((lpData[3] & 0x03) << 5) + ((lpData[4] & 0xF8) >> 3));

                            if ((lpData[4] & 0x04) == 0x04) //xxxx x1xx
                                gAbsYM = gAbsY + (((lpData[4] & 0x03) << 6) + (((lpData[5] & 0xFC) >> 2)));
                            else if ((lpData[4] & 0x04) == 0x00) //xxxx x0xx
                                gAbsYM = gAbsY - (((lpData[4] & 0x03) << 6) + (((lpData[5] & 0xFC) >> 2)));

                            gAbsfy = (((lpData[5] & 0x03) << 5) + ((lpData[6] & 0xF8) >> 3));
                            angle = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xFC) >> 2));
                            force = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xFF));
                            pointCounter = lpData[9];
                            // Zero force means pen-up. Only the first zero-force packet after a
                            // down or move is used; any later one clears bReadData, and the break
                            // leaves the whole 0xFC case.
                            if (force == 0)
                            {
                                if (!gbPenUpGot)
                                {
                                    gbPenUpGot = true;
                                    gPenUpPtNo = 3;
                                }
                                else
                                {
                                    bReadData = false;
                                    break;
                                }
                                sPenStatus = "Pen Up";

                            }
                            else
                            {
                                // Keeps the last position that had force, together with its
                                // fraction.
                                gPreCX = gAbsXM;
                                gPreCY = gAbsYM;
                                gPreCfx = gAbsfx;
                                gPreCfy = gAbsfy;
                                sPenStatus = "Pen Move";
                            }
                        }
                        else if ((lpData[2] & 0xF0) == Constants.Flag7X)  //0111 xxxx
                        {
                            pointCounter = lpData[9];
                            angle = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xFC) >> 2));
                            force = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xFF));

                            if (force > 0)
                            {
                                bReadData = false;
                            }
                            else
                                if (force == 0)
                                {
                                    sPenStatus = "Pen Up 000";
                                    if (!gbPenUpGot)
                                    {
                                        gbPenUpGot = true;
                                        gPenUpPtNo = 3;
                                        // Marks this up point as made up rather than decoded.
                                        gbUpInvalid = true;
                                        sPenStatus = "Pen Up";
                                        bReadData = true;
                                        // Extends the last filtered segment by one step: with gx1
                                        // = 10.0 and gx2 = 10.5 the up point is 11.0.
                                        gMUpX = (float)2 * gx2 - gx1;
                                        gMUpY = (float)2 * gy2 - gy1;
                                        // Splits the float into an integer part and a 1/128
                                        // fraction by way of hundredths: 11.37 gives mx = 1137,
                                        // gAbsXM = 11 and gAbsfx = 37 * 128 / 100 = 47.
                                        mx = (int)(gMUpX * 100);
                                        gAbsXM = mx / 100;
                                        gAbsfx = (mx % 100) * 128 / 100;
                                        my = (int)(gMUpY * 100);
                                        gAbsYM = my / 100;
                                        gAbsfy = (my % 100) * 128 / 100;
                                    }
                                    else
                                    {
                                        bReadData = false;
                                    }
                                }
                        }
                        else if ((lpData[2] & 0xF0) == Constants.Flag4X)  //0100 xxxx
                        {
                        }
                        else if ((lpData[2] & 0xF0) == Constants.Flag8X)  //1000 xxxx
                        {
                        }
                        else if ((lpData[2] & 0xF0) == Constants.FlagAX)  //1010 xxxx
                        {
                            if ((lpData[2] & 0x04) == 0x04) //xxxx x1xx
                                gAbsXM = gAbsX + (((lpData[2] & 0x03) << 6) + (((lpData[3] & 0xFC) >> 2)));
                            else if ((lpData[2] & 0x04) == 0x00) //xxxx x0xx
                                gAbsXM = gAbsX - (((lpData[2] & 0x03) << 6) + (((lpData[3] & 0xFC) >> 2)));

                            gAbsfx = (((lpData[3] & 0x03) << 5) + ((lpData[4] & 0xF8) >> 3));

                            if ((lpData[4] & 0x04) == 0x04) //xxxx x1xx
                                gAbsYM = gAbsY + (((lpData[4] & 0x03) << 6) + (((lpData[5] & 0xFC) >> 2)));
                            else if ((lpData[4] & 0x04) == 0x00) //xxxx x0xx
                                gAbsYM = gAbsY - (((lpData[4] & 0x03) << 6) + (((lpData[5] & 0xFC) >> 2)));

                            gAbsfy = (((lpData[5] & 0x03) << 5) + ((lpData[6] & 0xF8) >> 3));
                            angle = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xFC) >> 2));
                            force = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xFF));
                            // A packet with force right after a pen-up was sent starts no new
                            // stroke, because no pen-down came first; it is reported and then
                            // dropped before any stroke state changes.
                            if(gPreStatus=="Pen Up" && force > 0){
                                cb.onReceiveDotTest("No Pen Down, Count=" + pointCounter + ", p=" + gPID);
                                return;
                            }
                            pointCounter = lpData[9];
                            if (force == 0)
                            {
                                if (!gbPenUpGot)
                                {
                                    gbPenUpGot = true;
                                    gPenUpPtNo = 3;
                                }
                                else
                                {
                                    bReadData = false;
                                    break;
                                }
                                sPenStatus = "Pen Up";

                            }
                            else
                            {
                                gPreCX = gAbsXM;
                                gPreCY = gAbsYM;
                                gPreCfx = gAbsfx;
                                gPreCfy = gAbsfy;
                                sPenStatus = "Pen Move";
                            }
                        }
                        else if ((lpData[2] & 0xF0) == Constants.FlagBX)  //1011 xxxx
                        {
                            pointCounter = lpData[9];
                            angle = (UInt16)(((lpData[6] & 0x07) << 6) + ((lpData[7] & 0xFC) >> 2));
                            force = (UInt16)(((lpData[7] & 0x03) << 8) + (lpData[8] & 0xFF));
                            if (force > 0)
                            {
                                bReadData = false;
                            }
                            else
                                if (force == 0)
                                {
                                    sPenStatus = "Pen Up 000";
                                    if (!gbPenUpGot)
                                    {
                                        gbPenUpGot = true;
                                        gPenUpPtNo = 3;
                                        gbUpInvalid = true;
                                        sPenStatus = "Pen Up";
                                        bReadData = true;
                                        gMUpX = gx2;
                                        gMUpY = gy2;
                                        mx = (int)(gMUpX * 100);
                                        gAbsXM = mx / 100;
                                        gAbsfx = (mx % 100) * 128 / 100;
                                        my = (int)(gMUpY * 100);
                                        gAbsYM = my / 100;
                                        gAbsfy = (my % 100) * 128 / 100;
                                    }
                                    else
                                    {
                                        bReadData = false;
                                    }
                                }
                        }
                        break;
                    }
            }
            // The decoded fields are now in locals and in gAbsXM/gAbsYM/gAbsfx/gAbsfy; the
            // branches below update the stroke filter, and any path that returns early sends
            // nothing for this packet.
            if (bReadData)
            {
                switch (sPenStatus)
                {
                    case "Pen Down":
                        {
                                // gPtPos counts packets within the stroke, with the pen-down at 0;
                                // the first-dots buffer and the filter both key off it.
                                gPtPos = 0;
                                gMPrevCounter = -1;
                                gMCurCounter = pointCounter;
                                gMCounter = pointCounter;
                                // A pen-down while the last stroke has no up: g_CompressData still
                                // holds the last dot sent, so indexes 11 and 12 are cleared, its
                                // counter is moved on, and the buffer is sent again as a pen-up
                                // before the new stroke starts.
                                if (gbDownGot && !gbUpGot)
                                {
                                    g_CompressData[11] = (byte)0;
                                    g_CompressData[12] = (byte)0;
                                    g_CompressData[(int)Constants.PenDotIndex.point_counter_offset]++;
                                    // Keeps the counter within 0 to 246: 246 becomes 247 and is
                                    // reset to 0, which matches the 247 wrap used for counter
                                    // differences.
                                    if (g_CompressData[(int)Constants.PenDotIndex.point_counter_offset] > 246)
                                        g_CompressData[(int)Constants.PenDotIndex.point_counter_offset] = 0;
                                    PenToApp_GetStrokeData_OID4(g_CompressData); //Pen up
                                    cb.onReceiveDotTest("No Up Pt");
                                }
                                // Resets the first-dots check for the new stroke, where state 0
                                // means hold and state 1 means flush once. The loop clears the
                                // first five skip flags so that every buffered dot is sent unless
                                // a later check marks it.
                                gFirstDotsCnt = 0;
                                gFirstDotsCheckState = 0;
                                gbFirstDotsUp = false;
                                for (int i = 0; i < 5; i++)
                                {
                                    gbFirstDotsFly[i] = false;
                                }

                                gFirstDots[0].count = pointCounter;
                                gFirstDots[0].x = gAbsXM;
                                gFirstDots[0].fx = gAbsfx;
                                gFirstDots[0].y = gAbsYM;
                                gFirstDots[0].fy = gAbsfy;
                                gFirstDots[0].force = force;
                                gFirstDots[0].angle = angle;
                                gFirstDots[0].timeLong = gTimeLong;

                                gFirstDotsCnt++;

                                gbDownGot = true;
                                gbUpGot = false;

                                // Converts to a float coordinate with the fraction in 1/128 units:
                                // gAbsXM 100 with gAbsfx 64 gives 100.5.
                                gx2 = gAbsXM + gAbsfx / 128.0f;
                                gy2 = gAbsYM + gAbsfy / 128.0f;
                                // With both ends on the same point the first segment has zero
                                // length, which the 0.000001 floors below handle.
                                gx1 = gx2;
                                gy1 = gy2;
                                // The window gSPtX/gSPtY starts with the pen-down point. Every
                                // branch below leaves the count at 1 to 4, so the arrays need at
                                // least four entries.
                                gSPtCnt = 1;
                                gbPt3Remain = false;
                                gSPtX[gSPtCnt - 1] = gx2;
                                gSPtY[gSPtCnt - 1] = gy2;
                                gPreStatus = "Pen Down"; 
                                break;
                            }
                    case "Pen Move":
                        {
                                // The counter difference counts dots the pen dropped between
                                // packets, so jumps can be judged per step. The comparison is
                                // strict: equal counters give 247.
                                gPtPos++;
                                gMCounter = pointCounter;
                                gMPrevCounter = gMCurCounter;
                                gMCurCounter = pointCounter;
                                if (gMCurCounter > gMPrevCounter)
                                {
                                    gMCounterDiff = (gMCurCounter - gMPrevCounter);
                                }
                                else
                                {
                                    // Wrap case: previous 245 and current 2 give 247 + 2 - 245 =
                                    // 4.
                                    gMCounterDiff = 247 + gMCurCounter - gMPrevCounter;
                                }
                                // Shifts the last two filtered points, so gx1/gx2 always give the
                                // direction used for extrapolation.
                                gx1 = gx2;
                                gy1 = gy2;
                                gx2 = gAbsXM + gAbsfx / 128.0f;
                                gy2 = gAbsYM + gAbsfy / 128.0f;
                                // This raw step length only selects the turn threshold; the tests
                                // below compute their own lengths.
                                distPt2 = Math.Sqrt((gx2 - gx1) * (gx2 - gx1) + (gy2 - gy1) * (gy2 - gy1));
                                // The 0.000001 floor keeps later ratios finite; several tests
                                // compare against this floor to tell a zero-length segment apart.
                                if (distPt2 == 0)
                                {
                                    distPt2 = 0.000001;
                                }
                                if (gbDebug) {
                            		cb.onReceiveDotTest("PtPos=" + gPtPos);
                            	}
                                    // Longer steps may turn more sharply: a step over 3.2 allows
                                    // 60, over 1.6 allows 45, otherwise 30; a 2.0 step gives 45.
                                    if (distPt2 > 3.2){
                                        gThresholdAngle = 60;
                                     }
                                     else if (distPt2 > 1.6){
                                        gThresholdAngle = 45;
                                     }
                                     else{
                                        gThresholdAngle = 30;
                                     }
                                // Adds the new point to the window; the tests below then either
                                // slide the window, hold the point or throw it away.
                                gSPtCnt++;
                                gSPtX[gSPtCnt - 1] = gx2;
                                gSPtY[gSPtCnt - 1] = gy2;

                                // The first four packets of a stroke are buffered. When the fourth
                                // arrives, the four-point check runs and the flush is turned on.
                                // Entry 3 is marked afterwards so it is not flushed, because that
                                // packet is the current dot, which the end of this call sends if
                                // it gets there.
                                if (gPtPos <= 3)
                                {
                                    gFirstDots[gPtPos].count = pointCounter;
                                    gFirstDots[gPtPos].x = gAbsXM;
                                    gFirstDots[gPtPos].fx = gAbsfx;
                                    gFirstDots[gPtPos].y = gAbsYM;
                                    gFirstDots[gPtPos].fy = gAbsfy;
                                    gFirstDots[gPtPos].force = force;
                                    gFirstDots[gPtPos].angle = angle;
                                    gFirstDots[gPtPos].timeLong = gTimeLong;

                                    gFirstDotsCnt++;
                                    if (gFirstDotsCnt == 4)
                                    {
                                        gbFirstDotsUp = false;
                                        gFirstDotsCheckState = 1;
                                        CheckFirstPtValidate_SplitData_4P();
                                        gbFirstDotsFly[3] = true;
                                    }
                                }
                                // Filtering starts with the fourth packet, so gSPtCnt here is 3 or
                                // 4; packets 1 and 2 are judged only by the first-dots checks.
                                if (gSPtCnt > 2)
                                {
                                    if (gPtPos >=3)
                                    {
                                        // With three points P0, P1 and P2, the turn at P1 and the
                                        // ratio of |P2 - P1| per counter step to |P1 - P0| decide
                                        // whether P2 is a stray dot.
                                        if (gSPtCnt == 3)
                                        {
                                            // gAngleDiff[0] is the change of direction at P1, from
                                            // the heading P0 to P1 to the heading P1 to P2.
                                            gAngleDiff[0] = AngleDifferent(PointsAngle(gSPtX[0], gSPtY[0], gSPtX[1], gSPtY[1]), PointsAngle(gSPtX[1], gSPtY[1], gSPtX[2], gSPtY[2]));

                                            distPt1 = Math.Sqrt((gSPtX[1] - gSPtX[0]) * (gSPtX[1] - gSPtX[0]) + (gSPtY[1] - gSPtY[0]) * (gSPtY[1] - gSPtY[0]));
                                            if (distPt1 == 0)
                                            {
                                                distPt1 = 0.000001;
                                            }
                                            distPt2 = Math.Sqrt((gSPtX[2] - gSPtX[1]) * (gSPtX[2] - gSPtX[1]) + (gSPtY[2] - gSPtY[1]) * (gSPtY[2] - gSPtY[1]));
                                            // Dividing by the counter difference means dropped
                                            // dots do not look like a jump: a length of 3.0 over a
                                            // difference of 3 counts as 1.0.
                                            distPt2 /= gMCounterDiff;
                                            if (distPt2 == 0)
                                            {
                                                distPt2 = 0.000001;
                                            }
                                            dtimes = distPt2 / distPt1;
                                            if (gbDebug) {
	                                            cb.onReceiveDotTest("gThresholdAngle=" + gThresholdAngle);
	                                            cb.onReceiveDotTest("dist1=" + distPt1);
	                                            cb.onReceiveDotTest("dist2=" + distPt2);
	                                            cb.onReceiveDotTest("dtimes=" + dtimes);
	                                            cb.onReceiveDotTest("gAngleDiff[0]=" + gAngleDiff[0]);
	                                            cb.onReceiveDotTest("gMCounter=" + gMCounter);
	                                            cb.onReceiveDotTest("CounterDiff=" + gMCounterDiff);
                                        	}
                                            // A large jump after a real segment is a stray dot.
                                            // For example distPt1 0.2 and distPt2 15 give a ratio
                                            // of 75, which is over 60, so with a turn of at least
                                            // 20 the current dot is not sent. gx1/gx2 fall back to
                                            // P0/P1, and the window keeps P1 and P2 for the next
                                            // test.
                                            if ((dtimes > 60 && distPt1 > 0.000001 && gAngleDiff[0] >= 20) || (dtimes > 2000000 && distPt1 >= 0.000001))
                                            {
                                                gx1 = gSPtX[0];
                                                gy1 = gSPtY[0];

                                                gx2 = gSPtX[1];
                                                gy2 = gSPtY[1];

                                                gSPtX[0] = gSPtX[1];
                                                gSPtY[0] = gSPtY[1];

                                                gSPtX[1] = gSPtX[2];
                                                gSPtY[1] = gSPtY[2];
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 60 ->11111");
                                            	}
                                                gSPtCnt = 2;
                                                return;
                                            }
                                            // Same rejection for a near reversal of 150 or more,
                                            // with a lower ratio bar of 15 when the earlier
                                            // segment is over 0.1, or 30 when it is over 0.05.
                                            if ((dtimes > 15 && distPt1 > 0.1 && gAngleDiff[0] >= 150) || (dtimes > 30 && distPt1 > 0.05 && gAngleDiff[0] >= 150))
                                            {
                                                gx1 = gSPtX[0];
                                                gy1 = gSPtY[0];

                                                gx2 = gSPtX[1];
                                                gy2 = gSPtY[1];

                                                gSPtX[0] = gSPtX[1];
                                                gSPtY[0] = gSPtY[1];

                                                gSPtX[1] = gSPtX[2];
                                                gSPtY[1] = gSPtY[2];
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 15, Angle > 150->11111");
                                            	}
                                                gSPtCnt = 2;
                                                return;
                                            }
                                            // Same rejection for any turn: distPt1 0.2 with
                                            // distPt2 5 gives a ratio of 25, which is over 20, so
                                            // the dot is dropped.
                                            if ((dtimes > 20 && distPt1 > 0.1) || (dtimes > 40 && distPt1 > 0.05))
                                            {
                                                gx1 = gSPtX[0];
                                                gy1 = gSPtY[0];

                                                gx2 = gSPtX[1];
                                                gy2 = gSPtY[1];

                                                gSPtX[0] = gSPtX[1];
                                                gSPtY[0] = gSPtY[1];

                                                gSPtX[1] = gSPtX[2];
                                                gSPtY[1] = gSPtY[2];
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 20, dist1 > 0.1->11111");
                                            	}
                                                gSPtCnt = 2;
                                                return;
                                            }
                                            // A gentle turn: the step size decides whether the dot
                                            // is accepted, held or swapped for an extrapolated
                                            // point.
                                            if (gAngleDiff[0] < gThresholdAngle)
                                            {
                                                // The point counts as close if either its ratio or
                                                // its per-step length is below its threshold; the
                                                // ratio can still be large here when the length test
                                                // alone passed.
                                                if (dtimes < gThresholdTimes || distPt2 < gThresholdDist)
                                                {
                                                    // A ratio over twice the threshold after a real
                                                    // segment: P2 is replaced by the straight-line guess
                                                    // 2·P1 - P0, so P0 (10,10) and P1 (11,10) give
                                                    // (12,10). The window becomes P1 and the guess, and
                                                    // the raw dot is not sent.
                                                    if (dtimes > (gThresholdTimes * 2) && distPt1 > 0.1)
                                                    {
                                                        gSPtCnt = 2;
                                                        gSPtX[2] = (float)2.0 * gSPtX[1] - gSPtX[0];
                                                        gSPtY[2] = (float)2.0 * gSPtY[1] - gSPtY[0];
                                                        gSPtX[0] = gSPtX[1];
                                                        gSPtY[0] = gSPtY[1];
                                                        gSPtX[1] = gSPtX[2];
                                                        gSPtY[1] = gSPtY[2];
                                                        gx2 = gSPtX[1];
                                                        gy2 = gSPtY[1];
                                                        if (gbDebug) {
                                                        	cb.onReceiveDotTest("0");
                                                    	}
                                                        return;
                                                    }
                                                    // A ratio between the threshold and twice the
                                                    // threshold: the dot is held as point 3 and not
                                                    // sent. gSPtCnt stays 3, so the next move goes
                                                    // through the four-point branch, which decides
                                                    // whether it is released.
                                                    if (dtimes > gThresholdTimes)
                                                    {
                                                        gPt3Counter = pointCounter;
                                                        gPt3X = gAbsXM;
                                                        gPt3fx = gAbsfx;
                                                        gPt3Y = gAbsYM;
                                                        gPt3fy = gAbsfy;
                                                        gPt3Force = force;
                                                        gPt3Angle = angle;
                                                        gPt3TimeLong = gTimeLong;
                                                        if (gbDebug) {
                                                        	cb.onReceiveDotTest("31");
                                                    	}
                                                        return;
                                                    }
                                                    // Accepted: the window slides to P1 and P2, and
                                                    // control falls through to the code that sends the
                                                    // current dot.
                                                    gSPtX[0] = gSPtX[1];
                                                    gSPtY[0] = gSPtY[1];
                                                    gSPtX[1] = gSPtX[2];
                                                    gSPtY[1] = gSPtY[2];
                                                    gSPtCnt = 2;
						                            if (gbDebug) {
                                                    	cb.onReceiveDotTest("1");
                                                	}
                                                }
                                                else
                                                {
                                                    // Gentle turn but too long a step: P2 is replaced by
                                                    // the linear guess and the raw dot is not sent.
                                                    gSPtCnt = 2;
                                                    gSPtX[2] = (float)2.0 * gSPtX[1] - gSPtX[0];
                                                    gSPtY[2] = (float)2.0 * gSPtY[1] - gSPtY[0];
                                                    gSPtX[0] = gSPtX[1];
                                                    gSPtY[0] = gSPtY[1];
                                                    gSPtX[1] = gSPtX[2];
                                                    gSPtY[1] = gSPtY[2];
                                                    gx2 = gSPtX[1];
                                                    gy2 = gSPtY[1];
                                                    if (gbDebug) {
                                                    	cb.onReceiveDotTest("2");
                                                	}
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                // For a sharp turn the per-step division is undone,
                                                // so the ratio compares whole step lengths.
                                                dtimes = dtimes * gMCounterDiff;
                                                if (dtimes < gThresholdTimes || distPt2 < gThresholdDist)
                                                {
                                                    // A sharp turn with a small step may be a real
                                                    // corner, so the dot is held as point 3 until the
                                                    // next packet shows where the stroke goes.
                                                    gPt3Counter = pointCounter;
                                                    gPt3X = gAbsXM;
                                                    gPt3fx = gAbsfx;
                                                    gPt3Y = gAbsYM;
                                                    gPt3fy = gAbsfy;
                                                    gPt3Force = force;
                                                    gPt3Angle = angle;
                                                    gPt3TimeLong = gTimeLong;
                                                    if (gbDebug) {
                                                    	cb.onReceiveDotTest("3");
                                                	}
                                                    return;
                                                }

                                                    // A sharp turn with a large step: the dot is
                                                    // dropped, and the window continues on the line from
                                                    // P0 to P1.
                                                    gSPtCnt = 2;
                                                    gSPtX[2] = (float)2.0 * gSPtX[1] - gSPtX[0];
                                                    gSPtY[2] = (float)2.0 * gSPtY[1] - gSPtY[0];
                                                    gSPtX[0] = gSPtX[1];
                                                    gSPtY[0] = gSPtY[1];
                                                    gSPtX[1] = gSPtX[2];
                                                    gSPtY[1] = gSPtY[2];
                                                    gx2 = gSPtX[1];
                                                    gy2 = gSPtY[1];
                                                    if (gbDebug) {
                                                    	cb.onReceiveDotTest("4");
                                                	}
                                                    return;
                                            }
                                        }
                                        else if (gSPtCnt == 4)
                                        {
                                            // With four points the held point 3 sits at P2; the
                                            // turn there and |P3 - P2| per step against |P2 - P1|
                                            // decide whether point 3 and the new P3 are kept.
                                            gAngleDiff[1] = AngleDifferent(PointsAngle(gSPtX[1], gSPtY[1], gSPtX[2], gSPtY[2]), PointsAngle(gSPtX[2], gSPtY[2], gSPtX[3], gSPtY[3]));

                                            distPt1 = Math.Sqrt((gSPtX[2] - gSPtX[1]) * (gSPtX[2] - gSPtX[1]) + (gSPtY[2] - gSPtY[1]) * (gSPtY[2] - gSPtY[1]));
                                            if (distPt1 == 0)
                                            {
                                                distPt1 = 0.000001;
                                            }
                                            distPt2 = Math.Sqrt((gSPtX[3] - gSPtX[2]) * (gSPtX[3] - gSPtX[2]) + (gSPtY[3] - gSPtY[2]) * (gSPtY[3] - gSPtY[2]));
                                            distPt2 /= gMCounterDiff;
                                            if (distPt2 == 0)
                                            {
                                                distPt2 = 0.000001;
                                            }
                                            dtimes = distPt2 / distPt1;
                                            if (gbDebug) {
	                                            cb.onReceiveDotTest("dist1*=" + distPt1);
	                                            cb.onReceiveDotTest("dist2*=" + distPt2);
	                                            cb.onReceiveDotTest("dtimes*=" + dtimes);
	                                            cb.onReceiveDotTest("gAngleDiff[1]=" + gAngleDiff[1]);
	                                            cb.onReceiveDotTest("gMCounter=" + gMCounter);
	                                            cb.onReceiveDotTest("CounterDiff=" + gMCounterDiff);
                                        	}
                                            //check fly
                                            if (dtimes > 60 && distPt1 > 0.000001 && gAngleDiff[1] >= 20 ||
                                            		(dtimes > 2000000 && distPt1 >= 0.000001) ||
                                            		(dtimes > 6 * 2 && distPt1 >= 0.1 && gAngleDiff[1] >= 60)
                                            		)
                                            {
                                                // The third test in the condition is stricter than
                                                // in the three-point branch, as it also catches a
                                                // ratio over 12 when the earlier segment is at least
                                                // 0.1 and the turn is at least 60.
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 60 ->2222");
                                            	}
                                                // The new point is dropped from the window, with
                                                // point 3 still held, and no dot is sent.
                                                // gLongFlyState = 1 is read by the pen-up branch.
                                                gSPtCnt = 3;
                                                gLongFlyState = 1;
                                                return;
                                            }
                                            // Cleared whenever the fly test fails, so only an
                                            // unbroken fly state reaches the pen-up.
                                            gLongFlyState = 0;
                                            if ((dtimes > 15 && distPt1 > 0.1 && gAngleDiff[1] >= 150) || (dtimes > 30 && distPt1 > 0.05 && gAngleDiff[1] >= 150))
                                            {
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 15, Angle > 150->2222");
                                            	}
                                                gSPtCnt = 3;
                                                return;
                                            }
                                            if ((dtimes > 20 && distPt1 > 0.1) || (dtimes > 40 && distPt1 > 0.05))
                                            {
                                                if (gbDebug) {
                                                	cb.onReceiveDotTest("dtimes > 20, dist1 > 0.1->22222");
                                            	}
                                                gSPtCnt = 3;
                                                return;
                                            }
                                            // A sharp turn at the held point: if the following
                                            // step is small, point 3 is dropped as a spike;
                                            // otherwise the new dot is.
                                            if (gAngleDiff[1] >= gThresholdAngle)
                                            {
                                                dtimes = dtimes * gMCounterDiff;
                                                if (dtimes < gThresholdTimes || distPt2 < gThresholdDist)
                                                {
                                                    // An over-long ratio after a real segment: the new
                                                    // dot is dropped and point 3 stays pending.
                                                    if (dtimes > (gThresholdTimes * 2) && distPt1 > 0.1)
                                                    {
                                                        gSPtCnt = 3;
                                                        if (gbDebug) {
                                                        	cb.onReceiveDotTest("50");
                                                    	}
                                                        return;
                                                    }
                                                    // Point 3 is discarded. The window becomes the guess
                                                    // 2·P1 - P0 followed by P3, and control falls
                                                    // through, so the current dot is sent and point 3
                                                    // never is.
                                                    gbPt3Remain = false;
                                                    gSPtX[2] = (float)2.0 * gSPtX[1] - gSPtX[0];
                                                    gSPtY[2] = (float)2.0 * gSPtY[1] - gSPtY[0];
                                                    gSPtX[0] = gSPtX[2];
                                                    gSPtY[0] = gSPtY[2];
                                                    gSPtX[1] = gSPtX[3];
                                                    gSPtY[1] = gSPtY[3];
                                                    gSPtCnt = 2;
						    if (gbDebug) {
                                                    	cb.onReceiveDotTest("5");
                                                	}


                                                }
                                                else
                                                {
                                                    // A large step after a sharp turn: the new dot is
                                                    // dropped and the three-point window is kept for the
                                                    // next packet.
                                                    gSPtCnt = 3;
                                                    if (gbDebug) {
                                                    	cb.onReceiveDotTest("6");
                                                	}
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                // A gentle turn at the held point: if the step is
                                                // close, point 3 is confirmed and sent before the
                                                // current dot; otherwise the current dot is dropped.
                                                if (dtimes < gThresholdTimes || distPt2 < gThresholdDist)
                                                {
                                                    gSPtX[0] = gSPtX[2];
                                                    gSPtY[0] = gSPtY[2];
                                                    gSPtX[1] = gSPtX[3];
                                                    gSPtY[1] = gSPtY[3];
                                                    gbPt3Remain = true;
                                                    gSPtCnt = 2;
						                            if (gbDebug) {
                                                    	cb.onReceiveDotTest("7");
                                                	}
                                                }
                                                else
                                                {
                                                    gSPtCnt = 3;
                                                    if (gbDebug) {
                                                    	cb.onReceiveDotTest("8");
                                                	}
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                    case "Pen Up":
                        {
                                // The up's place in the stroke decides the path: right after the
                                // pen-down, within the first four packets, or later.
                                gPtPos++;
                                if (gPtPos == 1)
                                {
                                    // Only the pen-down dot was buffered: state 1 flushes it, and
                                    // then the up dot is sent. The two flags set here lie past
                                    // gFirstDotsCnt, so the flush does not read them.
                                    gbUpGot = true;
                                    gFirstDotsCheckState = 1;
                                    gbFirstDotsFly[2] = true;
                                    gbFirstDotsFly[3] = true;
                                }
                                else if (gPtPos <= 3)
                                {
                                    // An up among the first four packets is stored too. With three
                                    // dots buffered the three-point check runs, and with four the
                                    // four-point check; the up's own entry is then marked so it is
                                    // not flushed twice, because the end of this call sends it.
                                    gbUpGot = true;
                                    gFirstDots[gPtPos].count = pointCounter;
                                    gFirstDots[gPtPos].x = gAbsXM;
                                    gFirstDots[gPtPos].fx = gAbsfx;
                                    gFirstDots[gPtPos].y = gAbsYM;
                                    gFirstDots[gPtPos].fy = gAbsfy;
                                    gFirstDots[gPtPos].force = force;
                                    gFirstDots[gPtPos].angle = angle;
                                    gFirstDots[gPtPos].timeLong = gTimeLong;
                                    gFirstDotsCheckState = 1;
                                    gbFirstDotsUp = true;

                                    gFirstDotsCnt++;
                                    if (gFirstDotsCnt == 3)
                                    {
                                        CheckFirstPtValidate_SplitData();
                                    }
                                    else if (gFirstDotsCnt == 4)
                                    {
                                        CheckFirstPtValidate_SplitData_4P();
                                    }
                                    gbFirstDotsFly[gPtPos] = true;
                                    if (gbDebug1) {
                                    	cb.onReceiveDotTest("UP FirstDotsCnt=" + gFirstDotsCnt);
                                	}
                                }
                                else
                                {
                                    gbUpGot = true;
                                    // gUCounter and gx3/gy3 are the up's counter and float
                                    // position, which are compared below against the last two
                                    // filtered points.
                                    gUCounter = pointCounter;
                                    gx3 = gAbsXM + gAbsfx / 128.0f;
                                    gy3 = gAbsYM + gAbsfy / 128.0f;
                                    // Point 3 is still held: the up point acts as P3. A sharp turn
                                    // discards point 3 and resets gx1/gx2 to P0/P1, while a gentle
                                    // one releases point 3 to be sent before the up.
                                    if (gSPtCnt == 3)
                                    {
                                        gSPtX[3] = gx3;
                                        gSPtY[3] = gy3;
                                        gAngleDiff[1] = AngleDifferent(PointsAngle(gSPtX[1], gSPtY[1], gSPtX[2], gSPtY[2]), PointsAngle(gSPtX[2], gSPtY[2], gSPtX[3], gSPtY[3]));

                                        if (gAngleDiff[1] >= gThresholdAngle)
                                        {
                                            gx1 = gSPtX[0];
                                            gy1 = gSPtY[0];
                                            gx2 = gSPtX[1];
                                            gy2 = gSPtY[1];
                                            gbPt3Remain = false;
                                            gSPtX[0] = gSPtX[1];
                                            gSPtY[0] = gSPtY[1];
                                            gSPtX[1] = gSPtX[3];
                                            gSPtY[1] = gSPtY[3];
                                            if (gbDebug) {
                                            	cb.onReceiveDotTest("=>PT3 NOT Remain Angle2=" + gAngleDiff[1]);
                                        	}
                                        }
                                        else
                                        {
                                            gSPtX[0] = gSPtX[2];
                                            gSPtY[0] = gSPtY[2];
                                            gSPtX[1] = gSPtX[3];
                                            gSPtY[1] = gSPtY[3];
                                            gbPt3Remain = true;
                                            if (gbDebug) {
                                            	cb.onReceiveDotTest("=>PT3 Remain Angle2=" + gAngleDiff[1]);
                                        	}
                                        }
                                    }
                                    // Only the clearing of gLongFlyState matters outside debug
                                    // builds; it stops one fly state from carrying into a later
                                    // stroke.
                                    if ((gSPtCnt == 3 && !gbPt3Remain) || gLongFlyState == 1)
                                    {
                                        gLongFlyState = 0;
                                        if (gbDebug) {
                                        cb.onReceiveDotTest("gSPtCnt***=" + gSPtCnt);
                                        cb.onReceiveDotTest("gx1***=" + gx1);
                                        cb.onReceiveDotTest("gy1***=" + gy1);
                                        cb.onReceiveDotTest("gx2***=" + gx2);
                                        cb.onReceiveDotTest("gy2***=" + gy2);
                                        cb.onReceiveDotTest("gx3***=" + gx3);
                                        cb.onReceiveDotTest("gy3***=" + gy3);
                                    	}
                                    }
                                    // The angle at gx1 between the last segment and the line to
                                    // the up point; a small value means the up continues the
                                    // stroke's direction.
                                    AngleThreshold = AngleDifferent(PointsAngle(gx1, gy1, gx2, gy2), PointsAngle(gx1, gy1, gx3, gy3));
                                    distPt1 = Math.Sqrt((gx2 - gx1) * (gx2 - gx1) + (gy2 - gy1) * (gy2 - gy1));
                                    if (distPt1 == 0)
                                    {
                                        distPt1 = 0.000001;
                                    }
                                    distPt2 = Math.Sqrt((gx3 - gx2) * (gx3 - gx2) + (gy3 - gy2) * (gy3 - gy2));
                                    if (distPt2 == 0)
                                    {
                                        distPt2 = 0.000001;
                                    }
                                    dtimes = distPt2 / distPt1;
                                    if (gbDebug) {
                                    cb.onReceiveDotTest("dist1***=" + distPt1);
                                    cb.onReceiveDotTest("dist2***=" + distPt2);
                                    cb.onReceiveDotTest("dtimes***=" + dtimes);
                                	}

                                    // Counter steps from the last move to the up, with the same
                                    // 247 wrap: gMCounter 246 and gUCounter 1 give 2.
                                    if (gUCounter > gMCounter)
                                    {
                                        upCounterDiff = (gUCounter - gMCounter);
                                    }
                                    else
                                    {
                                        upCounterDiff = 247 + gUCounter - gMCounter;
                                    }
                                    dtimes = distPt2 / upCounterDiff / distPt1;
                                    // An up far along the same direction is pulled onto the line:
                                    // with n counter steps it becomes (n + 1)·gx2 - n·gx1, so n =
                                    // 2, gx1 = 10 and gx2 = 11 give 13.
                                    if ((dtimes > 15 && AngleThreshold < 30 && distPt1 > 0.1) || (dtimes > 6 && AngleThreshold < 30 && distPt2 > 3))
                                    {
                                        gMUpX = (upCounterDiff + 1) * gx2 - upCounterDiff * gx1;
                                        gMUpY = (upCounterDiff + 1) * gy2 - upCounterDiff * gy1;
                                        mx = (int)(gMUpX * 100);
                                        gAbsXM = mx / 100;
                                        gAbsfx = (mx % 100) * 128 / 100;
                                        my = (int)(gMUpY * 100);
                                        gAbsYM = my / 100;
                                        gAbsfy = (my % 100) * 128 / 100;
                                        if (gbDebug) {
                                        	cb.onReceiveDotTest("111");
                                    	}
                                    }
                                    // A sharp turn on the very next counter puts the up on the
                                    // last filtered point. This runs after the test above, so when
                                    // both match, this position wins.
                                    if (AngleThreshold >= gThresholdUpAngle && upCounterDiff == 1)
                                    {
                                        gMUpX = gx2;
                                        gMUpY = gy2;
                                        mx = (int)(gMUpX * 100);
                                        gAbsXM = mx / 100;
                                        gAbsfx = (mx % 100) * 128 / 100;
                                        my = (int)(gMUpY * 100);
                                        gAbsYM = my / 100;
                                        gAbsfy = (my % 100) * 128 / 100;
                                        if (gbDebug) {
                                        	cb.onReceiveDotTest("222");
                                    	}
                                    }
                                }
                                break;
                            }
                    default:
                        // A packet of a layout not decoded here (0x4X, 0x8X or any other) sets no
                        // status and carries no dot, so nothing is sent for it.
                        return;
                }
                // State 0 means the stroke is still collecting its first dots, so neither they nor
                // the current dot are sent yet.
                if (gFirstDotsCheckState == 0)
                {
                    return;
                }

                // Runs once per stroke: every buffered first dot whose skip flag is clear is
                // packed and sent in order, then state 2 stops it from running again.
                if (gFirstDotsCheckState == 1)
                {
                    for (int i = 0; i < gFirstDotsCnt; i++)
                    {
                        if (!gbFirstDotsFly[i])
                        {
                            //transfer to compress data
                            int lowTime = (int)(gFirstDots[i].timeLong % 1000);
                            // The millisecond stamp is split into a part below 1000 and the rest:
                            // 123456789 gives 789 and 123456.
                            long highTime = gFirstDots[i].timeLong / 1000;
                            // The SID takes the high bits and the BID the low ten: SID 1 and BID
                            // 103 give 1127, sent as bytes 4 and 103.
                            int oid_pageID = gSID * 1024 + gBID;
                            g_CompressData[(int)Constants.PenDotIndex.point_counter_offset] = (byte)gFirstDots[i].count;
                            g_CompressData[(int)Constants.PenDotIndex.oid_pageID_offset] = (byte)(oid_pageID / 256);
                            g_CompressData[(int)Constants.PenDotIndex.oid_media_offset] = (byte)gOID;
                            g_CompressData[(int)Constants.PenDotIndex.pageID_offset] = (byte)(oid_pageID % 256);
                            g_CompressData[(int)Constants.PenDotIndex.page_offset_offset] = (byte)gPID;
                            // Coordinates, force and angle are written low byte first, two bytes
                            // each, while the fractions take one byte.
                            g_CompressData[(int)Constants.PenDotIndex.abs_x_offset] = (byte)(gFirstDots[i].x % 256);
                            g_CompressData[(int)Constants.PenDotIndex.abs_x_offset + 1] = (byte)(gFirstDots[i].x / 256);
                            g_CompressData[(int)Constants.PenDotIndex.abs_fx_offset] = (byte)gFirstDots[i].fx;

                            g_CompressData[(int)Constants.PenDotIndex.abs_y_offset] = (byte)(gFirstDots[i].y % 256);
                            g_CompressData[(int)Constants.PenDotIndex.abs_y_offset + 1] = (byte)(gFirstDots[i].y / 256);
                            g_CompressData[(int)Constants.PenDotIndex.abs_fy_offset] = (byte)gFirstDots[i].fy;

                            g_CompressData[(int)Constants.PenDotIndex.force_offset] = (byte)(gFirstDots[i].force % 256);
                            g_CompressData[(int)Constants.PenDotIndex.force_offset + 1] = (byte)(gFirstDots[i].force / 256);

                            // The high part becomes four bytes, low first: 123456 gives 64, 226, 1
                            // and 0.
                            g_CompressData[(int)Constants.PenDotIndex.time_offset] = (byte)(highTime % 256);
                            highTime = highTime / 256;
                            g_CompressData[(int)Constants.PenDotIndex.time_offset + 1] = (byte)(highTime % 256);
                            highTime = highTime / 256;
                            g_CompressData[(int)Constants.PenDotIndex.time_offset + 2] = (byte)(highTime % 256);
                            g_CompressData[(int)Constants.PenDotIndex.time_offset + 3] = (byte)(highTime / 256);

                            g_CompressData[(int)Constants.PenDotIndex.time_offset + 4] = (byte)(lowTime % 256);
                            g_CompressData[(int)Constants.PenDotIndex.time_offset + 5] = (byte)(lowTime / 256);

                            g_CompressData[(int)Constants.PenDotIndex.angle_offset] = (byte)(gFirstDots[i].angle % 256);
                            g_CompressData[(int)Constants.PenDotIndex.angle_offset + 1] = (byte)(gFirstDots[i].angle / 256);

                            //record previous status
                            gPreStatus = sPenStatus;

                            // g_CompressData is reused for every dot, so each call sees only the
                            // dot just packed. The pen-down branch depends on the buffer still
                            // holding the last dot sent.
                            PenToApp_GetStrokeData_OID4(g_CompressData);
                        }
                    }
                    // From here on the stroke sends each accepted dot as it arrives.
                    gFirstDotsCheckState = 2;
                }
                // A confirmed point 3 goes out before the current dot so the dots keep their
                // order; it is always recorded as a move.
                if (gbPt3Remain)
                {
                    //transfer to compress data
                    int lowTime = (int)(gPt3TimeLong % 1000);
                    long highTime = gPt3TimeLong / 1000;
                    int oid_pageID = gSID * 1024 + gBID;
                    // gPt3Counter is stored without a cast, because it holds the byte counter
                    // taken from its packet.
                    g_CompressData[(int)Constants.PenDotIndex.point_counter_offset] = gPt3Counter;
                    g_CompressData[(int)Constants.PenDotIndex.oid_pageID_offset] = (byte)(oid_pageID / 256);
                    g_CompressData[(int)Constants.PenDotIndex.oid_media_offset] = (byte)gOID;
                    g_CompressData[(int)Constants.PenDotIndex.pageID_offset] = (byte)(oid_pageID % 256);
                    g_CompressData[(int)Constants.PenDotIndex.page_offset_offset] = (byte)gPID;
                    g_CompressData[(int)Constants.PenDotIndex.abs_x_offset] = (byte)(gPt3X % 256);
                    g_CompressData[(int)Constants.PenDotIndex.abs_x_offset + 1] = (byte)(gPt3X / 256);
                    g_CompressData[(int)Constants.PenDotIndex.abs_fx_offset] = (byte)gPt3fx;

                    g_CompressData[(int)Constants.PenDotIndex.abs_y_offset] = (byte)(gPt3Y % 256);
                    g_CompressData[(int)Constants.PenDotIndex.abs_y_offset + 1] = (byte)(gPt3Y / 256);
                    g_CompressData[(int)Constants.PenDotIndex.abs_fy_offset] = (byte)gPt3fy;

                    g_CompressData[(int)Constants.PenDotIndex.force_offset] = (byte)(gPt3Force % 256);
                    g_CompressData[(int)Constants.PenDotIndex.force_offset + 1] = (byte)(gPt3Force / 256);

                    g_CompressData[(int)Constants.PenDotIndex.time_offset] = (byte)(highTime % 256);
                    highTime = highTime / 256;
                    g_CompressData[(int)Constants.PenDotIndex.time_offset + 1] = (byte)(highTime % 256);
                    highTime = highTime / 256;
                    g_CompressData[(int)Constants.PenDotIndex.time_offset + 2] = (byte)(highTime % 256);
                    g_CompressData[(int)Constants.PenDotIndex.time_offset + 3] = (byte)(highTime / 256);

                    g_CompressData[(int)Constants.PenDotIndex.time_offset + 4] = (byte)(lowTime % 256);
                    g_CompressData[(int)Constants.PenDotIndex.time_offset + 5] = (byte)(lowTime / 256);

                    g_CompressData[(int)Constants.PenDotIndex.angle_offset] = (byte)(gPt3Angle % 256);
                    g_CompressData[(int)Constants.PenDotIndex.angle_offset + 1] = (byte)(gPt3Angle / 256);

                    //record previous status
                    gPreStatus = "Pen Move";

                    PenToApp_GetStrokeData_OID4(g_CompressData); //Pen move
                    // Cleared after sending, so point 3 is sent only once.
                    gbPt3Remain = false;
                }
                //transfer to compress data
                int lowTime1 = (int)(gTimeLong % 1000);
                // The current dot is packed last, with the same layout as the dots above.
                long highTime1 = gTimeLong / 1000;
                int oid_pageID1 = gSID * 1024 + gBID;
                g_CompressData[(int)Constants.PenDotIndex.point_counter_offset] = pointCounter;
                g_CompressData[(int)Constants.PenDotIndex.oid_pageID_offset] = (byte)(oid_pageID1 / 256);
                g_CompressData[(int)Constants.PenDotIndex.oid_media_offset] = (byte)gOID;
                g_CompressData[(int)Constants.PenDotIndex.pageID_offset] = (byte)(oid_pageID1 % 256);
                g_CompressData[(int)Constants.PenDotIndex.page_offset_offset] = (byte)gPID;
                // gAbsXM and gAbsYM may hold a pen-up position worked out above rather than the
                // decoded one.
                g_CompressData[(int)Constants.PenDotIndex.abs_x_offset] = (byte)(gAbsXM % 256);
                g_CompressData[(int)Constants.PenDotIndex.abs_x_offset + 1] = (byte)(gAbsXM / 256);
                g_CompressData[(int)Constants.PenDotIndex.abs_fx_offset] = (byte)gAbsfx;

                g_CompressData[(int)Constants.PenDotIndex.abs_y_offset] = (byte)(gAbsYM % 256);
                g_CompressData[(int)Constants.PenDotIndex.abs_y_offset + 1] = (byte)(gAbsYM / 256);
                g_CompressData[(int)Constants.PenDotIndex.abs_fy_offset] = (byte)gAbsfy;

                // A pen-up goes out with force 0, which is how the receiver can tell it from a
                // move.
                g_CompressData[(int)Constants.PenDotIndex.force_offset] = (byte)(force % 256);
                g_CompressData[(int)Constants.PenDotIndex.force_offset + 1] = (byte)(force / 256);

                g_CompressData[(int)Constants.PenDotIndex.time_offset] = (byte)(highTime1 % 256);
                highTime1 = highTime1 / 256;
                g_CompressData[(int)Constants.PenDotIndex.time_offset + 1] = (byte)(highTime1 % 256);
                highTime1 = highTime1 / 256;
                g_CompressData[(int)Constants.PenDotIndex.time_offset + 2] = (byte)(highTime1 % 256);
                g_CompressData[(int)Constants.PenDotIndex.time_offset + 3] = (byte)(highTime1 / 256);

                g_CompressData[(int)Constants.PenDotIndex.time_offset + 4] = (byte)(lowTime1 % 256);
                g_CompressData[(int)Constants.PenDotIndex.time_offset + 5] = (byte)(lowTime1 / 256);

                g_CompressData[(int)Constants.PenDotIndex.angle_offset] = (byte)(angle % 256);
                g_CompressData[(int)Constants.PenDotIndex.angle_offset + 1] = (byte)(angle / 256);

                //record previous status
                gPreStatus = sPenStatus;

                PenToApp_GetStrokeData_OID4(g_CompressData);
            }
        }
    }
}
