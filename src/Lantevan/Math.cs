/*
 * Numeric helpers for oscillating values and random indices.
 */
using UnityEngine;

namespace Lantevan {
	public static class Math {
		public static float Osc(float min, float max, float t) {
			return min + (Mathf.Sin(t * Mathf.PI * 2.0f) + 1.0f) * 0.5f * (max - min);
		}

		/// <summary>
		/// For length 5 and notIndex 2, Range(0, 4) gives 0..3, shifted to 3..6 and wrapped mod 5,
		/// so 2 never comes up.
		/// </summary>
		public static int RandIndex(int length, int notIndex = -1) {
			return (notIndex > -1 && notIndex < length) ? (notIndex + 1 + Random.Range(0, length - 1)) % length : Random.Range(0, length);
		} 
	}
}
