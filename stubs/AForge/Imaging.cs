// Stand-in for AForge.Imaging's error-diffusion dithering base class. Plain: it takes the
// coefficient matrix its subclasses pass; no image filtering is done here.
namespace AForge.Imaging.ColorReduction
{
    public abstract class ColorErrorDiffusionToAdjacentNeighbors
    {
        protected ColorErrorDiffusionToAdjacentNeighbors(int[][] coefficients) { }
    }
}
