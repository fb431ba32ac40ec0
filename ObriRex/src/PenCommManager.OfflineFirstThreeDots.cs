/*
 * Checks the first three dots of an offline stroke and flags any that look like a stray reading in
 * gbFirstOfflineDotsFly. It converts each dot's fixed-point position, measures the three pairwise
 * distances and the change of direction at the middle dot, then runs a chain of ratio tests that
 * can reject point 0, 1 or 2. The first test may instead snap point 0 onto the line through points
 * 1 and 2 and keep it. The results go to shared fields: gFirstPtIndex, the gOSPtX/gOSPtY buffer
 * with its count gOSPtCnt, the kept dot's angle, and gbFirst3DotsChecked.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Expects gFirstOfflineDots[0..2] and gOSPtX/gOSPtY[0..2] to hold the same three dots
        /// before it is called. Every exit, including the three early returns, sets
        /// gbFirst3DotsChecked.
        /// </summary>
        private void CheckFirstOfflinePtValidate_SplitData()
        {
            int lI;

            int[] offlangle = new int[3];

            // gbFirstOfflineDotsFly needs at least four entries; only entries 0 to 2 are cleared
            // by the loop and tested below.
            gbFirstOfflineDotsFly[3] = true;
            for (lI = 0; lI < 3; lI++)
            {
                // Positions are whole units plus 1/128 fractions, for example x=10 and fx=64 give
                // 10.5.
                OfflinepointX123[lI] = (float)gFirstOfflineDots[lI].x + (float)((float)gFirstOfflineDots[lI].fx / 128.0f);
                OfflinepointY123[lI] = (float)gFirstOfflineDots[lI].y + (float)((float)gFirstOfflineDots[lI].fy / 128.0f);
                offlangle[lI] = gFirstOfflineDots[lI].angle;
                gbFirstOfflineDotsFly[lI] = false;

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("i=" + lI.ToString() + ", PT_X=" + OfflinepointX123[lI].ToString()
                    + ", PT_Y=" + OfflinepointY123[lI].ToString());
                }
            }

            int tmpAngle;

            // Each value compares one pair of raw angle readings; the branches below pick one
            // reading from the pair with the smallest difference, with ties going to the pair of
            // dots 0 and 1.
            int angle01 = AngleDifferent(offlangle[0], offlangle[1]);
            int angle12 = AngleDifferent(offlangle[1], offlangle[2]);
            int angle20 = AngleDifferent(offlangle[2], offlangle[0]);

            // g2ndAngle compares the direction from dot 0 to dot 1 with the direction from dot 1
            // to dot 2, so a large value means the path bends sharply at dot 1.
            g2ndAngle = AngleDifferent(PointsAngle(OfflinepointX123[0], OfflinepointY123[0], OfflinepointX123[1], OfflinepointY123[1]), PointsAngle(OfflinepointX123[1],OfflinepointY123[1],OfflinepointX123[2],OfflinepointY123[2]));

            // The dot counter wraps modulo 247, so adding 247 keeps the gap positive, for example
            // counts 245 then 3 give (3+247-245)%247 = 5.
            long diftime = (gFirstOfflineDots[1].count + 247 - gFirstOfflineDots[0].count) % 247;

            if (angle01 <= angle12)
            {
                if (angle01 <= angle20)
                {
                    tmpAngle = offlangle[0];
                }
                else
                {
                    tmpAngle = offlangle[2];
                }
            }
            else
            {
                if (angle12 <= angle20)
                {
                    tmpAngle = offlangle[1];
                }
                else
                {
                    // This branch is reached only when pair 2-0 is the closest, so it takes dot
                    // 0's reading from that pair.
                    tmpAngle = offlangle[0];
                }
            }

            gbNormal = false;
            // gFirstPtIndex ends as the 1-based number of the last dot marked as a stray, or 0
            // when none is marked.
            gFirstPtIndex = 0;

            double dist12 = Math.Sqrt(((OfflinepointX123[1] - OfflinepointX123[0]) * (OfflinepointX123[1] - OfflinepointX123[0]))
                + ((OfflinepointY123[1] - OfflinepointY123[0]) * (OfflinepointY123[1] - OfflinepointY123[0])));

            double dist23 = Math.Sqrt(((OfflinepointX123[2] - OfflinepointX123[1]) * (OfflinepointX123[2] - OfflinepointX123[1]))
                + ((OfflinepointY123[2] - OfflinepointY123[1]) * (OfflinepointY123[2] - OfflinepointY123[1])));

            double dist31 = Math.Sqrt(((OfflinepointX123[2] - OfflinepointX123[0]) * (OfflinepointX123[2] - OfflinepointX123[0]))
                + ((OfflinepointY123[2] - OfflinepointY123[0]) * (OfflinepointY123[2] - OfflinepointY123[0])));

            // From here on, dist12 holds the per-count step, and every later ratio in the
            // three-dot tests uses this scaled value.
            dist12 = dist12 / diftime;
            double d12 = dist12 / dist23;
            double d23 = dist31 / dist23;
            double d31 = dist12 / dist31;
            double d32 = dist23 / dist31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12*=" + d12.ToString());
                cb.onReceiveDotTest("d23*=" + d23.ToString());
                cb.onReceiveDotTest("d31*=" + d31.ToString());
                cb.onReceiveDotTest("d32*=" + d32.ToString());
            }

            // Dot 0 is suspect when it lies much farther from dot 1 than dots 1 and 2 lie from
            // each other. The dist23 floor keeps two nearly coincident dots from inflating the
            // ratios.
            if ((d12 > 3.0f && d23 > 3.0f && g2ndAngle > 45 && dist23 > 0.08) || (d12 > 15 && d23 > 15 && dist23 > 0.08))
            {
                if (gbDebug1)
                {
                    cb.onReceiveDotTest("PT1 Got Problem");
                }

                // When the three X values match, the three Y values match, dots 1 and 2 coincide,
                // or the turn is nearly straight or nearly reversed, there is no usable line to
                // project onto, so dot 0 is dropped. The later tests still run.
                if ((OfflinepointX123[0] == OfflinepointX123[1] && OfflinepointX123[1] == OfflinepointX123[2])
                    || (OfflinepointY123[0] == OfflinepointY123[1] && OfflinepointY123[1] == OfflinepointY123[2])
                    || (OfflinepointX123[1] == OfflinepointX123[2] && OfflinepointY123[1] == OfflinepointY123[2])
                    || (g2ndAngle < 20 || g2ndAngle > 160)
                    )
                {
                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("PT1 Fly 2");
                    }
                    gFirstPtIndex = 1;
                    gbFirstOfflineDotsFly[0] = true;
                }
                else
                {
                    // Builds the line y = a·x + b through dots 1 and 2. A vertical segment uses a
                    // tiny denominator, which makes the slope very steep instead of dividing by
                    // zero.
                    double slop_a, slop_b;
                    if (OfflinepointX123[1] == OfflinepointX123[2])
                    {
                        slop_a = (OfflinepointY123[2] - OfflinepointY123[1] )/ .000001;
                    }
                    else
                    {
                    slop_a = (OfflinepointY123[2] - OfflinepointY123[1])
                        / (OfflinepointX123[2] - OfflinepointX123[1]);
                    }

                    slop_b = OfflinepointY123[1] - slop_a * OfflinepointX123[1];

                    double Rx, Ry;
                    // Ry is the line's Y at dot 0's X, and Rx is the line's X at dot 0's Y.
                    Ry = slop_a * OfflinepointX123[0] + slop_b;
                    Rx = (OfflinepointY123[0] - slop_b) / slop_a;

                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("a=" + slop_a.ToString());
                        cb.onReceiveDotTest("b=" + slop_b.ToString());
                        cb.onReceiveDotTest("Rx=" + Rx.ToString());
                        cb.onReceiveDotTest("Ry=" + Ry.ToString());
                    }

                    int ix, fx, iy, fy;

                    // Only the coordinate that needs the smaller shift is moved, so dot 0 lands on
                    // the line with the least correction.
                    if (Math.Abs(OfflinepointX123[0] - Rx) > Math.Abs(OfflinepointY123[0] - Ry))
                    {
                        // Writes the value back in the same fixed-point form. For Ry = 12.3 this
                        // gives iy = 12 and fy = 38; for Ry = -1.5 it gives -1 and -64, which
                        // recombine to -1.5.
                        iy = (int)Math.Truncate(Ry);
                        fy = (int)((Ry - (float)iy) * 128);
                        gFirstOfflineDots[0].y = iy;
                        gFirstOfflineDots[0].fy = fy;

                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("iy=" + iy.ToString());
                            cb.onReceiveDotTest("fy=" + fy.ToString());
                        }
                    }
                    else
                    {
                        ix = (int)Math.Truncate(Rx);
                        fx = (int)((Rx - (float)ix) * 128);
                        gFirstOfflineDots[0].x = ix;
                        gFirstOfflineDots[0].fx = fx;

                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("ix=" + ix.ToString());
                            cb.onReceiveDotTest("fx=" + fx.ToString());
                        }
                    }

                    // Reads the corrected dot 0, where only one axis has changed, to test whether
                    // the snap made it plausible.
                    float tpx = (float)gFirstOfflineDots[0].x + (float)((float)gFirstOfflineDots[0].fx / 128.0f);
                    float tpy = (float)gFirstOfflineDots[0].y + (float)((float)gFirstOfflineDots[0].fy / 128.0f);

                    double tpdelt = Math.Sqrt((OfflinepointX123[1] - tpx) * (OfflinepointX123[1] - tpx)
                        + (OfflinepointY123[1] - tpy) * (OfflinepointY123[1] - tpy));

                    // If the snapped dot is still more than three dot1–dot2 gaps away from dot 1,
                    // it is dropped, and the point buffer shifts down so that dots 1 and 2 occupy
                    // slots 0 and 1.
                    if (tpdelt / dist23 > 3.0)
                    {
                        gbFirstOfflineDotsFly[0] = true;
                        gFirstOfflineDots[1].angle = tmpAngle;
                        gFirstPtIndex = 1;
                        gOSPtX[0] = gOSPtX[1];
                        gOSPtY[0] = gOSPtY[1];
                        gOSPtX[1] = gOSPtX[2];
                        gOSPtY[1] = gOSPtY[2];
                        gOSPtCnt = 2;
                    }
                    else
                    {
                        gFirstOfflineDots[0].angle = tmpAngle;
                    }

                    // Gives tmpAngle to the first dot that was kept.
                    for (lI = 0; lI < 3; lI++)
                    {
                        if (gbFirstOfflineDotsFly[lI] != true)
                        {
                            gFirstOfflineDots[lI].angle = tmpAngle;
                            break;
                        }
                    }

                    // This path skips all the tests below.
                    gbFirst3DotsChecked = true;
                    return;
                }
            }

            // Here dist31 is small compared with both other gaps when dots 0 and 2 sit together
            // and dot 1 lies away from both, so dot 1 is treated as the stray. Unlike the first
            // test, this one has no distance floor.
            d12 = dist23 / dist12;
            d23 = dist23 / dist31;
            d31 = dist12 / dist31;

            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12**=" + d12.ToString());
                cb.onReceiveDotTest("d23**=" + d23.ToString());
                cb.onReceiveDotTest("d31**=" + d31.ToString());
            }

            if ((d23 > 3.0f && d31 > 3.0f && g2ndAngle > 45) || (d23 > 15 && d31 > 15))
            {
                if (gbDebug1)
                {
                    cb.onReceiveDotTest("PT2 Fly 1");
                }
                gFirstPtIndex = 2;
                gbFirstOfflineDotsFly[1] = true;
            }

            // This test runs only when neither dot 0 nor dot 1 has been dropped. A turn above 135
            // means the path nearly reverses at dot 1; dot 0 is blamed when it is far from the
            // other two, and dot 1 otherwise.
            if (!gbFirstOfflineDotsFly[0] && !gbFirstOfflineDotsFly[1])
            {
                // Check Angle
                
                d12 = dist12 / dist23;
                d23 = dist31 / dist23;

                g2ndAngle = AngleDifferent(PointsAngle(OfflinepointX123[0], OfflinepointY123[0], OfflinepointX123[1], OfflinepointY123[1]), PointsAngle(OfflinepointX123[1], OfflinepointY123[1], OfflinepointX123[2], OfflinepointY123[2]));

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("d12***=" + d12.ToString());
                    cb.onReceiveDotTest("d32***=" + d32.ToString());
                    cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                }

                if (g2ndAngle > 135)
                {
                    if (d12 > 3.0 && d23 > 3.0)
                    {
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("PT1 Fly 4");
                        }
                        gFirstPtIndex = 1;
                        gbFirstOfflineDotsFly[0] = true;
                    }
                    else
                    {
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("PT2 Fly 2");
                        }
                        gFirstPtIndex = 2;
                        gbFirstOfflineDotsFly[1] = true;
                    }
                }
            }

            // Here dot 2 stands apart from dots 0 and 1. It is flagged only while
            // gbFirstOfflineDotsUp is set, and this test runs even if an earlier one has already
            // flagged a dot.
            double d21 = dist23 / dist12;
            d31 = dist31 / dist12;
            if ((d21 > 3.0f && d31 > 3.0f && g2ndAngle > 45) || (d21 > 15 && d31 > 15))
            {
                if (gbFirstOfflineDotsUp)
                {
                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("PT3 Fly 1");
                    }
                    gFirstPtIndex = 3;
                    gbFirstOfflineDotsFly[2] = true;
                }
            }


            // These two blocks keep the point buffer in step with the flags. If dots 0 and 1 are
            // both dropped, the first shift gives [1,2,2] and the second moves slot 2 into slot 1,
            // leaving dot 2 in slot 1.
            if (gbFirstOfflineDotsFly[0])
            {
                gOSPtX[0] = gOSPtX[1];
                gOSPtY[0] = gOSPtY[1];
                gOSPtX[1] = gOSPtX[2];
                gOSPtY[1] = gOSPtY[2];
                gOSPtCnt = 2;
            }

            if (gbFirstOfflineDotsFly[1])
            {
                gOSPtX[1] = gOSPtX[2];
                gOSPtY[1] = gOSPtY[2];
                gOSPtCnt = 2;
            }

            if (gbFirstOfflineDotsFly[2] && gbFirstOfflineDotsUp)
            {
                gOSPtCnt = 2;
            }
            
            // Gives tmpAngle to the first kept dot. If all three are flagged, no dot gets it.
            for (lI = 0; lI < 3; lI++)
            {
                if (gbFirstOfflineDotsFly[lI] != true)
                {
                    gFirstOfflineDots[lI].angle = tmpAngle;
                    break;
                }
            }
            
            // This final check runs only when all three dots are kept and gbFirstOfflineDotsUp is
            // set. It judges dot 2 from the buffered points, using the configured angle, ratio and
            // distance thresholds.
            if (!gbFirstOfflineDotsFly[0] && !gbFirstOfflineDotsFly[1] && !gbFirstOfflineDotsFly[2] && gbFirstOfflineDotsUp)
            {
                double tt7 = 0.0f;

                gOSPtCnt = 3;

                gOAngleDiff[0] = AngleDifferent(PointsAngle(gOSPtX[0], gOSPtY[0], gOSPtX[1], gOSPtY[1])
                    , PointsAngle(gOSPtX[1], gOSPtY[1], gOSPtX[2], gOSPtY[2]));

                dist12 = Math.Sqrt(((gOSPtX[1] - gOSPtX[0]) * (gOSPtX[1] - gOSPtX[0]))
                    + ((gOSPtY[1] - gOSPtY[0]) * (gOSPtY[1] - gOSPtY[0])));

                // A zero gap is replaced by a tiny one, so the ratio tt7 below never divides by
                // zero.
                if (dist12 == 0)
                {
                    dist12 = .000001;
                }

                dist23 = Math.Sqrt(((gOSPtX[2] - gOSPtX[1]) * (gOSPtX[2] - gOSPtX[1]))
                    + ((gOSPtY[2] - gOSPtY[1]) * (gOSPtY[2] - gOSPtY[1])));

                // The second step is scaled by gMCounterDiff, so tt7 compares the speed of dot 2's
                // step with the length of the first step.
                dist23 = dist23 / gMCounterDiff;
                if (dist23 == 0)
                {
                    dist23 = .000001;
                }

                tt7 = dist23 / dist12;

                if (gbDebug)
                {
                    cb.onReceiveDotTest("C gThresholdAngle=" + gThresholdAngle.ToString());
                    cb.onReceiveDotTest("C dist1=" + dist12.ToString());
                    cb.onReceiveDotTest("C dist2=" + dist23.ToString());
                    cb.onReceiveDotTest("C dtimes=" + tt7.ToString());
                    cb.onReceiveDotTest("C gOAngleDiff[0]=" + gOAngleDiff[0].ToString());
                    cb.onReceiveDotTest("C gMCounter=" + gMCounter.ToString());
                    cb.onReceiveDotTest("C CounterDiff=" + gMCounterDiff.ToString());
                }

                // With a gentle turn, dot 2 is kept when its step is slow or short. Otherwise (C2)
                // it is dropped.
                if (gOAngleDiff[0] < gThresholdAngle)
                {
                    if (tt7 < gThresholdTimes || dist23 < gThresholdDist)
                    {
                        // Even inside the keep branch, dot 2 is dropped when the ratio is at least
                        // twice gThresholdTimes and the first step exceeds 0.1. With a positive
                        // threshold, this can happen only when the dist23 test admitted the dot.
                        if (tt7 > gThresholdTimes * 2 && dist12 > 0.1)
                        {
                            if (gbDebug)
                            {
                                cb.onReceiveDotTest("C0");
                            }

                            gbFirst3DotsChecked = true;
                            gbFirstOfflineDotsFly[2] = true;
                            gOSPtCnt = 2;
                            return;
                        }

                        gbFirstOfflineDotsFly[2] = false;
                        gOSPtCnt = 3;

                        if (gbDebug)
                        {
                            cb.onReceiveDotTest("C1");
                        }
                    }
                    else
                    {
                        if (gbDebug)
                        {
                            cb.onReceiveDotTest("C2");
                        }

                        gbFirst3DotsChecked = true;
                        gbFirstOfflineDotsFly[2] = true;
                        gOSPtCnt = 2;
                        return;
                    }
                }
                else
                {
                    // A turn at or above gThresholdAngle drops dot 2, but unlike the C0 and C2
                    // paths this one falls through to the final flag.
                    gbFirstOfflineDotsFly[2] = true;
                    gOSPtCnt = 2;
                }
            }
            gbFirst3DotsChecked = true;
        }
    }
}
