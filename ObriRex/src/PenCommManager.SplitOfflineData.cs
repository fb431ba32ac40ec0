/*
 * Decodes one offline pen packet of at least ten bytes into a point and forwards accepted points
 * as 21-byte records through PenToApp_GetOfflineData_OID4. A 0xfe start packet sets page ids and a
 * base position. A following 0xfe pen-down packet completes the Y fraction and the stroke clock.
 * 0xfc packets then give moves as signed offsets from that base, or mark the pen up. All progress
 * lives in PenCommManager fields shared across calls, so packets must be fed in stream order.
 * Moves pass a jump filter over a window of recent points that may drop, hold back or extrapolate
 * them, and the first dots of each stroke are buffered and validated before they are sent.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
          /// <summary>
          /// Returns nothing: results leave only through PenToApp_GetOfflineData_OID4 and the
          /// onReceiveDotTest callback, and every early return sends no record for this packet.
          /// Bytes up to lpData[9] are read without a length check, so a shorter array throws
          /// IndexOutOfRangeException in any branch that reaches them.
          /// </summary>
          private void SplitOfflineData(byte[] lpData)
        {
            // Stays false unless a branch accepts the packet; only when it is true is any point
            // handled or emitted.
            bool bCorrect = false;
            // Angle and force stay 0 for start packets, which never reach the send blocks because
            // bCorrect stays false for them.
            ushort angle = 0, force = 0;
            // The packet's sample counter byte; it becomes byte 0 of the record sent for the
            // current point.
            byte count = 0;
            int xycode = 0;
            // Holds a step-length ratio in the jump filter; its scale changes when it is
            // multiplied back by the counter gap.
            double dtimes = 0;
            double distance, distance2;
            // Empty status matches no case in the dispatch switch below, so the packet adds no
            // point.
            string PenStatus = "";
            // Seconds read from the pen-down packet; used only to seed gOfflineTimeLong.
            long timestamp;
            System.DateTime time_from;
            // Counter gap between the up point and the last move, taken modulo 247 in the pen-up
            // branch.
            int m_diff;

            byte b;


            // The first byte picks the packet family: 0xfe for start and pen-down, 0xfc for move
            // and up. Any other value leaves bCorrect false, so the packet is ignored.
            b = lpData[0];

            switch (b)
            {
                case 0xfe:

                    // Low nibble of byte 1 is the sub-type; the high nibble holds the colour index
                    // on the start packet.
                    int type = (lpData[1] & 0xf);
                    // Sub-types other than 1 and 2 match no case, so the packet changes nothing
                    // and sends nothing.
                    switch (type)
                    {
                        case 0x1://start 1byte
                            // A start packet never emits a point itself, whatever its layout; it
                            // only primes page and base position.
                            bCorrect = false; //if you have any bad read part
                            // High nibble of byte 1 gives a colour index from 0 to 15, stored in
                            // gOfflineColorIndex; this method does not read it back.
                            gOfflineColorIndex = (lpData[1] & 0xf0) >> 4;

                            // The high nibble of byte 2 selects the coordinate layout. Only the 6X
                            // and AX forms set a position, so with the other forms the base keeps
                            // its previous value.
                            if ((lpData[2] & 0xf0) == Constants.Flag6X)//ABS_XYF
                            {
                                // X whole part is 14 bits (bytes 4 and 5); the fraction in byte 6
                                // is 7 bits, that is 0..127 in units of 1/128.
                                gOAbsX = ((lpData[4] & 0x3f) << 8) + (lpData[5] & 0xff);
                                // Example: byte 6 of 0x81 masks to 0x80 and shifts to 64, half a
                                // unit.
                                gOAbsfx = (lpData[6] & 0xfe) >> 1;
                                // Y whole part is also 14 bits: all of byte 8 shifted up 6, plus
                                // the top 6 bits of byte 9.
                                gOAbsY = ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);
                                // Only the top 2 bits of the 7-bit Y fraction are here; the
                                // pen-down packet adds the lower 5 bits from its own byte 2.
                                gOAbsfy = (lpData[9] & 0x3) << 5;

                                // The current point starts at the base position; move packets give
                                // deltas from gOAbsX and gOAbsY, not from the previous point.
                                gOAbsXM = gOAbsX;// CPGetOfflineDataMMM
                                gOAbsYM = gOAbsY;// CPGetOfflineDataMMM
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag4X)//ABS_SIDBID_0
                            {
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag8X)//ABS_SIDBID_1
                            {
                            }
                            else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                            {
                                // Full 23-bit code words are stored; the fields below are sliced
                                // out of the same bytes.
                                gOAbsXT = ((lpData[3] & 0x7f) << 16) + ((lpData[4] & 0xff) << 8) + (lpData[5] & 0xff);
                                gOAbsYT = ((lpData[6] & 0x1) << 22) + ((lpData[7] & 0xff) << 14) + ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);

                                // The SID bits are bit 6 of byte 3 for x and bit 0 of byte 6 for
                                // y; they overlap the code words just stored.
                                gOxSID = (lpData[3] & 0x40) >> 6;
                                gOySID = (lpData[6] & 0x1);

                                // Each OID half is 4 bits, so gOOID ranges from 0 to 255 and fits
                                // the single record byte 2.
                                gOxOID = (lpData[3] & 0x3c) >> 2;
                                gOyOID = (lpData[7] & 0xf0) >> 4;

                                // Example: yOID 2, xOID 5 gives OID 2*16+5 = 37.
                                gOOID = gOyOID * 16 + gOxOID;
                                // gOSID is ySID*2 + xSID, from 0 to 3. It picks the bit layout
                                // below and forms the top of sectionNoteCode in each sent record.
                                gOSID = gOySID * 2 + gOxSID;

                                // The sheet id just decoded sets the bit layout. Other values
                                // leave BID, PID and position unchanged.
                                switch (gOSID)
                                {
                                    case 0:
                                    case 1:
                                    case 2:
                                        // xBID is 5 bits, the low 2 of byte 3 and the top 3 of
                                        // byte 4. yBID is 5 bits likewise, so gOBID below spans 0
                                        // to 1023.
                                        gOxBID = ((lpData[3] & 0x3) << 3) + ((lpData[4] & 0xe0) >> 5);
                                        gOyBID = ((lpData[7] & 0xf) << 1) + ((lpData[8] & 0x80) >> 7);

                                        // Each PID half is 4 bits, giving gOPID from 0 to 255 for
                                        // record byte 4.
                                        gOxPID = (lpData[4] & 0x1e) >> 1;
                                        gOyPID = (lpData[8] & 0x78) >> 3;

                                        // Example: yBID 3 and xBID 7 give 3*32+7 = 103. The 1023
                                        // maximum keeps SID*1024+BID from overlapping when packed
                                        // for sending.
                                        gOBID = gOyBID * 32 + gOxBID;
                                        gOPID = gOyPID * 16 + gOxPID;

                                        // With SID 0 to 2, X is only 9 bits (0..511) because BID
                                        // and PID use the rest of the word.
                                        gOAbsX = ((lpData[4] & 0x1) << 8) + (lpData[5] & 0xff);
                                        gOAbsY = ((lpData[8] & 0x7) << 6) + ((lpData[9] & 0xfc) >> 2);

                                        break;
                                    case 3:
                                        // With SID 3, xBID and yBID are 2 bits each, so gOBID is 0
                                        // to 15.
                                        gOxBID = (lpData[3] & 0x3);
                                        gOyBID = (lpData[7] & 0xc) >> 2;

                                        gOxPID = (lpData[4] & 0xf0) >> 4;
                                        // yPID takes 2 bits from byte 7 and 2 from byte 8, so
                                        // gOPID still spans 0 to 255.
                                        gOyPID = ((lpData[7] & 0x3) << 2) + ((lpData[8] & 0xc0) >> 6);

                                        gOBID = gOyBID * 4 + gOxBID;
                                        gOPID = gOyPID * 16 + gOxPID;

                                        // With SID 3, BID is smaller (2x2 bits), so X and Y each
                                        // keep 12 bits.
                                        gOAbsX = ((lpData[4] & 0xf) << 8) + (lpData[5] & 0xff);
                                        gOAbsY = ((lpData[8] & 0x3f) << 6) + ((lpData[9] & 0xfc) >> 2);

                                        break;
                                }

                                // The fraction fields sit at the same bit positions as in the 6X
                                // layout. Y again gets only its top 2 bits until the pen-down
                                // packet adds the rest.
                                gOAbsfx = (lpData[6] & 0xfe) >> 1;
                                gOAbsfy = (lpData[9] & 0x3) << 5;

                                gOAbsXM = gOAbsX; // CPGetOfflineDataMMM
                                gOAbsYM = gOAbsY;
                            }
                            break;

                        case 0x2: ////up sigma 2byte    2byte = 9byte + 7byte

                            // Pen-down is the only 0xfe sub-type that sets bCorrect, so it is the
                            // only one that reaches the stroke handling below.
                            bCorrect = true; //if you have any bad read part
                            // Adds the 5 low bits to the 2 high bits the start packet put in bits
                            // 5-6, which gives the full 7-bit Y fraction. So a start packet must
                            // come just before this one.
                            gOAbsfy += (lpData[2] & 0xf8) >> 3;

                            // Angle is 9 bits (0..511) and force is 10 bits (0..1023).
                            angle = (ushort)(((lpData[2] & 0x7) << 6) + ((lpData[3] & 0xfc) >> 2));
                            force = (ushort)(((lpData[3] & 0x3) << 8) + (lpData[4] & 0xff));
                            // Sample counter wraps at 247; see the counter difference under "Pen
                            // Move".
                            count = lpData[5];

                            // Selects the Pen Down case below, which starts a new stroke and
                            // resets the first-dots buffer and the jump window.
                            PenStatus = "Pen Down";

                            //CPGetOfflineDataMM
                            gbOPenUpGot = false;
                            // Resets the pen-up guard so the first zero-force packet of this
                            // stroke counts as the up point.
                            gOPenUpPtNo = 0;

                            // Little-endian seconds.
                            timestamp = (long)lpData[6] + (long)((lpData[7]) << 8) + ((lpData[8]) << 16) + ((long)(lpData[9]) << 24);
                            time_from = Convert.ToDateTime("2010-1-1");
                            time_from = time_from.AddSeconds((double)timestamp);
                            // Stroke time is kept in milliseconds; each move packet adds its byte
                            // 1 as a millisecond step.
                            gOfflineTimeLong = timestamp * 1000;//2011.04.20 modify each offline page at offline datatime

                            break;
                    }
                    break;
                // Move and up packets. bCorrect starts true here, and each branch clears it when
                // it drops the packet.
                case 0xfc: //offline movedata :6byte + 4byte
                            bCorrect = true; //if you have any bad read part
                            // Byte 1 is the millisecond step since the previous packet, 0 to 255.
                            // It is added before any branch, so even dropped packets advance the
                            // stroke clock. Example: 1000000 plus a step of 8 gives 1000008.
                            gOfflineTimeLong += lpData[1] & 0xff;

                            if ((lpData[2] & 0xf0) == Constants.Flag6X)//ABS_XYF
                            {
                                // Example: with the sign bit set, the low 2 bits of byte 2 equal
                                // to 1 and byte 3 = 0x08 give (1<<6)+2 = 66, so gOAbsXM = gOAbsX +
                                // 66.
                                if ((lpData[2] & 0x4) == 0x4)
                                {
                                    // Bit 2 of byte 2 is the sign; the magnitude is 8 bits
                                    // (0..255) counted from the base position.
                                    gOAbsXM = gOAbsX + ((lpData[2] & 0x3) << 6) + ((lpData[3] & 0xfc) >> 2);
                                }
                                else if ((lpData[2] & 0x4) == 0x0)
                                {
                                    // With the sign bit clear, the same magnitude is subtracted,
                                    // so the current X can fall below the base and even below
                                    // zero.
                                    gOAbsXM = gOAbsX - (((lpData[2] & 0x3) << 6) + ((lpData[3] & 0xfc) >> 2));
                                }

                                // X fraction: 2 bits from byte 3 and 5 from byte 4, 0 to 127 in
                                // 1/128 units. It is sent as is and never carries into the whole
                                // part.
                                gOAbsfx = ((lpData[3] & 0x3) << 5) + ((lpData[4] & 0xf8) >> 3);

                                // Y uses the same sign-and-magnitude layout two bytes later, with
                                // bit 2 of byte 4 as the sign.
                                if ((lpData[4] & 0x4) == 0x4)
                                {
                                    gOAbsYM = gOAbsY + ((lpData[4] & 0x3) << 6) + ((lpData[5] & 0xfc) >> 2);
                                }
                                else if ((lpData[4] & 0x4) == 0x0)
                                {
                                    gOAbsYM = gOAbsY - (((lpData[4] & 0x3) << 6) + ((lpData[5] & 0xfc) >> 2));
                                }

                                gOAbsfy = ((lpData[5] & 0x3) << 5) + ((lpData[6] & 0xf8) >> 3);

                                // Angle and force use the same 9-bit and 10-bit layouts as the
                                // pen-down packet, moved to bytes 6 to 8.
                                angle = (ushort)(((lpData[6] & 0x7) << 6) + ((lpData[7] & 0xfc) >> 2));
                                force = (ushort)(((lpData[7] & 0x3) << 8) + (lpData[8] & 0xff));

                                count = lpData[9];

                                // Zero force means pen up. Only the first one per stroke is taken;
                                // later ones are dropped.
                                if (force == 0)
                                {
                                    // gbOPenUpGot was cleared at pen-down, so this branch takes
                                    // the stroke's first zero-force point.
                                    if (!gbOPenUpGot)
                                    {
                                        gbOPenUpGot = true;
                                        // Set to 3 so the 0x70 path treats the up point as already
                                        // counted.
                                        gOPenUpPtNo = 3;
                                    }
                                    else
                                    {
                                        bCorrect = false;  //if you have any bad read part
                                        // This break leaves the outer packet switch with bCorrect
                                        // false, so the repeated up is neither handled nor sent.
                                        break;
                                    }

                                    PenStatus = "Pen Up";
                                }
                                else
                                {
                                    // The gOPreC fields keep the last position that had force;
                                    // this method only writes them.
                                    gOPreCX = gOAbsXM;
                                    gOPreCY = gOAbsYM;
                                    gOPreCfx = gOAbsfx;
                                    gOPreCfy = gOAbsfy;

                                    PenStatus = "Pen Move";
                                }
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag7X)///ABS_1XYF: 
                            {
                                // This form carries no position, only angle, force and counter,
                                // and it is accepted only with zero force.
                                count = lpData[9];
                                // Counter, angle and force sit at the same offsets as in the 6X
                                // form.
                                angle = (ushort)(((lpData[6] & 0x7) << 6) + ((lpData[7] & 0xfc) >> 2));
                                force = (ushort)(((lpData[7] & 0x3) << 8) + (lpData[8] & 0xff));

                                if (force > 0)
                                {
                                    bCorrect = false;  //if you have any bad read part
                                    break;
                                }
                                else if (force == 0)
                                {
                                    PenStatus = "Pen Up 000";

                                    // Once an up has been taken, whether by a 6X or AX packet or
                                    // by the third 7X packet, any further 7X packets are dropped.
                                    if (!gbOPenUpGot)
                                    {
                                        // The first two such packets are dropped; the third
                                        // becomes the up point at the last position.
                                        if (gOPenUpPtNo < 2)
                                        {//2011.07.04  modify
                                            gOPenUpPtNo++;
                                            bCorrect = false;  //if you have any bad read part
                                        }
                                        else
                                        {
                                            // The up point reuses gOAbsXM and gOAbsYM as the last
                                            // move left them, since this form carries no position.
                                            gbOPenUpGot = true;
                                            PenStatus = "Pen Up";
                                            bCorrect = true;  //2011.12.01 modify  //2011.13.13 recover
                                        }
                                    }
                                    else
                                    {
                                        bCorrect = false;  //if you have any bad read part
                                    }
                                }
                                
                            }
                            else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                            {
                                // The AX move form decodes position exactly as the 6X form does;
                                // only the check for pen force after an up differs.
                                if ((lpData[2] & 0x4) == 0x4)
                                {
                                    gOAbsXM = gOAbsX + ((lpData[2] & 0x3) << 6) + ((lpData[3] & 0xfc) >> 2);
                                }
                                else if ((lpData[2] & 0x4) == 0x0)
                                {
                                    gOAbsXM = gOAbsX - (((lpData[2] & 0x3) << 6) + ((lpData[3] & 0xfc) >> 2));
                                }

                                gOAbsfx = ((lpData[3] & 0x3) << 5) + ((lpData[4] & 0xf8) >> 3);

                                if ((lpData[4] & 0x4) == 0x4)
                                {
                                    gOAbsYM = gOAbsY + ((lpData[4] & 0x3) << 6) + ((lpData[5] & 0xfc) >> 2);
                                }
                                else if ((lpData[4] & 0x4) == 0x0)
                                {
                                    gOAbsYM = gOAbsY - (((lpData[4] & 0x3) << 6) + ((lpData[5] & 0xfc) >> 2));
                                }

                                gOAbsfy = ((lpData[5] & 0x3) << 5) + ((lpData[6] & 0xf8) >> 3);

                                angle = (ushort)(((lpData[6] & 0x7) << 6) + ((lpData[7] & 0xfc) >> 2));
                                force = (ushort)(((lpData[7] & 0x3) << 8) + (lpData[8] & 0xff));

                                count = lpData[9];

                                // Force after an up with no pen-down between is reported and
                                // dropped, before any state changes.
                                if (gPreStatus == "Pen Up" && force > 0)
                                {
                                    // Reported through the test callback with the counter and page
                                    // id. gPreStatus is not changed here, so later force packets
                                    // of this form are rejected the same way until a pen-down or a
                                    // send block sets it again.
                                    cb.onReceiveDotTest("No Pen Down, Count=" + count.ToString() + ", p=" + gOPID.ToString());
                                    return;
                                }

                                if (force == 0)
                                {
                                    if (!gbOPenUpGot)
                                    {
                                        gbOPenUpGot = true;
                                        gOPenUpPtNo = 3;
                                    }
                                    else
                                    {
                                        bCorrect = false;  //if you have any bad read part
                                        break;
                                    }

                                    PenStatus = "Pen Up";
                                }
                                else
                                {
                                    gOPreCX = gOAbsXM;
                                    gOPreCY = gOAbsYM;
                                    gOPreCfx = gOAbsfx;
                                    gOPreCfy = gOAbsfy;

                                    PenStatus = "Pen Move";
                                }
                            }
                            else if ((lpData[2] & 0xf0) == Constants.FlagBX)
                            {
                                // BX carries counter, angle and force at the same offsets as 7X,
                                // but unlike 7X it takes the first zero-force packet at once.
                                count = lpData[9];
                                angle = (ushort)(((lpData[6] & 0x7) << 6) + ((lpData[7] & 0xfc) >> 2));
                                force = (ushort)(((lpData[7] & 0x3) << 8) + (lpData[8] & 0xff));

                                if (force > 0)
                                {
                                    bCorrect = false;  //if you have any bad read part
                                    break;
                                }
                                else if (force == 0)
                                {
                                    PenStatus = "Pen Up 000";

                                    if (!gbOPenUpGot)
                                    {
                                        gbOPenUpGot = true;
                                        gOPenUpPtNo = 3;

                                        // The up point is rebuilt from gox2 and goy2, the last
                                        // offline point, because this packet has no position.
                                        gbUpInvalid = true;

                                        PenStatus = "Pen Up";
                                        bCorrect = true;
                                        // gox2 and goy2 are floats set by the last Pen Down or Pen
                                        // Move handling, so they include any extrapolation or
                                        // rollback by the jump filter.
                                        gMUpX = gox2;
                                        gMUpY = goy2;

                                        int itemp;
                                        float ftemp;

                                        // Splits a float coordinate into whole part and 1/128
                                        // fraction via hundredths. Example: 12.5 gives 1250, whole
                                        // 12 and fraction 50*128/100 = 64. Negative values
                                        // truncate toward zero.
                                        ftemp = (float)(gMUpX * 100);
                                        itemp = (int)ftemp;
                                        gOAbsXM = (int)(itemp / 100);
                                        // itemp % 100 keeps the hundredths, and *128/100 rescales
                                        // them to 1/128 units.
                                        gOAbsfx = (int)(((float)(itemp % 100) * 128) / 100);

                                        ftemp = (float)(gMUpY * 100);
                                        itemp = (int)ftemp;
                                        gOAbsYM = (int)(itemp / 100);
                                        gOAbsfy = (int)(((float)(itemp % 100) * 128) / 100);
                                    }
                                    else
                                    {
                                        bCorrect = false;  //if you have any bad read part
                                    }
                                }
                            }

                    
                    break;
            }
            // Reached only for accepted packets. A start packet, a dropped repeated up or an
            // unknown first byte ends here without output.
            if (bCorrect)
            {
                // Each case updates the stroke and filter state and may return early, which skips
                // every send block after the switch.
                switch (PenStatus)
                {
                    case "Pen Down":

                        // gPtPos counts points since pen-down; positions 0..3 fill the first-dots
                        // buffer that gets checked before sending.
                        gPtPos = 0;
                        // Within this method, -1 is replaced by the down counter on the first
                        // move, before any difference is taken.
                        gMPrevCounter = -1;
                        gMCurCounter = count;
                        // gMCounter tracks the latest down or move counter; the pen-up branch
                        // measures its gap against it.
                        gMCounter = count;

                        // A new down while the last stroke got no up: the last record is resent
                        // with zero force (bytes 11 and 12) as a synthetic up, with its counter
                        // advanced and wrapped to 0 past 246.
                        if (gbDownGot && !gbUpGot) // miss Up point maybe, so send miss up point to front
                        {
                            // g_OCompressData is the shared output buffer and still holds the last
                            // record this method built, so only its force bytes and counter are
                            // changed.
                            g_OCompressData[11] = 0;
                            g_OCompressData[12] = 0;
                            // Example: a counter of 100 becomes 101, while 246 becomes 247, which
                            // is over 246 and wraps to 0.
                            g_OCompressData[0]++;
                            if (g_OCompressData[0] > 246)
                            {
                                g_OCompressData[0] = 0;
                            }
                            PenToApp_GetOfflineData_OID4(g_OCompressData);

                            // Logged after the synthetic up record has been sent.
                            cb.onReceiveDotTest("No Up Pt");
                        }

                        // The first-dots buffer restarts with the down point in slot 0. Check
                        // state 0 holds back every send until the buffer is complete.
                        gFirstOfflineDotsCnt = 0;
                        gFirstOfflineDotsCheckState = 0;
                        gbFirstOfflineDotsUp = false;
                        // Fly flags mark first dots that will not be sent; they are cleared for
                        // the new stroke.
                        for (int i = 0; i < 5; i++)
                        {
                            gbFirstOfflineDotsFly[i] = false;
                        }     

                        gFirstOfflineDots[0].count = count;
                        gFirstOfflineDots[0].x = gOAbsXM;//2011.02.32
                        gFirstOfflineDots[0].fx = gOAbsfx;
                        gFirstOfflineDots[0].y = gOAbsYM;// 2011.02.32
                        gFirstOfflineDots[0].fy = gOAbsfy;
                        gFirstOfflineDots[0].force = force;
                        gFirstOfflineDots[0].angle = angle;
                        gFirstOfflineDots[0].timeLong = gOfflineTimeLong;
                        // The count is now 1. Moves at positions 1 to 3 and an early up add to it.
                        gFirstOfflineDotsCnt++;

                        // gbDownGot set with gbUpGot false is the pair the next pen-down tests to
                        // detect a stroke that got no up.
                        gbDownGot = true;
                        gbUpGot = false;

                        // Positions as floats: whole part plus fraction/128. Example: 100 and 64
                        // gives 100.5.
                        gox2 = gOAbsXM + (gOAbsfx / 128f);
                        goy2 = gOAbsYM + (gOAbsfy / 128f);
                        // gox1 equals gox2 at the start, so the first move's step is measured from
                        // the down point.
                        gox1 = gox2;
                        goy1 = goy2;

                        // 2011.08.04 modify from CSCoding ProcessDot()
                        gOSPtCnt = 1;
                        // gOSPt keeps a sliding window of up to 4 recent points for the jump
                        // check.
                        gbPt3Remain = false;
                        // Slot 0 of the jump window is the down point.
                        gOSPtX[gOSPtCnt - 1] = gox2;
                        gOSPtY[gOSPtCnt - 1] = goy2;

                        // Clears any earlier Pen Up status, so the AX form accepts force again.
                        gPreStatus = "Pen Down";

                        break;
                    case "Pen Move":

                        // gPtPos 1, 2 and 3 are the first three moves; only position 3 and later
                        // enter the jump filter.
                        gPtPos++;

                        gMCounter = count;
                        gMPrevCounter = gMCurCounter;
                        gMCurCounter = count;

                        // gMCounterDiff is the number of counter ticks since the previous move and
                        // is used to scale step lengths per tick.
                        if (gMCurCounter > gMPrevCounter)
                        {
                            gMCounterDiff = gMCurCounter - gMPrevCounter;
                        }
                        else
                        {
                            // The counter wraps at 247, so the difference is taken modulo 247.
                            // Example: previous 245, current 2 gives 247+2-245 = 4. Equal counters
                            // give 247.
                            gMCounterDiff = 247 + gMCurCounter - gMPrevCounter;
                        }

                        // 2011.11.20 modify from CSCoding ProcessDot()
                        gox1 = gox2;
                        goy1 = goy2;

                        // gox2 and goy2 become the new point as floats, while gox1 and goy1 keep
                        // the previous one; the pen-up extrapolation reads both pairs.
                        gox2 = gOAbsXM + (gOAbsfx / 128f);
                        goy2 = gOAbsYM + (gOAbsfy / 128f);

                        // 2011.08.04 modify from CSCoding ProcessDot()
                        distance = Math.Sqrt(((gox2 - gox1) * (gox2 - gox1)) + ((goy2 - goy1) * (goy2 - goy1)));
                        // Keeps the later divisions finite when two points coincide.
                        if (distance == 0)
                        {
                            distance = 0.000001;
                        }

                        if (gbDebug == true)
                        {
                            cb.onReceiveDotTest("PtPos=" + gPtPos.ToString());
                        }

                        // Longer steps allow a wider turn before a point counts as deviating.
                        if (distance > 3.2)
                        {
                            // Example: a step of 4.0 picks 60, a step of 2.0 picks 45 and a step
                            // of 1.0 picks 30.
                            gThresholdAngle = 60;
                        }
                        else if (distance > 1.6)
                        {
                            gThresholdAngle = 45;
                        }
                        else
                        {
                            gThresholdAngle = 30;
                        }

                        // The new point joins the window at index gOSPtCnt-1; index 3 is the
                        // highest that the filter branches below read.
                        gOSPtCnt++;
                        gOSPtX[gOSPtCnt - 1] = gox2;
                        gOSPtY[gOSPtCnt - 1] = goy2;

                        // The first points after down are buffered; at 4 they are validated
                        // together and slot 3 is held back (fly) from the batch send.
                        if (gPtPos <= 3)
                        {
                            // Slots 1 to 3 take the first three moves at their decoded positions,
                            // before the filter changes anything.
                            gFirstOfflineDots[gPtPos].count = count;
                            gFirstOfflineDots[gPtPos].x = gOAbsXM;
                            gFirstOfflineDots[gPtPos].fx = gOAbsfx;
                            gFirstOfflineDots[gPtPos].y = gOAbsYM;
                            gFirstOfflineDots[gPtPos].fy = gOAbsfy;
                            gFirstOfflineDots[gPtPos].force = force;
                            gFirstOfflineDots[gPtPos].angle = angle;
                            gFirstOfflineDots[gPtPos].timeLong = gOfflineTimeLong;
                           
                            gFirstOfflineDotsCnt++;

                            // The fourth dot (down plus three moves) triggers the 4-point
                            // validation. Check state 1 lets the batch send below run for this
                            // packet.
                            if (gFirstOfflineDotsCnt == 4)
                            {
                                gbFirstOfflineDotsUp = false;
                                gFirstOfflineDotsCheckState = 1;
                                CheckFirstOfflinePtValidate_SplitData_4P();
                                // Slot 3 is this packet's own point, which the final send block
                                // emits as the current point, so the batch skips it.
                                gbFirstOfflineDotsFly[3] = true;
                            }
                        }

                        // Jump check on the 3-point window. dtimes is the ratio of the newest step
                        // (per counter tick) to the previous step; a large ratio with a turn marks
                        // a stray point.
                        if (gOSPtCnt > 2 && gPtPos >= 3)
                        {
                            // Three window points P0, P1 and P2: the newest step P1 to P2 is
                            // judged against the step P0 to P1.
                            if (gOSPtCnt == 3)
                            {
                                // gOAngleDiff[0] is the turn at P1 between the two step directions
                                // given by PointsAngle.
                                gOAngleDiff[0] = AngleDifferent(PointsAngle(gOSPtX[0], gOSPtY[0], gOSPtX[1], gOSPtY[1]), PointsAngle(gOSPtX[1], gOSPtY[1], gOSPtX[2], gOSPtY[2]));
                                distance = Math.Sqrt(((gOSPtX[1] - gOSPtX[0]) * (gOSPtX[1] - gOSPtX[0])) + ((gOSPtY[1] - gOSPtY[0]) * (gOSPtY[1] - gOSPtY[0])));
                                if (distance == 0)
                                {
                                    distance = 0.000001;
                                }

                                distance2 = Math.Sqrt(((gOSPtX[2] - gOSPtX[1]) * (gOSPtX[2] - gOSPtX[1])) + ((gOSPtY[2] - gOSPtY[1]) * (gOSPtY[2] - gOSPtY[1])));
                                // Normalised by the counter gap, so missed samples do not look
                                // like a jump.
                                distance2 /= gMCounterDiff;

                                if (distance2 == 0)
                                {
                                    distance2 = 0.000001;
                                }

                                // Example: a step P0 to P1 of 0.1 and a step P1 to P2 of 7 over
                                // one tick give dtimes 70. With a turn of 20 or more, the first
                                // test below drops P2.
                                dtimes = distance2 / distance;

                                if (gbDebug == true)
                                {
                                    cb.onReceiveDotTest("gThresholdAngle=" + gThresholdAngle.ToString());
                                    cb.onReceiveDotTest("dist1=" + distance.ToString());
                                    cb.onReceiveDotTest("dist2=" + distance2.ToString());
                                    cb.onReceiveDotTest("dtimes=" + dtimes.ToString());
                                    cb.onReceiveDotTest("gOAngleDiff[0]=" + gOAngleDiff[0].ToString());
                                    cb.onReceiveDotTest("gMCounter=" + gMCounter.ToString());
                                    cb.onReceiveDotTest("CounterDiff=" + gMCounterDiff.ToString());
                                }

                                // 2011.08.08 modify
                                if ((dtimes > 60 && distance > 0.000001 && gOAngleDiff[0] >= 20) || dtimes > 2000000 && distance >= 0.000001)
                                {
                                    // Drops P2: gox1 and gox2 roll back to the last two points,
                                    // and the window shifts so the next point is measured from P2.
                                    // The return sends nothing.
                                    gox1 = gOSPtX[0];
                                    goy1 = gOSPtY[0];

                                    gox2 = gOSPtX[1];
                                    goy2 = gOSPtY[1];

                                    gOSPtX[0] = gOSPtX[1];
                                    gOSPtY[0] = gOSPtY[1];
                                    gOSPtX[1] = gOSPtX[2];
                                    gOSPtY[1] = gOSPtY[2];

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 60 ->11111");
                                    }
                                    // A count of 2 means the next move lands at index 2.
                                    gOSPtCnt = 2;
                                    // Returning here also skips the first-dots batch send. If this
                                    // was position 3, the batch waits in state 1 for the next
                                    // packet that gets past the switch.
                                    return;
                                }

                                // A near reversal (a turn of 150 or more) with a moderately longer
                                // step is dropped the same way.
                                if ((dtimes > 15 && distance > 0.1 && gOAngleDiff[0] >= 150) || (dtimes > 30 && distance > 0.05 && gOAngleDiff[0] >= 150))
                                {
                                    gox1 = gOSPtX[0];
                                    goy1 = gOSPtY[0];

                                    gox2 = gOSPtX[1];
                                    goy2 = gOSPtY[1];

                                    gOSPtX[0] = gOSPtX[1];
                                    gOSPtY[0] = gOSPtY[1];
                                    gOSPtX[1] = gOSPtX[2];
                                    gOSPtY[1] = gOSPtY[2];

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 15, Angle > 150->11111");
                                    }

                                    gOSPtCnt = 2;
                                    return;
                                }

                                // A step 20 or 40 times longer than the previous one is dropped
                                // whatever the turn.
                                if ((dtimes > 20 && distance > 0.1) || (dtimes > 40 && distance > 0.05))
                                {
                                    gox1 = gOSPtX[0];
                                    goy1 = gOSPtY[0];

                                    gox2 = gOSPtX[1];
                                    goy2 = gOSPtY[1];

                                    gOSPtX[0] = gOSPtX[1];
                                    gOSPtY[0] = gOSPtY[1];
                                    gOSPtX[1] = gOSPtX[2];
                                    gOSPtY[1] = gOSPtY[2];

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 20, dist1 > 0.1->11111");
                                    }

                                    gOSPtCnt = 2;
                                    return;
                                }

                                // 2011.08.08 modify 
                                if (gOAngleDiff[0] < gThresholdAngle)
                                {
                                    // Small turn: short step or small ratio means consecutive;
                                    // otherwise points were lost and the window is refilled by
                                    // straight-line extrapolation (2*P1-P0).
                                    if (dtimes < gThresholdTimes || distance2 < gThresholdDist)
                                    {// lost points
                                        // Example: P0 (10,10) and P1 (11,10) give a new P1 of
                                        // (12,10). The real P2 is discarded and not sent.
                                        if (dtimes > gThresholdTimes * 2 && distance > 0.1)
                                        {
                                            gOSPtCnt = 2;
                                            // Extrapolated point: continues the P0->P1 step once
                                            // more.
                                            gOSPtX[2] = (2 * gOSPtX[1]) - gOSPtX[0];
                                            gOSPtY[2] = (2 * gOSPtY[1]) - gOSPtY[0];
                                            gOSPtX[0] = gOSPtX[1];
                                            gOSPtY[0] = gOSPtY[1];
                                            gOSPtX[1] = gOSPtX[2];
                                            gOSPtY[1] = gOSPtY[2];

                                            // gox2 follows the extrapolated point, so a later
                                            // pen-up extrapolates from it.
                                            gox2 = gOSPtX[1];
                                            goy2 = gOSPtY[1];

                                            if (gbDebug == true)
                                            {
                                                cb.onReceiveDotTest("0");
                                            }

                                            return;
                                        }

                                        // A ratio above gThresholdTimes that the test above did
                                        // not catch holds the point as pt3 instead of sending it.
                                        // gOSPtCnt stays 3, so the next move goes to the
                                        // four-point branch.
                                        if (dtimes > gThresholdTimes)
                                        {
                                            // Holds this point as pt3; it is sent later only if
                                            // gbPt3Remain gets set.
                                            gPt3Counter = count;
                                            gPt3X = gOAbsXM;
                                            gPt3fx = gOAbsfx;
                                            gPt3Y = gOAbsYM;
                                            gPt3fy = gOAbsfy;
                                            gPt3Force = force;
                                            gPt3Angle = angle;
                                            gPt3TimeLong = gOfflineTimeLong;

                                            if (gbDebug == true)
                                            {
                                                cb.onReceiveDotTest("31");
                                            }

                                            return;
                                        }

                                        // A consecutive point: the window slides by one, and the
                                        // break below lets the final block send the point.
                                        gOSPtX[0] = gOSPtX[1];
                                        gOSPtY[0] = gOSPtY[1];
                                        gOSPtX[1] = gOSPtX[2];
                                        gOSPtY[1] = gOSPtY[2];
                                        gOSPtCnt = 2;

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("1");
                                        }
                                    }
                                    else
                                    {
                                        // abnormal (between gThresholdTimes,gThresholdDist) -> normal
                                        // lost points

                                        gOSPtCnt = 2;

                                        // Same straight-line extrapolation as above; the real
                                        // point is not sent.
                                        gOSPtX[2] = (2 * gOSPtX[1]) - gOSPtX[0];
                                        gOSPtY[2] = (2 * gOSPtY[1]) - gOSPtY[0];
                                        gOSPtX[0] = gOSPtX[1];
                                        gOSPtY[0] = gOSPtY[1];
                                        gOSPtX[1] = gOSPtX[2];
                                        gOSPtY[1] = gOSPtY[2];

                                        gox2 = gOSPtX[1];
                                        goy2 = gOSPtY[1];

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("2");
                                        }

                                        return;
                                    }
                                    // Reached only when the branch above slid the window; leaves
                                    // the switch so the point is emitted.
                                    break;
                                }

                                // 2011.08.08 modify
                                dtimes *= (double)gMCounterDiff;

                                // Multiplying by the counter gap turns dtimes back into the plain
                                // ratio of the two steps. With a turn of at least gThresholdAngle,
                                // a short step or small ratio holds the point as pt3.
                                if (dtimes < gThresholdTimes || distance2 < gThresholdDist)
                                {
                                    // Captures the full record of the point, so it can be sent
                                    // later with its own counter and time.
                                    gPt3Counter = count;
                                    gPt3X = gOAbsXM;
                                    gPt3fx = gOAbsfx;
                                    gPt3Y = gOAbsYM;
                                    gPt3fy = gOAbsfy;
                                    gPt3Force = force;
                                    gPt3Angle = angle;
                                    gPt3TimeLong = gOfflineTimeLong;

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("3");
                                    }

                                    return;
                                }
                                else
                                {
                                    // 類似上面2個Case要compress 成
                                    gOSPtCnt = 2;

                                    // Otherwise P2 is replaced by the straight-line extension of
                                    // P0 to P1 and is left out of the output.
                                    gOSPtX[2] = (2 * gOSPtX[1]) - gOSPtX[0];
                                    gOSPtY[2] = (2 * gOSPtY[1]) - gOSPtY[0];
                                    gOSPtX[0] = gOSPtX[1];
                                    gOSPtY[0] = gOSPtY[1];
                                    gOSPtX[1] = gOSPtX[2];
                                    gOSPtY[1] = gOSPtY[2];

                                    gox2 = gOSPtX[1];
                                    goy2 = gOSPtY[1];

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("4");
                                    }

                                    return;
                                }
                            }
                            else if (gOSPtCnt == 4)
                            {
                                // A fourth point arrived while pt3 was pending; the turn at point
                                // 2 decides whether pt3 is kept.
                                gOAngleDiff[1] = AngleDifferent(PointsAngle(gOSPtX[1], gOSPtY[1], gOSPtX[2], gOSPtY[2]), PointsAngle(gOSPtX[2], gOSPtY[2], gOSPtX[3], gOSPtY[3]));

                                // Here P1 to P2 is the step into the held pt3, and P2 to P3 the
                                // step out of it to the newest point.
                                distance = Math.Sqrt(((gOSPtX[2] - gOSPtX[1]) * (gOSPtX[2] - gOSPtX[1])) + ((gOSPtY[2] - gOSPtY[1]) * (gOSPtY[2] - gOSPtY[1])));
                                if (distance == 0)
                                {
                                    distance = 0.000001;
                                }

                                distance2 = Math.Sqrt(((gOSPtX[3] - gOSPtX[2]) * (gOSPtX[3] - gOSPtX[2])) + ((gOSPtY[3] - gOSPtY[2]) * (gOSPtY[3] - gOSPtY[2])));
                                distance2 /= gMCounterDiff;

                                if (distance2 == 0)
                                {
                                    distance2 = 0.000001;
                                }

                                dtimes = distance2 / distance;

                                if (gbDebug == true)
                                {
                                    cb.onReceiveDotTest("dist1*=" + distance.ToString());
                                    cb.onReceiveDotTest("dist2*=" + distance2.ToString());
                                    cb.onReceiveDotTest("dtimes*=" + dtimes.ToString());
                                    cb.onReceiveDotTest("gOAngleDiff[1]=" + gOAngleDiff[1].ToString());
                                    cb.onReceiveDotTest("gMCounter=" + gMCounter.ToString());
                                    cb.onReceiveDotTest("CounterDiff=" + gMCounterDiff.ToString());
                                }

                                // 2011.08.08 modify
                                if ((dtimes > 60 && distance > 0.000001 && gOAngleDiff[1] >= 20) || (dtimes > 2000000 && distance >= 0.000001) || (dtimes > 12 && distance >= 0.1 && gOAngleDiff[1] >= 60))
                                {// notice front for wait point3 or long flying
                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 60 ->2222");
                                    }

                                    // Keeping the count at 3 leaves pt3 pending; the newest point
                                    // is not sent and is overwritten at index 3 by the next move.
                                    // gLongFlyState 1 is read at pen-up.
                                    gOSPtCnt = 3;
                                    gLongFlyState = 1;
                                    return;
                                }
                                else
                                {
                                    gLongFlyState = 0;
                                }

                                if ((dtimes > 15 && distance > 0.1 && gOAngleDiff[1] >= 150) || (dtimes > 30 && distance > 0.05 && gOAngleDiff[1] >= 150))
                                {
                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 15, Angle > 150->2222");
                                    }

                                    gOSPtCnt = 3;
                                    return;
                                }

                                if ((dtimes > 20 && distance > 0.1) || (dtimes > 40 && distance > 0.05))
                                {
                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("dtimes > 20, dist1 > 0.1->22222");
                                    }

                                    gOSPtCnt = 3;
                                    return;
                                }

                                // 2011.08.08 modify
                                if (gOAngleDiff[1] >= gThresholdAngle)
                                {

                                    // As in the three-point branch, this turns the ratio back into
                                    // the plain step ratio before the threshold tests.
                                    dtimes *= (double)gMCounterDiff;

                                    if (dtimes < gThresholdTimes || distance2 < gThresholdDist)
                                    {
                                        if (dtimes > gThresholdTimes * 2 && distance > 0.1)
                                        {// lost point2
                                            // Lost point 2: pt3 stays pending with the count at 3,
                                            // and the newest point is not sent.
                                            gOSPtCnt = 3;

                                            if (gbDebug == true)
                                            {
                                                cb.onReceiveDotTest("50");
                                            }

                                            return;
                                        }

                                        // A sharp turn at pt3 with a normal step: pt3 is
                                        // discarded, P0 becomes the extension of P0 to P1, and P1
                                        // becomes the newest point, which the final block sends.
                                        gbPt3Remain = false;
                                        gOSPtX[2] = (2 * gOSPtX[1]) - gOSPtX[0];
                                        gOSPtY[2] = (2 * gOSPtY[1]) - gOSPtY[0];
                                        gOSPtX[0] = gOSPtX[2];
                                        gOSPtY[0] = gOSPtY[2];
                                        gOSPtX[1] = gOSPtX[3];
                                        gOSPtY[1] = gOSPtY[3];

                                        gOSPtCnt = 2;

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("5");
                                        }
                                    }
                                    else
                                    {
                                        // Neither condition holds: pt3 stays pending and the
                                        // newest point waits too.
                                        gOSPtCnt = 3;

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("6");
                                        }

                                        return;
                                    }
                                }
                                else
                                {
                                    if (dtimes < gThresholdTimes  || distance2 < gThresholdDist)
                                    {
                                        gOSPtX[0] = gOSPtX[2];
                                        gOSPtY[0] = gOSPtY[2];
                                        gOSPtX[1] = gOSPtX[3];
                                        gOSPtY[1] = gOSPtY[3];
                                        // Pt3 lies on the line, so it is sent ahead of the current
                                        // point in the block below.
                                        gbPt3Remain = true;
                                        gOSPtCnt = 2;

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("7");
                                        }
                                    }
                                    else
                                    {
                                        // A large straight step keeps both points pending; the
                                        // next move overwrites index 3.
                                        gOSPtCnt = 3;

                                        if (gbDebug == true)
                                        {
                                            cb.onReceiveDotTest("8");
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                        // Moves that get through the filter leave the switch here and are sent by
                        // the blocks below.
                        break;
                    case "Pen Up":

                        // The up point takes the next position. Positions 1 to 3 go into the
                        // first-dots buffer; later ones go through the up-point correction.
                        gPtPos++;

                        // An up at position 1 means a one-point stroke; slots 2 and 3 are never
                        // filled and are flagged not to send.
                        if (gPtPos == 1)
                        {
                            gbUpGot = true;

                            gFirstOfflineDotsCheckState = 1;
                            // The count is still 1, so the batch loop sends only the down point,
                            // and the up point itself goes out from the final block.
                            gbFirstOfflineDotsFly[2] = true;
                            gbFirstOfflineDotsFly[3] = true;
                        }
                        else if (gPtPos <= 3)
                        {
                            // An up at position 2 or 3 fills its slot, so the validators see the
                            // whole short stroke.
                            gbUpGot = true;

                            gFirstOfflineDots[gPtPos].count = count;
                            gFirstOfflineDots[gPtPos].x = gOAbsXM;
                            gFirstOfflineDots[gPtPos].fx = gOAbsfx;
                            gFirstOfflineDots[gPtPos].y = gOAbsYM;
                            gFirstOfflineDots[gPtPos].fy = gOAbsfy;
                            gFirstOfflineDots[gPtPos].force = force;
                            gFirstOfflineDots[gPtPos].angle = angle;
                            gFirstOfflineDots[gPtPos].timeLong = gOfflineTimeLong;

                            gFirstOfflineDotsCheckState = 1;
                            gbFirstOfflineDotsUp = true;
                            gFirstOfflineDotsCnt++;

                            // Three dots (down, move, up) or four use different validation
                            // routines.
                            if (gFirstOfflineDotsCnt == 3)
                            {
                                // Example: down, one move and up give a count of 3 here; down, two
                                // moves and up give 4.
                                CheckFirstOfflinePtValidate_SplitData();
                            }
                            else if (gFirstOfflineDotsCnt == 4)
                            {
                                CheckFirstOfflinePtValidate_SplitData_4P();
                            }

                            // The up slot is flagged so the batch skips it; the final block sends
                            // the up point as the current point.
                            gbFirstOfflineDotsFly[gPtPos] = true;

                            if (gbDebug1 == true)
                            {
                                cb.onReceiveDotTest("UP FirstOfflineDotsCnt=" + gFirstOfflineDotsCnt.ToString());
                            }
                        }
                        else
                        {
                            gbUpGot = true;

                            // gUCounter is compared with gMCounter, the last move's counter, to
                            // get m_diff below.
                            gUCounter = count;
                            // gox3 and goy3 hold the raw up position, while gox1 and gox2 hold the
                            // last two points the filter accepted.
                            gox3 = gOAbsXM + (gOAbsfx / 128f);
                            goy3 = gOAbsYM + (gOAbsfy / 128f);

                            // 2011.08.04 modify
                            if (gOSPtCnt == 3)
                            {
                                // A pending pt3 meets the up point, which fills the fourth window
                                // slot.
                                gOSPtX[3] = gox3;
                                gOSPtY[3] = goy3;

                                // A pending pt3 is judged against the up point; a sharp turn
                                // discards it.
                                gOAngleDiff[1] = AngleDifferent(PointsAngle(gOSPtX[1], gOSPtY[1], gOSPtX[2], gOSPtY[2]), PointsAngle(gOSPtX[2], gOSPtY[2], gOSPtX[3], gOSPtY[3]));

                                if (gOAngleDiff[1] >= gThresholdAngle)
                                {
                                    // pt3 is dropped: the reference points roll back to P0 and P1,
                                    // and the up becomes the next window point.
                                    gox1 = gOSPtX[0];
                                    goy1 = gOSPtY[0];
                                    gox2 = gOSPtX[1];
                                    goy2 = gOSPtY[1];
                                    gbPt3Remain = false;
                                    gOSPtX[0] = gOSPtX[1];
                                    gOSPtY[0] = gOSPtY[1];
                                    gOSPtX[1] = gOSPtX[3];
                                    gOSPtY[1] = gOSPtY[3];

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("=>PT3 NOT Remain Angle2=" + gOAngleDiff[1].ToString());
                                    }
                                }
                                else
                                {
                                    // pt3 is kept and is sent ahead of the up point.
                                    gOSPtX[0] = gOSPtX[2];
                                    gOSPtY[0] = gOSPtY[2];

                                    gOSPtX[1] = gOSPtX[3];
                                    gOSPtY[1] = gOSPtY[3];
                                    gbPt3Remain = true;

                                    if (gbDebug == true)
                                    {
                                        cb.onReceiveDotTest("=>PT3 Remain Angle2="+gOAngleDiff[1].ToString());
                                    }
                                }
                            }

                            // Only logs and clears gLongFlyState; the correction below runs either
                            // way.
                            if ((gOSPtCnt == 3 && !gbPt3Remain) || gLongFlyState == 1)
                            {
                                gLongFlyState = 0;

                                if (gbDebug == true)
                                {
                                    cb.onReceiveDotTest("gOSPtCnt***=" + gOSPtCnt.ToString());
                                    cb.onReceiveDotTest("gox1***=" + gox1.ToString());
                                    cb.onReceiveDotTest("goy1***=" + goy1.ToString());
                                    cb.onReceiveDotTest("gox2***=" + gox2.ToString());
                                    cb.onReceiveDotTest("goy2***=" + goy2.ToString());
                                    cb.onReceiveDotTest("gox3***=" + gox3.ToString());
                                    cb.onReceiveDotTest("goy3***=" + goy3.ToString());
                                }
                            }
                            
                            // xycode is the angle between the last step gox1 to gox2 and the line
                            // from gox1 to the up point, so a small value means the up point lies
                            // ahead along the stroke.
                            xycode = AngleDifferent(PointsAngle(gox1, goy1, gox2, goy2), PointsAngle(gox1, goy1, gox3, goy3));

                            distance = Math.Sqrt(((gox2 - gox1) * (gox2 - gox1)) + ((goy2 - goy1) * (goy2 - goy1)));
                            if (distance == 0)
                            {
                                distance = 0.000001;
                            }

                            distance2 = Math.Sqrt(((gox3 - gox2) * (gox3 - gox2)) + ((goy3 - goy2) * (goy3 - goy2)));
                            if (distance2 == 0)
                            {
                                distance2 = 0.000001;
                            }

                            // This raw ratio is only logged; it is replaced below by the ratio per
                            // counter tick.
                            dtimes = distance2 / distance;

                            if (gbDebug == true)
                            {
                                cb.onReceiveDotTest("dist1***=" + distance.ToString());
                                cb.onReceiveDotTest("dist2***=" + distance2.ToString());
                                cb.onReceiveDotTest("dtimes***=" + dtimes.ToString());
                            }

                            // Same modulo-247 counter gap as for moves, here between the up and
                            // the last move.
                            if (gUCounter > gMCounter)
                                m_diff = gUCounter - gMCounter;
                            else
                                m_diff = 247 + gUCounter - gMCounter;

                            // Step per counter tick over the previous step, used to spot a
                            // far-flung up point.
                            dtimes = distance2 / m_diff / distance;

                            // Example: a last step of 0.2 and an up step of 6 over m_diff 1 give
                            // dtimes 30, which with xycode under 30 marks the up point as flung
                            // ahead. With gox1 10, gox2 11 and m_diff 2, the new X is 3*11 - 2*10
                            // = 13.
                            if ((dtimes > 15 && xycode < 30 && distance > 0.1) || (dtimes > 6 && xycode < 30 && distance2 > 3))
                            {
                                // A stray up point is replaced by extrapolating the last step
                                // m_diff+1 times from gox1.
                                gMUpX = ((m_diff + 1) * gox2) - (m_diff * gox1);
                                gMUpY = ((m_diff + 1) * goy2) - (m_diff * goy1);

                                int itemp;
                                float ftemp;

                                // Example: gMUpX 13.0 gives 1300 hundredths, whole part 13 and
                                // fraction 0.
                                ftemp = (float)(gMUpX * 100);
                                itemp = (int)ftemp;
                                gOAbsXM = (int)(itemp / 100);
                                gOAbsfx = (int)(((float)(itemp % 100) * 128) / 100);

                                ftemp = (float)(gMUpY * 100);
                                itemp = (int)ftemp;
                                gOAbsYM = (int)(itemp / 100);
                                gOAbsfy = (int)(((float)(itemp % 100) * 128) / 100);

                                if (gbDebug == true)
                                {
                                    cb.onReceiveDotTest("111");
                                }
                            }

                            // A sharp turn right after the last move puts the up point on the last
                            // move position. This runs after the block above, so it wins when both
                            // match.
                            if (xycode >= gThresholdUpAngle && m_diff == 1)
                            {

                                // Applies only when m_diff is 1, an up directly after the last
                                // move.
                                gMUpX = gox2;
                                gMUpY = goy2;

                                int itemp;
                                float ftemp;

                                ftemp = (float)(gMUpX * 100);
                                itemp = (int)ftemp;
                                gOAbsXM = (int)(itemp / 100);
                                gOAbsfx = (int)(((float)(itemp % 100) * 128) / 100);

                                ftemp = (float)(gMUpY * 100);
                                itemp = (int)ftemp;
                                gOAbsYM = (int)(itemp / 100);
                                gOAbsfy = (int)(((float)(itemp % 100) * 128) / 100);

                                if (gbDebug == true)
                                {
                                    cb.onReceiveDotTest("222");
                                }
                            }
                        }
                        break;
                }

                // State 0: first dots are still being collected, so nothing is sent yet.
                if (gFirstOfflineDotsCheckState == 0)
                {
                    // Returns with the stroke's dots still buffered; a later packet that gets this
                    // far decides again.
                    return;
                }

                // State 1 is set once the first dots are complete, either by the fourth dot or by
                // an early up. The loop runs once, then moves to state 2.
                if (gFirstOfflineDotsCheckState == 1)
                {
                    // Sends each buffered first dot not flagged fly, once; state 2 stops a resend
                    // later in the stroke.
                    for (int i = 0; i < gFirstOfflineDotsCnt; i++)
                    {
                        if (gbFirstOfflineDotsFly[i] == false)
                        {
                            // Time split into whole seconds (bytes 13-16, little-endian) and
                            // milliseconds (bytes 17-18).
                            UInt16 msecs = (UInt16)(gFirstOfflineDots[i].timeLong % 1000);
                            long msecs1 = gFirstOfflineDots[i].timeLong / 1000;
                            // Section and book ids packed into 16 bits as SID*1024+BID, sent high
                            // byte in 1 and low byte in 3.
                            int sectionNoteCode = (gOSID * 1024) + gOBID;

                            // Byte 0 is the buffered dot's own counter, not the current packet's.
                            g_OCompressData[0] = (byte)gFirstOfflineDots[i].count;
                            // Example: SID 2 and BID 1023 give 3071, so byte 1 is 11 and byte 3 is
                            // 255.
                            g_OCompressData[1] = (byte)(sectionNoteCode / 256);
                            // Page-level ids come from the latest start packet and are not stored
                            // per dot.
                            g_OCompressData[2] = (byte)gOOID;
                            g_OCompressData[3] = (byte)(sectionNoteCode % 256);
                            g_OCompressData[4] = (byte)gOPID;
                            // Little-endian low and high bytes; fractions take one byte each.
                            g_OCompressData[5] = (byte)(gFirstOfflineDots[i].x % 256);
                            g_OCompressData[6] = (byte)(gFirstOfflineDots[i].x / 256);
                            g_OCompressData[7] = (byte)gFirstOfflineDots[i].fx;
                            g_OCompressData[8] = (byte)(gFirstOfflineDots[i].y % 256);
                            g_OCompressData[9] = (byte)(gFirstOfflineDots[i].y / 256);
                            g_OCompressData[10] = (byte)gFirstOfflineDots[i].fy;
                            g_OCompressData[11] = (byte)(gFirstOfflineDots[i].force % 256);
                            g_OCompressData[12] = (byte)(gFirstOfflineDots[i].force / 256);
                            // Example: timeLong 1234567 gives milliseconds 567 and seconds 1234,
                            // so bytes 13 to 16 are 210, 4, 0, 0 and bytes 17 and 18 are 55, 2.
                            g_OCompressData[13] = (byte)(msecs1 % 256);
                            msecs1 /= 256;
                            g_OCompressData[14] = (byte)(msecs1 % 256);
                            msecs1 /= 256;
                            g_OCompressData[15] = (byte)(msecs1 % 256);
                            g_OCompressData[16] = (byte)(msecs1 / 256);
                            g_OCompressData[17] = (byte)(msecs % 256);
                            g_OCompressData[18] = (byte)(msecs / 256);
                            g_OCompressData[19] = (byte)(gFirstOfflineDots[i].angle % 256);
                            g_OCompressData[20] = (byte)(gFirstOfflineDots[i].angle / 256);

                            // Records the status of the packet that triggered the batch, not of
                            // the buffered dot.
                            gPreStatus = PenStatus;
                            // Every record is built in the same g_OCompressData buffer, which the
                            // next send in this method overwrites.
                            PenToApp_GetOfflineData_OID4(g_OCompressData);
                        }
                    }

                    // State 2 lets the stroke's later packets skip straight to the pt3 and
                    // current-point sends.
                    gFirstOfflineDotsCheckState = 2;
                }

                // Pt3 goes out as a move before the current point so the order stays by time.
                if (gbPt3Remain == true)
                {
                    UInt16 msecs = (UInt16)(gPt3TimeLong % 1000);
                    long msecs1 = gPt3TimeLong / 1000;
                    int sectionNoteCode = (gOSID * 1024) + gOBID;

                    // pt3 keeps the counter, position, force, angle and time it had when it was
                    // held back.
                    g_OCompressData[0] = gPt3Counter;
                    g_OCompressData[1] = (byte)(sectionNoteCode / 256);
                    g_OCompressData[2] = (byte)gOOID;
                    g_OCompressData[3] = (byte)(sectionNoteCode % 256);
                    g_OCompressData[4] = (byte)gOPID;
                    g_OCompressData[5] = (byte)(gPt3X % 256);
                    g_OCompressData[6] = (byte)(gPt3X / 256);
                    g_OCompressData[7] = (byte)gPt3fx;
                    g_OCompressData[8] = (byte)(gPt3Y % 256);
                    g_OCompressData[9] = (byte)(gPt3Y / 256);
                    g_OCompressData[10] = (byte)gPt3fy;
                    g_OCompressData[11] = (byte)(gPt3Force % 256);
                    g_OCompressData[12] = (byte)(gPt3Force / 256);
                    g_OCompressData[13] = (byte)(msecs1 % 256);
                    msecs1 /= 256;
                    g_OCompressData[14] = (byte)(msecs1 % 256);
                    msecs1 /= 256;
                    g_OCompressData[15] = (byte)(msecs1 % 256);
                    g_OCompressData[16] = (byte)(msecs1 / 256);
                    g_OCompressData[17] = (byte)(msecs % 256);
                    g_OCompressData[18] = (byte)(msecs / 256);
                    g_OCompressData[19] = (byte)(gPt3Angle % 256);
                    g_OCompressData[20] = (byte)(gPt3Angle / 256);

                    // Sets gPreStatus to Pen Move even when the current packet is an up.
                    gPreStatus = "Pen Move";

                    PenToApp_GetOfflineData_OID4(g_OCompressData);

                    // Cleared so that pt3 is sent only once.
                    gbPt3Remain = false;
                }

                {
                    // Current point record, sent after the buffered dots and the held point.
                    UInt16 msecs = (UInt16)(gOfflineTimeLong % 1000);
                    long msecs1 = gOfflineTimeLong / 1000;
                    int sectionNoteCode = (gOSID * 1024) + gOBID;

                    // Uses gOAbsXM and gOAbsfx, which the up-point correction may have replaced,
                    // together with this packet's force and angle.
                    g_OCompressData[0] = count;
                    g_OCompressData[1] = (byte)(sectionNoteCode / 256);
                    g_OCompressData[2] = (byte)gOOID;
                    g_OCompressData[3] = (byte)(sectionNoteCode % 256);
                    g_OCompressData[4] = (byte)gOPID;
                    g_OCompressData[5] = (byte)(gOAbsXM % 256);
                    g_OCompressData[6] = (byte)(gOAbsXM / 256);
                    g_OCompressData[7] = (byte)gOAbsfx;
                    g_OCompressData[8] = (byte)(gOAbsYM % 256);
                    g_OCompressData[9] = (byte)(gOAbsYM / 256);
                    g_OCompressData[10] = (byte)gOAbsfy;
                    // For an up point, force is 0 here, so the app receives a zero-force record.
                    g_OCompressData[11] = (byte)(force % 256);
                    g_OCompressData[12] = (byte)(force / 256);
                    g_OCompressData[13] = (byte)(msecs1 % 256);
                    msecs1 /= 256;
                    g_OCompressData[14] = (byte)(msecs1 % 256);
                    msecs1 /= 256;
                    g_OCompressData[15] = (byte)(msecs1 % 256);
                    g_OCompressData[16] = (byte)(msecs1 / 256);
                    g_OCompressData[17] = (byte)(msecs % 256);
                    g_OCompressData[18] = (byte)(msecs / 256);
                    g_OCompressData[19] = (byte)(angle % 256);
                    g_OCompressData[20] = (byte)(angle / 256);

                    // Pen-down never reaches this send because it resets the check state to 0; its
                    // point leaves through the batch loop.
                    PenToApp_GetOfflineData_OID4(g_OCompressData);
                }
            }
        }
      
    }
}
