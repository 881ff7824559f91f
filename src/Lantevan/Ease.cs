/*
 * Easing curves that map linear progress t in [0,1] to eased progress, each giving 0 at t=0 and 1
 * at t=1; e.g. both InOut branches give 0.5 at t=0.5, and the Bounce curves derive from
 * BounceOut's four parabolic arcs.
 */
namespace Lantevan {
	public class Ease {
		public static float None(float t) {
			return t;
		}
		
		public static float In(float t) {
			return t * t;
		}
		
		public static float Out(float t) {
			return -t * (t - 2);
		}
		
		public static float InOut(float t) {
			return t < .5f ? 2 * t * t : -2 * t * (t - 2) - 1;
		}

		public static float BounceIn(float t) {
			return 1 - BounceOut(1 - t);
		}

		public static float BounceOut(float t) {
			if (t < 1 / 2.75f) {
				return (7.5625f * t * t);
			}
			if (t < 2 / 2.75f) {
				return (7.5625f * (t -= (1.5f / 2.75f)) * t + .75f);
			}
			if (t < 2.5 / 2.75) {
				return (7.5625f * (t -= (2.25f / 2.75f)) * t + .9375f);
			}
			return (7.5625f * (t -= (2.625f / 2.75f)) * t + .984375f);
		}

		public static float BounceInOut(float t) {
			return (t *= 2) < 1 ? 0.5f * BounceIn(t) : 0.5f * BounceOut(t - 1) + 0.5f;
		}
	}
}
