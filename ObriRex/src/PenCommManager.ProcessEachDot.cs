/*
 * Decodes raw pen dot packets into Dot records, corrects each point's position for pen tilt and
 * classifies it as pen down, move or up before passing it through `sc1.correct_point` to the
 * callbacks in `cb`. `ProcessEachDot` reads the short layout, where note and page ids select a
 * cell in a grid that is folded into global x/y. `ProcessEachDot_OID4` reads the longer layout,
 * which has section, owner, 16-bit coordinates and a color. The two `PreprocessDots` variants
 * filter jumps in dot spacing and mark suspect dots in `gbDotInvalidate`. All four methods share
 * the previous-point, angle-offset and stroke-state fields, so dots must be fed in arrival order.
 */
using System;
using System.Collections.Generic;

namespace ObriRex
{
	public partial class PenCommManager
	{
		/// <summary>
		/// Judges whether the dot at `index` fits the spacing of the stroke so far. It writes the
		/// verdict to `gbDotInvalidate[index]` and records flagged indices in `gFlyIndex`. A true
		/// return can still leave the invalidate flag set, so callers need both results. It moves
		/// the stroke history only while `gbPrePtExist` is set; otherwise a pressed dot just
		/// returns true.
		/// </summary>
		private bool PreprocessDots(int index, byte[] lpData)
		{
			Dot dot = new Dot();
			this.gbDotInvalidate[index] = false;
			int count = lpData[0];
			dot.noteId = lpData[1] & 255;
			dot.pageId = lpData[2] & 255;
			dot.x = lpData[3] & 255;
			// The fraction byte is rescaled into hundredths with integer division. 64 gives 50,
			// 128 gives 100 and 255 gives 199, so fx can exceed 99.
			dot.fx = (lpData[4] & 255) * 100 / 128;
			dot.y = lpData[5] & 255;
			dot.fy = (lpData[6] & 255) * 100 / 128;
			// Note and page pick a cell in a 74-column grid of 221 by 217 units. For example, note
			// 1 and page 50 give cell 306, which is row 4 and column 10, so 2210 is added to x and
			// 868 to y.
			int cellIndex = dot.noteId * 256 + dot.pageId;
			int cellRow = cellIndex / 74;
			int cellColumn = cellIndex % 74;
			dot.x = dot.x + cellColumn * 221;
			dot.y = dot.y + cellRow * 217;
			this.gCur_x = (float)dot.x + (float)dot.fx / 100f;
			this.gCur_y = (float)dot.y + (float)dot.fy / 100f;
			// Force is little-endian: byte 8 is the high byte and byte 7 the low byte.
			dot.force = lpData[8] & 255;
			dot.force <<= 8;
			dot.force += lpData[7] & 255;
			// A pressed dot at or below the origin on both axes is flagged invalid. A zero-force
			// dot below returns false without being flagged.
			if (this.gCur_x <= 0f && this.gCur_y <= 0f && dot.force > 0)
			{
				this.gbDotInvalidate[index] = true;
				return false;
			}
			if (dot.force == 0)
			{
				return false;
			}
			this.gCurPressure = dot.force;
			if (this.gbPrePtExist)
			{
				if (!this.gbPreDistanceExist)
				{
					// Spacing is the larger axis step plus 1, divided by the packet-count gap for
					// this index. For example, moving from (10,10) to (13,11.5) with a gap of 2
					// gives (3+1)/2 = 2. This first spacing becomes the reference for later
					// ratios.
					this.gPPreDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
					// A first step whose spacing exceeds 10 sets `gb12DistanceFail`. From then on,
					// later dots are judged by the recovery branch below instead of the ratio
					// test.
					if (this.gPPreDistance > 10.0)
					{
						this.gbDotInvalidate[index] = true;
						this.gb12DistanceFail = true;
						this.gbPreDistanceExist = true;
						this.gPre1_x = this.gPre_x;
						this.gPre1_y = this.gPre_y;
						this.gPre_x = this.gCur_x;
						this.gPre_y = this.gCur_y;
						this.gbFlyPtExist = false;
						this.gbNoFlyPt = false;
						this.gFlyCnt = 0;
						this.gFlyPtMode = 0;
						// `gFlyCnt` was reset just above, so this index becomes the first entry of
						// the flagged list.
						this.gFlyIndex[this.gFlyCnt++] = index;
						return false;
					}
					// The first direction of the stroke is stored once as the baseline for the
					// turn test below.
					if (!this.gbPreAngleExist)
					{
						this.gPPreAngle = PointsAngle(this.gPre_x, this.gPre_y, this.gCur_x, this.gCur_y);
						this.gPOrgAngle = this.gPPreAngle;
						this.gbPreAngleExist = true;
					}
					this.gPre_x = this.gCur_x;
					this.gPre_y = this.gCur_y;
					this.gPOrgDistance = this.gPPreDistance;
					this.gbPreDistanceExist = true;
					this.gbFlyPtExist = false;
					this.gbNoFlyPt = false;
					this.gFlyCnt = 0;
					this.gFlyPtMode = 0;
				}
				else
				{
					if (!this.gb12DistanceFail)
					{
						this.gPCurDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
						this.gDistanceMDiff1 = this.gPCurDistance / this.gPPreDistance;
						this.gPCurAngle = PointsAngle(this.gPre_x, this.gPre_y, this.gCur_x, this.gCur_y);
						int diffAngle = AngleDifferent(this.gPCurAngle, this.gPPreAngle);
						// On a turn of 45 or more, the accepted ratio band narrows to between one
						// third and 3. A straighter path tolerates ratios between one sixth and 6.
						if (diffAngle >= 45)
						{
							this.gMaxRange = 3.0;
							this.gMinRange = 0.333333;
						}
						else
						{
							this.gMaxRange = 6.0;
							this.gMinRange = 0.166666;
						}
						this.gPPreAngle = this.gPCurAngle;
						// The step is compared with the previous spacing. For example, a previous
						// spacing of 2 and a current spacing of 13 give a ratio of 6.5, which
						// exceeds both bands and starts the fail state.
						if (this.gDistanceMDiff1 >= this.gMaxRange)
						{
							this.gbDotInvalidate[index] = true;
							this.gb12DistanceFail = true;
							this.gPre1_x = this.gPre_x;
							this.gPre1_y = this.gPre_y;
							this.gPre_x = this.gCur_x;
							this.gPre_y = this.gCur_y;
							this.gPPreDistance = this.gPCurDistance;
							this.gbFlyPtExist = false;
							this.gbNoFlyPt = false;
							this.gFlyCnt = 0;
							this.gFlyPtMode = 0;
							this.gFlyIndex[this.gFlyCnt++] = index;
							return false;
						}
					}
					else
					{
						// In the fail state, each dot is measured against the dot that started the
						// jump, because `gPre_x`/`gPre_y` were moved onto it.
						this.gPCurDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
						this.gDistanceMDiff2 = this.gPCurDistance / this.gPPreDistance;
						// A step that collapses back toward the previous spacing is flagged and
						// recorded, but only while `gFlyPtMode` is 0 or 1. When the mode is
						// already 1, the flag is cleared again and the fail state ends.
						if (this.gDistanceMDiff2 <= this.gMinRange)
						{
							if (this.gFlyPtMode <= 1)
							{
								this.gbFlyPtExist = true;
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
								if (this.gFlyPtMode == 1)
								{
									this.gbDotInvalidate[index] = false;
									this.gb12DistanceFail = false;
								}
							}
						}
						else if (this.gDistanceMDiff2 > this.gMinRange && this.gDistanceMDiff2 < this.gMaxRange)
						{
							this.gPre_x = this.gCur_x;
							this.gPre_y = this.gCur_y;
							this.gPPreDistance = this.gPCurDistance;
							this.gFlyPtMode++;
							if (this.gbFlyPtExist)
							{
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
								if (this.gFlyPtMode >= 2)
								{
									this.gbNoFlyPt = true;
									this.gbAddUpPt = true;
									this.gFirstBackPtIndex = 0;
									this.gb12DistanceFail = false;
								}
							}
							else if (this.gFlyPtMode > 1)
							{
								this.gbNoFlyPt = true;
								this.gFirstBackPtIndex = 0;
								this.gb12DistanceFail = false;
							}
							else
							{
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
							}
						}
						else if (this.gDistanceMDiff2 >= this.gMaxRange && this.gbFlyPtExist)
						{
							this.gb12DistanceFail = false;
						}
					}
					// Every path that reaches this point without returning moves the history onto
					// the current dot, so the next ratio compares against this dot's spacing.
					this.gPre_x = this.gCur_x;
					this.gPre_y = this.gCur_y;
					this.gPPreDistance = this.gPCurDistance;
					this.gPOrgDistance = this.gPPreDistance;
				}
			}
			return true;
		}

		/// <summary>
		/// Applies the same pipeline as `PreprocessDots` without angle tracking. It uses fixed
		/// thresholds: a ratio of 5 or more starts the fail state, a ratio below 0.5 counts as a
		/// collapse, and ratios from 0.5 up to 5 count as steady steps.
		/// </summary>
		private bool PreprocessDots_new2(int index, byte[] lpData)
		{
			Dot dot = new Dot();
			this.gbDotInvalidate[index] = false;
			int count = lpData[0];
			dot.noteId = lpData[1] & 255;
			dot.pageId = lpData[2] & 255;
			dot.x = lpData[3] & 255;
			dot.fx = (lpData[4] & 255) * 100 / 128;
			dot.y = lpData[5] & 255;
			dot.fy = (lpData[6] & 255) * 100 / 128;
			int cellIndex = dot.noteId * 256 + dot.pageId;
			int cellRow = cellIndex / 74;
			int cellColumn = cellIndex % 74;
			dot.x = dot.x + cellColumn * 221;
			dot.y = dot.y + cellRow * 217;
			this.gCur_x = (float)dot.x + (float)dot.fx / 100f;
			this.gCur_y = (float)dot.y + (float)dot.fy / 100f;
			dot.force = lpData[8] & 255;
			dot.force <<= 8;
			dot.force += lpData[7] & 255;
			if (this.gCur_x <= 0f && this.gCur_y <= 0f && dot.force > 0)
			{
				this.gbDotInvalidate[index] = true;
				return false;
			}
			if (dot.force == 0)
			{
				return false;
			}
			this.gCurPressure = dot.force;
			if (this.gbPrePtExist)
			{
				if (!this.gbPreDistanceExist)
				{
					this.gPPreDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
					if (this.gPPreDistance > 10.0)
					{
						this.gbDotInvalidate[index] = true;
						this.gb12DistanceFail = true;
						this.gbPreDistanceExist = true;
						this.gPre1_x = this.gPre_x;
						this.gPre1_y = this.gPre_y;
						this.gPre_x = this.gCur_x;
						this.gPre_y = this.gCur_y;
						this.gbFlyPtExist = false;
						this.gbNoFlyPt = false;
						this.gFlyCnt = 0;
						this.gFlyPtMode = 0;
						this.gFlyIndex[this.gFlyCnt++] = index;
						return false;
					}
					this.gPre_x = this.gCur_x;
					this.gPre_y = this.gCur_y;
					this.gPOrgDistance = this.gPPreDistance;
					this.gbPreDistanceExist = true;
					this.gbFlyPtExist = false;
					this.gbNoFlyPt = false;
					this.gFlyCnt = 0;
					this.gFlyPtMode = 0;
				}
				else
				{
					if (!this.gb12DistanceFail)
					{
						this.gPCurDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
						this.gDistanceMDiff1 = this.gPCurDistance / this.gPPreDistance;
						// For example, a previous spacing of 2 and a current spacing of 10 give a
						// ratio of exactly 5, which already counts as a jump.
						if (this.gDistanceMDiff1 >= 5.0)
						{
							this.gbDotInvalidate[index] = true;
							this.gb12DistanceFail = true;
							this.gPre1_x = this.gPre_x;
							this.gPre1_y = this.gPre_y;
							this.gPre_x = this.gCur_x;
							this.gPre_y = this.gCur_y;
							this.gPPreDistance = this.gPCurDistance;
							this.gbFlyPtExist = false;
							this.gbNoFlyPt = false;
							this.gFlyCnt = 0;
							this.gFlyPtMode = 0;
							this.gFlyIndex[this.gFlyCnt++] = index;
							return false;
						}
					}
					else
					{
						this.gPCurDistance = (double)(((float)Math.Max(Math.Abs(this.gCur_x - this.gPre_x), Math.Abs(this.gCur_y - this.gPre_y)) + 1f) / (float)this.gDotCountDiff[index]);
						this.gDistanceMDiff2 = this.gPCurDistance / this.gPPreDistance;
						// The bound is strict here, so a ratio of exactly 0.5 falls into the
						// steady band below.
						if (this.gDistanceMDiff2 < 0.5)
						{
							if (this.gFlyPtMode <= 1)
							{
								this.gbFlyPtExist = true;
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
								if (this.gFlyPtMode == 1)
								{
									this.gbDotInvalidate[index] = false;
									this.gb12DistanceFail = false;
								}
							}
						}
						else if (this.gDistanceMDiff2 >= 0.5 && this.gDistanceMDiff2 < 5.0)
						{
							this.gPre_x = this.gCur_x;
							this.gPre_y = this.gCur_y;
							this.gPPreDistance = this.gPCurDistance;
							this.gFlyPtMode++;
							if (this.gbFlyPtExist)
							{
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
								if (this.gFlyPtMode >= 2)
								{
									this.gbNoFlyPt = true;
									this.gbAddUpPt = true;
									this.gFirstBackPtIndex = 0;
									this.gb12DistanceFail = false;
								}
							}
							else if (this.gFlyPtMode > 1)
							{
								this.gbNoFlyPt = true;
								this.gFirstBackPtIndex = 0;
								this.gb12DistanceFail = false;
							}
							else
							{
								this.gbDotInvalidate[index] = true;
								this.gFlyIndex[this.gFlyCnt++] = index;
							}
						}
						else if (this.gDistanceMDiff2 >= 5.0 && this.gbFlyPtExist)
						{
							this.gb12DistanceFail = false;
						}
					}
					this.gPre_x = this.gCur_x;
					this.gPre_y = this.gCur_y;
					this.gPPreDistance = this.gPCurDistance;
					this.gPOrgDistance = this.gPPreDistance;
				}
			}
			return true;
		}

		/// <summary>
		/// Decodes one short-layout packet, corrects it and emits zero or more dots to `cb`. It
		/// updates the stroke fields that later calls depend on. Several early returns drop a
		/// packet without emitting anything or changing the pen state.
		/// </summary>
		private void ProcessEachDot(byte[] lpData)
		{
			Dot dot = new Dot();
			int count = lpData[0] & 255;
			dot.count = count;
			dot.noteId = lpData[1] & 255;
			dot.pageId = lpData[2] & 255;
			dot.x = lpData[3] & 255;
			dot.fx = (lpData[4] & 255) * 100 / 128;
			dot.y = lpData[5] & 255;
			dot.fy = (lpData[6] & 255) * 100 / 128;
			dot.force = lpData[8] & 255;
			dot.force <<= 8;
			dot.force += lpData[7] & 255;
			// Rescales force by sensitivity level. Level 0 multiplies by 4 and caps at 1023, so
			// 255 becomes 1020 and 256 becomes 1023. Level 1 doubles and caps above 511. Other
			// levels besides 3 and 4 leave force unchanged.
			switch (this.gSensitivityLevel)
			{
			case 0:
				if (dot.force > 255)
				{
					dot.force = 1023;
				}
				else
				{
					dot.force *= 4;
				}
				break;
			case 1:
				if (dot.force > 511)
				{
					dot.force = 1023;
				}
				else
				{
					dot.force *= 2;
				}
				break;
			// Halving a force of 1 would give 0, which later counts as pen up. Any nonzero reading
			// is therefore kept at 1 or more.
			case 3:
				if (dot.force != 0)
				{
					dot.force /= 2;
					if (dot.force == 0)
					{
						dot.force = 1;
					}
				}
				break;
			case 4:
				if (dot.force != 0)
				{
					dot.force /= 4;
					if (dot.force == 0)
					{
						dot.force = 1;
					}
				}
				break;
			}
			// This tests the raw in-cell integer coordinates, before the grid offset is added.
			if (dot.x == 0 && dot.y == 0 && dot.force > 0)
			{
				return;
			}
			// Bytes 9 to 12 form a little-endian value that is multiplied by 1000. The
			// little-endian pair in bytes 13 and 14 is then added to it.
			long sec = ((long)(lpData[9] & 255) + (long)((lpData[10] & 255) << 8) + ((lpData[11] & 255) << 16) + ((long)(lpData[12] & 255) << 24));
			dot.timeLong = sec * 1000L + (long)(lpData[13] & 255) + (long)((lpData[14] & 255) << 8);
			// Formats 0 and 2 fold note and page into global coordinates and zero the ids. Format
			// 2 then splits the result again into a grid of 52 columns, each 315 by 309. Any other
			// format keeps the raw ids and in-cell coordinates.
			if (this.gXYDataFormat == 0 || this.gXYDataFormat == 2)
			{
				int cellIndex = dot.noteId * 256 + dot.pageId;
				int cellRow = cellIndex / 74;
				int cellColumn = cellIndex % 74;
				dot.x = dot.x + cellColumn * 221;
				dot.y = dot.y + cellRow * 217;
				dot.noteId = 0;
                dot.pageId = 0;
				// For example, global (2215, 870) gives column 7 and row 2. That makes cell 111,
				// so note is 0, page is 111 and the coordinates become (10, 252).
				if (this.gXYDataFormat == 2)
				{
					cellColumn = dot.x / 315;
					cellRow = dot.y / 309;
					cellIndex = cellRow * 52 + cellColumn;
					dot.noteId = cellIndex / 256;
					dot.pageId = cellIndex % 256;
					dot.x %= 315;
					dot.y %= 309;
				}
			}
			// The first pressed packet after a pen up is dropped. The second one starts the stroke
			// and seeds `gPre_x`/`gPre_y`.
			if (!this.gbFirstDown && dot.force > 0)
			{
				if (!this.gbFirstPtSkiped)
				{
					this.gbFirstPtSkiped = true;
					return;
				}
				this.gPre_x = (float)dot.x + (float)dot.fx / 100f;
				this.gPre_y = (float)dot.y + (float)dot.fy / 100f;
			}
			this.pointZ = dot.force;
			// The raw angle is little-endian in bytes 15 and 16.
			int tmpAngle = (lpData[15] & 255) + (lpData[16] & 255) * 256;
			dot.angle = tmpAngle;
			if (!this.gbFirstDown && dot.force > 0)
			{
				// At pen down, the tilt offset comes from `gInitAngle` rather than from this
				// packet's angle, and the dot carries that angle.
				this.gAngleOffsetX = AngleToOffsetX(this.gInitAngle);
				this.gAngleOffsetY = AngleToOffsetY(this.gInitAngle);
				this.gCurAngle = this.gInitAngle;
				this.gPAngle = this.gInitAngle;
				dot.angle = this.gCurAngle;
			}
			else
			{
				// The offset switches to a new angle only when it is more than 45 away from the
				// applied angle and within 10 of the previously tracked reading. One stray report
				// therefore cannot move the correction.
				int diffAngle = AngleDifferent(tmpAngle, this.gCurAngle);
				int diffAngle2 = AngleDifferent(tmpAngle, this.gPAngle);
				if (diffAngle > 45 && diffAngle2 < 10)
				{
					this.gAngleOffsetX = AngleToOffsetX(tmpAngle);
					this.gAngleOffsetY = AngleToOffsetY(tmpAngle);
					this.gCurAngle = tmpAngle;
				}
				if (diffAngle2 < 10)
				{
					this.gPAngle = tmpAngle;
				}
				// A reading more than 90 away from the tracked angle drops the packet entirely.
				if (diffAngle2 > 90)
				{
					return;
				}
			}
			// The offset is split into an integer part and hundredths to match x/fx. For example,
			// 2.37 gives `gxa` 2 and `gxb` 37.
			this.gxa = (int)Math.Truncate(this.gAngleOffsetX);
			this.gxb = (int)Math.Truncate((this.gAngleOffsetX - (float)this.gxa) * 100.0);
			this.gya = (int)Math.Truncate(this.gAngleOffsetY);
			this.gyb = (int)Math.Truncate((this.gAngleOffsetY - (float)this.gya) * 100.0);
			// Subtracts the offset with a carry. For example, x=100 and fx=80 minus 1.5 give x=99
			// and fx=30. An offset of -0.5 gives fx=130, which wraps to 30 with x+1. Only one
			// carry is applied.
			dot.x -= this.gxa;
			dot.fx -= this.gxb;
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
			dot.y -= this.gya;
			dot.fy -= this.gyb;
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
			float cx = (float)dot.x + (float)dot.fx / 100f;
			float cy = (float)dot.y + (float)dot.fy / 100f;
			// Pen down resets the up-snapping state. It seeds the last-move point with this dot so
			// that an immediate pen up has a reference.
			if (!this.gbFirstDown && dot.force > 0)
			{
				dot.type = DotType.PEN_DOWN;
				this.gbFirstDown = true;
				this.omov_x = cx;
				this.omov_y = cy;
				this.gPreForce = dot.force;
				this.gbLastMove = false;
				this.gLastMoveDist = 1;
				this.gLastMoveDot = dot;
				this.gLastMoveX = cx;
				this.gLastMoveY = cy;
				this.gUpCnt = 0;
			}
			else if (dot.force > 0)
			{
				dot.type = DotType.PEN_MOVE;
				this.gCurForce = dot.force;
				// The move step is the larger axis distance from the last emitted point,
				// truncated, plus 1. It is therefore always at least 1.
				this.gLastMoveDist = (int)Math.Max(Math.Abs(cx - this.omov_x), Math.Abs(cy - this.omov_y)) + 1;
				this.gLastMoveX = cx;
				this.gLastMoveY = cy;
				this.gLastMoveDot = dot;
			}
			else
			{
				dot.type = DotType.PEN_UP;
				this.gbFirstDown = false;
				this.gbPrePtExist = false;
				this.gbPreDistanceExist = false;
				this.gbPreAngleExist = false;
				this.gPreFlyDistance = 6f;
				this.gbFirstPtSkiped = false;
				// The counter is passed before being incremented, and it wraps after 255 is sent.
				// The values sent stay between 0 and 255.
				this.cb.onUpDown(true, this.gCount++);
				if (this.gCount > 255)
				{
					this.gCount = 0;
				}
				int upDist = (int)Math.Max(Math.Abs(cx - this.gLastMoveX), Math.Abs(cy - this.gLastMoveY)) + 1;
				// The division is integer division done before the float cast. For example, 11 / 2
				// gives 5 and 9 / 2 gives 4.
				float rad = (float)(upDist / this.gLastMoveDist);
				// An up point at least 5 times farther away than the last move step is moved onto
				// the last move position. This happens only for the first up of the stroke; later
				// far-away ups are dropped.
				if ((double)rad >= 5.0)
				{
					this.gUpCnt++;
					if (this.gUpCnt >= 1 && !this.gbLastMove)
					{
						cx = this.gLastMoveX;
						cy = this.gLastMoveY;
						this.gxa = (int)Math.Truncate((double)cx);
						this.gxb = (int)Math.Truncate((double)((cx - (float)this.gxa) * 100f));
						this.gya = (int)Math.Truncate((double)cy);
						this.gyb = (int)Math.Truncate((double)((cy - (float)this.gya) * 100f));
						dot.x = this.gxa;
						dot.fx = this.gxb;
						dot.y = this.gya;
						dot.fy = this.gyb;
						dot.pageId = this.gLastMoveDot.pageId;
						dot.noteId = this.gLastMoveDot.noteId;
						this.gbLastMove = true;
					}
					else
					{
						return;
					}
				}
				else if (!this.gbLastMove)
				{
					this.gbLastMove = true;
				}
				else
				{
					return;
				}
			}
			if (dot.force >= 0)
			{
				this.omov_x = cx;
				this.omov_y = cy;
				// A zero-force dot at a non-positive coordinate is placed at the last move
				// position, with that dot's page and note.
				if (dot.force == 0 && (cx <= 0f || cy <= 0f))
				{
					cx = this.gLastMoveX;
					cy = this.gLastMoveY;
					this.gxa = (int)Math.Truncate((double)cx);
					this.gxb = (int)Math.Truncate((double)((cx - (float)this.gxa) * 100f));
					this.gya = (int)Math.Truncate((double)cy);
					this.gyb = (int)Math.Truncate((double)((cy - (float)this.gya) * 100f));
					dot.x = this.gxa;
					dot.fx = this.gxb;
					dot.y = this.gya;
					dot.fy = this.gyb;
					dot.pageId = this.gLastMoveDot.pageId;
					dot.noteId = this.gLastMoveDot.noteId;
				}
				switch (dot.type)
				{
				case DotType.PEN_DOWN:
					this.gPenState = 1;
					break;
				case DotType.PEN_MOVE:
					this.gPenState = 2;
					break;
				case DotType.PEN_UP:
					this.gPenState = 3;
					break;
				}
				// A pen down that directly follows a move gets a synthetic up built from the last
				// move dot, which is sent first. This branch also clears `gbFirstDown`, so the
				// next pressed dot takes the pen-down path again.
				if (this.gPenState == 1 && this.gPrePenState == 2)
				{
					this.gLastMoveDot.type = DotType.PEN_UP;
					this.gLastMoveDot.force = 0;
					this.gbFirstDown = false;
					this.gbPrePtExist = false;
					this.gbPreDistanceExist = false;
					this.gbPreAngleExist = false;
					this.cb.onReceiveDot(this.gLastMoveDot, count);
				}
				if (this.cb != null)
				{
					// The corrector can return several dots for one input. Each is forwarded with
					// its own count rather than the packet count.
					List<Dot> lpDotList = this.sc1.correct_point(dot);
					for (int i = 0; i < lpDotList.Count; i++)
					{
						Dot dd = lpDotList[i];
						this.cb.onReceiveDot(dd, dd.count);
					}
				}
				this.gbFirstPenUp = false;
				// These values are the previous-state inputs for the next packet's synthetic-up
				// test.
				this.gPrePenState = this.gPenState;
				this.gPreDot = dot;
				this.gPreForce = this.gCurForce;
			}
		}

		/// <summary>
		/// Decodes one long-layout packet. It differs from `ProcessEachDot` in several ways: it has
		/// no first-point skip, no grid folding and no drop on a large angle change. It also adds
		/// black-box angle handling, a zero-step guard and color for one dot type.
		/// </summary>
		private void ProcessEachDot_OID4(byte[] lpData)
		{
			Dot dot = new Dot();
			int count = lpData[0] & 255;
			dot.count = count;
			// Byte 1 is the high byte and byte 3 the low byte. Section is the value divided by
			// 1024, and note is the remainder. For example, bytes 4 and 10 give 1034, which is
			// section 1 and note 10.
			int sectionNoteCode = (lpData[1] & 255) * 256 + (lpData[3] & 255);
			dot.sectionId = sectionNoteCode / 1024;
			dot.ownerId = lpData[2] & 255;
			dot.noteId = sectionNoteCode % 1024;
			dot.pageId = lpData[4] & 255;
			// Coordinates are 16-bit little-endian: x in bytes 5 and 6, y in bytes 8 and 9.
			dot.x = lpData[5] & 255;
			dot.x += (lpData[6] & 255) * 256;
			dot.fx = (lpData[7] & 255) * 100 / 128;
			dot.y = lpData[8] & 255;
			dot.y += (lpData[9] & 255) * 256;
			dot.fy = (lpData[10] & 255) * 100 / 128;
			dot.force = lpData[12] & 255;
			dot.force <<= 8;
			dot.force += lpData[11] & 255;
			switch (this.gSensitivityLevel)
			{
			case 0:
				if (dot.force > 255)
				{
					dot.force = 1023;
				}
				else
				{
					dot.force *= 4;
				}
				break;
			case 1:
				if (dot.force > 511)
				{
					dot.force = 1023;
				}
				else
				{
					dot.force *= 2;
				}
				break;
			case 3:
				if (dot.force != 0)
				{
					dot.force /= 2;
					if (dot.force == 0)
					{
						dot.force = 1;
					}
				}
				break;
			case 4:
				if (dot.force != 0)
				{
					dot.force /= 4;
					if (dot.force == 0)
					{
						dot.force = 1;
					}
				}
				break;
			}
			if (dot.x == 0 && dot.y == 0 && dot.force > 0)
			{
				return;
			}
			long sec = ((long)(lpData[13] & 255) + (long)((lpData[14] & 255) << 8) + ((lpData[15] & 255) << 16) + ((long)(lpData[16] & 255) << 24));
			dot.timeLong = sec * 1000L + (long)(lpData[17] & 255) + (long)((lpData[18] & 255) << 8);
			// Unlike the short layout, the first pressed packet is used immediately as the stroke
			// start.
			if (!this.gbFirstDown && dot.force > 0)
			{
				this.gPre_x = (float)dot.x + (float)dot.fx / 100f;
				this.gPre_y = (float)dot.y + (float)dot.fy / 100f;
			}
			this.pointZ = dot.force;
			int tmpAngle = (lpData[19] & 255) + (lpData[20] & 255) * 256;
			dot.angle = tmpAngle;
			if (!this.gbFirstDown && dot.force > 0)
			{
				// The down position and this packet's angle are kept as the reference for
				// black-box mode and for the initial offset.
				this.gDownPtX = (float)dot.x + (float)dot.fx / 100f;
				this.gDownPtY = (float)dot.y + (float)dot.fy / 100f;
				this.gInitAngle = dot.angle;
				if (!this.gbCalAllAngle)
				{
					this.gAngleOffsetX = AngleToOffsetX(this.gInitAngle);
					this.gAngleOffsetY = AngleToOffsetY(this.gInitAngle);
					this.gCurAngle = this.gInitAngle;
					this.gPAngle = this.gInitAngle;
					dot.angle = this.gCurAngle;
				}
				else
				{
					this.gAngleOffsetX = AngleToOffsetX(tmpAngle);
					this.gAngleOffsetY = AngleToOffsetY(tmpAngle);
					this.gCurAngle = tmpAngle;
					this.gPAngle = tmpAngle;
				}
			}
			else
			{
				float tmpX = (float)dot.x + (float)dot.fx / 100f;
				float tmpY = (float)dot.y + (float)dot.fy / 100f;
				if (this.gbBlackBoxMode)
				{
					// In black-box mode, every angle is applied directly while the pen is within
					// `gThreshDist`, measured as a straight-line distance from the down point.
					// Beyond it, the gated rule below takes over.
					double dist2 = Math.Sqrt((double)((tmpX - this.gDownPtX) * (tmpX - this.gDownPtX) + (tmpY - this.gDownPtY) * (tmpY - this.gDownPtY)));
					if (dist2 < (double)this.gThreshDist)
					{
						this.gbCalAllAngle = true;
					}
					else
					{
						this.gbCalAllAngle = false;
					}
				}
				if (this.gbCalAllAngle)
				{
					this.gAngleOffsetX = AngleToOffsetX(tmpAngle);
					this.gAngleOffsetY = AngleToOffsetY(tmpAngle);
					this.gCurAngle = tmpAngle;
					this.gPAngle = tmpAngle;
				}
				else
				{
					int diffAngle = AngleDifferent(tmpAngle, this.gCurAngle);
					int diffAngle2 = AngleDifferent(tmpAngle, this.gPAngle);
					if (diffAngle > 45 && diffAngle2 < 10)
					{
						this.gAngleOffsetX = AngleToOffsetX(tmpAngle);
						this.gAngleOffsetY = AngleToOffsetY(tmpAngle);
						this.gCurAngle = tmpAngle;
					}
					if (diffAngle2 < 10)
					{
						this.gPAngle = tmpAngle;
					}
				}
			}
			this.gxa = (int)Math.Truncate(this.gAngleOffsetX);
			this.gxb = (int)Math.Truncate((this.gAngleOffsetX - (float)this.gxa) * 100.0);
			this.gya = (int)Math.Truncate(this.gAngleOffsetY);
			this.gyb = (int)Math.Truncate((this.gAngleOffsetY - (float)this.gya) * 100.0);
			dot.x -= this.gxa;
			dot.fx -= this.gxb;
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
			dot.y -= this.gya;
			dot.fy -= this.gyb;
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
			float cx = (float)dot.x + (float)dot.fx / 100f;
			float cy = (float)dot.y + (float)dot.fy / 100f;
			if (!this.gbFirstDown && dot.force > 0)
			{
				dot.type = DotType.PEN_DOWN;
				this.gbFirstDown = true;
				this.omov_x = cx;
				this.omov_y = cy;
				this.gPreForce = dot.force;
				this.gbLastMove = false;
				this.gLastMoveDist = 1;
				this.gLastMoveDot = dot;
				this.gLastMoveX = cx;
				this.gLastMoveY = cy;
				this.gUpCnt = 0;
			}
			else if (dot.force > 0)
			{
				dot.type = DotType.PEN_MOVE;
				this.gCurForce = dot.force;
				this.gLastMoveDist = (int)Math.Max(Math.Abs(cx - this.omov_x), Math.Abs(cy - this.omov_y)) + 1;
				this.gLastMoveX = cx;
				this.gLastMoveY = cy;
				this.gLastMoveDot = dot;
			}
			else
			{
				dot.type = DotType.PEN_UP;
				this.gbFirstDown = false;
				this.gbPrePtExist = false;
				this.gbPreDistanceExist = false;
				this.gbPreAngleExist = false;
				this.gPreFlyDistance = 6f;
				this.gbFirstPtSkiped = false;
				this.cb.onUpDown(true, this.gCount++);
				if (this.gCount > 255)
				{
					this.gCount = 0;
				}
				int upDist = (int)Math.Max(Math.Abs(cx - this.gLastMoveX), Math.Abs(cy - this.gLastMoveY)) + 1;
				// Prevents a division by zero when the stored move step is zero.
				if (this.gLastMoveDist == 0)
				{
					this.gLastMoveDist = 1;
				}
				float rad = (float)(upDist / this.gLastMoveDist);
				if ((double)rad >= 5.0)
				{
					this.gUpCnt++;
					if (this.gUpCnt >= 1 && !this.gbLastMove)
					{
						cx = this.gLastMoveX;
						cy = this.gLastMoveY;
						this.gxa = (int)Math.Truncate((double)cx);
						this.gxb = (int)Math.Truncate((double)((cx - (float)this.gxa) * 100f));
						this.gya = (int)Math.Truncate((double)cy);
						this.gyb = (int)Math.Truncate((double)((cy - (float)this.gya) * 100f));
						dot.x = this.gxa;
						dot.fx = this.gxb;
						dot.y = this.gya;
						dot.fy = this.gyb;
						dot.pageId = this.gLastMoveDot.pageId;
						dot.noteId = this.gLastMoveDot.noteId;
						this.gbLastMove = true;
					}
					else
					{
						return;
					}
				}
				else if (!this.gbLastMove)
				{
					this.gbLastMove = true;
				}
				else
				{
					return;
				}
			}
			if (dot.force >= 0)
			{
				this.omov_x = cx;
				this.omov_y = cy;
				if (dot.force == 0 && (cx <= 0f || cy <= 0f))
				{
					cx = this.gLastMoveX;
					cy = this.gLastMoveY;
					this.gxa = (int)Math.Truncate((double)cx);
					this.gxb = (int)Math.Truncate((double)((cx - (float)this.gxa) * 100f));
					this.gya = (int)Math.Truncate((double)cy);
					this.gyb = (int)Math.Truncate((double)((cy - (float)this.gya) * 100f));
					dot.x = this.gxa;
					dot.fx = this.gxb;
					dot.y = this.gya;
					dot.fy = this.gyb;
					dot.pageId = this.gLastMoveDot.pageId;
					dot.noteId = this.gLastMoveDot.noteId;
				}
				switch (dot.type)
				{
				case DotType.PEN_DOWN:
					this.gPenState = 1;
					break;
				case DotType.PEN_MOVE:
					this.gPenState = 2;
					break;
				case DotType.PEN_UP:
					this.gPenState = 3;
					break;
				}
				if (this.gPenState == 1 && this.gPrePenState == 2)
				{
					this.gLastMoveDot.type = DotType.PEN_UP;
					this.gLastMoveDot.force = 0;
					this.gbFirstDown = false;
					this.gbPrePtExist = false;
					this.gbPreDistanceExist = false;
					this.gbPreAngleExist = false;
					this.cb.onReceiveDot(this.gLastMoveDot, count);
				}
				// Only dots whose type has the underlying value 0 receive the current color index.
				if ((int)dot.type == 0)
				{
					dot.color = this.gColorIndex;
				}
				if (this.cb != null)
				{
					List<Dot> lpDotList = this.sc1.correct_point(dot);
					for (int i = 0; i < lpDotList.Count; i++)
					{
						Dot dd = lpDotList[i];
						this.cb.onReceiveDot(dd, dd.count);
					}
				}
				this.gbFirstPenUp = false;
				this.gPrePenState = this.gPenState;
				this.gPreDot = dot;
				this.gPreForce = this.gCurForce;
			}
		}
	}
}
