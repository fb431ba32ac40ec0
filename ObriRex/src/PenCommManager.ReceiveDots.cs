/*
 * Pen packets are copied into fixed-size ring buffers of byte records. Each buffer has a write
 * index that the producer advances and wraps, and a lazily started background thread that reads
 * from one past its last processed slot up to a snapshot of that write index. The split path
 * decodes 10-byte raw packets, which carry either an absolute position or an offset from it, into
 * a 17-byte record with a grid cell and an in-cell position. That record is queued in gDotBuffer
 * together with the advance of its counter byte, and a receive loop passes it to ProcessDots or
 * ProcessDots_OID4. PrepareOriginalDot turns such a record back into an absolute Dot, corrects it
 * by the pen angle and labels it down, move or up. The ring indexes, first-dot flags and
 * g_DataByte/g_CompressData scratch arrays are shared fields of the class.
 */
using System;
using System.Threading;

namespace ObriRex
{
	public partial class PenCommManager {
		/// <summary>
		/// Copies the first 10 bytes of lpData into the split ring slot at gSplitIndex, so lpData
		/// and each gSplitBuffer slot need at least 10 bytes. The index then moves forward and
		/// wraps to 0 after RING_SIZE - 1.
		/// </summary>
		private void PreSplitData(byte[] lpData)
		{
			for (int i = 0; i < 10; i++)
			{
				gSplitBuffer[gSplitIndex][i] = lpData[i];
			}
			if (gSplitIndex < RING_SIZE - 1)
			{
				gSplitIndex++;
			}
			else
			{
				gSplitIndex = 0;
			}
			// gbSplitThreadStart is never reset here, so the consumer thread is created on the
			// first call and later calls only fill the ring.
			if (!gbSplitThreadStart)
			{
				gSplitThread = new Thread(SplitDots);
				gSplitThread.Name = "AppSplitThread";
				// A background thread does not keep the process alive, which matters because
				// SplitDots loops forever.
				gSplitThread.IsBackground = true;
				gSplitThread.Start();
				gbSplitThreadStart = true;
			}
		}

		/// <summary>
		/// Drains the split ring. gSProcessIndex is the last slot already handled, so pending slots
		/// run from gSProcessIndex + 1 up to, but not including, the write index. Example with
		/// RING_SIZE 1024: gSProcessIndex 1020 and gSplitIndex 3 process 1021..1023, then 0..2, and
		/// store 2.
		/// </summary>
		private void SplitDots()
		{
			while (true)
			{
				Thread.Sleep(1);
				// Equality means every written slot has been handled, so this pass does nothing.
				if (gSplitIndex == gSProcessIndex + 1)
				{
					continue;
				}
				// The write index is read once, so slots the producer fills during this pass wait
				// for the next pass.
				int end = gSplitIndex;
				int i;
				// When end is not past gSProcessIndex + 1, the writer has wrapped, so the pass
				// covers the tail of the ring and then its head.
				if (end > gSProcessIndex + 1)
				{
					i = gSProcessIndex + 1;
					while (i < end)
					{
						SplitData(gSplitBuffer[i]);
						i++;
					}
				}
				else
				{
					for (i = gSProcessIndex + 1; i < RING_SIZE; i++)
					{
						SplitData(gSplitBuffer[i]);
					}
					for (i = 0; i < end; i++)
					{
						SplitData(gSplitBuffer[i]);
					}
				}
				// When end is 0 this stores -1, so the next pass starts at slot 0 and the idle
				// check compares the write index with 0.
				gSProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Decodes the packet in g_DataByte. Header 254 with subtype 1 stores an absolute position
		/// and emits no dot. Subtype 2 completes the Y fraction and adds angle and force, which
		/// emits a dot at that position, so subtype 1 must come first. Header 252 with subtype 1
		/// carries either a signed offset from the stored position (Flag6X) or an end packet
		/// (Flag7X). A dot that results is packed into g_CompressData and queued.
		/// </summary>
		private void SplitData()
		{
			bool hasDot = false;
			ushort angle = 0;
			ushort force = 0;
			byte xor_check = 0;
			switch (g_DataByte[0] & 0xFF)
			{
			case 254:
				switch (g_DataByte[1] & 0xFF)
				{
				case 1:
					hasDot = false;
					// The high nibble of byte 2 selects the packet flavour. Only Flag6X stores
					// data here; the other flags leave hasDot false.
					switch (g_DataByte[2] & 0xF0)
					{
					case Constants.Flag6X:
						// X has 14 bits: the low 6 bits of byte 4 form the high part and byte 5
						// the low part. Example: byte 4 = 0x01 and byte 5 = 0x10 give 256 + 16 =
						// 272.
						gAbsX = ((g_DataByte[4] & 0x3F) << 8) + (g_DataByte[5] & 0xFF);
						// The 7 high bits of byte 6 are scaled from 0..127 to 0..99. Example: 64
						// gives 64*100/128 = 50.
						gAbsfx = ((g_DataByte[6] & 0xFE) >> 1) * 100 / 128;
						// Y has 14 bits: byte 8 shifted left by 6 plus the top 6 bits of byte 9.
						// Example: byte 8 = 2 and byte 9 = 0x0C give 128 + 3 = 131.
						gAbsY = ((g_DataByte[8] & 0xFF) << 6) + ((g_DataByte[9] & 0xFC) >> 2);
						// Only the top 2 of the 7 Y fraction bits are here. They are kept unscaled
						// in gAbsfy until the subtype 2 packet adds the rest.
						gAbsfy = (g_DataByte[9] & 3) << 5;
						// The move position starts at the absolute position, so the following
						// subtype 2 packet emits its dot exactly there.
						gAbsXM = gAbsX;
						gAbsYM = gAbsY;
						hasDot = false;
						break;
					case Constants.Flag4X:
					case Constants.Flag8X:
						break;
					case Constants.FlagAX:
						break;
					}
					break;
				case 2:
					hasDot = true;
					// Adds the 5 low fraction bits from byte 2 to the 2 high bits saved in gAbsfy,
					// then scales 0..127 to 0..99. Example: saved 64 plus 16 gives 80*100/128 =
					// 62.
					gAbsfy = ((gAbsfy + ((g_DataByte[2] & 0xF8) >> 3)) * 100) / 128;
					// Angle has 9 bits (low 3 bits of byte 2, then top 6 bits of byte 3). Force
					// has 10 bits (low 2 bits of byte 3, then byte 4).
					angle = (ushort)(((g_DataByte[2] & 7) << 6) + ((g_DataByte[3] & 0xFC) >> 2));
					force = (ushort)(((g_DataByte[3] & 3) << 8) + (g_DataByte[4] & 0xFF));
					// xor_check is only carried into byte 0 of the packed record, where
					// PenToApp_GetStrokeData reads it as the dot counter.
					xor_check = g_DataByte[5];
					break;
				}
				break;
			case 252:
				if ((g_DataByte[1] & 0xFF) == 1)
				{
					switch (g_DataByte[2] & 0xF0)
					{
					case Constants.Flag6X:
						hasDot = true;
						// Bit 2 of byte 2 is the sign of the X offset: set adds and clear
						// subtracts. The magnitude has 8 bits, from the low 2 bits of byte 2 and
						// the top 6 bits of byte 3. Example: gAbsX 1000, byte 2 = 5 and byte 3 =
						// 0x08 give 1000 + 64 + 2 = 1066.
						if ((g_DataByte[2] & 4) == 4)
						{
							gAbsXM = gAbsX + ((g_DataByte[2] & 3) << 6) + ((g_DataByte[3] & 0xFC) >> 2);
						}
						else if ((g_DataByte[2] & 4) == 0)
						{
							gAbsXM = gAbsX - (((g_DataByte[2] & 3) << 6) + ((g_DataByte[3] & 0xFC) >> 2));
						}
						// The X fraction has 7 bits, spanning the low 2 bits of byte 3 and the top
						// 5 bits of byte 4, and is scaled to 0..99.
						gAbsfx = ((((g_DataByte[3] & 3) << 5) + ((g_DataByte[4] & 0xF8) >> 3)) * 100) / 128;
						// Y uses the same sign-and-magnitude scheme from bytes 4 and 5, relative
						// to gAbsY.
						if ((g_DataByte[4] & 4) == 4)
						{
							gAbsYM = gAbsY + ((g_DataByte[4] & 3) << 6) + ((g_DataByte[5] & 0xFC) >> 2);
						}
						else if ((g_DataByte[4] & 4) == 0)
						{
							gAbsYM = gAbsY - (((g_DataByte[4] & 3) << 6) + ((g_DataByte[5] & 0xFC) >> 2));
						}
						gAbsfy = ((((g_DataByte[5] & 3) << 5) + ((g_DataByte[6] & 0xF8) >> 3)) * 100) / 128;
						// Angle, force and xor_check use the same layout as the subtype 2 packet,
						// shifted to bytes 6..9.
						angle = (ushort)(((g_DataByte[6] & 7) << 6) + ((g_DataByte[7] & 0xFC) >> 2));
						force = (ushort)(((g_DataByte[7] & 3) << 8) + (g_DataByte[8] & 0xFF));
						xor_check = g_DataByte[9];
						break;
					// A Flag7X packet emits a dot only when force is 0. In that case the move
					// position and both fractions are zeroed, so the emitted record holds cell 0,
					// position 0 and force 0. When force is above 0, nothing is emitted.
					case Constants.Flag7X:
						hasDot = true;
						xor_check = g_DataByte[9];
						angle = (ushort)(((g_DataByte[6] & 7) << 6) + ((g_DataByte[7] & 0xFC) >> 2));
						force = (ushort)(((g_DataByte[7] & 3) << 8) + (g_DataByte[8] & 0xFF));
						if (force > 0)
						{
							hasDot = false;
							break;
						}
						if (force == 0)
						{
							gAbsXM = 0;
							gAbsYM = 0;
							gAbsfx = 0;
							gAbsfy = 0;
						}
						break;
					case Constants.Flag4X:
					case Constants.Flag8X:
						break;
					case Constants.FlagAX:
						break;
					}
				}
				break;
			}
			if (hasDot)
			{
				// Splits the move position into a grid cell and an in-cell position. Cells are 221
				// wide and 217 high with 74 per row, and the cell number is split into a high byte
				// (noteId) and a low byte (pageId). Example: gAbsXM 500 and gAbsYM 300 give cellX
				// 2, cellY 1, cellIndex 76, noteId 0, pageId 76, x 58 and y 83.
				int cellX = gAbsXM / 221;
				int cellY = gAbsYM / 217;
				int cellIndex = cellY * 74 + cellX;
				byte noteId = (byte)(cellIndex / 256);
				byte pageId = (byte)(cellIndex % 256);
				byte x = (byte)(gAbsXM % 221);
				byte y = (byte)(gAbsYM % 217);
				// Record layout: byte 0 is the counter, bytes 1-2 the cell, bytes 3 and 5 the
				// in-cell x and y, bytes 4 and 6 the fractions, bytes 7-8 force and bytes 15-16
				// angle (both low byte first). Bytes 9-14 are zero. PrepareOriginalDot reads the
				// same offsets back.
				g_CompressData[0] = xor_check;
				g_CompressData[1] = noteId;
				g_CompressData[2] = pageId;
				g_CompressData[3] = x;
				g_CompressData[4] = (byte)gAbsfx;
				g_CompressData[5] = y;
				g_CompressData[6] = (byte)gAbsfy;
				g_CompressData[7] = (byte)(force % 256);
				g_CompressData[8] = (byte)(force / 256);
				g_CompressData[9] = 0;
				g_CompressData[10] = 0;
				g_CompressData[11] = 0;
				g_CompressData[12] = 0;
				g_CompressData[13] = 0;
				g_CompressData[14] = 0;
				g_CompressData[15] = (byte)(angle % 256);
				g_CompressData[16] = (byte)(angle / 256);
				// PenToApp_GetStrokeData copies the bytes element by element into its ring slot,
				// so g_CompressData can be reused for the next packet.
				PenToApp_GetStrokeData(g_CompressData);
				// Reports the page and position values as text through cb, one call per field.
				cb.onReceiveDotTest("PageID=" + pageId);
				cb.onReceiveDotTest("X1=" + x);
				cb.onReceiveDotTest("Y1=" + y);
				cb.onReceiveDotTest("FX1=" + gAbsfx);
				cb.onReceiveDotTest("FY1=" + gAbsfy);
			}
		}

		/// <summary>
		/// Queues a 17-byte record and notes how far its counter byte advanced, treating the
		/// counter as cycling through 0..246. The step is (current - previous + 247) % 247, raised
		/// to 1 when it comes out 0. Example: previous 245 and current 2 give 4. gLoopCnt counts
		/// each time the counter reads 246. The method then advances gReceiveIndex with wraparound
		/// and starts ReceiveDots on the first call.
		/// </summary>
		private void PenToApp_GetStrokeData(byte[] lpData)
		{
			int diff = 0;
			gDotCount = lpData[0] & 0xFF;
			// A negative gPreDotCount means there is no earlier record, so no step is stored for
			// the first one.
			if (gPreDotCount >= 0)
			{
				diff = Math.Abs(gDotCount - gPreDotCount + 247) % 247;
				if (diff == 0)
				{
					diff = 1;
				}
				gDotCountDiff[gReceiveIndex] = diff;
			}
			for (int i = 0; i < 17; i++)
			{
				gDotBuffer[gReceiveIndex][i] = lpData[i];
			}
			// Both branches do the same work, so after the first record gPreDotCount holds a
			// counter in 0..255.
			if (gPreDotCount >= 0)
			{
				if (gDotCount == 246)
				{
					gLoopCnt++;
				}
				gPreDotCount = gDotCount;
			}
			else
			{
				if (gDotCount == 246)
				{
					gLoopCnt++;
				}
				gPreDotCount = gDotCount;
			}
			// gPreBufferIndex keeps the slot just written, before gReceiveIndex moves past it.
			gPreBufferIndex = gReceiveIndex;
			for (int i = 0; i < 17; i++)
			{
				gDotBuffer[gReceiveIndex][i] = lpData[i];
			}
			if (gReceiveIndex < RING_SIZE - 1)
			{
				gReceiveIndex++;
			}
			else
			{
				gReceiveIndex = 0;
			}
			// The producer never compares its index with gProcessIndex before writing.
			if (!gbReceiveThreadStart)
			{
				gReceiveThread = new Thread(ReceiveDots);
				gReceiveThread.Name = "AppReceiveThread";
				gReceiveThread.IsBackground = true;
				gReceiveThread.Start();
				gbReceiveThreadStart = true;
			}
		}

		/// <summary>
		/// Queues RECORD_LENGTH bytes with no counter bookkeeping and uses ReceiveDots_OID4 as the
		/// consumer. This variant shares gReceiveIndex and gbReceiveThreadStart with
		/// PenToApp_GetStrokeData, so whichever is called first decides which consumer thread runs.
		/// </summary>
		private void PenToApp_GetStrokeData_OID4(byte[] lpData)
		{
			for (int i = 0; i < RECORD_LENGTH; i++)
			{
				gDotBuffer[gReceiveIndex][i] = lpData[i];
			}
			if (gReceiveIndex < RING_SIZE - 1)
			{
				gReceiveIndex++;
			}
			else
			{
				gReceiveIndex = 0;
			}
			if (!gbReceiveThreadStart)
			{
				gReceiveThread = new Thread(ReceiveDots_OID4);
				gReceiveThread.Name = "AppReceiveThread";
				gReceiveThread.IsBackground = true;
				gReceiveThread.Start();
				gbReceiveThreadStart = true;
			}
		}

		/// <summary>
		/// Does the same counter bookkeeping as PenToApp_GetStrokeData but does not queue. The
		/// record is written at gReceiveIndex without advancing it and is processed at once on the
		/// calling thread.
		/// </summary>
		private void PenToApp_GetStrokeData_new(byte[] lpData)
		{
			gDotCount = lpData[0] & 0xFF;
			if (gPreDotCount >= 0)
			{
				int diff = Math.Abs(gDotCount - gPreDotCount + 247) % 247;
				if (diff == 0)
				{
					diff = 1;
				}
				gDotCountDiff[gReceiveIndex] = diff;
			}
			for (int i = 0; i < 17; i++)
			{
				gDotBuffer[gReceiveIndex][i] = lpData[i];
			}
			if (gPreDotCount >= 0)
			{
				if (gDotCount == 246)
				{
					gLoopCnt++;
				}
				gPreDotCount = gDotCount;
			}
			else
			{
				if (gDotCount == 246)
				{
					gLoopCnt++;
				}
				gPreDotCount = gDotCount;
			}
			gPreBufferIndex = gReceiveIndex;
			ProcessDots(lpData);
		}

		/// <summary>
		/// Same ring walk as SplitDots, but over gDotBuffer with gProcessIndex and no sleep, so it
		/// polls continuously while idle.
		/// </summary>
		private void ReceiveDots()
		{
			while (true)
			{
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int i;
				if (end > gProcessIndex + 1)
				{
					i = gProcessIndex + 1;
					while (i < end)
					{
						ProcessDots(gDotBuffer[i]);
						i++;
					}
				}
				else
				{
					for (i = gProcessIndex + 1; i < RING_SIZE; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
					for (i = 0; i < end; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Same ring walk as ReceiveDots, but it calls ProcessDots_OID4 and sleeps 1 ms before each
		/// pass.
		/// </summary>
		private void ReceiveDots_OID4()
		{
			while (true)
			{
				Thread.Sleep(1);
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int i;
				if (end > gProcessIndex + 1)
				{
					i = gProcessIndex + 1;
					while (i < end)
					{
						ProcessDots_OID4(gDotBuffer[i]);
						i++;
					}
				}
				else
				{
					for (i = gProcessIndex + 1; i < RING_SIZE; i++)
					{
						ProcessDots_OID4(gDotBuffer[i]);
					}
					for (i = 0; i < end; i++)
					{
						ProcessDots_OID4(gDotBuffer[i]);
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Rebuilds an absolute Dot from a 17-byte record laid out as SplitData packs it. Both
		/// fractions are scaled from 0..127 to 0..99 (96 gives 75), and force is byte 8 shifted up
		/// plus byte 7.
		/// </summary>
		private void PrepareOriginalDot(byte[] lpData)
		{
			Dot dot = new Dot();
			int count = lpData[0] & 0xFF;
			dot.count = count;
			dot.noteId = lpData[1] & 0xFF;
			dot.pageId = lpData[2] & 0xFF;
			dot.x = lpData[3] & 0xFF;
			dot.fx = ((lpData[4] & 0xFF) * 100) / 128;
			dot.y = lpData[5] & 0xFF;
			dot.fy = ((lpData[6] & 0xFF) * 100) / 128;
			dot.force = lpData[8] & 0xFF;
			dot.force <<= 8;
			dot.force += lpData[7] & 0xFF;
			dot.timeLong = ((((lpData[9] & 0xFF) + (lpData[10] & 0xFF) << 8 + (lpData[11] & 0xFF) << 16 + (lpData[12] & 0xFF) << 24) * 1000) + (lpData[13] & 0xFF) + (lpData[14] & 0xFF)) << 8;
			// Reverses the cell split: cellIndex = noteId*256 + pageId, with 74 columns per row,
			// and each cell's origin is added to x and y. Example: noteId 0, pageId 76, x 58 and y
			// 83 give row 1, column 2, x 500 and y 300. noteId and pageId are then cleared because
			// the position is now absolute.
			int cellIndex = dot.noteId * 256 + dot.pageId;
			int cellRow = cellIndex / 74;
			int cellColumn = cellIndex % 74;
			dot.x += cellColumn * 221;
			dot.y += cellRow * 217;
			dot.noteId = 0;
			dot.pageId = 0;
			// Angle is read low byte first. Each offset is split into a whole part and hundredths:
			// 1.5 gives 1 and 50.
			dot.angle = (lpData[15] & 0xFF) + (lpData[16] & 0xFF) * 256;
			double offsetX = AngleToOffsetX(dot.angle);
			double offsetY = AngleToOffsetY(dot.angle);
			int offsetXWhole = (int)Math.Truncate(offsetX);
			int offsetXFraction = (int)Math.Truncate((offsetX - (float)offsetXWhole) * 100.0);
			int offsetYWhole = (int)Math.Truncate(offsetY);
			int offsetYFraction = (int)Math.Truncate((offsetY - (float)offsetYWhole) * 100.0);
			// Subtracts the offset with a borrow so fx stays in 0..99. Example: x 500, fx 20 and
			// offset 1.5 give x 499 and fx -30, which becomes fx 70 and x 498. Negative offsets
			// truncate to a negative whole part and fraction, and the second branch carries
			// instead. Example: -0.5 with fx 60 gives 110, which becomes fx 10 and x + 1.
			dot.x -= offsetXWhole;
			dot.fx -= offsetXFraction;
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
			dot.y -= offsetYWhole;
			dot.fy -= offsetYFraction;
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
			// Sorts dots into strokes. After an up, the first forced dot is dropped once, the next
			// becomes PEN_DOWN and later forced dots become PEN_MOVE. A zero-force dot becomes
			// PEN_UP and resets both flags, but it is discarded if no down was sent. Example
			// forces 0, 5, 6, 7, 0 give: dropped, dropped, DOWN, MOVE, UP.
			if (!gbFirstOriginalDotDown && dot.force > 0)
			{
				if (!gbFirstOPtSkiped)
				{
					gbFirstOPtSkiped = true;
					return;
				}
				dot.type = DotType.PEN_DOWN;
				gbFirstOriginalDotDown = true;
			}
			else if (dot.force > 0)
			{
				dot.type = DotType.PEN_MOVE;
			}
			else
			{
				if (!gbFirstOriginalDotDown)
				{
					return;
				}
				dot.type = DotType.PEN_UP;
				gbFirstOriginalDotDown = false;
				gbFirstOPtSkiped = false;
			}
			// The dot is passed on only when cb is set; otherwise it is dropped.
			if (cb != null)
			{
				sc.correct_point(dot);
			}
		}

		/// <summary>
		/// Same as ReceiveDots, except the wrap bound is the literal 1024 rather than RING_SIZE.
		/// </summary>
		private void ReceiveDots_new3()
		{
			while (true)
			{
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int i;
				if (end > gProcessIndex + 1)
				{
					i = gProcessIndex + 1;
					while (i < end)
					{
						ProcessDots(gDotBuffer[i]);
						i++;
					}
				}
				else
				{
					for (i = gProcessIndex + 1; i < 1024; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
					for (i = 0; i < end; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Before a stroke starts, collects the first three forced dots whose in-cell x or y is
		/// non-zero into gtxtValue and calls CheckFirstPtValidate. Forced dots with both x and y at
		/// zero, and the first two collected dots, are passed over without processing. Once
		/// gbFirst3DotsChecked is set, index moves back 2 and then forward by gFirstPtIndex, so the
		/// loop resumes from that slot. Example: index 10 with gFirstPtIndex 0 gives 8.
		/// </summary>
		private void ReceiveDots_new()
		{
			while (true)
			{
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int index;
				int j;
				int force;
				if (end > gProcessIndex + 1)
				{
					for (index = gProcessIndex + 1; index < end; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							index = (index - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
						}
						// If gbNoFlyPt is set after PreprocessDots, the slots in gFlyIndex from
						// gFirstBackPtIndex to gFlyCnt are cleared in gbDotInvalidate and
						// processed, then gFlyCnt returns to 0.
						PreprocessDots(index, gDotBuffer[index]);
						if (gbNoFlyPt)
						{
							for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
							{
								if (i == gFirstBackPtIndex && gbAddUpPt)
								{
									// Zeroing bytes 7 and 8 sets that earlier record's force to 0
									// in the ring itself. The slot is five before the first listed
									// one: gFlyIndex 2 gives (2 - 5 + 1024) % 1024 = 1021.
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
									ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
								}
								gbDotInvalidate[gFlyIndex[i]] = false;
								ProcessDots(gDotBuffer[gFlyIndex[i]]);
							}
							gFlyCnt = 0;
						}
						// gbDotInvalidate holds back a slot here. The fly-list step above releases
						// it later.
						if (!gbDotInvalidate[index])
						{
							ProcessDots(gDotBuffer[index]);
						}
					}
				}
				else
				{
					// In the wrapped case the same steps run over the tail of the ring and then
					// its head. The rewind can move index across the wrap point.
					for (index = gProcessIndex + 1; index < 1024; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							index = (index - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
						}
						PreprocessDots(index, gDotBuffer[index]);
						if (gbNoFlyPt)
						{
							for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
							{
								if (i == gFirstBackPtIndex && gbAddUpPt)
								{
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
									ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
								}
								gbDotInvalidate[gFlyIndex[i]] = false;
								ProcessDots(gDotBuffer[gFlyIndex[i]]);
							}
							gFlyCnt = 0;
						}
						if (!gbDotInvalidate[index])
						{
							ProcessDots(gDotBuffer[index]);
						}
					}
					for (index = 0; index < end; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							index = (index - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
						}
						PreprocessDots(index, gDotBuffer[index]);
						if (gbNoFlyPt)
						{
							for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
							{
								if (i == gFirstBackPtIndex && gbAddUpPt)
								{
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
									gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
									ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
								}
								gbDotInvalidate[gFlyIndex[i]] = false;
								ProcessDots(gDotBuffer[gFlyIndex[i]]);
							}
							gFlyCnt = 0;
						}
						if (!gbDotInvalidate[index])
						{
							ProcessDots(gDotBuffer[index]);
						}
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Works like ReceiveDots_new with three changes. Forced dots with zero x and y are
		/// recorded in skippedIndexes and added to the rewind. PreprocessDots runs only after
		/// gbFirstDown. ProcessDots runs only for unskipped slots that move forward from
		/// gPreProcessDotsIndex. The locals persist across passes because they are declared outside
		/// the loop, and skippedIndexes holds 100 entries.
		/// </summary>
		private void ReceiveDots_New_20170915()
		{
			int skippedCount = 0;
			int[] skippedIndexes = new int[100];
			bool skipped = false;
			while (true)
			{
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int index;
				int j;
				int force;
				if (end > gProcessIndex + 1)
				{
					for (index = gProcessIndex + 1; index < end; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									skippedIndexes[skippedCount] = index;
									skippedCount++;
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							// Example rewind: index 12 with two skipped and gFirstPtIndex 1 gives
							// (12 - 2 - 2 + 1 + 1024) % 1024 = 9.
							index = (index - skippedCount - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
							skippedCount = 0;
						}
						if (gbFirstDown)
						{
							PreprocessDots(index, gDotBuffer[index]);
							if (gbNoFlyPt)
							{
								for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
								{
									if (i == gFirstBackPtIndex && gbAddUpPt)
									{
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
										ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
									}
									gbDotInvalidate[gFlyIndex[i]] = false;
									ProcessDots(gDotBuffer[gFlyIndex[i]]);
								}
								gFlyCnt = 0;
							}
						}
						if (!gbDotInvalidate[index])
						{
							skipped = false;
							if (skippedCount > 0)
							{
								for (int i = 0; i < skippedCount; i++)
								{
									if (skippedIndexes[i] == index)
									{
										skipped = true;
										break;
									}
								}
							}
							if (!skipped)
							{
								// A slot is processed only if it is 1..99 slots ahead of the last
								// processed one, or more than 1000 behind it, which covers the
								// wrap: last 1020 and index 3 differ by 1017. A slot equal to, or
								// up to 1000 behind, gPreProcessDotsIndex is not processed again.
								if (index > gPreProcessDotsIndex && index - gPreProcessDotsIndex < 100)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
								else if (index < gPreProcessDotsIndex && gPreProcessDotsIndex - index > 1000)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
							}
						}
					}
				}
				else
				{
					for (index = gProcessIndex + 1; index < 1024; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									skippedIndexes[skippedCount] = index;
									skippedCount++;
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							index = (index - skippedCount - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
							skippedCount = 0;
						}
						if (gbFirstDown)
						{
							PreprocessDots(index, gDotBuffer[index]);
							if (gbNoFlyPt)
							{
								for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
								{
									if (i == gFirstBackPtIndex && gbAddUpPt)
									{
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
										ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
										gbAddUpPt = false;
									}
									gbDotInvalidate[gFlyIndex[i]] = false;
									ProcessDots(gDotBuffer[gFlyIndex[i]]);
								}
								gFlyCnt = 0;
							}
						}
						if (!gbDotInvalidate[index])
						{
							skipped = false;
							if (skippedCount > 0)
							{
								for (int i = 0; i < skippedCount; i++)
								{
									if (skippedIndexes[i] == index)
									{
										skipped = true;
										break;
									}
								}
							}
							if (!skipped)
							{
								if (index > gPreProcessDotsIndex && index - gPreProcessDotsIndex < 100)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
								else if (index < gPreProcessDotsIndex && gPreProcessDotsIndex - index > 1000)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
							}
						}
					}
					for (index = 0; index < end; index++)
					{
						if (!gbFirst3DotsChecked && !gbFirstDown)
						{
							force = gDotBuffer[index][8] & 0xFF;
							force <<= 8;
							force += gDotBuffer[index][7] & 0xFF;
							if (force > 0)
							{
								if ((gDotBuffer[index][3] & 0xFF) <= 0 && (gDotBuffer[index][5] & 0xFF) <= 0)
								{
									skippedIndexes[skippedCount] = index;
									skippedCount++;
									continue;
								}
								for (j = 0; j < 17; j++)
								{
									gtxtValue[gFirstPtCount][j] = gDotBuffer[index][j];
								}
								gFirstPtCount++;
								if (gFirstPtCount < 3)
								{
									continue;
								}
								if (gFirstPtCount == 3)
								{
									CheckFirstPtValidate();
								}
							}
						}
						if (gbFirst3DotsChecked)
						{
							index = (index - skippedCount - 2 + gFirstPtIndex + 1024) % 1024;
							gbFirst3DotsChecked = false;
							gFirstPtCount = 0;
							skippedCount = 0;
						}
						if (gbFirstDown)
						{
							PreprocessDots(index, gDotBuffer[index]);
							if (gbNoFlyPt)
							{
								for (int i = gFirstBackPtIndex; i < gFlyCnt; i++)
								{
									if (i == gFirstBackPtIndex && gbAddUpPt)
									{
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][7] = 0;
										gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024][8] = 0;
										ProcessDots(gDotBuffer[(gFlyIndex[i] - 5 + 1024) % 1024]);
									}
									gbDotInvalidate[gFlyIndex[i]] = false;
									ProcessDots(gDotBuffer[gFlyIndex[i]]);
								}
								gFlyCnt = 0;
							}
						}
						if (!gbDotInvalidate[index])
						{
							skipped = false;
							if (skippedCount > 0)
							{
								for (int i = 0; i < skippedCount; i++)
								{
									if (skippedIndexes[i] == index)
									{
										skipped = true;
										break;
									}
								}
							}
							if (!skipped)
							{
								if (index > gPreProcessDotsIndex && index - gPreProcessDotsIndex < 100)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
								else if (index < gPreProcessDotsIndex && gPreProcessDotsIndex - index > 1000)
								{
									ProcessDots(gDotBuffer[index]);
									gPreProcessDotsIndex = index;
								}
							}
						}
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Same walk as ReceiveDots_new3, with the wrap bound fixed at 1024.
		/// </summary>
		private void ReceiveDots_old()
		{
			while (true)
			{
				if (gReceiveIndex == gProcessIndex + 1)
				{
					continue;
				}
				int end = gReceiveIndex;
				int i;
				if (end > gProcessIndex + 1)
				{
					i = gProcessIndex + 1;
					while (i < end)
					{
						ProcessDots(gDotBuffer[i]);
						i++;
					}
				}
				else
				{
					for (i = gProcessIndex + 1; i < 1024; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
					for (i = 0; i < end; i++)
					{
						ProcessDots(gDotBuffer[i]);
					}
				}
				gProcessIndex = end - 1;
			}
		}

		/// <summary>
		/// Returns the direction from point 1 to point 2 in degrees from -180 to 180, truncated
		/// toward zero. Examples: (0,0) to (1,1) gives 45, (0,0) to (1,-1) gives -45, and (0,0) to
		/// (-1,0) gives 180.
		/// </summary>
		private int PointsAngle(float x1, float y1, float x2, float y2)
		{
			float dx = x2 - x1;
			float dy = y2 - y1;
			double radians = Math.Atan2(dy, dx);
			return (int)(radians / Math.PI * 180.0);
		}

		/// <summary>
		/// Returns the smaller angle between two directions by folding differences above 180.
		/// Example: 170 and -170 give 340, which becomes 20. Inputs within -180..180 give 0..180.
		/// </summary>
		private int AngleDifferent(int angle1, int angle2)
		{
			int difference = Math.Abs(angle1 - angle2);
			if (difference > 180)
			{
				difference = 360 - difference;
			}
			return difference;
		}
	}
}
