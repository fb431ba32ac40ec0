/*
 * Rendering settings, where base_thickness is derived from the static pen ball size, a thickness
 * factor and dpi.
 */
namespace ObriRex
{
    class RenderParam
    {
        public static float PenBallSizeInch= 0.7f;

		public float dpi;
		public float scale;
		public float base_thickness;

		public RenderParam()
		{
			dpi = 72f;
			scale = 0.01f;
			setThickness(2f);
		}
		public RenderParam(float d, float s, float t)
		{
			dpi = d;
			scale = s;
			setThickness(t);
		}

		public void setThickness(float thickness)
		{
			// With the defaults, 0.7 * 2 * 72 gives 100.8.
			base_thickness = PenBallSizeInch * thickness * dpi;
		}
	}
}
