namespace ObriRex
{
    /// <summary>
    /// One pen sample as the decoders hand it on. The position is x + fx / 100 and y + fy / 100;
    /// ab_x and ab_y hold that sum once StrokeCorrector has computed it.
    /// </summary>
    public class Dot
    {
        public int count;
        public int ownerId;
        public int sectionId;
        public int noteId;
        public int pageId;
        public long timeLong;
        public int x;
        public int y;
        public int fx;
        public int fy;
        public int force;
        public DotType type;
        public int color;
        public int angle;
        public float ab_x;
        public float ab_y;

        public Dot()
        {
        }

        public Dot(int count, int ownerId, int sectionId, int noteId, int pageId, long timeLong, int x, int y, int fx, int fy, int force, DotType type, int color, int angle)
        {
            this.count = count;
            this.ownerId = ownerId;
            this.sectionId = sectionId;
            this.noteId = noteId;
            this.pageId = pageId;
            this.timeLong = timeLong;
            this.x = x;
            this.y = y;
            this.fx = fx;
            this.fy = fy;
            this.force = force;
            this.type = type;
            this.color = color;
            this.angle = angle;
        }

        /// <summary>
        /// Joins a whole part and its fraction in hundredths, e.g. 12 and 34 give 12.34.
        /// </summary>
        public static float toAbsolute(int value, int fraction)
        {
            return value + fraction / 100f;
        }
    }
}
