namespace WelneVel.Properties
{
    using System.Drawing;

    // The images the form designer uses. The logo art is not in the project: a blank white image of its
    // size stands in for it.
    internal class Resources
    {
        internal static Bitmap logo_whitebg_940x803
        {
            get
            {
                Bitmap image = new Bitmap(940, 803);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                }
                return image;
            }
        }
    }
}
