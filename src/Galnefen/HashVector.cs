/*
 * Wraps a 2D position as a key whose equality and hash come from its coordinates scaled by
 * hashScale and by 1000, then rounded to integers. Nearby positions therefore collapse to one key
 * in dictionaries and sets.
 */
using System;
using UnityEngine;

namespace Galnefen {
	public struct HashVector {
		public Vector2 vector;
		public float hashScale;

		public HashVector (float hashScale = 1) {
			this.vector = Vector2.zero;
			this.hashScale = hashScale;
		}

		public HashVector (Vector2 vector, float hashScale = 1) {
			this.vector = vector;
			this.hashScale = hashScale;
		}

		public override string ToString () {
			return string.Format("({0}, {1} / {2})", Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y), GetHashCode());
		}
		
		/// <summary>
		/// Equality compares the rounded coordinates, each key rounded with its own hashScale, so
		/// two keys with different hashScale values match whenever their rounded coordinates match.
		/// </summary>
		public static bool operator == (HashVector a, HashVector b) {
			return GetKey(a.vector, a.hashScale).Equals(GetKey(b.vector, b.hashScale));
		}
		
		public static bool operator != (HashVector a, HashVector b) {
			return !(a == b);
		}

		public override bool Equals (object obj) {
			if (obj == null) return false;
			if (obj is HashVector hashVector) {
				return this == hashVector;
			}
			else if (obj is Vector2 vector) {
				return this == new HashVector(vector, this.hashScale);
			}
			return false;
		}

		public override int GetHashCode () {
			return GetHashCode(this.vector, this.hashScale);
		}

		public static int GetHashCode (Vector2 position, float hashScale = 1) {
			return GetKey(position, hashScale).GetHashCode();
		}

		static Tuple<int, int> GetKey (Vector2 position, float hashScale) {
			// Example: with hashScale 1, (0.0004, 0) and (0, 0) both round to (0, 0), so they hash
			// and compare equal.
			return new Tuple<int, int>(Mathf.RoundToInt(position.x * 1000 * hashScale) + 1073741823, Mathf.RoundToInt(position.y * 1000 * hashScale) + 1073741823);
		}
	}
}
