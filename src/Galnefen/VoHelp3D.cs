/*
 * Samples points along polylines and piecewise cubic Bézier curves, and draws them as line
 * segments with gizmos or debug lines. Bézier input is a flat list in which each segment uses four
 * points and the next segment starts on the previous segment's last point, so the segments are
 * indices 0-3, 3-6 and so on. GetBezierPath turns that list into a polyline, which the Bézier
 * drawing helpers pass to DrawPathGizmos or DrawPathDebug.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen {
	public static class VoHelp3D {
		/// <param name="path">A path as a list of points.</param>
		/// <param name="p">The progress over the length of the path (0-1).</param>
		/// <returns>The position at the progress p.</returns>
		public static Vector3 LerpPath (List<Vector3> path, float p) {
			// Progress is mapped by arc length, not by point index. Segment lengths are summed,
			// then the loop walks the segments, subtracting each length until the remaining
			// distance falls inside one. Example: points at x = 0, 1, 3 give lengths 1 and 2; p =
			// 0.5 leaves 1.5, skips the first segment to leave 0.5, and lerps 0.25 along the
			// second to reach x = 1.5.
			if (p == 0) return path[0];
			// Find the length of the path
			float totalLength = 0;
			float[] lengths = new float[path.Count-1];
			for (int i = 1; i < path.Count; i++) {
				lengths[i-1] = (path[i] - path[i-1]).magnitude;
				totalLength += lengths[i-1];
			}
			// Find the individual length based on percent along path
			float partialLength = (totalLength * p);
			for (int i = 0; i < path.Count-1; i++) {
				// The strict comparison skips zero-length segments. At p = 1 no segment normally
				// exceeds the remainder, so the result falls through to the last point.
				if (lengths[i] > partialLength) {
					float lerpPercent = partialLength/lengths[i];
					return Vector3.Lerp(path[i], path[i + 1], lerpPercent);
				}
				partialLength -= lengths[i];
			}
			return path[path.Count-1];
		}

		/// <param name="points">Assumes that this is the full list of points for the bezier curve.</param>
		/// <returns>Length of the a bezier curve.</returns>
		public static float GetBezierLength (Vector3[] points) {
			// https://devmag.org.za/2011/04/05/bzier-curves-a-tutorial/
			float result = 0;
			// Stops once fewer than four points remain from index i, so trailing points that do
			// not complete a segment are ignored.
			for (int i = 0; i < points.Length; i += 3) {
				if (points.Length < i + 4) break;

				// Mirror the middle points
				Vector3 A = points[i] - points[i + 1];
				Vector3 B = points[i + 2] - points[i + 1];
				Vector3 C;
				Vector3 D = points[i + 3] - points[i + 2];

				// Get the magnitudes
				float Am = A.magnitude;
				float Bm = B.magnitude;
				float Dm = D.magnitude;

				// Normalize
				if (Am > 0) A /= Am;
				if (Bm > 0) B /= Bm;
				if (Dm > 0) D /= Dm;

				// Mirror C
				C = -B;

				// Get angles between curves
				float angle1 = Mathf.Abs(Vector3.Dot(A, B));
				float angle2 = Mathf.Abs(Vector3.Dot(C, D));
				float angle3 = angle1 + angle2;

				// If either test passes, the segment counts as the length of its control polygon;
				// otherwise it is split in two and each half is measured recursively.
				if (angle3 > 4-2 - 0.02f || Am + Bm + Dm < (4-angle3) * 8) {
					result += Am + Bm + Dm;
				}
				else {
					// Create sub-curves for the 4-point curves using equal line slices
					Vector3[] firstCurve = new Vector3[4];
					Vector3[] secondCurve = new Vector3[4];
					// Splits the segment at parameter 0.5 by repeated midpoint averaging; both
					// halves share secondCurve[0] as their joining point.
					firstCurve[0] = points[i];
					firstCurve[1] = (points[i] + points[i + 1])/2;
					Vector3 branchPoint = (points[i + 1] + points[i + 2])/2;
					firstCurve[2] = (firstCurve[1] + branchPoint)/2;
					secondCurve[3] = points[i + 3];
					secondCurve[2] = (points[i + 2] + points[i + 3])/2;
					secondCurve[1] = (secondCurve[2] + branchPoint)/2;
					secondCurve[0] = (secondCurve[1] + firstCurve[2])/2;
					firstCurve[3] = secondCurve[0];

					// Add the two curves recursively
					result += GetBezierLength(firstCurve) + GetBezierLength(secondCurve);
				}
			}
			return result;
		}

		/// <returns>A point along the curve.</returns>
		public static Vector3 EvalBezier (float p, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
			return new Vector3(VoHelp.EvalBezier(p, p0.x, p1.x, p2.x, p3.x), VoHelp.EvalBezier(p, p0.y, p1.y, p2.y, p3.y), VoHelp.EvalBezier(p, p0.z, p1.z, p2.z, p3.z));
		}

		/// <returns>A polyline iterpolating points along the bezier curve.</returns>
		public static List<Vector3> GetBezierPath (List<Vector3> points, int resolution) {
			List<Vector3> results = new List<Vector3>();
			for (int i = 0; i < points.Count; i += 3) {
				if (points.Count < i + 4) break;
				// The starting point is added once, for the first segment only, and each segment
				// then adds resolution samples that end on its last point, so shared endpoints are
				// not duplicated. Example: seven points at resolution 20 give 1 + 2 × 20 = 41
				// points.
				if (i == 0) results.Add(EvalBezier(0, points[i], points[i+1], points[i+2], points[i+3]));
				for (float j = 1; j <= resolution; j++) {
					float p = j/resolution;
					results.Add(EvalBezier(p, points[i], points[i+1], points[i+2], points[i+3]));
				}
			}
			return results;
		}

		/// <summary>
		/// Bezier curves are not supported on line gizmos, so this converts them to a polyline.
		/// </summary>
		public static void DrawBezierGizmos (List<Vector3> points, bool looped = false, int resolution = 20) {
			List<Vector3> path = GetBezierPath(points, resolution);
			DrawPathGizmos(path, looped);
		}

		/// <summary>
		/// Bezier curves are not supported on debug lines, so this converts them to a polyline.
		/// </summary>
		public static void DrawBezierDebug (List<Vector3> points, Color color, float duration = 0, bool looped = false, int resolution = 20) {
			List<Vector3> path = GetBezierPath(points, resolution);
			DrawPathDebug(path, color, duration, looped);
		}

		/// <summary>
		/// Executes one Gizmos.DrawLine for each pair of points in a polyline.
		/// </summary>
		/// <param name="path">The polyline.</param>
		public static void DrawPathGizmos (List<Vector3> path, bool looped = true) {
			// A looped path runs one extra iteration from the last point, whose end index i + 1
			// equals path.Count and goes through VoHelp.WrapCount.
			int count = looped ? path.Count : path.Count - 1;
			for (int i = 0; i < count; i++) {
				Gizmos.DrawLine(path[i], path[VoHelp.WrapCount(i + 1, path.Count)]);
			}
		}

		/// <summary>
		/// Executes one Debug.DrawLine for each pair of points in a polyline.
		/// </summary>
		/// <param name="path">The polyline.</param>
		public static void DrawPathDebug (List<Vector3> path, Color color, float duration = 0, bool looped = true) {
			int count = looped ? path.Count : path.Count - 1;
			for (int i = 0; i < count; i++) {
				Debug.DrawLine(path[i], path[VoHelp.WrapCount(i + 1, path.Count)], color, duration);
			}
		}
	}
}
