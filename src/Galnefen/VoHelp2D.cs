/*
 * Turns a 2D outline (a simple polygon, wound either way) into a flat mesh facing the camera: the
 * outline is triangulated by ear clipping, every normal points back along -z, and the UVs map the
 * outline's bounding box to 0-1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen {
	public static class VoHelp2D {
		public static void ShapeToMesh (List<Vector2> outline, out Vector3[] verts, out Vector3[] normals, out int[] triangles, out Vector2[] uvs) {
			int count = outline.Count;
			verts = new Vector3[count];
			normals = new Vector3[count];
			uvs = new Vector2[count];
			Vector2 min = outline[0], max = outline[0];
			foreach (Vector2 point in outline) {
				min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
				max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
			}
			for (int i = 0; i < count; i++) {
				verts[i] = new Vector3(outline[i].x, outline[i].y, 0);
				normals[i] = Vector3.back;
				uvs[i] = new Vector2(max.x > min.x ? (outline[i].x - min.x) / (max.x - min.x) : 0, max.y > min.y ? (outline[i].y - min.y) / (max.y - min.y) : 0);
			}

			// Clockwise triangles face -z; a counter-clockwise outline is walked in reverse.
			float area = 0;
			for (int i = 0; i < count; i++) {
				Vector2 a = outline[i], b = outline[(i + 1) % count];
				area += a.x * b.y - b.x * a.y;
			}
			List<int> remaining = new List<int>();
			for (int i = 0; i < count; i++) remaining.Add(area > 0 ? count - 1 - i : i);

			List<int> result = new List<int>();
			int guard = count * count;
			while (remaining.Count > 3 && guard-- > 0) {
				for (int i = 0; i < remaining.Count; i++) {
					int prev = remaining[(i + remaining.Count - 1) % remaining.Count], cur = remaining[i], next = remaining[(i + 1) % remaining.Count];
					if (!IsEar(outline, remaining, prev, cur, next)) continue;
					result.Add(prev); result.Add(cur); result.Add(next);
					remaining.RemoveAt(i);
					break;
				}
			}
			if (remaining.Count == 3) {
				result.Add(remaining[0]); result.Add(remaining[1]); result.Add(remaining[2]);
			}
			triangles = result.ToArray();
		}

		static float Cross (Vector2 a, Vector2 b, Vector2 c) {
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		static bool IsEar (List<Vector2> outline, List<int> remaining, int prev, int cur, int next) {
			Vector2 a = outline[prev], b = outline[cur], c = outline[next];
			// Walked clockwise, a convex corner turns right.
			if (Cross(a, b, c) >= 0) return false;
			foreach (int other in remaining) {
				if (other == prev || other == cur || other == next) continue;
				Vector2 p = outline[other];
				if (Cross(a, b, p) <= 0 && Cross(b, c, p) <= 0 && Cross(c, a, p) <= 0) return false;
			}
			return true;
		}
	}
}
