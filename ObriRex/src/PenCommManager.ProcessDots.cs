/*
 * Decodes pen dot packets into Dot records, classifies each as pen down, move or up, and hands
 * them to the callback object cb. ProcessDots copies the first three packets of a stroke into
 * gtxtValue and runs CheckFirstPtValidate to pick a starting angle and a first usable packet. It
 * then replays the buffered packets from gFirstPtIndex through ProcessEachDot and passes later
 * packets straight through. The CheckFirstPtValidate variants share the pointX123/pointY123
 * buffers and write gInitAngle, gFirstPtIndex and the fly flags; ProcessEachDot_old reads
 * gInitAngle for a pen-down. PreprocessOfflineDots filters offline packets by step size and turn
 * using its own gO-prefixed state, and can append a PEN_UP to gOfflineDot.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Decodes one packet in the older byte layout and shifts its coordinates by a page-derived
        /// offset and an angle-derived offset. It classifies the packet as PEN_DOWN, PEN_MOVE or
        /// PEN_UP from its force and gbFirstDown, then sends it to cb.onReceiveDot. Early returns
        /// drop some packets: an origin dot that carries force, the first forced packet of each
        /// stroke, and repeated or jumped pen-up packets.
        /// </summary>
        private void ProcessEachDot_old(byte[] lpData)
        {
            Dot dot = new Dot();
            // Byte 0 is kept as slen and passed unchanged to each onReceiveDot call made for this
            // packet.
            int slen = lpData[0] & byte.MaxValue;
            dot.count = slen;
            dot.noteId = lpData[1] & byte.MaxValue;
            dot.pageId = lpData[2] & byte.MaxValue;
            dot.x = lpData[3] & byte.MaxValue;
            // Fraction bytes are on a 128 scale and are rescaled to hundredths with integer
            // division; 64 becomes 6400 / 128 = 50, and 255 becomes 199.
            dot.fx = ((lpData[4] & byte.MaxValue) * 100) / 128;
            dot.y = lpData[5] & byte.MaxValue;
            dot.fy = ((lpData[6] & byte.MaxValue) * 100) / 128;
            // Force is little-endian in bytes 7 and 8: byte 8 is shifted into the high half, then
            // byte 7 is added, so bytes 0x2C and 0x01 give 256 + 44 = 300.
            dot.force = lpData[8] & byte.MaxValue;
            dot.force <<= 8;
            dot.force += lpData[7] & byte.MaxValue;

            // A packet at x and y zero that still carries force is discarded before any shared
            // state changes.
            if (dot.x == 0 && dot.y == 0 && dot.force > 0)
                return;

            // The timestamp is a little-endian 32-bit value in bytes 9 to 12, multiplied by 1000,
            // plus a little-endian 16-bit value in bytes 13 and 14. The product is computed in long
            // arithmetic from the unsigned value, so large values do not wrap.
            dot.timeLong = (long)(uint)((((lpData[9] & byte.MaxValue) + ((lpData[10] & byte.MaxValue) << 8)) + ((lpData[11] & byte.MaxValue) << 16)) + ((lpData[12] & byte.MaxValue) << 24)) * 1000L + (lpData[13] & byte.MaxValue) + ((lpData[14] & byte.MaxValue) << 8);

            float flyX;
            float flyY;
            int intX;
            float fx;
            // Note and page fold into one page number that is laid out on a 74-column grid; note
            // 1, page 10 gives 266, so column 266 % 74 = 44 and row 266 / 74 = 3, and x grows by
            // 44 * 221 = 9724 and y by 3 * 217 = 651.
            int totalPageId = (dot.noteId * 256) + dot.pageId;
            int plusY = totalPageId / 74;
            int plusX = totalPageId % 74;
            dot.x += plusX * 221;
            dot.y += plusY * 217;
            // The first forced packet after a pen-up is dropped by setting gbFirstPtSkiped and
            // returning; only the second one seeds the previous-point state and goes on to become
            // the pen-down. gbFirstPtSkiped is cleared again in the pen-up branch.
            if ((!gbFirstDown) && (dot.force > 0))
            {
                if (!gbFirstPtSkiped)
                {
                    gbFirstPtSkiped = true;
                    return;
                }

                // dot.fx / 100 is integer division, so hundredths below 100 add nothing to gPre_x.
                gPre_x = dot.x + dot.fx / 100;
                gPre_y = dot.y + dot.fy / 100;
                gbPrePtExist = true;
                gbPreDistanceExist = false;
                gbPreAngleExist = false;
                gPrePressure = dot.force;
                gbAddPrePtBack[gAddPrePtBackIndex] = false;
            }
            // Note and page are cleared after being folded into x and y, so receivers see only the
            // combined coordinates.
            dot.noteId = 0;
            dot.pageId = 0;

            pointZ = dot.force;
            // Bytes 15 and 16 hold a little-endian angle that drives the offset correction below.
            int angle = (lpData[15] & byte.MaxValue) + ((lpData[16] & byte.MaxValue) * 256);
            dot.angle = angle;
            // A pen-down uses gInitAngle, which the CheckFirstPtValidate methods choose from the
            // first three packets, instead of its own angle bytes.
            if ((!gbFirstDown) && (dot.force > 0))
            {
                gAngleOffsetX = AngleToOffsetX(gInitAngle);
                gAngleOffsetY = AngleToOffsetY(gInitAngle);
                gCurAngle = gInitAngle;
                gPAngle = gInitAngle;
            }
            else
            {
                gAngleOffsetX = AngleToOffsetX(angle);
                gAngleOffsetY = AngleToOffsetY(angle);
                gCurAngle = angle;
                gPAngle = angle;
            }
            // Each float offset is split into whole units and hundredths so it can be subtracted
            // from the integer x/fx pair; 2.5 gives 2 and 50, and -2.5 truncates toward zero to -2
            // and -50.
            gxa = (int)Math.Truncate(gAngleOffsetX);
            gxb = (int)Math.Truncate((double)((gAngleOffsetX - gxa) * 100d));
            gya = (int)Math.Truncate(gAngleOffsetY);
            gyb = (int)Math.Truncate((double)((gAngleOffsetY - gya) * 100d));
            dot.x -= gxa;
            dot.fx -= gxb;

            // A single borrow or carry moves fx back toward 0..99; fx 20 minus gxb 50 gives -30,
            // which becomes 70 with x lowered by one.
            if (dot.fx < 0)
            {
                dot.fx += 100;
                dot.x--;
            }
            else if (dot.fx >= 100)
            {
                dot.fx -= 100;
                dot.x++;
            }

            dot.y -= gya;
            dot.fy -= gyb;

            if (dot.fy < 0)
            {
                dot.fy += 100;
                dot.y--;
            }
            else if (dot.fy >= 100)
            {
                dot.fy -= 100;
                dot.y++;
            }
            // These float coordinates feed the move distance and the pen-up jump test.
            flyX = dot.x + ((float)dot.fx) / 100;
            flyY = dot.y + ((float)dot.fy) / 100;

            // Pen-down resets move tracking: the omov and gLastMove coordinates start at this
            // point, and gLastMoveDist starts at 1 so the ratio taken at pen-up has a divisor of
            // at least 1.
            if ((!gbFirstDown) && (dot.force > 0))
            {
                dot.type = DotType.PEN_DOWN;
                gbFirstDown = true;
                omov_x = flyX;
                omov_y = flyY;
                gPreForce = dot.force;
                gbLastMove = false;
                gLastMoveDist = 1;
                gLastMoveDot = dot;
                gLastMoveX = flyX;
                gLastMoveY = flyY;
                gUpCnt = 0;
            }
            else if (dot.force > 0)
            {
                dot.type = DotType.PEN_MOVE;
                gCurForce = dot.force;
                // The move distance is the larger of the x and y steps from the last emitted
                // point, truncated, plus one; a step of 2.4 by 0.7 gives 3.
                gLastMoveDist = (int)Math.Max(Math.Abs((float)(flyX - omov_x)), Math.Abs((float)(flyY - omov_y))) + 1;
                gLastMoveX = flyX;
                gLastMoveY = flyY;
                gLastMoveDot = dot;
            }
            else
            {
                // A packet without force ends the stroke. State for the next pen-down is reset and
                // cb.onUpDown(true, ...) is called with a counter that wraps after 255. The jump
                // test below then decides whether this pen-up is emitted and where.
                dot.type = DotType.PEN_UP;
                gbFirstDown = false;
                gbPrePtExist = false;
                gbPreDistanceExist = false;
                gbPreAngleExist = false;
                gPreFlyDistance = 6;
                gbFirstPtSkiped = false;

                cb.onUpDown(true, gCount++);
                if (gCount > 255)
                    gCount = 0;

                // intX measures the pen-up point's jump from the last move point on the same
                // max-plus-one scale, and fx is its ratio to the last move step; a last step of 2
                // and a jump of 9 give fx = 10 / 2 = 5.
                intX = (int)Math.Max(Math.Abs((float)(flyX - gLastMoveX)), Math.Abs((float)(flyY - gLastMoveY))) + 1;
                fx = (float)intX / gLastMoveDist;

                // A ratio under 5 lets the first such pen-up through and sets gbLastMove; a second
                // one while gbLastMove is still set is dropped.
                if (fx < 5)
                {
                    if (!gbLastMove)
                    {
                        gbLastMove = true;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // A ratio of 5 or more counts as a jump. If no pen-up has been let through
                    // yet, the dot is moved back to the last move point, re-split into whole units
                    // and hundredths; otherwise it is dropped.
                    gUpCnt++;
                    if (gUpCnt >= 1 && !gbLastMove)
                    {
                        flyX = gLastMoveX;
                        flyY = gLastMoveY;
                        gxa = (int)Math.Truncate(flyX);
                        gxb = (int)Math.Truncate((flyX - gxa) * 100f);
                        gya = (int)Math.Truncate(flyY);
                        gyb = (int)Math.Truncate((flyY - gya) * 100f);

                        dot.x = gxa;
                        dot.fx = gxb;
                        dot.y = gya;
                        dot.fy = gyb;
                        gbLastMove = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            if (dot.force < 0)
            {
                return;
            }
            gFlyPtCount = 0;
            omov_x = flyX;
            omov_y = flyY;

            // A pen-up at or before the origin on both axes is also placed at the last move point.
            if (dot.force == 0)
            {
                if (flyX <= 0 && flyY <= 0)
                {
                    flyX = gLastMoveX;
                    flyY = gLastMoveY;
                    gxa = (int)Math.Truncate(flyX);
                    gxb = (int)Math.Truncate((flyX - gxa) * 100f);
                    gya = (int)Math.Truncate(flyY);
                    gyb = (int)Math.Truncate((flyY - gya) * 100f);

                    dot.x = gxa;
                    dot.fx = gxb;
                    dot.y = gya;
                    dot.fy = gyb;
                }
            }

            // gPenState codes 1, 2 and 3 follow PEN_DOWN, PEN_MOVE and PEN_UP, so the transition
            // from the previous packet can be tested.
            switch (dot.type)
            {
                case DotType.PEN_DOWN:
                    gPenState = 1;
                    break;
                case DotType.PEN_MOVE:
                    gPenState = 2;
                    break;
                case DotType.PEN_UP:
                    gPenState = 3;
                    break;
            }

            // A pen-down straight after a move means no pen-up was seen, so the previous dot is
            // sent again as a PEN_UP with zero force before this one.
            if (gPenState == 1 && gPrePenState == 2)
            {
                gPreDot.type = DotType.PEN_UP;
                gPreDot.force = 0;

                gbFirstDown = true;
                gbPrePtExist = false;
                gbPreDistanceExist = false;
                gbPreAngleExist = false;

                cb.onReceiveDot(gPreDot, slen);
            }

            cb.onReceiveDot(dot, slen);

            // The state saved here is what the next call compares against for the down-after-move
            // case.
            gbFirstPenUp = false;
            gPrePenState = gPenState;
            gPreDot = dot;
            gPreForce = gCurForce;
        }


        /// <summary>
        /// Works on the three packets buffered in gtxtValue, using single-byte x and y at bytes 3
        /// and 5 and the angle at bytes 15 and 16. gInitAngle becomes one angle of the pair with
        /// the smallest AngleDifferent. gFirstPtIndex becomes 1 when packet 0 is more than 10 units
        /// away on some axis from both other packets; otherwise it is 0.
        /// </summary>
        private void CheckFirstPtValidate()
        {
            int i;
            int[] alpFirstThreePen = new int[3];
            for (i = 0; i < 3; i++)
            {
                pointX123[i] = (float)(gtxtValue[i][3] & byte.MaxValue);
                pointY123[i] = (float)(gtxtValue[i][5] & byte.MaxValue);
                alpFirstThreePen[i] = (gtxtValue[i][15] & byte.MaxValue) + (gtxtValue[i][16] & byte.MaxValue) * 256;
            }

            int miniAngleDif01 = AngleDifferent(alpFirstThreePen[0], alpFirstThreePen[1]);
            int miniAngleDif12 = AngleDifferent(alpFirstThreePen[1], alpFirstThreePen[2]);
            int miniAngleDif20 = AngleDifferent(alpFirstThreePen[2], alpFirstThreePen[0]);

            // The three pairwise differences pick the closest pair of angles, and ties favour the
            // earlier test: if all three differ by 5, angle 0 is chosen.
            if (miniAngleDif01 <= miniAngleDif12)
            {
                if (miniAngleDif01 <= miniAngleDif20)
                {
                    gInitAngle = alpFirstThreePen[0];
                }
                else
                {
                    gInitAngle = alpFirstThreePen[2];
                }
            }
            else if (miniAngleDif12 <= miniAngleDif20)
            {
                gInitAngle = alpFirstThreePen[1];
            }
            else
            {
                gInitAngle = alpFirstThreePen[0];
            }
            gbNormal = false;
            gFirstPtIndex = 0;
            // Packet 0 is skipped only when it is far from packet 1 and also from packet 2; x 50
            // against x 70 and x 72 gives differences 20 and 22, so the index becomes 1.
            if (Math.Abs(pointX123[0] - pointX123[1]) > 10 || Math.Abs(pointY123[0] - pointY123[1]) > 10)
            {
                if (Math.Abs(pointX123[0] - pointX123[2]) > 10 || Math.Abs(pointY123[0] - pointY123[2]) > 10)
                {
                    gFirstPtIndex = 1;
                }
            }
            gbFirst3DotsChecked = true;

        }
        /// <summary>
        /// Uses the same angle selection on the OID4 layout and compares the three sides of the
        /// triangle formed by the points to find a stray point. gbPt1Fly marks point 0 as stray and
        /// sets gFirstPtIndex 1; gbPt2Fly marks point 1 and sets index 2, which also skips point 0.
        /// </summary>
        private void CheckFirstPtValidate_OID4_0928()
        {
            int i;
            int[] alpFirstThreePen = new int[3];
            for (i = 0; i < 3; i++)
            {
                // The whole part is a little-endian 16-bit value plus a fraction byte over 128, so
                // bytes 0x10, 0x01 and 0x40 give 16 + 256 + 0.5 = 272.5.
                pointX123[i] = (float)(gtxtValue[i][5] & byte.MaxValue) + (float)((gtxtValue[i][6] & byte.MaxValue) * 256) + (gtxtValue[i][7] & byte.MaxValue) / 128f;
                pointY123[i] = (float)(gtxtValue[i][8] & byte.MaxValue) + (float)((gtxtValue[i][9] & byte.MaxValue) * 256) + (gtxtValue[i][10] & byte.MaxValue) / 128f;
                alpFirstThreePen[i] = (gtxtValue[i][19] & byte.MaxValue) + (gtxtValue[i][20] & byte.MaxValue) * 256;
            }

            int miniAngleDif01 = AngleDifferent(alpFirstThreePen[0], alpFirstThreePen[1]);
            int miniAngleDif12 = AngleDifferent(alpFirstThreePen[1], alpFirstThreePen[2]);
            int miniAngleDif20 = AngleDifferent(alpFirstThreePen[2], alpFirstThreePen[0]);

            if (miniAngleDif01 <= miniAngleDif12)
            {
                if (miniAngleDif01 <= miniAngleDif20)
                {
                    gInitAngle = alpFirstThreePen[0];
                }
                else
                {
                    gInitAngle = alpFirstThreePen[2];
                }
            }
            else if (miniAngleDif12 <= miniAngleDif20)
            {
                gInitAngle = alpFirstThreePen[1];
            }
            else
            {
                gInitAngle = alpFirstThreePen[0];
            }

            gbNormal = false;
            gFirstPtIndex = 0;

            gbPt1Fly = false;
            gbPt2Fly = false;

            double d12 = Math.Sqrt((pointX123[1] - pointX123[0]) * (pointX123[1] - pointX123[0]) +
                              (pointY123[1] - pointY123[0]) * (pointY123[1] - pointY123[0]));
            double d23 = Math.Sqrt((pointX123[2] - pointX123[1]) * (pointX123[2] - pointX123[1]) +
                              (pointY123[2] - pointY123[1]) * (pointY123[2] - pointY123[1]));
            double d31 = Math.Sqrt((pointX123[2] - pointX123[0]) * (pointX123[2] - pointX123[0]) +
                              (pointY123[2] - pointY123[0]) * (pointY123[2] - pointY123[0]));

            // When point 0 lies far from two close points, d12 and d31 are both large against d23,
            // so t12 and t23 both exceed 3; sides 10, 1 and 10 give 10 for both, and gFirstPtIndex
            // becomes 1.
            double t12 = d12 / d23;
            double t23 = d31 / d23;
            double t31 = d12 / d31;
            double t32 = d23 / d31;

            if (t12 > 3 && t23 < 2 && t31 > 3)
            {
                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }
            if (t12 > 3 && t23 > 3)
            {
                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }
            // The three point-0 tests only set the same two values, so their order does not
            // matter; the point-1 test that follows always runs and can raise the index to 2.
            if (t12 / t32 > 75 && t23 / t32 > 75)
            {
                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }

            // With the ratios recomputed, point 1 is flagged when d23 and d12 are each more than
            // 15 times d31, that is, when points 0 and 2 nearly coincide and point 1 is far from
            // both.
            t12 = d23 / d12;
            t23 = d23 / d31;
            t31 = d12 / d31;

            if (t23 > 15 && t31 > 15)
            {
                gFirstPtIndex = 2;
                gbPt2Fly = true;
            }


            // If no point was flagged, a sharp turn at point 1 (g2ndAngle above 135) still flags
            // one: point 0 when both of its side ratios exceed 3, otherwise point 1.
            if (!gbPt1Fly && !gbPt2Fly)
            {
                t12 = d12 / d23;
                t23 = d31 / d23;

                g2ndAngle = AngleDifferent(PointsAngle(pointX123[0], pointY123[0], pointX123[1], pointY123[1]), PointsAngle(pointX123[1], pointY123[1], pointX123[2], pointY123[2]));


                // Debug text goes to cb.onReceiveDotTest only while gbDebug1 is set.
                if (gbDebug1)
                {
                    cb.onReceiveDotTest("d12=" + t12.ToString());
                    cb.onReceiveDotTest("d23=" + t23.ToString());
                    cb.onReceiveDotTest("g2ndAngle=" + g2ndAngle.ToString());
                }


                if (g2ndAngle > 135)
                {
                    if (t12 > 3 && t23 > 3)
                    {
                        gFirstPtIndex = 1;
                        gbPt1Fly = true;
                    }
                    else
                    {
                        gFirstPtIndex = 2;
                        gbPt2Fly = true;
                    }
                }
            }
            gbFirst3DotsChecked = true;
        }

        /// <summary>
        /// Variant for OID4 packets that, when point 0 looks stray, may rewrite point 0 in
        /// gtxtValue instead of skipping it. The rewrite moves one of point 0's coordinates onto
        /// the line through points 1 and 2. Otherwise it applies stray tests similar to the other
        /// variants.
        /// </summary>
        private void CheckFirstPtValidate_OID4()
        {
            int i;
            int[] alpFirstThreePen = new int[3];
            for (i = 0; i < 3; i++)
            {
                pointX123[i] = (float)(gtxtValue[i][5] & byte.MaxValue) + (float)((gtxtValue[i][6] & byte.MaxValue) * 256) + (gtxtValue[i][7] & byte.MaxValue) / 128f;
                pointY123[i] = (float)(gtxtValue[i][8] & byte.MaxValue) + (float)((gtxtValue[i][9] & byte.MaxValue) * 256) + (gtxtValue[i][10] & byte.MaxValue) / 128f;

                alpFirstThreePen[i] = (gtxtValue[i][19] & byte.MaxValue) + (gtxtValue[i][20] & byte.MaxValue) * 256;

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("i=" + i.ToString() + ", PT_X=" + pointX123[i].ToString() + ", PT_Y=" + pointY123[i].ToString());
                }
            }

            int miniAngleDif01 = AngleDifferent(alpFirstThreePen[0], alpFirstThreePen[1]);
            int miniAngleDif12 = AngleDifferent(alpFirstThreePen[1], alpFirstThreePen[2]);
            int miniAngleDif20 = AngleDifferent(alpFirstThreePen[2], alpFirstThreePen[0]);

            g2ndAngle = AngleDifferent(PointsAngle(pointX123[0], pointY123[0], pointX123[1], pointY123[1]), PointsAngle(pointX123[1], pointY123[1], pointX123[2], pointY123[2]));

            // Byte 0 is compared modulo 247, so values 245 and 2 give (247 + 2 - 245) % 247 = 4.
            int dotDistance = (247 + gtxtValue[1][0] - gtxtValue[0][0]) % 247;

            if (miniAngleDif01 <= miniAngleDif12)
            {
                if (miniAngleDif01 <= miniAngleDif20)
                {
                    gInitAngle = alpFirstThreePen[0];
                }
                else
                {
                    gInitAngle = alpFirstThreePen[2];
                }
            }
            else if (miniAngleDif12 <= miniAngleDif20)
            {
                gInitAngle = alpFirstThreePen[1];
            }
            else
            {
                gInitAngle = alpFirstThreePen[0];
            }

            gbNormal = false;
            gFirstPtIndex = 0;

            gbPt1Fly = false;
            gbPt2Fly = false;

            double d12 = Math.Sqrt((pointX123[1] - pointX123[0]) * (pointX123[1] - pointX123[0]) +
                              (pointY123[1] - pointY123[0]) * (pointY123[1] - pointY123[0]));

            // d12 is divided by that gap, so a distance of 8 across a gap of 4 counts as 2 in the
            // ratios below.
            d12 /= dotDistance;

            double d23 = Math.Sqrt((pointX123[2] - pointX123[1]) * (pointX123[2] - pointX123[1]) +
                              (pointY123[2] - pointY123[1]) * (pointY123[2] - pointY123[1]));

            double d31 = Math.Sqrt((pointX123[2] - pointX123[0]) * (pointX123[2] - pointX123[0]) +
                              (pointY123[2] - pointY123[0]) * (pointY123[2] - pointY123[0]));

            double t12 = d12 / d23;
            double t23 = d31 / d23;
            double t31 = d12 / d31;
            double t32 = d23 / d31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12*=" + t12.ToString());
                cb.onReceiveDotTest("d23*=" + t23.ToString());
                cb.onReceiveDotTest("d31*=" + t31.ToString());
                cb.onReceiveDotTest("d32*=" + t32.ToString());
            }

            // Point 0 is suspect when points 1 and 2 are more than 0.08 apart and either both of
            // point 0's ratios exceed 3 with a turn over 45, or both exceed 15 at any turn. The &&
            // operators bind before ||, giving those two groups.
            if (t12 > 3 && t23 > 3 && g2ndAngle > 45 && d23 > 0.08 ||
                (t12 > 15 && t23 > 15 && d23 > 0.08))
            {
                // In these degenerate cases (three points sharing x or y, points 1 and 2 equal, or
                // a turn under 20 or over 160), point 0 is skipped rather than rewritten.
                if ((pointX123[0] == pointX123[1] && pointX123[1] == pointX123[2]) ||
                    (pointY123[0] == pointY123[1] && pointY123[1] == pointY123[2]) ||
                    (pointX123[1] == pointX123[2] && pointY123[1] == pointY123[2]) || g2ndAngle < 20 || g2ndAngle > 160)
                {
                    if (gbDebug1)
                        cb.onReceiveDotTest("PT1 Fly 2");

                    gFirstPtIndex = 1;
                    gbPt1Fly = true;
                }
                else
                {
                    double a, x, rx, ry;
                    // a is the slope of the line through points 1 and 2; dividing by 0.000001 when
                    // they share x gives a very steep slope. x is reused to hold the line's
                    // intercept.
                    if (pointX123[1] == pointX123[2])
                        a = (pointY123[2] - pointY123[1]) / 0.000001;
                    else
                        a = (pointY123[2] - pointY123[1]) / (pointX123[2] - pointX123[1]);

                    x = pointY123[1] - a * pointX123[1];

                    // ry is the line's y at point 0's x, and rx is its x at point 0's y; slope 2
                    // and intercept 1 with point 0 at (3, 10) give ry 7 and rx 4.5.
                    ry = a * pointX123[0] + x;
                    rx = (pointY123[0] - x) / a;

                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("a=" + a.ToString());
                        cb.onReceiveDotTest("b=" + a.ToString());
                        cb.onReceiveDotTest("Rx=" + rx.ToString());
                        cb.onReceiveDotTest("Ry=" + ry.ToString());
                    }

                    // The coordinate that needs the smaller move is rewritten: in that example |3
                    // - 4.5| = 1.5 is not above |10 - 7| = 3, so x becomes 4.5. It is stored in
                    // packet layout as low byte, high byte and 128ths, so 4.5 becomes bytes 4, 0
                    // and 64.
                    if (Math.Abs(pointX123[0] - rx) > Math.Abs(pointY123[0] - ry))
                    {
                        int iy = (int)Math.Truncate(ry);
                        int fy = (int)Math.Truncate((ry - (float)iy) * 128);

                        gtxtValue[0][8] = (byte)(iy % 256);
                        gtxtValue[0][9] = (byte)(iy / 256);
                        gtxtValue[0][10] = (byte)fy;

                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("iy=" + iy.ToString());
                            cb.onReceiveDotTest("fy=" + fy.ToString());
                            cb.onReceiveDotTest("8=" + gtxtValue[0][8].ToString());
                            cb.onReceiveDotTest("9=" + gtxtValue[0][9].ToString());
                            cb.onReceiveDotTest("10=" + gtxtValue[0][10].ToString());
                        }
                    }
                    else
                    {
                        int ix = (int)Math.Truncate(rx);
                        int fx = (int)Math.Truncate((rx - (float)ix) * 128);
                        gtxtValue[0][5] = (byte)(ix % 256);
                        gtxtValue[0][6] = (byte)(ix / 256);
                        gtxtValue[0][7] = (byte)fx;

                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("ix=" + ix.ToString());
                            cb.onReceiveDotTest("fx=" + fx.ToString());
                            cb.onReceiveDotTest("5=" + gtxtValue[0][5].ToString());
                            cb.onReceiveDotTest("6=" + gtxtValue[0][6].ToString());
                            cb.onReceiveDotTest("7=" + gtxtValue[0][7].ToString());
                        }
                    }

                    // This path returns with gFirstPtIndex 0 and both fly flags false, so the
                    // corrected point 0 stays first.
                    gbFirst3DotsChecked = true;

                    return;
                }

            }

            // This point is reached when point 0 was not suspect or was flagged for skipping; d12
            // here is still the gap-normalised distance.
            t12 = d23 / d12;
            t23 = d23 / d31;
            t31 = d12 / d31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12**=" + t12.ToString());
                cb.onReceiveDotTest("d23**=" + t23.ToString());
                cb.onReceiveDotTest("d31**=" + t31.ToString());
            }

            // Point 1 is flagged when d23 and the normalised d12 each exceed 3 times d31 with a
            // turn over 45, or 15 times d31 at any turn.
            if ((t23 > 3 && t31 > 3 && g2ndAngle > 45) || (t23 > 15 && t31 > 15))
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT2 Fly 1");

                gFirstPtIndex = 2;
                gbPt2Fly = true;
            }


            if (!gbPt1Fly && !gbPt2Fly)
            {
                t12 = d12 / d23;
                t23 = d31 / d23;


                g2ndAngle = AngleDifferent(PointsAngle(pointX123[0], pointY123[0], pointX123[1], pointY123[1]), PointsAngle(pointX123[1], pointY123[1], pointX123[2], pointY123[2]));

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("d12***=" + t12.ToString());
                    cb.onReceiveDotTest("d23***=" + t23.ToString());
                    cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                }

                if (g2ndAngle > 135)
                {
                    if (t12 > 3 && t23 > 3)
                    {
                        if (gbDebug1)
                            cb.onReceiveDotTest("PT1 Fly 4");

                        gFirstPtIndex = 1;
                        gbPt1Fly = true;
                    }
                    else
                    {
                        if (gbDebug1)
                            cb.onReceiveDotTest("PT2 Fly 2");

                        gFirstPtIndex = 2;
                        gbPt2Fly = true;
                    }
                }
            }

            gbFirst3DotsChecked = true;
        }

        /// <summary>
        /// Runs the same checks as CheckFirstPtValidate_OID4_0928 on the OID4 layout, reporting
        /// each ratio and each raised flag when gbDebug1 is set. g2ndAngle is computed up front, so
        /// it holds the turn at point 1 even when a stray is found.
        /// </summary>
        private void CheckFirstPtValidate_OID4_20181018()
        {
            int i;
            int[] alpFirstThreePen = new int[3];
            for (i = 0; i < 3; i++)
            {
                pointX123[i] = (float)(gtxtValue[i][5] & byte.MaxValue) + (float)((gtxtValue[i][6] & byte.MaxValue) * 256) + (gtxtValue[i][7] & byte.MaxValue) / 128f;
                pointY123[i] = (float)(gtxtValue[i][8] & byte.MaxValue) + (float)((gtxtValue[i][9] & byte.MaxValue) * 256) + (gtxtValue[i][10] & byte.MaxValue) / 128f;

                alpFirstThreePen[i] = (gtxtValue[i][19] & byte.MaxValue) + (gtxtValue[i][20] & byte.MaxValue) * 256;
            }

            int miniAngleDif01 = AngleDifferent(alpFirstThreePen[0], alpFirstThreePen[1]);
            int miniAngleDif12 = AngleDifferent(alpFirstThreePen[1], alpFirstThreePen[2]);
            int miniAngleDif20 = AngleDifferent(alpFirstThreePen[2], alpFirstThreePen[0]);

            g2ndAngle = AngleDifferent(PointsAngle(pointX123[0], pointY123[0], pointX123[1], pointY123[1]), PointsAngle(pointX123[1], pointY123[1], pointX123[2], pointY123[2]));

            if (miniAngleDif01 <= miniAngleDif12)
            {
                if (miniAngleDif01 <= miniAngleDif20)
                {
                    gInitAngle = alpFirstThreePen[0];
                }
                else
                {
                    gInitAngle = alpFirstThreePen[2];
                }
            }
            else if (miniAngleDif12 <= miniAngleDif20)
            {
                gInitAngle = alpFirstThreePen[1];
            }
            else
            {
                gInitAngle = alpFirstThreePen[0];
            }

            gbNormal = false;
            gFirstPtIndex = 0;

            gbPt1Fly = false;
            gbPt2Fly = false;

            double d12 = Math.Sqrt((pointX123[1] - pointX123[0]) * (pointX123[1] - pointX123[0]) +
                              (pointY123[1] - pointY123[0]) * (pointY123[1] - pointY123[0]));

            double d23 = Math.Sqrt((pointX123[2] - pointX123[1]) * (pointX123[2] - pointX123[1]) +
                              (pointY123[2] - pointY123[1]) * (pointY123[2] - pointY123[1]));

            double d31 = Math.Sqrt((pointX123[2] - pointX123[0]) * (pointX123[2] - pointX123[0]) +
                              (pointY123[2] - pointY123[0]) * (pointY123[2] - pointY123[0]));

            double t12 = d12 / d23;
            double t23 = d31 / d23;
            double t31 = d12 / d31;
            double t32 = d23 / d31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12*=" + t12.ToString());
                cb.onReceiveDotTest("d23*=" + t23.ToString());
                cb.onReceiveDotTest("d31*=" + t31.ToString());
                cb.onReceiveDotTest("d32*=" + t32.ToString());
            }

            if (t12 > 3 && t23 < 2 && t31 > 3)
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT1 Fly 1");

                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }
            if (t12 > 3 && t23 > 3)
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT1 Fly 2");

                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }
            if (t12 / t32 > 75 && t23 / t32 > 75)
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT1 Fly 3");

                gFirstPtIndex = 1;
                gbPt1Fly = true;
            }

            t12 = d23 / d12;
            t23 = d23 / d31;
            t31 = d12 / d31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12**=" + t12.ToString());
                cb.onReceiveDotTest("d23**=" + t23.ToString());
                cb.onReceiveDotTest("d31**=" + t31.ToString());
            }

            if (t23 > 15 && t31 > 15)
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT2 Fly 1");

                gFirstPtIndex = 2;
                gbPt2Fly = true;
            }


            if (!gbPt1Fly && !gbPt2Fly)
            {
                t12 = d12 / d23;
                t23 = d31 / d23;


                g2ndAngle = AngleDifferent(PointsAngle(pointX123[0], pointY123[0], pointX123[1], pointY123[1]), PointsAngle(pointX123[1], pointY123[1], pointX123[2], pointY123[2]));

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("d12***=" + t12.ToString());
                    cb.onReceiveDotTest("d23***=" + t23.ToString());
                    cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                }

                if (g2ndAngle > 135)
                {
                    if (t12 > 3 && t23 > 3)
                    {
                        if (gbDebug1)
                            cb.onReceiveDotTest("PT1 Fly 4");

                        gFirstPtIndex = 1;
                        gbPt1Fly = true;
                    }
                    else
                    {
                        if (gbDebug1)
                            cb.onReceiveDotTest("PT2 Fly 2");

                        gFirstPtIndex = 2;
                        gbPt2Fly = true;
                    }
                }
            }

            gbFirst3DotsChecked = true;
        }

        /// <summary>
        /// Passes each packet of at least 62 bytes straight to ProcessEachDot without the
        /// first-three buffering; shorter packets are ignored.
        /// </summary>
        private void ProcessDots_New(byte[] txValue)
        {
            int dataLen = txValue.Length;
            if (dataLen >= 62)
                ProcessEachDot(txValue);
        }

        /// <summary>
        /// While no pen-down is active, packets with a zero x or y byte raise only up/down events.
        /// The first three other packets are copied into gtxtValue before CheckFirstPtValidate
        /// decides where replay starts. Only packets of at least 62 bytes are considered.
        /// </summary>
        private void ProcessDots(byte[] txValue)
        {
            int dataLen = txValue.Length;
            if (dataLen >= 62)
            {
                if (!gbFirstDown)
                {
                    // A zero x or y byte before pen-down produces only an up/down event: a nonzero
                    // low force byte 7 reports false, otherwise true, and the packet goes no
                    // further.
                    if ((txValue[3] & byte.MaxValue) <= 0 || (txValue[5] & byte.MaxValue) <= 0)
                    {
                        if ((txValue[7] & byte.MaxValue) > 0)
                        {
                            cb.onUpDown(false, gCount++);
                            if (gCount > 255)
                            {
                                gCount = 0;
                                return;
                            }
                        }
                        else
                        {
                            cb.onUpDown(true, gCount++);
                            if (gCount > 255)
                                gCount = 0;
                        }
                        return;
                    }

                    // Only bytes 0 to 16 are buffered, which covers every byte that
                    // ProcessEachDot_old and CheckFirstPtValidate read.
                    for (int j = 0; j < 17; j++)
                    {
                        gtxtValue[gFirstPtCount][j] = txValue[j];
                    }

                    // The first and second packets return after buffering; the third triggers the
                    // check.
                    gFirstPtCount++;
                    if (gFirstPtCount < 3)
                        return;
                    else if (gFirstPtCount == 3)
                    {
                        CheckFirstPtValidate();
                    }
                }

                // gbNormal false means the buffer still needs replay. One pen-down event is
                // raised, then packets from gFirstPtIndex to 2 go through ProcessEachDot, so index
                // 1 drops packet 0.
                if (!gbNormal)
                {
                    gbNormal = true;
                    gFirstPtCount = 0;

                    for (int k = gFirstPtIndex; k < 3; k++)
                    {
                        if (k == gFirstPtIndex)
                        {
                            cb.onUpDown(false, gCount++);
                            if (gCount > 255)
                                gCount = 0;
                        }
                        ProcessEachDot(gtxtValue[k]);
                    }
                }
                else
                {
                    ProcessEachDot(txValue);
                    // When pointZ is 0 after the call and gbFirstDown is false, gbNormal is
                    // cleared, so the next stroke is buffered and replayed again; gFirstPtCount
                    // was reset to 0 at replay.
                    if (pointZ == 0 && !gbFirstDown)
                    {
                        gbNormal = false;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards OID4 online packets without a length check or buffering.
        /// </summary>
        private void ProcessDots_OID4(byte[] txValue)
        {
            ProcessEachDot_OID4(txValue);
        }

        /// <summary>
        /// Offline data goes straight to GetOfflineDots; the OID4 form below does the same with
        /// GetOfflineDots_OID4.
        /// </summary>
        private void PenToApp_GetOfflineData(byte[] lpData)
        {
            GetOfflineDots(lpData);
        }

        private void PenToApp_GetOfflineData_OID4(byte[] lpData)
        {
            GetOfflineDots_OID4(lpData);
        }


        /// <summary>
        /// Decides whether an offline packet is kept, returning false to drop it. It tracks the
        /// previous point, direction, pressure and step size in gO-prefixed fields. A turn over 45
        /// against the previous direction drops the dot and arms a recheck on the next call. A step
        /// over 1.5 times the previous step plus 5 drops the dot, and when pressure has fallen away
        /// it appends one PEN_UP to gOfflineDot.
        /// </summary>
        private bool PreprocessOfflineDots(int index, byte[] lpData)
        {
            Dot dot = new Dot();
            dot.noteId = lpData[1] & byte.MaxValue;
            dot.pageId = lpData[2] & byte.MaxValue;
            dot.x = lpData[3] & byte.MaxValue;
            dot.fx = ((lpData[4] & byte.MaxValue) * 100) / 128;
            dot.y = lpData[5] & byte.MaxValue;
            dot.fy = ((lpData[6] & byte.MaxValue) * 100) / 128;

            int totalPageId = dot.noteId * 256 + dot.pageId;
            int plusY = totalPageId / 74;
            int plusX = totalPageId % 74;
            dot.x += plusX * 221;
            dot.y += plusY * 217;

            // dot.fx / 100 is integer division, so the fraction adds at most one whole unit to the
            // current point.
            gOCur_x = dot.x + dot.fx / 100;
            gOCur_y = dot.y + dot.fy / 100;

            dot.force = lpData[8] & byte.MaxValue;
            dot.force <<= 8;
            dot.force += lpData[7] & byte.MaxValue;

            gOCurPressure = dot.force;

            // While gbOPrePtExist is false, the dot is accepted and the previous-point and angle
            // state is left unchanged.
            if (gbOPrePtExist)
            {
                // The fly distance is the larger axis step, truncated, plus 3; a step of 4.6 by
                // 1.2 gives 7.
                gOCurFlyDistance = (int)Math.Max(Math.Abs(gOCur_x - gOPre_x), Math.Abs(gOCur_y - gOPre_y)) + 3;

                gOPressureDiff = gOCurPressure - gOPrePressure;

                if (gOPressureDiff < 0)
                {
                    gbOPressureDown = true;
                }
                else
                {
                    gbOPressureDown = false;
                }

                // The first step after a previous point only records its direction as both the
                // previous and the original angle, with no rejection test.
                if (!gbOPreAngleExist)
                {
                    gOPPreAngle = PointsAngle(gOPre_x, gOPre_y, gOCur_x, gOCur_y);
                    gOPre_x = gOCur_x;
                    gOPre_y = gOCur_y;
                    gOPOrgAngle = gOPPreAngle;
                    gbOPreAngleExist = true;

                    gOPrePressure = gOCurPressure;
                    gOPreFlyDistance = gOCurFlyDistance;
                }
                else
                {
                    // A turn over 45 rejects this dot and sets gbO12AngleFail. The old previous
                    // point is kept in gOPre1 and the rejected point becomes the previous point,
                    // so the next call can measure from both.
                    if (!gbO12AngleFail)
                    {
                        gOPCurAngle = PointsAngle(gOPre_x, gOPre_y, gOCur_x, gOCur_y);
                        int angleDiff = AngleDifferent(gOPCurAngle, gOPPreAngle);
                        if (angleDiff > 45)
                        {
                            gbODotInvalidate = true;
                            gbO12AngleFail = true;
                            gOPre1_x = gOPre_x;
                            gOPre1_y = gOPre_y;
                            gOPre_x = gOCur_x;
                            gOPre_y = gOCur_y;
                            gOPPreAngle = gOPCurAngle;

                            gOPrePressure = gOCurPressure;
                            gOPreFlyDistance = gOCurFlyDistance;

                            return false;
                        }
                    }
                    else
                    {
                        // On the call after an angle failure, two turns are compared: from the
                        // rejected point against the previous direction (goangleDiff1), and from
                        // the point before it against the original direction (goangleDiff2). If
                        // the older point gives the smaller or equal turn, its direction is used;
                        // otherwise gbOAddPrePtBack is set.
                        gbPreODotInvalidate = gbODotInvalidate;
                        // check if dot invalid 
                        gbODotInvalidate = false;
                        gOPCurAngle = PointsAngle(gOPre_x, gOPre_y, gOCur_x, gOCur_y);

                        goangleDiff1 = AngleDifferent(gOPCurAngle, gOPPreAngle);
                        gOPPre1Angle = PointsAngle(gOPre1_x, gOPre1_y, gOCur_x, gOCur_y);
                        goangleDiff2 = AngleDifferent(gOPPre1Angle, gOPOrgAngle);
                        // check dot invalid end

                        if (goangleDiff1 >= goangleDiff2)
                        {
                            gOPCurAngle = gOPPre1Angle;
                        }
                        else
                        {
                            gbPreODotInvalidate = false;
                            gbOAddPrePtBack = true;
                        }
                        gbO12AngleFail = false;
                    }


                    // Steps over 1.5 times the previous fly distance plus 5 are rejected; with a
                    // previous distance of 6 the limit is 6 * 3 / 2 + 5 = 14, so 15 is rejected.
                    if (gOCurFlyDistance > gOPreFlyDistance * 3 / 2 + 5)
                    {
                        gbOFlyDotInvalidate = true;

                        if (dot.force >= 0) //continue to check two condition
                        {
                            // A rejected jump also ends the stroke when force is zero, or when
                            // pressure has dropped by more than 200 to below 200;
                            // gbFirstOfflinePenUp allows one PEN_UP until it is cleared.
                            if (dot.force == 0 || (gbOPressureDown && (Math.Abs(gOPressureDiff) > 200) && gOCurPressure < 200))
                            {
                                if (!gbFirstOfflinePenUp)
                                {
                                    gFlyOfflinePtCount = 0;

                                    gbOfflineFirstDown = false;

                                    gPreOfflineDot.type = DotType.PEN_UP;
                                    gPreOfflineDot.force = 0;

                                    // gOfflineDotCount holds the capacity: when the write index
                                    // reaches it, the array grows by 64 before the dot is stored
                                    // at gOfflineDotIndex, which then advances.
                                    if (gOfflineDotCount == gOfflineDotIndex)
                                    {
                                        Array.Resize<Dot>(ref gOfflineDot, gOfflineDot.Length + 64);
                                        gOfflineDotCount += 64L;
                                    }
                                    Dot[] array3 = gOfflineDot;
                                    int index3;
                                    gOfflineDotIndex = (index3 = gOfflineDotIndex) + 1;
                                    array3[index3] = gPreOfflineDot;

                                    gbFirstOfflinePenUp = true;
                                }
                            }
                        }


                        return false;
                    }
                    else
                    {
                        // An accepted step becomes the reference point, direction, pressure and
                        // step size for the next call.
                        gOPre_x = gOCur_x;
                        gOPre_y = gOCur_y;

                        gOPPreAngle = gOPCurAngle;
                        gOPOrgAngle = gOPPreAngle;

                        gOPrePressure = gOCurPressure;
                        gOPreFlyDistance = gOCurFlyDistance;
                    }
                }
            }

            return true;
        }
    }
}
