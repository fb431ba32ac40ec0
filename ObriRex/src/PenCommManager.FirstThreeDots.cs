/*
 * Judges the first three dots of a stroke, held in gFirstDots, and marks in gbFirstDotsFly any dot
 * that sits far from the other two. Positions are rebuilt from whole and 1/128 fraction parts.
 * Distance ratios and the turning angle at the middle dot are then tested in turn for dot 0, dot 1
 * and dot 2, and a far first dot may instead be pulled onto the line through dots 1 and 2. The
 * method also picks a start angle for the first kept dot, compacts the gSPtX/gSPtY points and sets
 * gSPtCnt. Every exit sets gbFirst3DotsChecked.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Reads gFirstDots, gSPtX/gSPtY, gMCounterDiff and the threshold fields. Writes the fly
        /// flags, gFirstPtIndex, g2ndAngle, gSPtCnt, gAngleDiff[0], and the angle and position
        /// fields of gFirstDots.
        /// </summary>
        private void CheckFirstPtValidate_SplitData()
        {
            int i = 0;
            int[] angle = new int[3];
            double d12, d23, d31, d12_t, d32_t, ddd1, ddd3, ddd2, d13_t;
            int CntDiff;

            // Slot 3 of the flag array is set here and is not changed by this line again. Only
            // slots 0 to 2 are judged below, and the loop clears them first.
            this.gbFirstDotsFly[3] = true;
            for (i = 0; i < 3; i++)
            {
                // Each position is the whole part plus a fraction in 1/128 steps, e.g. x=10 and
                // fx=32 give 10.25.
                this.pointX123[i] = (this.gFirstDots[i].x + this.gFirstDots[i].fx / 128.0f);
                this.pointY123[i] = (this.gFirstDots[i].y + this.gFirstDots[i].fy / 128.0f);
                angle[i] = this.gFirstDots[i].angle;

                this.gbFirstDotsFly[i] = false;

                if (this.gbDebug1)
                {
                    cb.onReceiveDotTest("i=" + i.ToString() + ", PT_X=" + this.pointX123[i].ToString() + ", PT_Y=" + this.pointY123[i].ToString());
                }
            }
            int gFirstAngle = 256;
            // These are the differences between each pair of dots' own angle fields. The pair with
            // the smallest difference supplies the start angle chosen below.
            double diffAngle12 = AngleDifferent(angle[0], angle[1]);
            double diffAngle23 = AngleDifferent(angle[1], angle[2]);
            double diffAngle31 = AngleDifferent(angle[2], angle[0]);
            // Turning at dot 1: the AngleDifferent result between the direction from dot 0 to dot
            // 1 and the direction from dot 1 to dot 2.
            this.g2ndAngle = AngleDifferent(PointsAngle(this.pointX123[0], this.pointY123[0], this.pointX123[1], this.pointY123[1]), PointsAngle(this.pointX123[1], this.pointY123[1], this.pointX123[2], this.pointY123[2]));

            // Counter steps from dot 0 to dot 1, wrapping at 247: counts 245 then 2 give
            // (247+2-245)%247 = 4.
            CntDiff = (247 + this.gFirstDots[1].count - this.gFirstDots[0].count) % 247;
            // The angle comes from the pair whose angles agree best. When pair 3-1 is smallest,
            // the first branch takes angle[2] and the second takes angle[0], both from that pair.
            if (diffAngle12 <= diffAngle23)
            {
                if (diffAngle12 <= diffAngle31)
                    gFirstAngle = angle[0];
                else
                    gFirstAngle = angle[2];
            }
            else
            {
                if (diffAngle23 <= diffAngle31)
                    gFirstAngle = angle[1];
                else
                    gFirstAngle = angle[0];
            }

            this.gbNormal = false;
            // Some checks below that flag dot 0, 1 or 2 set this to 1, 2 or 3, and a later check
            // can overwrite an earlier value.
            this.gFirstPtIndex = 0;
            d12 = System.Math.Sqrt((double)((this.pointX123[1] - this.pointX123[0]) * (this.pointX123[1] - this.pointX123[0]) + (this.pointY123[1] - this.pointY123[0]) * (this.pointY123[1] - this.pointY123[0])));
            d23 = System.Math.Sqrt((double)((this.pointX123[2] - this.pointX123[1]) * (this.pointX123[2] - this.pointX123[1]) + (this.pointY123[2] - this.pointY123[1]) * (this.pointY123[2] - this.pointY123[1])));
            d31 = System.Math.Sqrt((double)((this.pointX123[2] - this.pointX123[0]) * (this.pointX123[2] - this.pointX123[0]) + (this.pointY123[2] - this.pointY123[0]) * (this.pointY123[2] - this.pointY123[0])));

            // From here on, d12 is the distance per counter step, so dots several counts apart are
            // compared by their per-step gap. d23 and d31 stay raw.
            d12 = d12 / CntDiff;

            d12_t = d12 / d23;
            d32_t = d31 / d23;
            ddd1 = d12 / d31;
            ddd3 = d23 / d31;

            // Debug output only. The ddd1 and ddd3 values from just above feed no decision.
            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12*=" + d12_t.ToString());
                cb.onReceiveDotTest("d23*=" + d32_t.ToString());
                cb.onReceiveDotTest("d31*=" + ddd1.ToString());
                cb.onReceiveDotTest("d32*=" + ddd3.ToString());
            }
            // Dot 0 is suspect when it is over 3 times as far from dots 1 and 2 as they are from
            // each other and the turn exceeds 45, or over 15 times as far at any turn. Both cases
            // require dots 1 and 2 to be more than 0.08 apart.
            if ((d12_t > 3 && d32_t > 3 && this.g2ndAngle > 45 && d23 > 0.08) || (d12_t > 15 && d32_t > 15 && d23 > 0.08))
            {
                if (gbDebug1)
                    cb.onReceiveDotTest("PT1 Got Problem");

                // No line fit is tried when the three dots share an x or a y, when dots 1 and 2
                // coincide, or when the turn is under 20 or over 160. In that case dot 0 is
                // flagged, and the later checks still run.
                if ((this.pointX123[0] == this.pointX123[1]) && (this.pointX123[1] == this.pointX123[2])
                    || (this.pointY123[0] == this.pointY123[1]) && (this.pointY123[1] == this.pointY123[2])
                    || (this.pointX123[1] == this.pointX123[2]) && (this.pointY123[1] == this.pointY123[2])
                    || (this.g2ndAngle < 20) || (this.g2ndAngle > 160)
                    )
                {
                    if (this.gbDebug1)
                    {
                        cb.onReceiveDotTest("PT1 Fly 2");
                    }
                    this.gFirstPtIndex = 1;
                    this.gbFirstDotsFly[0] = true;
                }
                else
                {
                    double a;
                    // Slope of the line through dots 1 and 2. A vertical line divides by 0.000001
                    // instead of zero, giving a very steep slope.
                    if ((this.pointX123[2] - this.pointX123[1]) != 0)
                    {
                        a = (pointY123[2] - pointY123[1]) / (pointX123[2] - pointX123[1]);
                    }
                    else
                    {
                        a = (pointY123[2] - pointY123[1]) / 0.000001;
                    }

                    double b = pointY123[1] - a * pointX123[1];

                    // ay is the line's y at dot 0's x, and ax is the line's x at dot 0's y. If a
                    // is 0, ax is infinite, so the y correction below is chosen.
                    double ay = a * pointX123[0] + b;
                    double ax = (pointY123[0] - b) / a;

                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("a=" + a.ToString());
                        cb.onReceiveDotTest("b=" + b.ToString());
                        cb.onReceiveDotTest("Rx=" + ax.ToString());
                        cb.onReceiveDotTest("Ry=" + ay.ToString());
                    }

                    // Dot 0 is moved along whichever axis needs the smaller shift to reach the
                    // line. A larger x gap snaps y to ay; otherwise x is snapped to ax.
                    if (Math.Abs(pointX123[0] - ax) > Math.Abs(pointY123[0] - ay))
                    {
                        int iy = (int)System.Math.Truncate(ay);
                        // The value is split back into whole and 1/128 parts by truncating toward
                        // zero. For example, 12.5 gives 12 and 64, and -1.25 gives -1 and -32;
                        // both rebuild the same value.
                        int fy = (int)System.Math.Truncate((ay - iy) * 128.0);
                        this.gFirstDots[0].y = iy;
                        this.gFirstDots[0].fy = fy;
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("iy=" + iy.ToString());
                            cb.onReceiveDotTest("fy=" + fy.ToString());
                        }
                    }
                    else
                    {
                        int ix = (int)System.Math.Truncate(ax);
                        int fx = (int)System.Math.Truncate((ax - ix) * 128.0);
                        this.gFirstDots[0].x = ix;
                        this.gFirstDots[0].fx = fx;
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("ix=" + ix.ToString());
                            cb.onReceiveDotTest("fx=" + fx.ToString());
                        }
                    }

                    // pointX123 and pointY123 still hold the old dot 0 position. Only
                    // gFirstDots[0] holds the corrected one.
                    float gxx = (this.gFirstDots[0].x + this.gFirstDots[0].fx / 128.0f);
                    float gyy = (this.gFirstDots[0].y + this.gFirstDots[0].fy / 128.0f);

                    double dist1 = System.Math.Sqrt((double)((this.pointX123[1] - gxx) * (this.pointX123[1] - gxx) + (this.pointY123[1] - gyy) * (this.pointY123[1] - gyy)));

                    // If even the corrected dot 0 lies more than 3 times d23 from dot 1, it is
                    // dropped. Dot 1 then takes the start angle, and the saved points shift left
                    // so that two remain.
                    if (dist1 / d23 > 3)
                    {
                        this.gbFirstDotsFly[0] = true;
                        this.gFirstDots[1].angle = gFirstAngle;
                        this.gFirstPtIndex = 1;
                        this.gSPtX[0] = this.gSPtX[1];
                        this.gSPtY[0] = this.gSPtY[1];
                        this.gSPtX[1] = this.gSPtX[2];
                        this.gSPtY[1] = this.gSPtY[2];
                        gSPtCnt = 2;
                    }
                    else
                    {
                        this.gFirstDots[0].angle = gFirstAngle;
                    }

                    // Gives the start angle to the first dot that is not marked.
                    for (i = 0; i < 3; i++)
                    {
                        if (this.gbFirstDotsFly[i] == false)
                        {
                            this.gFirstDots[i].angle = gFirstAngle;
                            break;
                        }
                    }
                    // This path returns early, so the dot 1 and dot 2 checks below do not run
                    // after a line fit.
                    this.gbFirst3DotsChecked = true;
                    return;
                }
            }

            d12_t = d23 / d12;
            d32_t = d23 / d31;
            ddd1 = d12 / d31;
            if (gbDebug1)
            {
                cb.onReceiveDotTest("d12**=" + d12_t.ToString());
                cb.onReceiveDotTest("d23**=" + d32_t.ToString());
                cb.onReceiveDotTest("d31**=" + ddd1.ToString());
            }
            // Dot 1 is flagged when it is over 3 times farther from each of dots 0 and 2 than d12
            // is (with a turn over 45), or over 15 times farther at any turn.
            if ((d32_t > 3.0 && ddd1 > 3.0 && this.g2ndAngle > 45) || (d32_t > 15 && ddd1 > 15))
            {
                if (gbDebug1)
                {
                    cb.onReceiveDotTest("PT2 Fly 1");
                }
                this.gFirstPtIndex = 2;
                this.gbFirstDotsFly[1] = true;
            }

            // When neither dot 0 nor dot 1 is flagged, a near-reversal at dot 1 (turn over 135)
            // gets a test with no 45 limit, and dot 0 is tried first. g2ndAngle is recomputed from
            // unchanged points, so its value is the same as before.
            if (!this.gbFirstDotsFly[0] && !this.gbFirstDotsFly[1])
            {
                d12_t = d12 / d23;
                ddd3 = d31 / d23;
                d32_t = d23 / d31;
                d13_t = d12 / d31;
                this.g2ndAngle = AngleDifferent(PointsAngle(this.pointX123[0], this.pointY123[0], this.pointX123[1], this.pointY123[1]), PointsAngle(this.pointX123[1], this.pointY123[1], this.pointX123[2], this.pointY123[2]));

                if (gbDebug1)
                {
                    cb.onReceiveDotTest("d12***=" + d12_t.ToString());
                    cb.onReceiveDotTest("d32***=" + ddd3.ToString());
                    cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                }
                if (this.g2ndAngle > 135)
                {
                    if ((d12_t > 3.0 && ddd3 > 3.0 && d23 > 0.08))
                    {
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("PT1 Fly 4");
                            cb.onReceiveDotTest("d12***=" + d12_t.ToString());
                            cb.onReceiveDotTest("d32***=" + d32_t.ToString());
                            cb.onReceiveDotTest("dist1**=" + d12.ToString());
                            cb.onReceiveDotTest("dist3**=" + d31.ToString());
                            cb.onReceiveDotTest("dist2**=" + d23.ToString());
                            cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                        }
                        this.gbFirstDotsFly[0] = true;
                    }
                    else if ((d32_t > 3 && d13_t > 3 && d31 > 0.08))
                    {
                        if (gbDebug1)
                        {
                            cb.onReceiveDotTest("PT2 Fly 4");
                            cb.onReceiveDotTest("d13***=" + d13_t.ToString());
                            cb.onReceiveDotTest("d23***=" + d32_t.ToString());
                            cb.onReceiveDotTest("dist1**=" + d12.ToString());
                            cb.onReceiveDotTest("dist2**=" + d23.ToString());
                            cb.onReceiveDotTest("dist3**=" + d31.ToString());
                            cb.onReceiveDotTest("g2ndAngle***=" + g2ndAngle.ToString());
                        }
                        this.gbFirstDotsFly[1] = true;
                    }
                }
            }

            ddd2 = d23 / d12;
            ddd1 = d31 / d12;
            // Dot 2 is far when d23 and d31 both exceed d12 (per counter step) by the same ratios
            // as above. It is flagged only when gbFirstDotsUp is set.
            if ((ddd2 > 3.0 && ddd1 > 3.0 && this.g2ndAngle > 45) || (ddd2 > 15 && ddd1 > 15))
            {
                if (gbFirstDotsUp == true)
                {
                    if (gbDebug1)
                    {
                        cb.onReceiveDotTest("PT3 Fly 1");
                    }
                    this.gFirstPtIndex = 3;
                    this.gbFirstDotsFly[2] = true;
                }
            }

            // The saved points are compacted to drop a flagged dot. Dropping dot 0 shifts both
            // later points left, and dropping dot 1 moves point 2 into slot 1. A flagged dot 2
            // only lowers the count to 2.
            if (this.gbFirstDotsFly[0])
            {
                this.gSPtX[0] = this.gSPtX[1];
                this.gSPtY[0] = this.gSPtY[1];
                this.gSPtX[1] = this.gSPtX[2];
                this.gSPtY[1] = this.gSPtY[2];
                gSPtCnt = 2;
            }
            if (this.gbFirstDotsFly[1])
            {
                this.gSPtX[1] = this.gSPtX[2];
                this.gSPtY[1] = this.gSPtY[2];
                gSPtCnt = 2;
            }
            if (this.gbFirstDotsFly[2] && gbFirstDotsUp)
            {
                gSPtCnt = 2;
            }
            // The start angle goes to the first kept dot. If all three dots are flagged, no dot
            // receives it.
            for (i = 0; i < 3; i++)
            {
                if (this.gbFirstDotsFly[i] == false)
                {
                    this.gFirstDots[i].angle = gFirstAngle;
                    break;
                }
            }

            // With all three dots kept and gbFirstDotsUp set, dot 2 is tested again on the saved
            // points. The variables are reused: d12 is the first segment, d31 is the second
            // segment per gMCounterDiff step, and d23 is their ratio. Zero lengths are raised to
            // 0.000001 before the ratio is taken.
            if (this.gbFirstDotsFly[0] == false && this.gbFirstDotsFly[1] == false && this.gbFirstDotsFly[2] == false && gbFirstDotsUp == true)
            {
                d23 = 0.0;
                gSPtCnt = 3;
                gAngleDiff[0] = AngleDifferent(PointsAngle(gSPtX[0], gSPtY[0], gSPtX[1], gSPtY[1]), PointsAngle(gSPtX[1], gSPtY[1], gSPtX[2], gSPtY[2]));

                d12 = System.Math.Sqrt((float)((gSPtX[1] - gSPtX[0]) * (gSPtX[1] - gSPtX[0]) + (gSPtY[1] - gSPtY[0]) * (gSPtY[1] - gSPtY[0])));
                if (d12 == 0)
                {
                    d12 = 0.000001;
                }
                d31 = System.Math.Sqrt((float)((gSPtX[2] - gSPtX[1]) * (gSPtX[2] - gSPtX[1]) + (gSPtY[2] - gSPtY[1]) * (gSPtY[2] - gSPtY[1])));
                d31 = d31 / gMCounterDiff;
                if (d31 == 0)
                {
                    d31 = 0.000001;
                }
                d23 = d31 / d12;
                if (gbDebug)
                {
                    cb.onReceiveDotTest("C gThresholdAngle=" + gThresholdAngle.ToString());
                    cb.onReceiveDotTest("C dist1=" + d12.ToString());
                    cb.onReceiveDotTest("C dist2=" + d31.ToString());
                    cb.onReceiveDotTest("C dtimes=" + d23.ToString());
                    cb.onReceiveDotTest("C gAngleDiff[0]=" + gAngleDiff[0].ToString());
                    cb.onReceiveDotTest("C gMCounter=" + gMCounter.ToString());
                    cb.onReceiveDotTest("C CounterDiff=" + gMCounterDiff.ToString());
                }

                // A turn at or above gThresholdAngle flags dot 2 at once. Below that turn, dot 2
                // is kept when the second step is short, meaning a ratio under gThresholdTimes or
                // a length under gThresholdDist. The exception is a ratio still above twice
                // gThresholdTimes with a first step over 0.1. A second step that is long by both
                // measures flags dot 2.
                if (gAngleDiff[0] < this.gThresholdAngle)
                {
                    if (d23 < this.gThresholdTimes || d31 < gThresholdDist)
                    {
                        if (d23 > this.gThresholdTimes * 2 && d12 > 0.1)
                        {
                            // Only the debug message depends on gbDebug. The braced block after it
                            // runs whenever the enclosing condition holds.
                            if (gbDebug)
                                cb.onReceiveDotTest("C0");
                            {
                                this.gbFirst3DotsChecked = true;
                                this.gbFirstDotsFly[2] = true;
                                gSPtCnt = 2;
                                return;
                            }
                        }

                        this.gbFirstDotsFly[2] = false;
                        gSPtCnt = 3;

                        if (gbDebug)
                            cb.onReceiveDotTest("C1");
                    }
                    else
                    {
                        if (gbDebug)
                            cb.onReceiveDotTest("C2");
                        this.gbFirst3DotsChecked = true;
                        this.gbFirstDotsFly[2] = true;
                        gSPtCnt = 2;
                        return;
                    }
                }
                else
                {
                    // This branch does not return. It falls through to the shared exit, which sets
                    // gbFirst3DotsChecked.
                    this.gbFirstDotsFly[2] = true;
                    gSPtCnt = 2;
                }
            }
            this.gbFirst3DotsChecked = true;
            return;
        }
    }
}
