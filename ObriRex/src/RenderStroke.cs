/*
 * Holds one stroke as parallel per-dot arrays whose shared length is recorded in dotCount.
 */
namespace ObriRex
{
	class RenderStroke 
	{
		public int dotCount;

		public float[] fX;
		public float[] fY;
		public float[] fPressureRate;
		public byte[] timestampDelta;

		/// <summary>
		/// Allocates all four arrays at the same length, so index i refers to the same dot in each.
		/// </summary>
		public void createPointArray(int count)
		{
			fX = new float[count];
			fY = new float[count];
			fPressureRate = new float[count];
			timestampDelta = new byte[count];
			dotCount = count;
		}

		/// <summary>
		/// Drops the arrays and sets dotCount to 0, which the renderer treats as nothing to draw.
		/// </summary>
		public void clear()
		{
			fX = null;
			fY = null;
			fPressureRate = null;
			timestampDelta = null;
			dotCount = 0;
		}


	}
}
