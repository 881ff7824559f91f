// Stand-in for Unity's engine API (UnityEngine): vectors, colours, rects, bounds, Mathf and Random. Draws nothing; prints what would be seen or heard.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => default;
		public static Vector2 one => new Vector2(1, 1);
		public static Vector2 left => new Vector2(-1, 0);
		public static Vector2 right => new Vector2(1, 0);
		public static Vector2 up => new Vector2(0, 1);
		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public void Normalize() { float m = magnitude; if (m > 1e-5f) { x /= m; y /= m; } else x = y = 0; }
		public void Scale(Vector2 s) { x *= s.x; y *= s.y; }
		public void Set(float x, float y) { this.x = x; this.y = y; }
		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
		/// <summary>
		/// Each axis is damped and speed-limited on its own here, so a diagonal move can exceed
		/// maxSpeed; Unity's Vector2.SmoothDamp limits the change by the vector's length.
		/// </summary>
		public static Vector2 SmoothDamp(Vector2 cur, Vector2 target, ref Vector2 vel, float smoothTime, float maxSpeed) {
			return new Vector2(Mathf.SmoothDamp(cur.x, target.x, ref vel.x, smoothTime, maxSpeed), Mathf.SmoothDamp(cur.y, target.y, ref vel.y, smoothTime, maxSpeed));
		}
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
		public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
		public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2;
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => default;
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 left => new Vector3(-1, 0, 0);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public void Set(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black => new Color(0, 0, 0);
		public static Color white => new Color(1, 1, 1);
		public static Color red => new Color(1, 0, 0);
		public static Color Lerp(Color x, Color y, float t) {
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
	}

	// Rotations are kept as euler angles (the game turns things about z only).
	public struct Quaternion {
		internal Vector3 e;
		public static Quaternion identity => default;
		public static Quaternion Euler(float x, float y, float z) => new Quaternion { e = new Vector3(x, y, z) };
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public float xMin { get => x; set { width += x - value; x = value; } }
		public float yMin { get => y; set { height += y - value; y = value; } }
		public float xMax { get => x + width; set => width = value - x; }
		public float yMax { get => y + height; set => height = value - y; }
	}

	public struct Bounds {
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
	}

	// Only built and handed to Graphics.DrawMesh, which draws nothing.
	public struct Matrix4x4 {
		/// <summary>
		/// TRS ignores its arguments and returns the default matrix; Unity's builds the translate,
		/// rotate and scale matrix.
		/// </summary>
		public static Matrix4x4 TRS(Vector3 t, Quaternion r, Vector3 s) => default;
	}

	public struct LayerMask {
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public static class Mathf {
		public const float PI = (float)Math.PI, Infinity = float.PositiveInfinity, Rad2Deg = 180f / PI, Deg2Rad = PI / 180f;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Abs(float f) => Math.Abs(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Log(float f, float b) => (float)Math.Log(f, b);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Repeat(float t, float len) => Clamp(t - (float)Math.Floor(t / len) * len, 0, len);
		public static float DeltaAngle(float a, float b) { float d = Repeat(b - a, 360); return d > 180 ? d - 360 : d; }
		public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int ClosestPowerOfTwo(int v) {
			int p = 1;
			while (p * 2 <= v) p *= 2;
			return v - p < p * 2 - v ? p : p * 2;
		}
		// A critically damped spring towards target, its speed limited to maxSpeed.
		public static float SmoothDamp(float cur, float target, ref float vel, float smoothTime, float maxSpeed) {
			float dt = Time.deltaTime;
			smoothTime = Max(0.0001f, smoothTime);
			float w = 2f / smoothTime, x = w * dt, e = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float maxChange = maxSpeed * smoothTime, change = Clamp(cur - target, -maxChange, maxChange), to = cur - change;
			float temp = (vel + w * change) * dt;
			vel = (vel - w * temp) * e;
			float r = to + (change + temp) * e;
			if (target - cur > 0 == r > target) { r = target; vel = 0; }
			return r;
		}
	}

	public static class Random {
		internal static System.Random rng = new System.Random();
		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned here, while Unity's float
		/// Range can return max.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}
}
