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
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        readonly PenLink pen = new PenLink();
        readonly PenCommManager manager;

        public PenCommManagerTests()
        {
            manager = new PenCommManager(pen);
            HidLink.Written.Clear();
        }

        public void Dispose()
        {
            manager.Close();
        }

        // Anchor at (1000.5, 2000) on sheet 3, OID 67, block 9, page 37; then down, four moves
        // along a line and the lift.
        static byte[][] Stroke(byte anchorType, byte[] down)
        {
            return new[] {
                PenLink.Anchor(anchorType, 67, 9, 37, 1000, 2000, 64), down,
                PenLink.Move(2, 1, 64, 300, 2), PenLink.Move(4, 2, 64, 300, 3),
                PenLink.Move(6, 3, 64, 300, 4), PenLink.Move(8, 4, 64, 300, 5),
                PenLink.Move(10, 5, 64, 0, 6) };
        }

        static void AssertPlace(Dot dot, int x, int y)
        {
            Assert.Equal(new[] { 3, 9, 67, 37, x, 50, y, 0 },
                new[] { dot.sectionId, dot.noteId, dot.ownerId, dot.pageId, dot.x, dot.fx, dot.y, dot.fy });
        }

        [Fact]
        public void Command_WritesFramedReport()
        {
            Assert.True(manager.Open());

            manager.SetAutoPowerOffTime(100);
            manager.SetPenLocalName("Pen");

            Assert.Equal(new byte[] { 0, 0xcf, 4, 0xb2, 2, 100, 0, 0 }, HidLink.Written[0].Take(8));
            Assert.Equal(new byte[] { 0, 0xcf, 5, 0xa2, 3, (byte)'P', (byte)'e', (byte)'n', 0 }, HidLink.Written[1].Take(9));
            Assert.Equal(65, HidLink.Written[1].Length);
        }

        [Fact]
        public void Command_OutOfRangeOrNoDevice_WritesNothing()
        {
            manager.GetBatteryPower();
            Assert.True(manager.Open());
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
            Assert.True(manager.Open());

            PenLink.Feed(0xf0, Stroke(1, new byte[] { 0xfe, 2, 0, 1, 44, 1, 0, 0, 0, 0 }));

            Assert.True(pen.PenUp.Wait(Wait));
            Dot[] dots;
            lock (pen.Dots)
            {
                dots = pen.Dots.ToArray();
            }
            Assert.Equal(DotType.PEN_DOWN, dots[0].type);
            AssertPlace(dots[0], 1000, 2000);
            Assert.Equal(300, dots[0].force);
            AssertPlace(dots[1], 1002, 2001);
            Assert.Equal(DotType.PEN_MOVE, dots[1].type);
            Assert.Equal(DotType.PEN_UP, dots.Last().type);
        }

        [Fact]
        public void OfflineTransfer_ReachesOnFinishDownloadOfflineData()
        {
            Assert.True(manager.Open());

            HidLink.Feed(PenLink.Report(0xc3, 0));
            // Colour 2 in the anchor's high nibble; the down carries its time in bytes 6..9.
            PenLink.Feed(0xc4, Stroke(0x21, new byte[] { 0xfe, 2, 0, 1, 44, 1, 10, 0, 0, 0 }));
            HidLink.Feed(PenLink.Report(0xc5, 0));

            Assert.True(pen.Finished.Wait(Wait));
            Dot[] dots = pen.OfflineDots.Take(pen.OfflineCount).ToArray();
            Assert.Equal(DotType.PEN_DOWN, dots[0].type);
            AssertPlace(dots[0], 1000, 2000);
            Assert.Equal(2, dots[0].color);
            Assert.Equal(10000, dots[0].timeLong);
            Assert.Contains(dots, d => d.type == DotType.PEN_MOVE && d.x == 1004 && d.y == 2002);
            Assert.Equal(DotType.PEN_UP, dots.Last().type);
        }

        [Fact]
        public void Renderer_DrawsStrokeIntoBitmap()
        {
            Stroke stroke = new Stroke();
            for (int i = 0; i < 6; i++)
            {
                stroke.Add(new Dot { x = 10 + i * 10, y = 50, fx = 50, force = 255 });
            }
            using (Bitmap bitmap = new Bitmap(100, 100))
            {
                Renderer.draw(bitmap, new[] { stroke }, 1, 1, 0, 0, 6, Color.Black);

                Assert.Equal(255, bitmap.GetPixel(40, 50).A);
                Assert.Equal(0, bitmap.GetPixel(40, 80).A);
            }
        }
    }
}
