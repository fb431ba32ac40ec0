/*
 * Checks the first four dots of an offline stroke for outliers, which the code calls "fly" dots,
 * and decides which ones to keep. The four raw dots in gFirstOfflineDots are turned into float
 * positions in OfflinepointX123/OfflinepointY123. Turn values from AngleDifferent and PointsAngle,
 * and distances between every pair of dots, are then tested in a fixed order of cases. Early cases
 * may set gbFirstOfflineDotsFly and return at once; otherwise per-dot flags build up and are
 * applied at the end. The kept points end up in the front slots of gOSPtX/gOSPtY with gOSPtCnt
 * set, and the trace fields gox1..goy3 are filled from them. When gbFirstOfflineDotsUp is set, a
 * predicted start position may also be written to gOAbsXM/gOAbsfx and gOAbsYM/gOAbsfy.
 */
using System;
namespace ObriRex
{
    public partial class PenCommManager
    {
        /// <summary>
        /// Needs gFirstOfflineDots and gOSPtX/gOSPtY filled for indices 0–3 before the call. Index
        /// k of gOSPtX/gOSPtY must stand for the same dot as gFirstOfflineDots[k], because every
        /// branch drops dots by copying higher gOSPt slots down. Every path that reaches the end or
        /// the later returns sets gbFirst3DotsChecked. Cases 1 and 2 return without setting it.
        /// </summary>
        private void CheckFirstOfflinePtValidate_SplitData_4P()
        {
            int index;
            // Holds each dot's own angle field. These values are used only to choose bestAngle,
            // which is then written into the angle of one kept dot.
            int[] dotAngles = new int[4];
            for (index = 0; index < 4; index++)
            {
                // Each coordinate is an integer part plus a fraction in 1/128 units. For example,
                // x = 12 with fx = 64 gives 12 + 64/128 = 12.5.
                this.OfflinepointX123[index] = this.gFirstOfflineDots[index].x + (((float)this.gFirstOfflineDots[index].fx) / 128f);
                this.OfflinepointY123[index] = this.gFirstOfflineDots[index].y + (((float)this.gFirstOfflineDots[index].fy) / 128f);
                dotAngles[index] = this.gFirstOfflineDots[index].angle;
                // All four flags are cleared here because every later test and the final angle
                // loop read them. A flag left over from an earlier stroke would drop the wrong
                // dot.
                this.gbFirstOfflineDotsFly[index] = false;
            }
            int bestAngle;
            // Picks bestAngle from the neighbouring pair whose own angles agree most, with ties
            // going to the earlier pair. If diff01 is smallest, dot 0's angle is taken. For
            // example, with diffs 5, 9, 3, diff01 <= diff12 but diff23 < diff01, so dot 3's angle
            // wins.
            int diff01 = AngleDifferent(dotAngles[0], dotAngles[1]);
            int diff12 = AngleDifferent(dotAngles[1], dotAngles[2]);
            int diff20;
            int diff23 = AngleDifferent(dotAngles[2], dotAngles[3]);
            if (diff01 <= diff12)
            {
                if (diff01 <= diff23)
                {
                    bestAngle = dotAngles[0];
                }
                else
                {
                    bestAngle = dotAngles[3];
                }
            }
            else if (diff12 <= diff23)
            {
                bestAngle = dotAngles[1];
            }
            else
            {
                bestAngle = dotAngles[3];
            }
            // Each value is the AngleDifferent between two segment directions that share a dot.
            // angle012 compares 0→1 with 1→2, angle013 compares 0→1 with 1→3, angle023 compares
            // 0→2 with 2→3, and angle123 compares 1→2 with 2→3.
            int angle012 = AngleDifferent(PointsAngle(this.OfflinepointX123[0], this.OfflinepointY123[0], this.OfflinepointX123[1], this.OfflinepointY123[1]), PointsAngle(this.OfflinepointX123[1], this.OfflinepointY123[1], this.OfflinepointX123[2], this.OfflinepointY123[2]));
            int angle013 = AngleDifferent(PointsAngle(this.OfflinepointX123[0], this.OfflinepointY123[0], this.OfflinepointX123[1], this.OfflinepointY123[1]), PointsAngle(this.OfflinepointX123[1], this.OfflinepointY123[1], this.OfflinepointX123[3], this.OfflinepointY123[3]));
            int angle023 = AngleDifferent(PointsAngle(this.OfflinepointX123[0], this.OfflinepointY123[0], this.OfflinepointX123[2], this.OfflinepointY123[2]), PointsAngle(this.OfflinepointX123[2], this.OfflinepointY123[2], this.OfflinepointX123[3], this.OfflinepointY123[3]));
            int angle123 = AngleDifferent(PointsAngle(this.OfflinepointX123[1], this.OfflinepointY123[1], this.OfflinepointX123[2], this.OfflinepointY123[2]), PointsAngle(this.OfflinepointX123[2], this.OfflinepointY123[2], this.OfflinepointX123[3], this.OfflinepointY123[3]));
            double dist01 = Math.Sqrt((double)(((this.OfflinepointX123[1] - this.OfflinepointX123[0]) * (this.OfflinepointX123[1] - this.OfflinepointX123[0])) + ((this.OfflinepointY123[1] - this.OfflinepointY123[0]) * (this.OfflinepointY123[1] - this.OfflinepointY123[0]))));
            // A zero distance means two dots coincide. Replacing it with 1E-06 keeps every ratio
            // below finite, so a repeated dot gives a huge ratio rather than a division by zero.
            if (dist01 == 0.0)
            {
                dist01 = 1E-06;
            }
            double dist02 = Math.Sqrt((double)(((this.OfflinepointX123[2] - this.OfflinepointX123[0]) * (this.OfflinepointX123[2] - this.OfflinepointX123[0])) + ((this.OfflinepointY123[2] - this.OfflinepointY123[0]) * (this.OfflinepointY123[2] - this.OfflinepointY123[0]))));
            if (dist02 == 0.0)
            {
                dist02 = 1E-06;
            }
            double dist03 = Math.Sqrt((double)(((this.OfflinepointX123[3] - this.OfflinepointX123[0]) * (this.OfflinepointX123[3] - this.OfflinepointX123[0])) + ((this.OfflinepointY123[3] - this.OfflinepointY123[0]) * (this.OfflinepointY123[3] - this.OfflinepointY123[0]))));
            if (dist03 == 0.0)
            {
                dist03 = 1E-06;
            }
            double dist12 = Math.Sqrt((double)(((this.OfflinepointX123[2] - this.OfflinepointX123[1]) * (this.OfflinepointX123[2] - this.OfflinepointX123[1])) + ((this.OfflinepointY123[2] - this.OfflinepointY123[1]) * (this.OfflinepointY123[2] - this.OfflinepointY123[1]))));
            if (dist12 == 0.0)
            {
                dist12 = 1E-06;
            }
            double dist13 = Math.Sqrt((double)(((this.OfflinepointX123[3] - this.OfflinepointX123[1]) * (this.OfflinepointX123[3] - this.OfflinepointX123[1])) + ((this.OfflinepointY123[3] - this.OfflinepointY123[1]) * (this.OfflinepointY123[3] - this.OfflinepointY123[1]))));
            if (dist13 == 0.0)
            {
                dist13 = 1E-06;
            }
            double dist23 = Math.Sqrt((double)(((this.OfflinepointX123[3] - this.OfflinepointX123[2]) * (this.OfflinepointX123[3] - this.OfflinepointX123[2])) + ((this.OfflinepointY123[3] - this.OfflinepointY123[2]) * (this.OfflinepointY123[3] - this.OfflinepointY123[2]))));
            if (dist23 == 0.0)
            {
                dist23 = 1E-06;
            }
            // Case 1: the path turns back hard at dots 1 and 2, and dot 3 lies nearer dot 0 than
            // either of them. Dots 1 and 2 also sit at least three times closer to each other than
            // to dot 3. Both are dropped and only dots 0 and 3 are kept.
            if ((angle013 > 135) && (angle023 > 135) && (dist03 < dist01) && (dist03 < dist02) && ((dist23 / dist12) >= 3.0) && ((dist13 / dist12) >= 3.0))
            {
                this.gbFirstOfflineDotsFly[1] = true;
                this.gbFirstOfflineDotsFly[2] = true;
                // Slot 0 already holds dot 0, so dot 3 moves into slot 1 and gOSPtCnt becomes 2.
                // gox2/goy2 read slot 3, which still holds dot 3 after the copy.
                this.gOSPtX[1] = this.gOSPtX[3];
                this.gOSPtY[1] = this.gOSPtY[3];
                this.gOSPtCnt = 2;
                this.gFirstOfflineDots[0].angle = bestAngle;
                this.gox1 = this.gOSPtX[0];
                this.goy1 = this.gOSPtY[0];
                this.gox2 = this.gOSPtX[3];
                this.goy2 = this.gOSPtY[3];
                return;
            }
            // These ratios compare each cross distance between pair (0,1) and pair (2,3) against
            // that pair's own spacing.
            double ratio02To01 = dist02 / dist01;
            double ratio03To01 = dist03 / dist01;
            double ratio12To01 = dist12 / dist01;
            double ratio13To01 = dist13 / dist01;
            double ratio02To23 = dist02 / dist23;
            double ratio03To23 = dist03 / dist23;
            double ratio12To23 = dist12 / dist23;
            double ratio13To23 = dist13 / dist23;
            // Case 2: two tight pairs far apart. Dots 0–1 and dots 2–3 are each close together,
            // every cross distance is more than gFlyDist times both inner spacings, and the gap
            // dist12 exceeds 3. The first pair is dropped and dots 2 and 3 are kept as a two-point
            // start.
            if ((ratio02To01 > this.gFlyDist) && (ratio03To01 > this.gFlyDist) && (ratio12To01 > this.gFlyDist) && (ratio13To01 > this.gFlyDist) && (ratio02To23 > this.gFlyDist) && (ratio03To23 > this.gFlyDist) && (ratio12To23 > this.gFlyDist) && (ratio13To23 > this.gFlyDist) && (dist01 > 0.001) && (dist23 > 0.001) && (dist12 > 3.0))
            {
                this.gbFirstOfflineDotsFly[0] = true;
                this.gbFirstOfflineDotsFly[1] = true;
                // Dots 2 and 3 move into slots 0 and 1. The angle goes to dot 2, which is now the
                // first kept dot.
                this.gOSPtX[0] = this.gOSPtX[2];
                this.gOSPtY[0] = this.gOSPtY[2];
                this.gOSPtX[1] = this.gOSPtX[3];
                this.gOSPtY[1] = this.gOSPtY[3];
                this.gOSPtCnt = 2;
                this.gFirstOfflineDots[2].angle = bestAngle;
                this.gox1 = this.gOSPtX[0];
                this.goy1 = this.gOSPtY[0];
                this.gox2 = this.gOSPtX[1];
                this.goy2 = this.gOSPtY[1];
                return;
            }
            // Case 3 has the same turn-back shape as case 1, but dots 1 and 2 are not that tight:
            // both ratios are under 3. When one ratio is at least 3 and the other under 3, neither
            // case matches and the code falls through to the three-dot tests below.
            if ((angle013 > 135) && (angle023 > 135) && (dist03 < dist01) && (dist03 < dist02) && ((dist23 / dist12) < 3.0) && ((dist13 / dist12) < 3.0))
            {
                // If dots 0, 1 and 2 share an x, share a y, or dots 1 and 2 coincide, or angle012
                // is below 20 or above 160, no usable line can be drawn to move dot 0 onto. Dot 0
                // is then dropped outright.
                if (((this.OfflinepointX123[0] == this.OfflinepointX123[1]) && (this.OfflinepointX123[1] == this.OfflinepointX123[2])) || ((this.OfflinepointY123[0] == this.OfflinepointY123[1]) && (this.OfflinepointY123[1] == this.OfflinepointY123[2])) || ((this.OfflinepointX123[1] == this.OfflinepointX123[2]) && (this.OfflinepointY123[1] == this.OfflinepointY123[2])) || (angle012 < 20) || (angle012 > 160))
                {
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("PT1 Special Fly ***");
                    }
                    this.gbFirstOfflineDotsFly[0] = true;
                    // Shifts dots 1–3 into slots 0–2, so gOSPtCnt of 3 counts the remaining dots.
                    this.gOSPtX[0] = this.gOSPtX[1];
                    this.gOSPtY[0] = this.gOSPtY[1];
                    this.gOSPtX[1] = this.gOSPtX[2];
                    this.gOSPtY[1] = this.gOSPtY[2];
                    this.gOSPtX[2] = this.gOSPtX[3];
                    this.gOSPtY[2] = this.gOSPtY[3];
                    this.gOSPtCnt = 3;
                    // With gbFirstOfflineDotsUp set, all three kept slots go to gox1..goy3.
                    // Otherwise only slots 1 and 2 are written and gox3/goy3 keep their earlier
                    // values.
                    if (this.gbFirstOfflineDotsUp)
                    {
                        this.gox1 = this.gOSPtX[0];
                        this.goy1 = this.gOSPtY[0];
                        this.gox2 = this.gOSPtX[1];
                        this.goy2 = this.gOSPtY[1];
                        this.gox3 = this.gOSPtX[2];
                        this.goy3 = this.gOSPtY[2];
                    }
                    else
                    {
                        this.gox1 = this.gOSPtX[1];
                        this.goy1 = this.gOSPtY[1];
                        this.gox2 = this.gOSPtX[2];
                        this.goy2 = this.gOSPtY[2];
                    }
                    this.gFirstOfflineDots[1].angle = bestAngle;
                    this.gbFirst3DotsChecked = true;
                    return;
                }
                else
                {
                    double slope;
                    // When dots 1 and 2 share an x, the run is replaced by 1E-06 so the slope
                    // becomes very steep instead of dividing by zero.
                    if (this.OfflinepointX123[1] == this.OfflinepointX123[2])
                    {
                        slope = (this.OfflinepointY123[2] - this.OfflinepointY123[1]) / 1E-06;
                    }
                    else
                    {
                        slope = (this.OfflinepointY123[2] - this.OfflinepointY123[1]) / (this.OfflinepointX123[2] - this.OfflinepointX123[1]);
                    }
                    // The line through dots 1 and 2 is y = slope·x + intercept. projY is the
                    // line's y at dot 0's x, and projX is the line's x at dot 0's y.
                    double intercept = this.OfflinepointY123[1] - (slope * this.OfflinepointX123[1]);
                    double projY = (slope * this.OfflinepointX123[0]) + intercept;
                    double projX = (this.OfflinepointY123[0] - intercept) / slope;
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("a=" + slope.ToString());
                        this.cb.onReceiveDotTest("b=" + intercept.ToString());
                        this.cb.onReceiveDotTest("Rx=" + projX.ToString());
                        this.cb.onReceiveDotTest("Ry=" + projY.ToString());
                    }
                    // Dot 0 is moved along the axis that needs the shorter shift to reach the
                    // line. For example, with dot 1 at (0,0), dot 2 at (2,2) and dot 0 at (3,1):
                    // slope 1, intercept 0, projY 3, projX 1. The offsets tie at 2, so x is set to
                    // 1 and dot 0 becomes (1,1).
                    if (Math.Abs(this.OfflinepointX123[0] - projX) > Math.Abs(this.OfflinepointY123[0] - projY))
                    {
                        int intY = (int)Math.Truncate(projY);
                        // Splits the projection back into an integer part and 1/128 fraction, both
                        // truncated toward zero. For example, 12.7 gives 12 and trunc(0.7·128) =
                        // 89. A negative value such as -1.3 gives -1 and -38, so the fraction
                        // keeps the sign.
                        int fracY = (int)Math.Truncate((projY - (float)intY) * 128.0);
                        this.gFirstOfflineDots[0].y = intY;
                        this.gFirstOfflineDots[0].fy = fracY;
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("iy=" + intY.ToString());
                            this.cb.onReceiveDotTest("fy=" + fracY.ToString());
                        }
                    }
                    else
                    {
                        int intX = (int)Math.Truncate(projX);
                        int fracX = (int)Math.Truncate((projX - (float)intX) * 128.0);
                        this.gFirstOfflineDots[0].x = intX;
                        this.gFirstOfflineDots[0].fx = fracX;
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("ix=" + intX.ToString());
                            this.cb.onReceiveDotTest("fx=" + fracX.ToString());
                        }
                    }
                    // Rebuilds dot 0's position from the fields just written. Only
                    // gFirstOfflineDots[0] was changed; OfflinepointX123[0] still holds the
                    // unmoved value.
                    float adjX = this.gFirstOfflineDots[0].x + (((float)this.gFirstOfflineDots[0].fx) / 128f);
                    float adjY = this.gFirstOfflineDots[0].y + (((float)this.gFirstOfflineDots[0].fy) / 128f);
                    double adjDist = Math.Sqrt((double)(((this.OfflinepointX123[1] - adjX) * (this.OfflinepointX123[1] - adjX)) + ((this.OfflinepointY123[1] - adjY) * (this.OfflinepointY123[1] - adjY))));
                    // If the moved dot 0 still lies more than three times the 1–2 spacing away
                    // from dot 1, it is flagged fly and the angle goes to dot 1. Otherwise dot 0
                    // keeps the angle.
                    if ((adjDist / dist12) > 3.0)
                    {
                        this.gbFirstOfflineDotsFly[0] = true;
                        this.gFirstOfflineDots[1].angle = bestAngle;
                    }
                    else
                    {
                        this.gFirstOfflineDots[0].angle = bestAngle;
                    }
                    this.gbFirst3DotsChecked = true;
                }
                // The traces are read before the shift below, so indices 1–3 here mean the same
                // points as 0–2 after it. These are the traces for the snapped path.
                this.gOSPtCnt = 3;
                // After either outcome of the snap, the gOSPt slots are shifted left by one below,
                // dropping slot 0 and leaving three points.
                if (this.gbFirstOfflineDotsUp)
                {
                    this.gox1 = this.gOSPtX[1];
                    this.goy1 = this.gOSPtY[1];
                    this.gox2 = this.gOSPtX[2];
                    this.goy2 = this.gOSPtY[2];
                    this.gox3 = this.gOSPtX[3];
                    this.goy3 = this.gOSPtY[3];
                }
                else
                {
                    this.gox1 = this.gOSPtX[2];
                    this.goy1 = this.gOSPtY[2];
                    this.gox2 = this.gOSPtX[3];
                    this.goy2 = this.gOSPtY[3];
                }
                this.gOSPtX[0] = this.gOSPtX[1];
                this.gOSPtY[0] = this.gOSPtY[1];
                this.gOSPtX[1] = this.gOSPtX[2];
                this.gOSPtY[1] = this.gOSPtY[2];
                this.gOSPtX[2] = this.gOSPtX[3];
                this.gOSPtY[2] = this.gOSPtY[3];
                return;
            }
            // Three-dot stage: from here on, only the first three dots decide whether dot 0 or dot
            // 1 is fly. diff20 closes the triangle so all three pairings are compared.
            diff01 = AngleDifferent(dotAngles[0], dotAngles[1]);
            diff12 = AngleDifferent(dotAngles[1], dotAngles[2]);
            diff20 = AngleDifferent(dotAngles[2], dotAngles[0]);
            // g2ndAngle is the same turn as angle012, kept in a field so later code and the debug
            // output can read it.
            this.g2ndAngle = AngleDifferent(PointsAngle(this.OfflinepointX123[0], this.OfflinepointY123[0], this.OfflinepointX123[1], this.OfflinepointY123[1]), PointsAngle(this.OfflinepointX123[1], this.OfflinepointY123[1], this.OfflinepointX123[2], this.OfflinepointY123[2]));
            // Dot counters wrap at 247, so the gap is taken modulo 247. For example, count0 = 245
            // and count1 = 2 give (247 + 2 − 245) % 247 = 4 steps.
            int countGap = ((247 + this.gFirstOfflineDots[1].count) - this.gFirstOfflineDots[0].count) % 247;
            // Same selection rule as the four-dot one, but over the pairs 0–1, 1–2 and 2–0. For
            // example, with diffs 8, 4, 6: diff12 < diff01 and diff12 <= diff20, so dot 1's angle
            // wins.
            if (diff01 <= diff12)
            {
                if (diff01 <= diff20)
                {
                    bestAngle = dotAngles[0];
                }
                else
                {
                    bestAngle = dotAngles[2];
                }
            }
            else if (diff12 <= diff20)
            {
                bestAngle = dotAngles[1];
            }
            else
            {
                bestAngle = dotAngles[0];
            }
            this.gbNormal = false;
            double dist1 = Math.Sqrt((double)(((this.OfflinepointX123[1] - this.OfflinepointX123[0]) * (this.OfflinepointX123[1] - this.OfflinepointX123[0])) + ((this.OfflinepointY123[1] - this.OfflinepointY123[0]) * (this.OfflinepointY123[1] - this.OfflinepointY123[0]))));
            double dist2 = Math.Sqrt((double)(((this.OfflinepointX123[2] - this.OfflinepointX123[1]) * (this.OfflinepointX123[2] - this.OfflinepointX123[1])) + ((this.OfflinepointY123[2] - this.OfflinepointY123[1]) * (this.OfflinepointY123[2] - this.OfflinepointY123[1]))));
            double dist3 = Math.Sqrt((double)(((this.OfflinepointX123[2] - this.OfflinepointX123[0]) * (this.OfflinepointX123[2] - this.OfflinepointX123[0])) + ((this.OfflinepointY123[2] - this.OfflinepointY123[0]) * (this.OfflinepointY123[2] - this.OfflinepointY123[0]))));
            if (dist1 == 0.0)
            {
                dist1 = 1E-06;
            }
            if (dist2 == 0.0)
            {
                dist2 = 1E-06;
            }
            if (dist3 == 0.0)
            {
                dist3 = 1E-06;
            }
            // Turns dist1 into a distance per counter step, so a dot 0 that is several counts
            // earlier is not judged by its full raw gap. For example, dist1 6 with countGap 3
            // becomes 2.
            dist1 /= countGap;
            double ratio12 = dist1 / dist2;
            double ratio32 = dist3 / dist2;
            double ratio03To23Far = dist03 / dist23;
            // Any of four tests marks dot 0 as suspect. Each requires dot 0 to lie well beyond the
            // 1–2 spacing, both per step from dot 1 and raw from dot 2. The tests add a sharp
            // turn, a larger ratio with a minimum spacing, or a distant dot 3 compared with the
            // 2–3 spacing.
            if (((ratio12 > 3.0) && (ratio32 > 3.0) && (this.g2ndAngle > 45) && (dist2 > 0.08)) || ((ratio12 > 15.0) && (ratio32 > 15.0) && (dist2 > 0.08)) || ((ratio12 > 10.0) && (ratio32 > 10.0) && (dist2 > 0.6)) || ((ratio12 > 3.0) && (ratio32 > 3.0) && (ratio03To23Far > 3.0)))
            {
                if (this.gbDebug1)
                {
                    this.cb.onReceiveDotTest("PT1 Got Problem");
                }
                // Same degenerate-line test as in case 3. Here, though, slots 1–3 are read for the
                // traces before the shift, so the same points are reported.
                if (((this.OfflinepointX123[0] == this.OfflinepointX123[1]) && (this.OfflinepointX123[1] == this.OfflinepointX123[2])) || ((this.OfflinepointY123[0] == this.OfflinepointY123[1]) && (this.OfflinepointY123[1] == this.OfflinepointY123[2])) || ((this.OfflinepointX123[1] == this.OfflinepointX123[2]) && (this.OfflinepointY123[1] == this.OfflinepointY123[2])) || (this.g2ndAngle < 20) || (this.g2ndAngle > 160))
                {
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("PT1 Fly 2");
                    }
                    this.gbFirstOfflineDotsFly[0] = true;
                    if (this.gbFirstOfflineDotsUp)
                    {
                        this.gox1 = this.gOSPtX[1];
                        this.goy1 = this.gOSPtY[1];
                        this.gox2 = this.gOSPtX[2];
                        this.goy2 = this.gOSPtY[2];
                        this.gox3 = this.gOSPtX[3];
                        this.goy3 = this.gOSPtY[3];
                    }
                    else
                    {
                        this.gox1 = this.gOSPtX[2];
                        this.goy1 = this.gOSPtY[2];
                        this.gox2 = this.gOSPtX[3];
                        this.goy2 = this.gOSPtY[3];
                    }
                    this.gOSPtX[0] = this.gOSPtX[1];
                    this.gOSPtY[0] = this.gOSPtY[1];
                    this.gOSPtX[1] = this.gOSPtX[2];
                    this.gOSPtY[1] = this.gOSPtY[2];
                    this.gOSPtX[2] = this.gOSPtX[3];
                    this.gOSPtY[2] = this.gOSPtY[3];
                    this.gOSPtCnt = 3;
                    this.gFirstOfflineDots[1].angle = bestAngle;
                    this.gbFirst3DotsChecked = true;
                    return;
                }
                else
                {
                    // From here the snap repeats case 3's projection of dot 0 onto the 1–2 line.
                    // dist12 equals dist2 except when dots 1 and 2 coincide.
                    double slope;
                    if (this.OfflinepointX123[1] == this.OfflinepointX123[2])
                    {
                        slope = (this.OfflinepointY123[2] - this.OfflinepointY123[1]) / 1E-06;
                    }
                    else
                    {
                        slope = (this.OfflinepointY123[2] - this.OfflinepointY123[1]) / (this.OfflinepointX123[2] - this.OfflinepointX123[1]);
                    }
                    double intercept = this.OfflinepointY123[1] - (slope * this.OfflinepointX123[1]);
                    double projY = (slope * this.OfflinepointX123[0]) + intercept;
                    double projX = (this.OfflinepointY123[0] - intercept) / slope;
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("a=" + slope.ToString());
                        this.cb.onReceiveDotTest("b=" + intercept.ToString());
                        this.cb.onReceiveDotTest("Rx=" + projX.ToString());
                        this.cb.onReceiveDotTest("Ry=" + projY.ToString());
                    }
                    if (Math.Abs(this.OfflinepointX123[0] - projX) > Math.Abs(this.OfflinepointY123[0] - projY))
                    {
                        int intY = (int)Math.Truncate(projY);
                        int fracY = (int)Math.Truncate((projY - (float)intY) * 128.0);
                        this.gFirstOfflineDots[0].y = intY;
                        this.gFirstOfflineDots[0].fy = fracY;
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("iy=" + intY.ToString());
                            this.cb.onReceiveDotTest("fy=" + fracY.ToString());
                        }
                    }
                    else
                    {
                        int intX = (int)Math.Truncate(projX);
                        int fracX = (int)Math.Truncate((projX - (float)intX) * 128.0);
                        this.gFirstOfflineDots[0].x = intX;
                        this.gFirstOfflineDots[0].fx = fracX;
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("ix=" + intX.ToString());
                            this.cb.onReceiveDotTest("fx=" + fracX.ToString());
                        }
                    }
                    float adjX = this.gFirstOfflineDots[0].x + (((float)this.gFirstOfflineDots[0].fx) / 128f);
                    float adjY = this.gFirstOfflineDots[0].y + (((float)this.gFirstOfflineDots[0].fy) / 128f);
                    double adjDist = Math.Sqrt((double)(((this.OfflinepointX123[1] - adjX) * (this.OfflinepointX123[1] - adjX)) + ((this.OfflinepointY123[1] - adjY) * (this.OfflinepointY123[1] - adjY))));
                    if ((adjDist / dist12) > 3.0)
                    {
                        this.gbFirstOfflineDotsFly[0] = true;
                        this.gFirstOfflineDots[1].angle = bestAngle;
                    }
                    else
                    {
                        this.gFirstOfflineDots[0].angle = bestAngle;
                    }
                    this.gbFirst3DotsChecked = true;
                    this.gOSPtCnt = 3;
                    if (this.gbFirstOfflineDotsUp)
                    {
                        this.gox1 = this.gOSPtX[1];
                        this.goy1 = this.gOSPtY[1];
                        this.gox2 = this.gOSPtX[2];
                        this.goy2 = this.gOSPtY[2];
                        this.gox3 = this.gOSPtX[3];
                        this.goy3 = this.gOSPtY[3];
                    }
                    else
                    {
                        this.gox1 = this.gOSPtX[2];
                        this.goy1 = this.gOSPtY[2];
                        this.gox2 = this.gOSPtX[3];
                        this.goy2 = this.gOSPtY[3];
                    }
                    this.gOSPtX[0] = this.gOSPtX[1];
                    this.gOSPtY[0] = this.gOSPtY[1];
                    this.gOSPtX[1] = this.gOSPtX[2];
                    this.gOSPtY[1] = this.gOSPtY[2];
                    this.gOSPtX[2] = this.gOSPtX[3];
                    this.gOSPtY[2] = this.gOSPtY[3];
                    return;
                }
            }
            // Tests dot 1 the same way: it must be far from both other dots compared with the 0–2
            // distance dist3. dist1 here is still the per-step value. Only the flag is set; the
            // slots are shifted later.
            double ratio23 = dist2 / dist3;
            double ratio13 = dist1 / dist3;
            if (((ratio23 > 3.0) && (ratio13 > 3.0) && (this.g2ndAngle > 45) && (dist3 > 0.08)) || ((ratio23 > 15.0) && (ratio13 > 15.0) && (dist3 > 0.06)))
            {
                if (this.gbDebug1)
                {
                    this.cb.onReceiveDotTest("d23**=" + ratio23.ToString());
                    this.cb.onReceiveDotTest("d31**=" + ratio13.ToString());
                    this.cb.onReceiveDotTest("dist1**=" + dist1.ToString());
                    this.cb.onReceiveDotTest("dist2**=" + dist2.ToString());
                    this.cb.onReceiveDotTest("dist3**=" + dist3.ToString());
                    this.cb.onReceiveDotTest("g2ndAngle***=" + this.g2ndAngle.ToString());
                    this.cb.onReceiveDotTest("PT2 Fly 1");
                }
                this.gbFirstOfflineDotsFly[1] = true;
            }
            // Flag 0 is always false at this point, because every earlier branch that sets it
            // returns. So this block runs only when dot 1 has not just been flagged.
            if (!this.gbFirstOfflineDotsFly[0] && !this.gbFirstOfflineDotsFly[1])
            {
                ratio12 = dist1 / dist2;
                ratio32 = dist3 / dist2;
                ratio23 = dist2 / dist3;
                ratio13 = dist1 / dist3;
                this.g2ndAngle = AngleDifferent(PointsAngle(this.OfflinepointX123[0], this.OfflinepointY123[0], this.OfflinepointX123[1], this.OfflinepointY123[1]), PointsAngle(this.OfflinepointX123[1], this.OfflinepointY123[1], this.OfflinepointX123[2], this.OfflinepointY123[2]));
                // Above 135 the path turns back at dot 1. The far dot is then chosen by comparing
                // distances: dot 0 if both its distances exceed three times the 1–2 spacing,
                // otherwise dot 1 if both of its distances exceed three times the 0–2 distance.
                if (this.g2ndAngle > 135)
                {
                    if ((ratio12 > 3.0) && (ratio32 > 3.0) && (dist2 > 0.08))
                    {
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("PT1 Fly 4");
                            this.cb.onReceiveDotTest("d12***=" + ratio12.ToString());
                            this.cb.onReceiveDotTest("d32***=" + ratio32.ToString());
                            this.cb.onReceiveDotTest("dist1**=" + dist1.ToString());
                            this.cb.onReceiveDotTest("dist3**=" + dist3.ToString());
                            this.cb.onReceiveDotTest("dist2**=" + dist2.ToString());
                            this.cb.onReceiveDotTest("g2ndAngle***=" + this.g2ndAngle.ToString());
                        }
                        this.gbFirstOfflineDotsFly[0] = true;
                    }
                    else if ((ratio23 > 3.0) && (ratio13 > 3.0) && (dist3 > 0.08))
                    {
                        if (this.gbDebug1)
                        {
                            this.cb.onReceiveDotTest("PT2 Fly 4");
                            this.cb.onReceiveDotTest("d13***=" + ratio13.ToString());
                            this.cb.onReceiveDotTest("d23***=" + ratio23.ToString());
                            this.cb.onReceiveDotTest("dist1**=" + dist1.ToString());
                            this.cb.onReceiveDotTest("dist2**=" + dist2.ToString());
                            this.cb.onReceiveDotTest("dist3**=" + dist3.ToString());
                            this.cb.onReceiveDotTest("g2ndAngle***=" + this.g2ndAngle.ToString());
                        }
                        this.gbFirstOfflineDotsFly[1] = true;
                    }
                }
            }
            // ratio23 and ratio13 are reused here for a new test on dot 2: dots 0 and 1 close
            // together while dot 2 lies far from both, using raw four-dot distances.
            ratio23 = dist12 / dist01;
            ratio13 = dist02 / dist01;
            if (((ratio23 > 3.0) && (ratio13 > 3.0) && (angle012 > 45) && (dist01 > 0.2)) || ((ratio23 > 15.0) && (ratio13 > 15.0) && (dist01 > 0.02)))
            {
                if (this.gbDebug1)
                {
                    this.cb.onReceiveDotTest("d23***=" + ratio23.ToString());
                    this.cb.onReceiveDotTest("d13***=" + ratio13.ToString());
                    this.cb.onReceiveDotTest("dist23***=" + dist12.ToString());
                    this.cb.onReceiveDotTest("dist13***=" + dist02.ToString());
                    this.cb.onReceiveDotTest("dist12***=" + dist01.ToString());
                    this.cb.onReceiveDotTest("Angle123***=" + angle012.ToString());
                    this.cb.onReceiveDotTest("dtimes2334***=" + ratio12To23.ToString());
                    this.cb.onReceiveDotTest("Angle234***=" + angle123.ToString());
                }
                // Dot 2 is kept when dot 3 carries on from it in a straight, evenly spaced line.
                // That means spacings 1–2 and 2–3 within a factor of 1.5 of each other and
                // angle123 under 20, so a large jump that continues is accepted.
                if ((ratio12To23 > 0.66) && (ratio12To23 < 1.5) && (angle123 < 20))
                {
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("PT3 NOT Fly 1");
                    }
                }
                else
                {
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("PT3 Fly 1");
                    }
                    // Dot 3 takes slot 2. The traces read slot 3 directly, so they come out the
                    // same whether they are read before or after that copy.
                    this.gbFirstOfflineDotsFly[2] = true;
                    this.gOSPtCnt = 3;
                    if (this.gbFirstOfflineDotsUp)
                    {
                        this.gox1 = this.gOSPtX[0];
                        this.goy1 = this.gOSPtY[0];
                        this.gox2 = this.gOSPtX[1];
                        this.goy2 = this.gOSPtY[1];
                        this.gox3 = this.gOSPtX[3];
                        this.goy3 = this.gOSPtY[3];
                    }
                    else
                    {
                        this.gox1 = this.gOSPtX[1];
                        this.goy1 = this.gOSPtY[1];
                        this.gox2 = this.gOSPtX[3];
                        this.goy2 = this.gOSPtY[3];
                    }
                    this.gOSPtX[2] = this.gOSPtX[3];
                    this.gOSPtY[2] = this.gOSPtY[3];
                }
            }
            // Applies the flags that built up in the three-dot stage. Each block copies later
            // slots down; copying slot 3 into slot 2 again leaves it unchanged when an earlier
            // block already did it.
            if (this.gbFirstOfflineDotsFly[0])
            {
                this.gOSPtX[0] = this.gOSPtX[1];
                this.gOSPtY[0] = this.gOSPtY[1];
                this.gOSPtX[1] = this.gOSPtX[2];
                this.gOSPtY[1] = this.gOSPtY[2];
                this.gOSPtX[2] = this.gOSPtX[3];
                this.gOSPtY[2] = this.gOSPtY[3];
                this.gOSPtCnt = 3;
                if (this.gbFirstOfflineDotsUp)
                {
                    this.gox1 = this.gOSPtX[0];
                    this.goy1 = this.gOSPtY[0];
                    this.gox2 = this.gOSPtX[1];
                    this.goy2 = this.gOSPtY[1];
                    this.gox3 = this.gOSPtX[2];
                    this.goy3 = this.gOSPtY[2];
                }
                else
                {
                    this.gox1 = this.gOSPtX[1];
                    this.goy1 = this.gOSPtY[1];
                    this.gox2 = this.gOSPtX[2];
                    this.goy2 = this.gOSPtY[2];
                }
            }
            // Dropping dot 1 keeps slot 0 and pulls dots 2 and 3 into slots 1 and 2.
            if (this.gbFirstOfflineDotsFly[1])
            {
                this.gOSPtX[1] = this.gOSPtX[2];
                this.gOSPtY[1] = this.gOSPtY[2];
                this.gOSPtX[2] = this.gOSPtX[3];
                this.gOSPtY[2] = this.gOSPtY[3];
                if (this.gbFirstOfflineDotsUp)
                {
                    this.gox1 = this.gOSPtX[0];
                    this.goy1 = this.gOSPtY[0];
                    this.gox2 = this.gOSPtX[1];
                    this.goy2 = this.gOSPtY[1];
                    this.gox3 = this.gOSPtX[2];
                    this.goy3 = this.gOSPtY[2];
                }
                else
                {
                    this.gox1 = this.gOSPtX[1];
                    this.goy1 = this.gOSPtY[1];
                    this.gox2 = this.gOSPtX[2];
                    this.goy2 = this.gOSPtY[2];
                }
                this.gOSPtCnt = 3;
            }
            if (this.gbFirstOfflineDotsFly[2])
            {
                this.gOSPtX[2] = this.gOSPtX[3];
                this.gOSPtY[2] = this.gOSPtY[3];
                this.gOSPtCnt = 3;
                if (this.gbFirstOfflineDotsUp)
                {
                    this.gox1 = this.gOSPtX[0];
                    this.goy1 = this.gOSPtY[0];
                    this.gox2 = this.gOSPtX[1];
                    this.goy2 = this.gOSPtY[1];
                    this.gox3 = this.gOSPtX[2];
                    this.goy3 = this.gOSPtY[2];
                }
                else
                {
                    this.gox1 = this.gOSPtX[1];
                    this.goy1 = this.gOSPtY[1];
                    this.gox2 = this.gOSPtX[2];
                    this.goy2 = this.gOSPtY[2];
                }
            }
            // bestAngle goes to the first dot not flagged fly. Flag 3 is never set in this method,
            // so the loop always stops by index 3.
            for (index = 0; index < 4; index++)
            {
                if (!this.gbFirstOfflineDotsFly[index])
                {
                    this.gFirstOfflineDots[index].angle = bestAngle;
                    break;
                }
            }
            // With no dot flagged, slot 0 is still dropped and dots 1–3 become the three kept
            // points, the same layout as when dot 0 is fly.
            if ((!this.gbFirstOfflineDotsFly[0] && !this.gbFirstOfflineDotsFly[1]) && !this.gbFirstOfflineDotsFly[2])
            {
                this.gOSPtCnt = 3;
                this.gOSPtX[0] = this.gOSPtX[1];
                this.gOSPtY[0] = this.gOSPtY[1];
                this.gOSPtX[1] = this.gOSPtX[2];
                this.gOSPtY[1] = this.gOSPtY[2];
                this.gOSPtX[2] = this.gOSPtX[3];
                this.gOSPtY[2] = this.gOSPtY[3];
                if (this.gbFirstOfflineDotsUp)
                {
                    this.gox1 = this.gOSPtX[0];
                    this.goy1 = this.gOSPtY[0];
                    this.gox2 = this.gOSPtX[1];
                    this.goy2 = this.gOSPtY[1];
                    this.gox3 = this.gOSPtX[2];
                    this.goy3 = this.gOSPtY[2];
                }
                else
                {
                    this.gox1 = this.gOSPtX[1];
                    this.goy1 = this.gOSPtY[1];
                    this.gox2 = this.gOSPtX[2];
                    this.goy2 = this.gOSPtY[2];
                }
            }
            // Up prediction: checks whether the last kept segment jumps far past the earlier one
            // in nearly the same direction. If so, a start position is extrapolated from it.
            if (this.gbFirstOfflineDotsUp)
            {
                float upX1 = this.OfflinepointX123[1];
                float upY1 = this.OfflinepointY123[1];
                float upX2 = this.OfflinepointX123[2];
                float upY2 = this.OfflinepointY123[2];
                float upX3 = this.OfflinepointX123[3];
                float upY3 = this.OfflinepointY123[3];
                int lastCount = this.gFirstOfflineDots[3].count;
                int prevCount = this.gFirstOfflineDots[2].count;
                // Picks the three dots that were kept: 0, 1, 3 if dot 2 was dropped, 0, 2, 3 if
                // dot 1 was dropped, and otherwise 1, 2, 3. prevCount is the counter of the middle
                // picked dot.
                if (this.gbFirstOfflineDotsFly[2])
                {
                    upX1 = this.OfflinepointX123[0];
                    upY1 = this.OfflinepointY123[0];
                    upX2 = this.OfflinepointX123[1];
                    upY2 = this.OfflinepointY123[1];
                    upX3 = this.OfflinepointX123[3];
                    upY3 = this.OfflinepointY123[3];
                    prevCount = this.gFirstOfflineDots[1].count;
                }
                else if (this.gbFirstOfflineDotsFly[1])
                {
                    upX1 = this.OfflinepointX123[0];
                    upY1 = this.OfflinepointY123[0];
                    upX2 = this.OfflinepointX123[2];
                    upY2 = this.OfflinepointY123[2];
                    upX3 = this.OfflinepointX123[3];
                    upY3 = this.OfflinepointY123[3];
                    prevCount = this.gFirstOfflineDots[2].count;
                }
                float predX;
                float predY;
                // Compares the direction from the first picked dot to the second with the
                // direction from the first to the third. A small value means the three dots line
                // up.
                int upAngleDiff = AngleDifferent(PointsAngle(upX1, upY1, upX2, upY2), PointsAngle(upX1, upY1, upX3, upY3));
                dist1 = Math.Sqrt((double)(((upX2 - upX1) * (upX2 - upX1)) + ((upY2 - upY1) * (upY2 - upY1))));
                if (dist1 == 0.0)
                {
                    dist1 = 1E-06;
                }
                dist2 = Math.Sqrt((double)(((upX3 - upX2) * (upX3 - upX2)) + ((upY3 - upY2) * (upY3 - upY2))));
                if (dist2 == 0.0)
                {
                    dist2 = 1E-06;
                }
                int upGap;
                // Counter gap with wrap at 247. For example, lastCount 3 and prevCount 245 give
                // 247 + 3 − 245 = 5. Equal counts fall to the else branch and give 247.
                if (lastCount > prevCount)
                {
                    upGap = lastCount - prevCount;
                }
                else
                {
                    upGap = (247 + lastCount) - prevCount;
                }
                // Per-step length of the last segment divided by the first segment's length. For
                // example, dist2 10 over upGap 2 with dist1 0.25 gives 5 / 0.25 = 20.
                double upTimes = (dist2 / upGap) / dist1;
                if (this.gbDebug1)
                {
                    this.cb.onReceiveDotTest("Up dist1***=" + dist1.ToString());
                    this.cb.onReceiveDotTest("Up dist2***=" + dist2.ToString());
                    this.cb.onReceiveDotTest("Up dtimes***=" + upTimes.ToString());
                    this.cb.onReceiveDotTest("Up angleDiff***=" + upAngleDiff.ToString());
                }
                if (((upTimes > 15.0) && (upAngleDiff < 30) && (dist1 > 0.1)) || ((upTimes > 6.0) && (upAngleDiff < 30) && (dist2 > 3.0)))
                {
                    // Extrapolates from the middle picked dot along the first segment by upGap
                    // steps, since (g+1)·x2 − g·x1 = x2 + g·(x2 − x1). For example, x1 10, x2
                    // 10.5, g 2 gives 11.5.
                    predX = ((upGap + 1) * upX2) - (upGap * upX1);
                    predY = ((upGap + 1) * upY2) - (upGap * upY1);
                    // Converts to an integer part and a 1/128 fraction by way of hundredths, with
                    // C# integer division truncating toward zero. For example, 11.5 gives 1150, so
                    // XM 11 and fx 50·128/100 = 64. -1.25 gives XM -1 and fx -32.
                    int scaledX = (int)(predX * 100f);
                    this.gOAbsXM = scaledX / 100;
                    this.gOAbsfx = ((scaledX % 100) * 128) / 100;
                    int scaledY = (int)(predY * 100f);
                    this.gOAbsYM = scaledY / 100;
                    this.gOAbsfy = ((scaledY % 100) * 128) / 100;
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("Up 111");
                    }
                }
                // Checked after the extrapolation, so when both tests match, this result replaces
                // it. With a one-step gap and a turn of at least gThresholdUpAngle, the middle dot
                // itself is used.
                if ((upAngleDiff >= this.gThresholdUpAngle) && (upGap == 1))
                {
                    predX = upX2;
                    predY = upY2;
                    int scaledX = (int)(predX * 100f);
                    this.gOAbsXM = scaledX / 100;
                    this.gOAbsfx = ((scaledX % 100) * 128) / 100;
                    int scaledY = (int)(predY * 100f);
                    this.gOAbsYM = scaledY / 100;
                    this.gOAbsfy = ((scaledY % 100) * 128) / 100;
                    if (this.gbDebug1)
                    {
                        this.cb.onReceiveDotTest("UP 222");
                    }
                }
            }
            // Marks the first-dots check as done for every path that reaches the end of the
            // method.
            this.gbFirst3DotsChecked = true;
            // These reports are sent without checking gbDebug1. When all three dots are flagged,
            // all four messages are sent.
            if (this.gbFirstOfflineDotsFly[0] && this.gbFirstOfflineDotsFly[1])
            {
                this.cb.onReceiveDotTest("P1 P2 fly");
            }
            if (this.gbFirstOfflineDotsFly[0] && this.gbFirstOfflineDotsFly[2])
            {
                this.cb.onReceiveDotTest("P1 P3 fly");
            }
            if (this.gbFirstOfflineDotsFly[2] && this.gbFirstOfflineDotsFly[1])
            {
                this.cb.onReceiveDotTest("P2 P3 fly");
            }
            if ((this.gbFirstOfflineDotsFly[0] && this.gbFirstOfflineDotsFly[2]) && this.gbFirstOfflineDotsFly[1])
            {
                this.cb.onReceiveDotTest("P1 P2 P3 fly");
            }
        }
    }
}
