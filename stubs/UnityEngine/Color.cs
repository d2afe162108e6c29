// Stand-in for Unity's Color, Color32, Ray and Plane: computes for real, written from the game's calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }

		/// <summary>
		/// Equals compares each channel with ==, so a color holding NaN never equals itself in this
		/// stub. Unity compares each channel with float.Equals, which counts NaN as equal to NaN.
		/// </summary>
		public bool Equals(Color other) { return r == other.r && g == other.g && b == other.b && a == other.a; }
		public override bool Equals(object obj) { return obj is Color c && Equals(c); }
		/// <summary>
		/// HashCode.Combine is seeded once per process, so these hashes change from run to run.
		/// Unity's Color hash comes from the Vector4 hash instead.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
		public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	[Serializable]
	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
		public static implicit operator Color32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
	}

	public struct Ray
	{
		Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }

		public Vector3 origin { get; set; }
		public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
	}

	public struct Plane
	{
		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }

	}

}
