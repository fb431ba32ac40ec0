namespace AForge.Imaging.ColorReduction
{
    /// <summary>
    /// Image dithering using Sierra error diffusion algorithm.
    /// </summary>
    /// 
    /// <remarks><para>The class implements image dithering by error diffusion using Sierra matrix.</para>
    /// 
    /// <para>Sample usage:</para>
    /// <code>
    /// // grayscale image
    /// Bitmap image;
    /// // allocate dithering routine (Sierra dithering)
    /// SierraDithering dithering = new SierraDithering( );
    /// // set dithering level - convert image to binary image
    /// dithering.DitheringLevel = 1;
    /// // apply the filter
    /// dithering.ApplyInPlace( image );
    /// </code>
    /// </remarks>
    /// 
    public sealed class SierraColorDithering : ColorErrorDiffusionToAdjacentNeighbors
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SierraColorDithering"/> class.
        /// </summary>
        public SierraColorDithering( )
            : base( new int[][] {
                new int[] { 5, 3 },
                new int[] { 2, 4, 5, 4, 2 },
                new int[] { 2, 3, 2 }
            } )
        {
        }
    }
}
