using System.Drawing;

namespace WelneVel.App.Properties
{
    /// <summary>
    /// Images the editor shows for a music track whose waveform cannot be drawn: a flat waveform
    /// line in the waveform colour, 4800 × 40 and (DefaultMusic15) 1800 × 15 pixels.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap DefaultMusic => FlatWave(4800, 40);

        internal static Bitmap DefaultMusic15 => FlatWave(1800, 15);

        private static Bitmap FlatWave(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(unchecked((int)0xFF425C75)), 1))
            {
                g.Clear(Color.Transparent);
                g.DrawLine(pen, 0, height / 2, width, height / 2);
            }
            return bitmap;
        }
    }
}
