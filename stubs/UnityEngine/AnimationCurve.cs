// Stand-in for Unity's AnimationCurve and Keyframe: a curve through keys of a time and a value, whose tangents
// are flat as Unity makes them for such keys, so it eases in and out of each key; held at the end values.
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		internal readonly float time, value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public class AnimationCurve
	{
		readonly Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys) { _keys = keys.OrderBy(k => k.time).ToArray(); }

		public float Evaluate(float time)
		{
			if (_keys.Length == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (_keys[i].time < time) i++;
			Keyframe a = _keys[i - 1], b = _keys[i];
			float t = (time - a.time) / (b.time - a.time);
			return a.value + (b.value - a.value) * t * t * (3f - 2f * t);
		}
	}
}
