/*
 * Removes stray points from a live dot stream, one dot at a time. correct_point holds up to three
 * pending dots in cache_points and keeps recent strokes in cache_strokes. Once at least three
 * strokes are held, each pen-down recomputes the distance limit from their average dot spacing.
 * When the pattern of angles and distances in the window shows a jump, one dot is dropped and its
 * down or up role moves to a neighbour. Short down-up pairs and flagged three-dot strokes are
 * discarded. Dots that pass come back as cloned lists, zero or more per input.
 */
using System;
using System.Collections.Generic;

namespace ObriRex
{
	class StrokeCorrector
	{
		public StrokeCorrector() {
		}

		/// <summary>
		/// These counters are only incremented here.
		/// </summary>
		int call_times=0;
		int in_points=0;
		int out_points=0;

		static int cache_points_num = 3;
		/// <summary>
		/// Average dot spacing, never below 5 once recomputed.
		/// </summary>
		double avg_point_dist = 5;
		/// <summary>
		/// Starts at 5 * 10 = 50, because static fields are initialized before any instance.
		/// </summary>
		double max_limit_dist = 5 * times_dist;

		static int reference_strokes_num = 3;
		/// <summary>
		/// 40 degrees in radians.
		/// </summary>
		static double max_limit_angle = Math.PI / 180 * 40;
		static double times_dist = 10;

		//当前列表停笔点后删除
		List<Dot> cache_points = new List<Dot>();
		List<List<Dot>> cache_strokes = new List<List<Dot>>();

		public static string version = "StrokeCorrector v0.6 2017/09/01 12:08";

		/// <summary>
		/// Each call returns a new Dot, so later type changes to cached dots do not reach dots
		/// already handed out.
		/// </summary>
		static Dot cloneDot(Dot src){
			return new Dot(src.count, src.ownerId, src.sectionId,src.noteId, src.pageId, src.timeLong, src.x, src.y, src.fx, src.fy, src.force, src.type, src.color, src.angle);
		}

		/// <summary>
		/// Writes the absolute coordinates onto the passed dot itself. Every distance and angle
		/// check reads these.
		/// </summary>
		Dot preProcess(Dot src){
			in_points++;

			src.ab_x = Dot.toAbsolute(src.x,src.fx);
			src.ab_y = Dot.toAbsolute(src.y, src.fy);

			return src;
		}

		List<Dot> postProcess(List<Dot> list){
			List<Dot> copied = new List<Dot>();
			foreach (var item in list) {
				copied.Add(cloneDot(item));
			}

			out_points += list.Count;
			call_times++;

			return copied;
		}

		static double dist_of_points(Dot lhs, Dot rhs){
			double diffx = lhs.ab_x - rhs.ab_x;
			double diffy = lhs.ab_y - rhs.ab_y;

			return Math.Sqrt(diffx * diffx + diffy * diffy);
		}

		static double angle_of_points(Dot lhs, Dot rhs){
			double diffx = lhs.ab_x - rhs.ab_x;
			double diffy = lhs.ab_y - rhs.ab_y;

			return Math.Atan2(diffy, diffx);
		}


		/// <summary>
		/// Maps the Atan2 range (-π, π] onto [0, 2π). For example, -π/2 becomes 3π/2.
		/// </summary>
		static double normalize_angle(double angle){
		   if(angle < 0) {
				angle = 2 * Math.PI + angle;
		   }
		   return angle;
		}

		/// <summary>
		/// Uses the smaller way around the circle, so 350° against 10° differ by 20°, which is
		/// under the 40° limit.
		/// </summary>
		static bool is_invalidate_angle(double lhs, double rhs, double threshold){
		   return Math.Min(Math.Abs(lhs - rhs), 2 * Math.PI - Math.Abs(lhs - rhs)) > threshold;
		}

		/// <summary>
		/// Mean gap between consecutive dots across all held strokes. It returns 0 when no stroke
		/// has two dots, and the caller raises that to 5.
		/// </summary>
		static double average_sample_dist(List<List<Dot>> strokes){
		    double dist = 0;
		    int count = 0;
		    for(int i = 0; i < strokes.Count; i++) {
				var stroke = strokes[i];
				for(int j = 1; j < stroke.Count; j++) {
					var lhs = stroke[j - 1];
					var rhs = stroke[j];
					var d = dist_of_points(lhs, rhs);
					dist += d;
					count++;
				}
		    }

			if(count <= 0) {
				return 0;
			}

			return dist / count;
		}

		//0: reset before point
		//1: reset before point 
		//2: reset after point
		int detect_fly_point(Dot point_0, Dot point_1, Dot point_2){
			// Returns the window index of the stray dot, or -1. With limit L = 50, half_limit_dist
			// is 25, double_limit_dist is 200 and double_limit_dist_2 is 400.
			double dist_0_1 = dist_of_points(point_0, point_1);
			double dist_0_2 = dist_of_points(point_0, point_2);
			double dist_1_2 = dist_of_points(point_1, point_2);

			double angle_0_1 = angle_of_points(point_0, point_1);
			double angle_0_2 = angle_of_points(point_0, point_2);
			double angle_1_2 = angle_of_points(point_1, point_2);

			angle_0_1 = normalize_angle(angle_0_1);
			angle_0_2 = normalize_angle(angle_0_2);
			angle_1_2 = normalize_angle(angle_1_2);

			double half_limit_dist = max_limit_dist / 2;
			double double_limit_dist = max_limit_dist * 4;
			double double_limit_dist_2 = double_limit_dist * 2;

			if (point_0.type == DotType.PEN_DOWN && is_invalidate_angle(angle_0_1, angle_1_2, max_limit_angle)) {
				if ((dist_0_1 > max_limit_dist && dist_1_2 < half_limit_dist && dist_0_2 > max_limit_dist)
					|| (dist_0_1 > double_limit_dist && dist_1_2 < max_limit_dist && dist_0_2 > double_limit_dist)) {
				return 0;
				}
			}
			// By && and || precedence, only the first alternative checks type and angle. The last
			// two alternatives return 1 on distances alone.
			if (point_1.type == DotType.PEN_MOVE && is_invalidate_angle(angle_0_1, angle_1_2, max_limit_angle)
					   && dist_0_1 > max_limit_dist && dist_1_2 > max_limit_dist && dist_0_2 < half_limit_dist ||
					   (dist_0_1 > double_limit_dist && dist_1_2 > double_limit_dist && dist_0_2 < max_limit_dist)
					   || (dist_0_1 > double_limit_dist_2 && dist_0_2 > double_limit_dist_2 && dist_1_2 < half_limit_dist)) {
				return 1;
			}
			if (point_2.type == DotType.PEN_UP && is_invalidate_angle(angle_0_1, angle_1_2, max_limit_angle)) {
				if ((dist_0_1 < half_limit_dist && dist_1_2 > double_limit_dist && dist_0_2 > double_limit_dist)
					|| (dist_0_1 < max_limit_dist &&dist_1_2 > double_limit_dist && dist_0_2 > double_limit_dist)) {
				return 2;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the dots released by this input as clones. The list may be empty.
		/// </summary>
		public List<Dot> correct_point(Dot point){
			point = ( preProcess(point));

			List<Dot> outputs = new List<Dot>();

			// A pen-down that arrives while the window holds an unfinished stroke closes that
			// stroke with a pen-up copy of its last dot. The window is flushed and the new stroke
			// is started.
			if (point.type == DotType.PEN_DOWN) {
				if (cache_points.Count > 0) {
					Dot last_point = cache_points[cache_points.Count - 1];
					if (last_point.type != DotType.PEN_UP) {
						Dot pen_up_point = cloneDot(last_point);
						pen_up_point.type = DotType.PEN_UP;

						cache_points.Add(pen_up_point);
						cache_strokes[cache_strokes.Count - 1].Add(pen_up_point);

						outputs = postProcess(cache_points);

						cache_points.Clear();

						List<Dot> curr_stroke = new List<Dot>();
						curr_stroke.Add(point);
						cache_strokes.Add(curr_stroke);
						cache_points.Add(point);
						return postProcess(outputs);
					}
				}

				// The limit is recomputed only on a pen-down with at least three strokes held, and
				// the oldest stroke is then dropped. An average gap of 8 gives a limit of 80; a
				// gap of 3 is raised to 5, giving 50.
				if(cache_strokes.Count >= reference_strokes_num) {
					avg_point_dist = Math.Max(5, average_sample_dist(cache_strokes));
					max_limit_dist = avg_point_dist * times_dist;

					cache_strokes.RemoveAt(0);
				}

				List<Dot> stroke = new List<Dot>();
				stroke.Add(point);
				cache_strokes.Add(stroke);
			} else {
				// A non-down dot with no history starts a stroke, so the last-stroke indexing
				// below always has a target.
				if (cache_strokes.Count == 0) {
					List<Dot> stroke = new List<Dot>();
					stroke.Add(point);
					cache_strokes.Add(stroke);
				} else {
					cache_strokes[cache_strokes.Count - 1].Add(point);
				}
			}

			cache_points.Add(point);

			// A pen-up that arrives with an empty window is dropped from both caches, and nothing
			// is released.
			if (cache_points.Count == 1) {
				Dot pen_up_point = cache_points[0];
				if (pen_up_point.type == DotType.PEN_UP) {
					cache_points.Clear();

					if (cache_strokes.Count != 0) {
						List<Dot> stroke = cache_strokes[cache_strokes.Count - 1];
						stroke.RemoveAt(stroke.Count - 1);
					}
					return postProcess(outputs);
				}
			}

			// A pen-down followed directly by a pen-up farther apart than the limit is discarded
			// as a whole stroke.
			if (cache_points.Count == 2) {
				Dot pen_down_point = cache_points[0];
				Dot pen_up_point = cache_points[1];

				if (pen_down_point.type == DotType.PEN_DOWN && pen_up_point.type == DotType.PEN_UP) {
					double dist = dist_of_points(pen_down_point, pen_up_point);
					if (dist > max_limit_dist) {
						cache_points.Clear();
						cache_strokes.RemoveAt(cache_strokes.Count - 1);
						return postProcess(outputs);
					}
				}
			}

			if (cache_points.Count == cache_points_num) {
				Dot point_0 = cache_points[0];
				Dot point_1 = cache_points[1];
				Dot point_2 = cache_points[2];

				int reset_type = detect_fly_point(point_0, point_1, point_2);

				// A three-dot down-move-up stroke with any stray found is discarded entirely.
				if (reset_type != -1 && point_0.type == DotType.PEN_DOWN && point_1.type == DotType.PEN_MOVE && point_2.type == DotType.PEN_UP) {
					cache_points.Clear();
					cache_strokes.RemoveAt(cache_strokes.Count - 1);
					return postProcess(outputs);
				}

				// The down or up role leaves the removed dot: a removed pen-down passes it to the
				// next dot, and a removed pen-up at index 2 passes it to the previous one. The
				// same dot is also removed from the last stroke, counting back from its end.
				if (reset_type != -1) {
					if (cache_points[reset_type].type == DotType.PEN_DOWN && reset_type < cache_points_num) {
						cache_points[reset_type + 1].type = DotType.PEN_DOWN;
					} else if (cache_points[reset_type].type == DotType.PEN_UP && reset_type > 1) {
						cache_points[reset_type - 1].type = DotType.PEN_UP;
					}

					List<Dot> stroke = cache_strokes[cache_strokes.Count - 1];
					stroke.RemoveAt(stroke.Count - (cache_points_num - reset_type));
					cache_points.RemoveAt(reset_type);
				}

				// With no stray and the stroke still going, the oldest dot is released and two
				// stay pending.
				if (reset_type == -1 && point.type != DotType.PEN_UP) {
					outputs.Add(cache_points[0]);
					cache_points.RemoveAt(0);

					return postProcess(outputs);
				} 
			}

			// A pen-up releases whatever is left in the window.
			if (point.type == DotType.PEN_UP) {
				//pen up, outputs all cached points
				outputs = postProcess(cache_points);

				cache_points.Clear();

				return postProcess(outputs);
			}

			return postProcess(outputs);
		}
	}
}
