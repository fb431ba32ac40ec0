/*
 * Draws pen strokes onto a Bitmap with GDI+. The public draw overloads turn each Stroke into a
 * RenderStroke of fractional coordinates and pressure rates in 0..1. A private draw then maps each
 * point to pixels with a per-axis scale plus an offset. Strokes of one or two dots become a small
 * circle or a line, drawn with a faint outline pen. Longer strokes are filled as a chain of Bezier
 * bands running between the midpoints of consecutive dots, and each band's width follows the
 * pressure.
 */
using System;
using System.Drawing;

namespace ObriRex
{
	public class Renderer 
	{
		/// <summary>
		/// Draws the strokes in array order, all with the same transform, width and color.
		/// </summary>
		public static void draw(Bitmap bitmap, Stroke[] stroke, float scalex, float scaley,
						 float offset_x, float offset_y, int width, Color color)
		{
			foreach (var item in stroke)
			{
				draw(bitmap, item, scalex, scaley, offset_x, offset_y, width, color);
			}
		}

		public static void draw(Bitmap bitmap, Stroke stroke, float scalex, float scaley,
						 float offset_x, float offset_y, int width, Color color)
		{
			// The conversion happens on every call, so nothing is cached between draws.
			RenderStroke neoStroke = StroketoRenderStroke(stroke);

			draw(bitmap, neoStroke, scalex, scaley, offset_x, offset_y, width, color);
		}

		private static void draw(Bitmap bitmap, RenderStroke neoStroke, float scalex, float scaley,
						 float offset_x, float offset_y, int width, Color color)
		{
			// This flag is always true here, so every filled band is also traced with the outline
			// pen.
			bool bsStroke = true; //=borderandshader
			if (null == neoStroke || neoStroke.dotCount == 0)
			{
				return;
			}

			// The outline alpha is the smaller of 10 per unit of width and a tenth of the color's
			// alpha. For example, width 3 with alpha 255 gives min(30, 25) = 25.
			int outline_alpha = Math.Min(10 * width, (int)(color.A * 0.1));
			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(outline_alpha, color), 1f);
			System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color);
			System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
			PointF offset = new PointF(offset_x, offset_y);
			System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(bitmap);
			canvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			float scale = Math.Min(scalex, scaley);

			// A thickness taken from pressure never drops below one pixel.
			float display_min_width = 1f;//min_width
			int count = neoStroke.dotCount;
			RenderStroke tmp_pntlst = neoStroke;
			// With one or two dots there is no band to shape, so the dots are drawn with the
			// outline pen and the method returns.
			if (count <= 2)
			{
				float[] x = new float[count + 1];
				float[] y = new float[count + 1];
				float[] pressure = new float[count + 1];
				for (int i = 0; i < count; i++)
				{
					x[i] = tmp_pntlst.fX[i] * scalex + offset.X;
					y[i] = tmp_pntlst.fY[i] * scaley + offset.Y;
					pressure[i] = tmp_pntlst.fPressureRate[i];
				}

				if (count == 1)
				{
					// Draws a 2x2 circle centered on the single dot.
					canvas.DrawEllipse(pen, x[0] - 1f, y[0] - 1f, 2f, 2f);
					return;
				}
				else if (count == 2)
				{
					canvas.DrawLine(pen, x[0], y[0], x[1], y[1]);
					return;
				}
			}
			else
			{
				//try another implementation using segment
				float prev_pnt_x;
				float prev_pnt_y;
				float curr_pnt_x;
				float curr_pnt_y;
				float mid_pnt_x;
				float mid_pnt_y;
				float next_pnt_x;
				float next_pnt_y;

				float display_prev_thickness;
				float display_curr_thickness;
				float display_next_thickness;
				float base_thickness1 = width;

				// Only the first two points get the extra 0.1 pixel in x.
				prev_pnt_x = tmp_pntlst.fX[0] * scalex + offset.X + 0.1f;
				prev_pnt_y = tmp_pntlst.fY[0] * scaley + offset.Y;
				// Thickness is the pressure rate times width, at least 1. For example, rate 0.5
				// with width 4 gives 2.
				display_prev_thickness = Math.Max(display_min_width, tmp_pntlst.fPressureRate[0] * base_thickness1);

				curr_pnt_x = tmp_pntlst.fX[1] * scalex + offset.X + 0.1f;
				curr_pnt_y = tmp_pntlst.fY[1] * scaley + offset.Y;
				display_curr_thickness = Math.Max(display_min_width, tmp_pntlst.fPressureRate[1] * base_thickness1);

				float prev_dir_x;
				float prev_dir_y;
				// This is twice the distance. The 0.0001 under the root keeps coincident points
				// from dividing by zero. Dividing a delta by it gives a vector half the thickness
				// long: a 3-4-5 gap with thickness 2 gives (0.6, 0.8).
				float dist_2_prv_curr = (float)Math.Sqrt((curr_pnt_x - prev_pnt_x) * (curr_pnt_x - prev_pnt_x) + (curr_pnt_y - prev_pnt_y) * (curr_pnt_y - prev_pnt_y) + 0.0001f) * 2;

				prev_dir_x = (curr_pnt_x - prev_pnt_x) / dist_2_prv_curr * display_prev_thickness;
				prev_dir_y = (curr_pnt_y - prev_pnt_y) / dist_2_prv_curr * display_prev_thickness;

				float prev_nrm_dir_x;
				float prev_nrm_dir_y;

				// Turning the direction by 90 degrees gives the offset from the centre line to the
				// band's sides.
				prev_nrm_dir_x = prev_dir_y;
				prev_nrm_dir_y = -prev_dir_x;

				// Runs for i = 2..count-2, so with 3 dots it is skipped. Each pass fills the band
				// from prev to the midpoint of curr and next, and uses curr as the curve's control
				// point.
				for (int i = 2; i < count - 1; i++)
				{
					next_pnt_x = tmp_pntlst.fX[i] * scalex + offset.X;
					next_pnt_y = tmp_pntlst.fY[i] * scaley + offset.Y;
					display_next_thickness = Math.Max(display_min_width, tmp_pntlst.fPressureRate[i] * base_thickness1);

					mid_pnt_x = (curr_pnt_x + next_pnt_x) / 2;
					mid_pnt_y = (curr_pnt_y + next_pnt_y) / 2;

					// The thickness at the midpoint is the average of curr and next.
					float difThick = (display_curr_thickness + display_next_thickness) / 2;

					float curr_dir_x;
					float curr_dir_y;
					float dist_2_curr_mid = (float)Math.Sqrt((curr_pnt_x - mid_pnt_x) * (curr_pnt_x - mid_pnt_x) + (curr_pnt_y - mid_pnt_y) * (curr_pnt_y - mid_pnt_y) + 0.0001f) * 2;
					// This vector points back from mid toward curr. That is why its normal uses
					// (-y, x), not (y, -x): it lands on the same side as prev_nrm_dir.
					curr_dir_x = (curr_pnt_x - mid_pnt_x) / dist_2_curr_mid * difThick;
					curr_dir_y = (curr_pnt_y - mid_pnt_y) / dist_2_curr_mid * difThick;
					float curr_nrm_dir_x, curr_nrm_dir_y;
					curr_nrm_dir_x = -curr_dir_y;
					curr_nrm_dir_y = curr_dir_x;

					// The path is cleared on each pass, so every band is filled on its own.
					path.Reset();

					// The first curve forms one side of the band, from the prev side point to the
					// mid side point, bent through curr offset by each end's normal.
					path.AddBezier(prev_pnt_x + prev_nrm_dir_x, prev_pnt_y + prev_nrm_dir_y,
						  curr_pnt_x + prev_nrm_dir_x,
						  curr_pnt_y + prev_nrm_dir_y,
						  curr_pnt_x + curr_nrm_dir_x,
						  curr_pnt_y + curr_nrm_dir_y,
						  mid_pnt_x + curr_nrm_dir_x,
						  mid_pnt_y + curr_nrm_dir_y);

					// The second curve returns along the opposite side from mid to prev, which
					// closes the band.
					path.AddBezier(mid_pnt_x - curr_nrm_dir_x, mid_pnt_y - curr_nrm_dir_y,
						  curr_pnt_x - curr_nrm_dir_x,
						  curr_pnt_y - curr_nrm_dir_y,
						  curr_pnt_x - prev_nrm_dir_x,
						  curr_pnt_y - prev_nrm_dir_y,
						  prev_pnt_x - prev_nrm_dir_x,
						  prev_pnt_y - prev_nrm_dir_y);

					// Only the first band gets a rounded start cap, which bulges back against the
					// first direction.
					if (i == 2)
					{
						path.AddBezier(prev_pnt_x - prev_nrm_dir_x, prev_pnt_y - prev_nrm_dir_y,
							  prev_pnt_x - prev_nrm_dir_x - prev_dir_x,
							  prev_pnt_y - prev_nrm_dir_y - prev_dir_y,
							  prev_pnt_x + prev_nrm_dir_x - prev_dir_x,
							  prev_pnt_y + prev_nrm_dir_y - prev_dir_y,
							  prev_pnt_x + prev_nrm_dir_x,
							  prev_pnt_y + prev_nrm_dir_y);
					}

					canvas.FillPath(brush, path);

					if (bsStroke)
					{
						canvas.DrawPath(pen, path);
					}

					// The midpoint becomes the new start, so consecutive bands share their joint
					// and its thickness.
					prev_pnt_x = mid_pnt_x;
					prev_pnt_y = mid_pnt_y;
					display_prev_thickness = difThick;

					curr_pnt_x = next_pnt_x;
					curr_pnt_y = next_pnt_y;
					display_curr_thickness = display_next_thickness;

					// curr_dir pointed backward, so negating it keeps prev_dir pointing forward
					// along the stroke.
					prev_dir_x = -curr_dir_x;
					prev_dir_y = -curr_dir_y;
					prev_nrm_dir_x = curr_nrm_dir_x;
					prev_nrm_dir_y = curr_nrm_dir_y;
				}

				// The last band runs from the last midpoint (the second dot when count is 3)
				// through curr to the final dot.
				float endPntx = tmp_pntlst.fX[count - 1] * scalex + offset.X;
				float endPnty = tmp_pntlst.fY[count - 1] * scaley + offset.Y;
				float display_end_thickness = Math.Max(display_min_width, tmp_pntlst.fPressureRate[count - 1] * base_thickness1);

				float curr_dir_x1;
				float curr_dir_y1;
				float dist_2_curr_end = (float)Math.Sqrt((curr_pnt_x - endPntx) * (curr_pnt_x - endPntx) + (curr_pnt_y - endPnty) * (curr_pnt_y - endPnty) + 0.0001f) * 2;
				// Here the end dot's own thickness is used, not an average.
				curr_dir_x1 = (curr_pnt_x - endPntx) / dist_2_curr_end * display_end_thickness;
				curr_dir_y1 = (curr_pnt_y - endPnty) / dist_2_curr_end * display_end_thickness;

				float curr_nrm_dir_x1;
				float curr_nrm_dir_y1;

				curr_nrm_dir_x1 = -curr_dir_y1;
				curr_nrm_dir_y1 = curr_dir_x1;

				path.Reset();

				path.AddBezier(prev_pnt_x + prev_nrm_dir_x, prev_pnt_y + prev_nrm_dir_y,
					  curr_pnt_x + prev_nrm_dir_x,
					  curr_pnt_y + prev_nrm_dir_y,
					  curr_pnt_x + curr_nrm_dir_x1,
					  curr_pnt_y + curr_nrm_dir_y1,
					  endPntx + curr_nrm_dir_x1,
					  endPnty + curr_nrm_dir_y1);

				// This curve is the rounded end cap around the final dot.
				path.AddBezier(endPntx + curr_nrm_dir_x1, endPnty + curr_nrm_dir_y1,
					  endPntx + curr_nrm_dir_x1 - curr_dir_x1,
					  endPnty + curr_nrm_dir_y1 - curr_dir_y1,
					  endPntx - curr_nrm_dir_x1 - curr_dir_x1,
					  endPnty - curr_nrm_dir_y1 - curr_dir_y1,
					  endPntx - curr_nrm_dir_x1,
					  endPnty - curr_nrm_dir_y1);

				path.AddBezier(endPntx - curr_nrm_dir_x1, endPnty - curr_nrm_dir_y1,
					  curr_pnt_x - curr_nrm_dir_x1,
					  curr_pnt_y - curr_nrm_dir_y1,
					  curr_pnt_x - prev_nrm_dir_x,
					  curr_pnt_y - prev_nrm_dir_y,
					  prev_pnt_x - prev_nrm_dir_x,
					  prev_pnt_y - prev_nrm_dir_y);
				canvas.FillPath(brush, path);

				if (bsStroke)
				{
					canvas.DrawPath(pen, path);
				}

				brush.Dispose();
				pen.Dispose();
				canvas.Dispose();
			}
		}

		/// <summary>
		/// Each coordinate is the integer part plus the fractional part in hundredths, and pressure
		/// is force / 255. For example, x = 12 with fx = 34 gives 12.34, and force 255 gives 1.0.
		/// timestampDelta stays zero.
		/// </summary>
		private static RenderStroke StroketoRenderStroke(Stroke mStroke)
		{
			RenderStroke renderStroke = new RenderStroke();
			renderStroke.createPointArray(mStroke.Count);

			int i = 0;
			foreach (var item in mStroke)
			{
				renderStroke.fX[i] = item.x + item.fx * 0.01f;
				renderStroke.fY[i] = item.y + item.fy * 0.01f;
				renderStroke.fPressureRate[i] = item.force / 255f;
				i++;
			}
			return renderStroke;
		}
	}
}
