/*
 * Turns one raw pen packet, read up to byte index 9, into decoder state held in fields and, when a
 * dot is ready, packs it into indexes 0 to 20 of g_CompressData and passes that to
 * PenToApp_GetStrokeData_OID4. A first byte of 254 with second byte 1 sets the absolute start
 * position, and for the FlagAX layout also the sheet, book, page and object ids; 254 with second
 * byte 2 is the pen-down header that completes the fraction and stamps the time. A first byte of
 * 252 carries a time delta plus signed offsets from that start, or a position-less pressure
 * report. The fields (gAbsX/gAbsY, gTimeLong, gbPenUpGot, gPenUpPtNo, gPreStatus, the gx/gy
 * points) persist between calls, so packets must be fed in stream order.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        private void SplitData_old_20180614(byte[] lpData)
        {

            // Decides whether a record is built at the end; a branch that leaves it false makes
            // the call emit nothing.
            bool lbBuild = false;
            ushort li_Flag = 0;
            ushort li_Pressure = 0;
            byte li_PageNumber = 0;



            double ld_ratio;
            double ld_dis1, ld_dis2;
            String ls_message = "";


            DateTime time_now;
            DateTime time_org;

            int li_milliseconds;
            long tempLong;
            int li_SB;



            // The first byte selects the packet kind; any value other than 254 or 252 leaves
            // lbBuild false, so the packet is ignored.
            int li_LType = 0xff & lpData[0];
            switch (li_LType)
            {
                case 254:

                    int li_HType = 0xff & lpData[1];
                    switch (li_HType)
                    {
                        case 1: // starting point;

                            // Start packets never emit a record: the Flag6X and FlagAX branches
                            // reset lbBuild, and the other layouts leave ls_message empty, which
                            // reaches the default case of the build switch.
                            lbBuild = true;

                            if ((lpData[2] & 0xf0) == Constants.Flag6X)//type3
                            {
                                // X is 14 bits, the low 6 bits of byte 4 above byte 5, e.g. byte4
                                // 0x01 and byte5 0x02 give 258; Y takes byte 8 above the top 6
                                // bits of byte 9. gAbsfy gets only the top 2 of its 7 bits here,
                                // and the header packet adds the rest.
                                gAbsX = ((lpData[4] & 0x3f) << 8) + (lpData[5] & 0xff);
                                gAbsfx = (lpData[6] & 0xfe) >> 1;
                                gAbsY = ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);
                                gAbsfy = (lpData[9] & 3) << 5;

                                // The working position starts at the base, so the pen-down dot
                                // sits exactly on the start coordinate.
                                gAbsXM = gAbsX;
                                gAbsYM = gAbsY;
                                lbBuild = false;
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag4X)//type1
                            {
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag8X)//type2
                            {
                            }
                            else if ((lpData[2] & 0xf0) == Constants.FlagAX)//type4
                            {
                                // These wide combined values are stored but not read again by this
                                // method.
                                gAbsXT = ((lpData[3] & 0x7f) << 16) + ((lpData[4] & 0xff) << 8) + (lpData[5] & 0xff);
                                gAbsYT = ((lpData[6] & 0x01) << 22) + ((lpData[7] & 0xff) << 14) + ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);

                                // The sheet id is split into one bit from byte 3 and one from byte
                                // 6, giving gSID 0 to 3; the object id is 4 plus 4 bits, so gOID
                                // stays within 0 to 255 and fits the single byte at index 2.
                                gxSID = (lpData[3] & 0x40) >> 6;
                                gySID = (lpData[6] & 0x01);
                                gxOID = (lpData[3] & 0x3c) >> 2;
                                gyOID = (lpData[7] & 0xf0) >> 4;

                                gOID = gyOID * 16 + gxOID;


                                gSID = gySID * 2 + gxSID;
                                // gSID decides how the remaining bits are split between book, page
                                // and coordinate: sheets 0 to 2 use 5-bit book halves and 9-bit X
                                // and Y (up to 511), sheet 3 uses 2-bit book halves and 12-bit X
                                // and Y (up to 4095).
                                switch (gSID)
                                {
                                    case 0:
                                    case 1:
                                    case 2://本反sheet們

                                        gxBID = ((lpData[3] & 0x03) << 3) + ((lpData[4] & 0xe0) >> 5);
                                        gyBID = ((lpData[7] & 0x0f) << 1) + ((lpData[8] & 0x80) >> 7);
                                        gxPID = ((lpData[4] & 0x1e) >> 1);
                                        gyPID = ((lpData[8] & 0x78) >> 3);

                                        // gBID here is at most 31*32+31 = 1023, which keeps it
                                        // below 1024 so it can share li_SB with gSID when the
                                        // record is packed.
                                        gBID = gyBID * 32 + gxBID;
                                        gPID = gyPID * 16 + gxPID;


                                        gAbsX = ((lpData[4] & 0x01) << 8) + (lpData[5] & 0xff);
                                        gAbsY = ((lpData[8] & 0x07) << 6) + ((lpData[9] & 0xfc) >> 2);
                                        break;
                                    case 3:
                                        gxBID = (lpData[3] & 0x03);
                                        gyBID = (lpData[7] & 0x0c) >> 2;
                                        gxPID = ((lpData[4] & 0xf0) >> 4);
                                        gyPID = ((lpData[7] & 0x03) << 2) + ((lpData[8] & 0xc0) >> 6);

                                        // With 2-bit halves gBID is at most 15 for sheet 3.
                                        gBID = gyBID * 4 + gxBID;
                                        gPID = gyPID * 16 + gxPID;

                                        gAbsX = ((lpData[4] & 0x0f) << 8) + (lpData[5] & 0xff);
                                        gAbsY = ((lpData[8] & 0x3f) << 6) + ((lpData[9] & 0xfc) >> 2);

                                        break;
                                }

                                gAbsfx = (lpData[6] & 0xfe) >> 1;
                                gAbsfy = (lpData[9] & 3) << 5;

                                gAbsXM = gAbsX;
                                gAbsYM = gAbsY;
                                lbBuild = false;
                            }
                            break;
                        case 2: //header
                            lbBuild = true;
                            // Adds the low 5 fraction bits (0 to 31) to the 2 high bits from the
                            // start packet, which are a multiple of 32; e.g. 64 from the start
                            // plus 5 from the header gives 69. This relies on a start packet
                            // arriving just before the header.
                            gAbsfy = gAbsfy + ((lpData[2] & 0xf8) >> 3);
                            // Flag is 9 bits and pressure 10 bits (0 to 1023), packed across bytes
                            // 2 to 4.
                            li_Flag = (ushort)(((lpData[2] & 0x7) << 6) + ((lpData[3] & 0xfc) >> 2));
                            li_Pressure = (ushort)(((lpData[3] & 0x3) << 8) + (lpData[4] & 0xff));
                            li_PageNumber = lpData[5];

                            time_now = System.DateTime.Now;
                            // The DateDiff result is scaled by 1000 and the current millisecond
                            // added; the build step splits it back with division and remainder by
                            // 1000.
                            time_org = System.Convert.ToDateTime("2010-1-1");

                            gTimeLong = DateDiff(time_now, time_org);
                            gTimeLong = gTimeLong * 1000 + time_now.Millisecond;

                            ls_message = "Pen Down";
                            // Clears the pen-up tracking for the new stroke so the zero-pressure
                            // handling below starts fresh.
                            gbPenUpGot = false;
                            gPenUpPtNo = 0;
                            break;
                        default:
                            break;

                    }
                    break;
                case 252:

                    lbBuild = true;
                    // Byte 1 is an unsigned delta added to the running time, so between headers
                    // time only moves forward through these packets.
                    gTimeLong = gTimeLong + (0xff & lpData[1]);

                    if ((lpData[2] & 0xf0) == Constants.Flag6X)
                    { //position add & delta
                        // Bit 2 of byte 2 is the sign, and the magnitude is 8 bits: the low 2 bits
                        // of byte 2 above the top 6 of byte 3. E.g. low bits 101 with byte3 0x08
                        // give +(64+2) = +66.
                        if ((lpData[2] & 4) == 4)
                        {
                            // Offsets are always taken from the start position gAbsX, not from the
                            // previous dot, so they do not accumulate.
                            gAbsXM = gAbsX + ((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2);
                        }
                        else if ((lpData[2] & 4) == 0)
                        {
                            gAbsXM = gAbsX - (((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2));
                        }
                        // The fraction is carried whole in each move packet and replaces the
                        // previous one rather than adding to it.
                        gAbsfx = ((lpData[3] & 3) << 5) + ((lpData[4] & 0xf8) >> 3);

                        if ((lpData[4] & 4) == 4)
                        {
                            gAbsYM = gAbsY + ((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2);
                        }
                        else if ((lpData[4] & 4) == 0)
                        {
                            gAbsYM = gAbsY - (((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2));
                        }
                        gAbsfy = ((lpData[5] & 3) << 5) + ((lpData[6] & 0xf8) >> 3);

                        li_Flag = (ushort)(((lpData[6] & 7) << 6) + ((lpData[7] & 0xfc) >> 2));
                        li_Pressure = (ushort)(((lpData[7] & 3) << 8) + (lpData[8] & 0xff));
                        li_PageNumber = lpData[9];



                        // Only the first zero-pressure dot of a stroke is emitted; setting
                        // gPenUpPtNo to 3 keeps the counting in the position-less branches from
                        // firing again, and later zero-pressure dots break out with lbBuild false.
                        if (li_Pressure == 0)
                        {
                            if (!gbPenUpGot)
                            {
                                gbPenUpGot = true;
                                gPenUpPtNo = 3;
                            }
                            else
                            {
                                lbBuild = false;
                                break;
                            }
                            ls_message = "Pen Up";

                        }
                        else
                        {
                            // Remembers the last moving dot so the pen-up step can fall back to it
                            // if the lift-off point looks off course.
                            gPreCX = gAbsXM;
                            gPreCY = gAbsYM;
                            gPreCfx = gAbsfx;
                            gPreCfy = gAbsfy;
                            ls_message = "Pen Move";
                        }
                    }
                    else if ((lpData[2] & 0xf0) == Constants.Flag7X)
                    {
                        // This layout has no position, so a dot that is built keeps the last
                        // gAbsXM/gAbsYM. Positive pressure drops it; zero pressure is counted, and
                        // the third one (counter already 2 after 0 to 1 to 2) is emitted as "Pen
                        // Up".
                        li_PageNumber = lpData[9];
                        li_Flag = (ushort)(((lpData[6] & 7) << 6) + ((lpData[7] & 0xfc) >> 2));
                        li_Pressure = (ushort)(((lpData[7] & 3) << 8) + (lpData[8] & 0xff));

                        if (li_Pressure > 0)
                        {//p000
                            lbBuild = false;
                        }
                        else if (li_Pressure == 0)
                        {//p000
                            ls_message = "Pen Up 000";
                            if (!gbPenUpGot)
                            {
                                if (gPenUpPtNo < 2)
                                {
                                    gPenUpPtNo = gPenUpPtNo + 1;
                                    lbBuild = false;
                                }
                                else
                                {
                                    gbPenUpGot = true;
                                    ls_message = "Pen Up";
                                    lbBuild = true;
                                }
                            }
                            else
                            {
                                lbBuild = false;
                            }
                        }


                    }
                    else if ((lpData[2] & 0xf0) == Constants.Flag4X || (lpData[2] & 0xf0) == Constants.Flag8X)
                    {
                        //do nothing
                    }
                    else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                    {
                        if ((lpData[2] & 4) == 4)
                        {
                            gAbsXM = gAbsX + ((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2);
                        }
                        else if ((lpData[2] & 4) == 0)
                        {
                            gAbsXM = gAbsX - (((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2));
                        }
                        gAbsfx = ((lpData[3] & 3) << 5) + ((lpData[4] & 0xf8) >> 3);

                        if ((lpData[4] & 4) == 4)
                        {
                            gAbsYM = gAbsY + ((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2);
                        }
                        else if ((lpData[4] & 4) == 0)
                        {
                            gAbsYM = gAbsY - (((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2));
                        }
                        gAbsfy = ((lpData[5] & 3) << 5) + ((lpData[6] & 0xf8) >> 3);

                        li_Flag = (ushort)(((lpData[6] & 7) << 6) + ((lpData[7] & 0xfc) >> 2));
                        li_Pressure = (ushort)(((lpData[7] & 3) << 8) + (lpData[8] & 0xff));
                        // A pressured FlagAX move right after an emitted "Pen Up" is reported
                        // through onReceiveDotTest and the method returns with no record; the time
                        // and position fields above have already been updated.
                        if ((gPreStatus == "Pen Up") && (li_Pressure > 0))
                        { //abnormal pen up
                            cb.onReceiveDotTest("No Pen Down !!!");
                            return;
                        }
                        li_PageNumber = lpData[9];



                        if (li_Pressure == 0)
                        {
                            if (!gbPenUpGot)
                            {
                                gbPenUpGot = true;
                                gPenUpPtNo = 3;
                            }
                            else
                            {
                                lbBuild = false;
                                break;
                            }
                            ls_message = "Pen Up";

                        }
                        else
                        {
                            gPreCX = gAbsXM;
                            gPreCY = gAbsYM;
                            gPreCfx = gAbsfx;
                            gPreCfy = gAbsfy;
                            ls_message = "Pen Move";
                        }
                    }
                    else if ((lpData[2] & 0xf0) == Constants.FlagBX)
                    {
                        //lpData[1] Time-stamp, delta ms
                        li_PageNumber = lpData[9];
                        // Same counting as the Flag7X branch: position-less, pressured dots
                        // dropped, the third zero-pressure dot emitted as "Pen Up".
                        li_Flag = (ushort)(((lpData[6] & 7) << 6) + ((lpData[7] & 0xfc) >> 2));
                        li_Pressure = (ushort)(((lpData[7] & 3) << 8) + (lpData[8] & 0xff));

                        if (li_Pressure > 0)
                        {//p000
                            lbBuild = false;
                        }
                        else if (li_Pressure == 0)
                        {//p000
                            ls_message = "Pen Up 000";
                            if (!gbPenUpGot)
                            {
                                if (gPenUpPtNo < 2)
                                {
                                    gPenUpPtNo = gPenUpPtNo + 1;
                                    lbBuild = false;
                                }
                                else
                                {
                                    gbPenUpGot = true;
                                    ls_message = "Pen Up";
                                    lbBuild = true;
                                }
                            }
                            else
                            {
                                lbBuild = false;
                            }
                        }


                    }

                    break;

                default:
                    break;



            }


            //---------------對資料compress function build段------------------------------------------------
            if (lbBuild)
            {

                // The status string picks how the three-point history is updated before the record
                // is packed.
                switch (ls_message)
                {
                    case "Pen Down":
                        //第二點	=  真實pen point
                        gx2 = gAbsXM + (gAbsfx / 100f);
                        gy2 = gAbsYM + (gAbsfy / 100f);

                        //第一點	=	第二點
                        gx1 = gx2;
                        gy1 = gy2;

                        break;
                    case "Pen Move":
                        //第二點	變成	第一點
                        gx1 = gx2;
                        gy1 = gy2;

                        //第二點	=  真實pen point
                        gx2 = gAbsXM + (gAbsfx / 100f);
                        gy2 = gAbsYM + (gAbsfy / 100f);


                        break;
                    case "Pen Up":
                        //第三點	=	真實pen point
                        gx3 = gAbsXM + (gAbsfx / 100f);
                        gy3 = gAbsYM + (gAbsfy / 100f);

                        // li_SB is borrowed here for the turn between the last move direction and
                        // the direction to the lift-off point; a turn above 30, as AngleDifferent
                        // measures it, replaces the pen-up position with the last moving dot.
                        li_SB = AngleDifferent(PointsAngle(gx1, gy1, gx2, gy2), PointsAngle(gx1, gy1, gx3, gy3));
                        if (li_SB > 30)
                        {
                            gAbsXM = gPreCX;
                            gAbsYM = gPreCY;

                            gAbsfx = gPreCfx;
                            gAbsfy = gPreCfy;
                        }
                        else
                        {
                            // If the lift-off step is more than 3 times the last move step, the
                            // last moving dot is used instead. Right after pen down ld_dis1 is 0:
                            // a nonzero ld_dis2 gives infinity and the point is replaced, while a
                            // zero ld_dis2 gives NaN, the test is false and the point is kept.
                            ld_dis1 = Math.Sqrt((double)((gx2 - gx1) * (gx2 - gx1) + (gy2 - gy1) * (gy2 - gy1)));
                            ld_dis2 = Math.Sqrt((double)((gx3 - gx2) * (gx3 - gx2) + (gy3 - gy2) * (gy3 - gy2)));
                            ld_ratio = ld_dis2 / ld_dis1;
                            if (ld_ratio > 3)
                            {
                                gAbsXM = gPreCX;
                                gAbsYM = gPreCY;

                                gAbsfx = gPreCfx;
                                gAbsfy = gPreCfy;
                            }
                        }
                        break;

                    default:
                        // A packet of a layout not decoded here (type 1, type 2 or any other)
                        // sets no status and carries no dot, so nothing is built for it.
                        return;
                }

                // Splits the running time back into two parts, e.g. 123456789 gives milliseconds
                // 789 and 123456 for the four-byte time field.
                li_milliseconds = (int)(gTimeLong % 1000);
                tempLong = gTimeLong / 1000;

                // Packs sheet and book into one value split across bytes 1 and 3, e.g. gSID 2 and
                // gBID 5 give 2053, so byte 1 is 8 and byte 3 is 5.
                li_SB = gSID * 1024 + gBID;
                // The record layout is page number, high byte of li_SB, object id, low byte of
                // li_SB, page id, then the little-endian fields that follow.
                g_CompressData[0] = li_PageNumber;
                g_CompressData[1] = (byte)(li_SB / 256);
                g_CompressData[2] = (byte)gOID;

                g_CompressData[3] = (byte)(li_SB % 256);
                g_CompressData[4] = (byte)gPID;




                // X and Y go out low byte first, then high byte, each followed by its fraction
                // byte.
                g_CompressData[5] = (byte)(gAbsXM % 256);
                g_CompressData[6] = (byte)(gAbsXM / 256);
                g_CompressData[7] = (byte)gAbsfx;
                g_CompressData[8] = (byte)(gAbsYM % 256);
                g_CompressData[9] = (byte)(gAbsYM / 256);
                g_CompressData[10] = (byte)gAbsfy;
                g_CompressData[11] = (byte)(li_Pressure % 256);
                g_CompressData[12] = (byte)(li_Pressure / 256);


                // The time value is written low byte first across bytes 13 to 16 by repeated
                // division by 256.
                g_CompressData[13] = (byte)(tempLong % 256);
                tempLong = tempLong / 256;
                g_CompressData[14] = (byte)(tempLong % 256);
                tempLong = tempLong / 256;
                g_CompressData[15] = (byte)(tempLong % 256);
                tempLong = tempLong / 256;
                g_CompressData[16] = (byte)(tempLong);


                g_CompressData[17] = (byte)(li_milliseconds % 256);
                g_CompressData[18] = (byte)(li_milliseconds / 256);

                g_CompressData[19] = (byte)(li_Flag % 256);
                g_CompressData[20] = (byte)(li_Flag / 256);



                // Stores the emitted status so the next FlagAX move can detect a pressured dot
                // arriving directly after a pen up.
                gPreStatus = ls_message;

                // The same g_CompressData array is filled and passed on every call that builds a
                // record.
                PenToApp_GetStrokeData_OID4(g_CompressData);
            }
        }

    }
}
