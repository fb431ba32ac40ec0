namespace AForge.Imaging.ColorReduction
{
    /// <summary>
    /// Image dithering using Stucki error diffusion algorithm.
    /// </summary>
    /// 
    /// <remarks><para>The class implements image dithering by error diffusion using Stucki matrix.</para>
    /// 
    /// <para>Sample usage:</para>
    /// <code>
    /// // grayscale image
    /// Bitmap image;
    /// // allocate dithering routine (Stucki dithering)
    /// StuckiDithering dithering = new StuckiDithering( );
    /// // set dithering level - convert image to binary image
    /// dithering.DitheringLevel = 1;
    /// // apply the filter
    /// dithering.ApplyInPlace( image );
    /// </code>
    /// </remarks>
    /// 
    public sealed class StuckiColorDithering : ColorErrorDiffusionToAdjacentNeighbors
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StuckiColorDithering"/> class.
        /// </summary>
        public StuckiColorDithering( )
            : base( new int[][] {
                new int[] { 8, 4 },
                new int[] { 2, 4, 8, 4, 2 },
                new int[] { 1, 2, 4, 2, 1 }
            } )
        {
        }
    }
}
