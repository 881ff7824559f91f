/*
 * Value tweens built on TweenedValue: KeyframedValue moves along a chain of frames at a steady
 * rate by distance rather than a fixed time per frame, and the small subclasses supply Lerp and
 * Distance for Vector2, float and Color.
 */
using System;
using UnityEngine;

namespace Lantevan {
	/// <summary>
	/// KeyframedValue linearly tweens between a list of values depending on progress
	/// </summary>
	public abstract class KeyframedValue<T>: TweenedValue<T> {

		public T[] frames;
		public float[] frameLengths;
		public float totalLength;
		
		public abstract float Distance(T v1, T v2);

		/// <summary>
		/// Needs at least one frame; the first and last frames become start and end, the array is
		/// copied, and frameLengths holds each segment's Distance, with totalLength their sum.
		/// </summary>
		public void Init(T[] frames, float duration, Func<float, float> easing = null, float delay = 0)
		{
			Init(frames[0], frames[frames.Length - 1], duration, easing, delay);
			this.frames = (T[])frames.Clone();
			frameLengths = new float[frames.Length - 1];
			totalLength = 0;
			for (var i = 0; i < frames.Length - 1; i++) {
				frameLengths[i] = Distance(frames[i], frames[i + 1]);
				totalLength += frameLengths[i];
			}
		}

		public override T current {
			get {
				float lengthElapsed = 0;
				float prevLengthElapsed = 0;
				// Example: frames (0,0),(3,0),(3,4) give lengths 3 and 4; progress 0.5 puts pos at
				// 3.5, which falls in the second segment at (3.5-3)/4 = 0.125, returning (3,0.5).
				float pos = (totalLength) * progress;
				T currFrame = frames[0];
				T currFrameEnd = frames[frames.Length - 1];
				// These defaults return the last frame when no segment is reached, including a
				// single-frame list with no segments.
				float currFrameProgress = 1;
				for (var i = 0; i < frameLengths.Length; i++) {
					prevLengthElapsed = lengthElapsed;
					lengthElapsed += frameLengths[i];
					if (lengthElapsed >= pos) {
						currFrame = frames[i];
						currFrameEnd = frames[i + 1];
						currFrameProgress = (pos - prevLengthElapsed) / frameLengths[i];
						break;
					}
				}
				
				return Lerp(currFrame, currFrameEnd, currFrameProgress);
			}
		}
	}
	
	/// <summary>
	/// A KeyframedValue that works with <code>Vector2</code>.
	/// </summary>
	public class KeyframedVec2: KeyframedValue<Vector2> {
		public override float Distance(Vector2 v1, Vector2 v2)
		{
			return Vector2.Distance(v1, v2);
		}
		
		public override Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return Vector2.Lerp(a, b, t);
		}
	}
	
	/// <summary>
	/// A TweenedValue that works with <code>Vector2</code>
	/// </summary>
	public class TweenedVec2: TweenedValue<Vector2> {
		public override Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return Vector2.Lerp(a, b, t);
		}
	}

	/// <summary>
	/// A TweenedValue that works with <code>float</code>
	/// </summary>
	public class TweenedFloat: TweenedValue<float> {
		public override float Lerp(float a, float b, float t)
		{
			// LerpF does not clamp t, unlike Vector2.Lerp and Color.Lerp, so an easing outside
			// [0,1] carries past the endpoints here.
			return LerpF(a, b, t);
		}
	}

	/// <summary>
	/// A TweenedValue that works with <code>Color</code>
	/// </summary>
	public class TweenedColor : TweenedValue<Color>
	{
		public override Color Lerp(Color a, Color b, float t)
		{
			return Color.Lerp(a, b, t);
		}
	}
}
