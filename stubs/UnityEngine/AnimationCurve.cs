// Stand-in for Unity's AnimationCurve and Keyframe: a curve through its keys, evaluated as a cubic Hermite
// spline from the keys' tangents between keys and held at the end values outside them.
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys { get { return (Keyframe[])_keys.Clone(); } set { _keys = value.OrderBy(k => k.time).ToArray(); } }

		public float Evaluate(float time)
		{
			if (_keys.Length == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (_keys[i].time < time) i++;
			Keyframe a = _keys[i - 1], b = _keys[i];
			float dt = b.time - a.time;
			// An infinite tangent makes a step: the value holds until the next key.
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}
}
