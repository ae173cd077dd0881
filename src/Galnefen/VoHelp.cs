/*
 * Small number, colour and string helpers: unclamped lerps and their inverse, a cubic Bézier on
 * one axis, index wrapping, a 0-1 sine wave, smoothstep easing, and number formatting.
 */
using System.Globalization;
using UnityEngine;

namespace Galnefen {
	public static class VoHelp {
		/// <returns>a + (b - a) * t, without clamping t.</returns>
		public static float FreeLerp (float a, float b, float t) {
			return a + (b - a) * t;
		}

		public static Vector3 FreeLerp (Vector3 a, Vector3 b, float t) {
			return a + (b - a) * t;
		}

		/// <returns>Where value lies from a (0) to b (1), without clamping.</returns>
		public static float Delerp (float a, float b, float value) {
			return (value - a) / (b - a);
		}

		/// <returns>The colour with its alpha replaced.</returns>
		public static Color Alpha (Color color, float alpha) {
			color.a = alpha;
			return color;
		}

		/// <returns>The cubic Bézier through p0..p3 at progress p (0-1).</returns>
		public static float EvalBezier (float p, float p0, float p1, float p2, float p3) {
			float q = 1 - p;
			return q * q * q * p0 + 3 * q * q * p * p1 + 3 * q * p * p * p2 + p * p * p * p3;
		}

		/// <returns>The index wrapped into 0..count-1, so count wraps to 0 and -1 to count-1.</returns>
		public static int WrapCount (int index, int count) {
			return ((index % count) + count) % count;
		}

		/// <returns>A sine wave scaled to 0-1.</returns>
		public static float SinWave (float t) {
			return Mathf.Sin(t) * 0.5f + 0.5f;
		}

		/// <returns>t (0-1) eased in and out by smoothstep, applied the given number of times.</returns>
		public static float Smooth (float t, int iterations) {
			for (int i = 0; i < iterations; i++) {
				t = t * t * (3 - 2 * t);
			}
			return t;
		}

		/// <returns>The number with thousands separators, e.g. 1234567 gives "1,234,567".</returns>
		public static string AddCommas (int value) {
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		/// <returns>The number with a fixed count of decimals, e.g. 1.5 with 2 gives "1.50".</returns>
		public static string ShowDecimals (float value, int decimalPlaces) {
			return value.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture);
		}
	}
}
