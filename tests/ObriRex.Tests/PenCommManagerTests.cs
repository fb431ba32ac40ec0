/*
 * Tests PenCommManager against a PenLink that collects what the manager reports (dots, the pen
 * name, offline data) and offers wait handles for the tests to block on, and against HidLink,
 * whose static Written list records each output report and whose Feed injects input reports.
 * Commands are checked byte by byte in Written. Strokes are built from anchor and move packets,
 * fed in, and the resulting Dot arrays compared with the expected page coordinates. A last test
 * renders a Stroke into a Bitmap. Because Written is static, the constructor clears it and Dispose
 * closes the manager between tests.
 */
using System;
using System.Drawing;
using System.Linq;
using ObriRex;
using UsbHid;
using Xunit;

namespace ObriRex.Tests
{
    public class PenCommManagerTests : IDisposable
    {
        /// <summary>
        /// Bounds every wait, so that an event that never comes fails the test instead of hanging
        /// it.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        readonly PenLink pen = new PenLink();
        readonly PenCommManager manager;

        public PenCommManagerTests()
        {
            manager = new PenCommManager(pen);
            // Cleared after the manager is built, so only reports written by the test itself are
            // counted.
            HidLink.Written.Clear();
        }

        public void Dispose()
        {
            manager.Close();
        }

        // Anchor at (1000.5, 2000) on sheet 3, OID 67, block 9, page 37; then the down and one
        // point per x offset, y rising by one each, the last one lifted.
        static byte[][] Stroke(byte anchorType, byte[] down, params int[] dxs)
        {
            // Two more than the offsets: one for the anchor and one for the down.
            byte[][] packets = new byte[dxs.Length + 2][];
            packets[0] = PenLink.Anchor(anchorType, 67, 9, 37, 1000, 2000, 64);
            packets[1] = down;
            for (int i = 0; i < dxs.Length; i++)
            {
                // The fourth argument is 300 for every point but the last, which gets 0; the fifth
                // counts on from 2, directly after the down.
                packets[i + 2] = PenLink.Move(dxs[i], i + 1, 64, i < dxs.Length - 1 ? 300 : 0, (byte)(i + 2));
            }
            return packets;
        }

        /// <summary>
        /// Offsets 2 to 10. With the anchor x of 1000, AssertLine expects the down at 1000 and the
        /// points at 1002 to 1010, with y from 2000 to 2005.
        /// </summary>
        static readonly int[] Line = { 2, 4, 6, 8, 10 };

        static readonly byte[] LiveDown = { 0xfe, 2, 0, 1, 44, 1, 0, 0, 0, 0 };

        // The line: down, four moves and the lift, each on the page with x + 2 and y + 1.
        static void AssertLine(Dot[] dots)
        {
            Assert.Equal(new[] { DotType.PEN_DOWN, DotType.PEN_MOVE, DotType.PEN_MOVE, DotType.PEN_MOVE, DotType.PEN_MOVE, DotType.PEN_UP },
                dots.Select(d => d.type).ToArray());
            for (int i = 0; i < dots.Length; i++)
            {
                // For dot 3, for example: section 3, note 9, owner 67, page 37, x 1006, fx 50, y
                // 2003, fy 0.
                Assert.Equal(new[] { 3, 9, 67, 37, 1000 + 2 * i, 50, 2000 + i, 0 },
                    new[] { dots[i].sectionId, dots[i].noteId, dots[i].ownerId, dots[i].pageId, dots[i].x, dots[i].fx, dots[i].y, dots[i].fy });
            }
            // The down dot takes the force of 300 carried by the points.
            Assert.Equal(300, dots[0].force);
        }

        Dot[] LiveStroke(params int[] dxs)
        {
            return LiveStroke(Stroke(1, LiveDown, dxs));
        }

        Dot[] LiveStroke(byte[][] packets)
        {
            Assert.True(manager.Open());
            // Live packets are fed under report code 0xf0; the offline ones below use 0xc4.
            PenLink.Feed(0xf0, packets);
            Assert.True(pen.PenUp.Wait(Wait));
            // Dots are added from another thread, so the copy is taken under the same lock.
            lock (pen.Dots)
            {
                return pen.Dots.ToArray();
            }
        }

        [Fact]
        public void Command_WritesFramedReport()
        {
            Assert.True(manager.Open());

            manager.SetAutoPowerOffTime(100);
            manager.SetPenLocalName("Pen");

            // Report 0, then 0xcf, then a length of 4 that covers the command 0xb2, its data
            // length 2 and the value 100 as two bytes {100, 0}. The name command follows the same
            // pattern: 5 = 3 name bytes + 2.
            Assert.Equal(new byte[] { 0, 0xcf, 4, 0xb2, 2, 100, 0, 0 }, HidLink.Written[0].Take(8));
            Assert.Equal(new byte[] { 0, 0xcf, 5, 0xa2, 3, (byte)'P', (byte)'e', (byte)'n', 0 }, HidLink.Written[1].Take(9));
            // Every report is padded to 65 bytes.
            Assert.Equal(65, HidLink.Written[1].Length);
        }

        [Fact]
        public void Command_NameOfMultiByteCharactersIsSentWhole()
        {
            Assert.True(manager.Open());
            string name = "\u6211\u7684\u7b14";
            // The expected length comes from the same Encoding.Default bytes, so the check holds
            // whatever width each character takes in that encoding.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(name);

            manager.SetPenLocalName(name);

            Assert.Equal(new byte[] { 0, 0xcf, (byte)(bytes.Length + 2), 0xa2, (byte)bytes.Length }.Concat(bytes),
                HidLink.Written[0].Take(5 + bytes.Length));
        }

        [Fact]
        public void Command_OutOfRangeOrNoDevice_WritesNothing()
        {
            // Called before Open, when there is no device, so it must write nothing.
            manager.GetBatteryPower();
            Assert.True(manager.Open());
            // 121 is rejected where 100 was accepted; the sensitivity 5, the colour 8 and a
            // 20-character name are rejected as well.
            manager.SetAutoPowerOffTime(121);
            manager.SetSensitivityLevel(5);
            manager.SetPenColor(8);
            manager.SetPenLocalName(new string('a', 20));

            Assert.Empty(HidLink.Written);
        }

        [Fact]
        public void Reply_ReachesItsHandler()
        {
            Assert.True(manager.Open());
            // Reply code is the command's plus one; the padding after the frame is skipped.
            HidLink.Feed(PenLink.Report(0xa1, (byte)'T', (byte)'1', (byte)'1', (byte)'1'));

            Assert.True(pen.NameReceived.Wait(Wait));
            Assert.Equal("T111", pen.Name);
        }

        [Fact]
        public void LiveDotReports_ReachOnReceiveDot()
        {
            AssertLine(LiveStroke(Line));
        }

        [Fact]
        public void LiveDotReports_PacketOfAnUnreadLayoutLeavesTheStrokeWhole()
        {
            byte[][] packets = Stroke(1, LiveDown, Line);
            // A 0x4X point packet in the middle of the line.
            byte[] other = { 0xfc, 1, 0x40, 0, 0, 0, 0, 0, 0, 6 };

            // The unread packet goes in after the anchor, the down and three points; the dots must
            // be exactly those of the plain line.
            AssertLine(LiveStroke(packets.Take(5).Concat(new[] { other }).Concat(packets.Skip(5)).ToArray()));
        }

        [Fact]
        public void LiveDotReports_StrokeTurningBackGoesOnToItsLift()
        {
            // Straight up from the anchor, back down past it and on; the down dot counts as flown off.
            int[] dys = { 10, 20, 5, -5, -15, -25, -35 };
            byte[][] packets = new[] { PenLink.Anchor(1, 67, 9, 37, 1000, 2000, 64), LiveDown }
                .Concat(dys.Select((dy, i) => PenLink.Move(0, dy, 64, i < dys.Length - 1 ? 300 : 0, (byte)(i + 2)))).ToArray();

            Dot[] dots = LiveStroke(packets);

            // Seven y values for seven moves, starting at 2010: the down at 2000 does not appear.
            Assert.Equal(dys.Select(dy => 2000 + dy), dots.Select(d => d.y));
            Assert.Equal(DotType.PEN_UP, dots.Last().type);
        }

        [Fact]
        public void LiveDotReports_LeftwardStrokeKeepsItsDownDot()
        {
            // A long first step (the counter skips five) then steps of 10, y going up and down by one.
            byte[][] packets = new[] { PenLink.Anchor(1, 67, 9, 37, 1000, 2000, 64), LiveDown,
                PenLink.Move(-60, 2, 64, 300, 7), PenLink.Move(-70, 1, 64, 300, 8), PenLink.Move(-80, 2, 64, 300, 9),
                PenLink.Move(-90, 1, 64, 300, 10), PenLink.Move(-100, 2, 64, 0, 11) };

            Dot[] dots = LiveStroke(packets);

            // The down is kept at 1000 even though the first point lies 60 away. In the next test,
            // the same 60 jump with counters running on by one drops the down.
            Assert.Equal(new[] { 1000, 940, 930, 920, 910, 900 }, dots.Select(d => d.x));
            Assert.Equal(DotType.PEN_DOWN, dots[0].type);
        }

        [Theory]
        [InlineData(new[] { 60, 62, 64, 66, 68, 70 }, 1060, 1070)] // the down dot flew off: the stroke starts at the next
        [InlineData(new[] { 2, 4, 6, 8, 200, 12, 14, 16, 18 }, 1000, 1018)] // one dot jumps 190 ahead
        public void LiveDotReports_FlyingDotsAreDropped(int[] dxs, int firstX, int lastX)
        {
            Dot[] dots = LiveStroke(dxs);

            Assert.Equal(DotType.PEN_DOWN, dots[0].type);
            Assert.Equal(firstX, dots[0].x);
            Assert.Equal(DotType.PEN_UP, dots.Last().type);
            Assert.Equal(lastX, dots.Last().x);
            // No dot may lie outside the stroke's range, so the point 200 ahead (x 1200) must be
            // gone.
            Assert.All(dots, d => Assert.InRange(d.x, firstX, lastX));
        }

        // Colour 2 in the anchor's high nibble; the down carries its time in bytes 6..9.
        static readonly byte[] OfflineDown = { 0xfe, 2, 0, 1, 44, 1, 10, 0, 0, 0 };

        Dot[] OfflineTransfer(params byte[][] packets)
        {
            Assert.True(manager.Open());

            HidLink.Feed(PenLink.Report(0xc3, 0));
            // Report 0xc3 comes before the 0xc4 data packets and 0xc5 after them; Finished is then
            // awaited.
            PenLink.Feed(0xc4, packets);
            HidLink.Feed(PenLink.Report(0xc5, 0));

            Assert.True(pen.Finished.Wait(Wait));
            // Only the first OfflineCount entries of OfflineDots are taken.
            return pen.OfflineDots.Take(pen.OfflineCount).ToArray();
        }

        [Fact]
        public void OfflineTransfer_ReachesOnFinishDownloadOfflineData()
        {
            // A start packet of the section/book id layout before the lift adds no dot.
            var packets = Stroke(0x21, OfflineDown, Line).ToList();
            // Inserted just before the last move, the lifted one.
            packets.Insert(packets.Count - 1, new byte[] { 0xfe, 0x21, 0x40, 0, 0, 0, 0, 0, 0, 0 });
            Dot[] dots = OfflineTransfer(packets.ToArray());
            AssertLine(dots);
            Assert.All(dots, d => Assert.Equal(2, d.color));
            // Byte 6 of OfflineDown is 10, and 10000 is the expected timeLong of the first dot.
            Assert.Equal(10000, dots[0].timeLong);
        }

        [Fact]
        public void OfflineTransfer_LiftWithoutPositionLandsOnTheLastPoint()
        {
            byte[][] packets = Stroke(0x21, OfflineDown, 2, 4, 6, 8);
            // The last point keeps a force of 300, so the stroke is lifted only by the separate
            // packet appended below.
            packets[packets.Length - 1] = PenLink.Move(8, 4, 64, 300, 5);
            // The lift's counter is two on, so a lift far from the last point would be pulled along the stroke.
            Dot[] dots = OfflineTransfer(packets.Concat(new[] { new byte[] { 0xfc, 1, 0xb0, 0, 0, 0, 0, 0, 0, 7 } }).ToArray());

            Assert.Equal(DotType.PEN_UP, dots.Last().type);
            // The lift is expected at (1008, 2004), the position of the last point.
            Assert.Equal(new[] { 1008, 2004 }, new[] { dots.Last().x, dots.Last().y });
        }

        [Fact]
        public void Renderer_DrawsStrokeIntoBitmap()
        {
            Stroke stroke = new Stroke();
            for (int i = 0; i < 6; i++)
            {
                // Six full-force dots along y = 50, running from x 10 to x 60.
                stroke.Add(new Dot { x = 10 + i * 10, y = 50, fx = 50, force = 255 });
            }
            using (Bitmap bitmap = new Bitmap(100, 100))
            {
                Renderer.draw(bitmap, new[] { stroke }, 1, 1, 0, 0, 6, Color.Black);

                // A pixel on the stroke is opaque, while a pixel 30 rows below it keeps the new
                // bitmap's transparency.
                Assert.Equal(255, bitmap.GetPixel(40, 50).A);
                Assert.Equal(0, bitmap.GetPixel(40, 80).A);
            }
        }
    }
}
