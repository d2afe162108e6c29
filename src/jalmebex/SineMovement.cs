/*
 * Produces a separate sine oscillation on each axis around a centre that can move. Init works out
 * a rate for each axis and an optional random starting phase. Each Update writes Position from the
 * current phase and then advances the phase. PhaseMatchPosition chooses phases that reproduce a
 * given point.
 */
using UnityEngine;

namespace jalmebex
{
	public class SineMovement
	{
		// constructor params
		private Vector3 _centre;
		private Vector3 _range;

		// computed params
		private Vector3 _rate;
		private Vector3 _phase;
		private Vector3 _position;


		public Vector3 Position
		{
			get
			{
				return _position;
			}
		}

		public Vector3 Centre
		{
			get
			{
				return _centre;
			}
		}

		public void Init(Vector3 centre, Vector3 range, float speed, float randomRateScale = 0.2f, bool randomStartPhase = true)
		{
			Init(centre, range, (Vector3.one * speed), randomRateScale, randomStartPhase);
		}

		public void Init(Vector3 centre, Vector3 range, Vector3 speed, float randomRateScale = 0.2f, bool randomStartPhase = true)
		{
			_centre = centre;
			_range = range;
			// The rate is speed plus up to randomRateScale of random jitter, divided by the range,
			// so larger ranges turn more slowly in angle. A zero range divides by 1 instead. For
			// speed 1, range 2 and no jitter, the rate is 0.5 radians per unit of dt.
			_rate.x = ((speed.x + UnityEngine.Random.value * randomRateScale) / (Mathf.Approximately(_range.x, 0) ? 1 : _range.x));
			_rate.y = ((speed.y + UnityEngine.Random.value * randomRateScale) / (Mathf.Approximately(_range.y, 0) ? 1 : _range.y));
			_rate.z = ((speed.z + UnityEngine.Random.value * randomRateScale) / (Mathf.Approximately(_range.z, 0) ? 1 : _range.z));
			_phase = Vector3.zero;
			if (randomStartPhase)
			{
				_phase.x = MathUtil.RandomAngleRadians();
				_phase.y = MathUtil.RandomAngleRadians();
				_phase.z = MathUtil.RandomAngleRadians();
			}
			UpdatePosition();
		}

		public void SetCentre(Vector3 centre)
		{
			_centre = centre;
			UpdatePosition();
		}

		/// <summary>
		/// Solves sin(phase) = offset / range on each axis. If any axis lies outside its range, the
		/// whole offset is shrunk by the largest ratio, which keeps its direction. For example,
		/// offset (4,1,0) with range (2,2,2) gives ratios 2, 0.5 and 0, so it becomes (2,0.5,0) and
		/// then (1,0.25,0) before Asin.
		/// </summary>
		public void PhaseMatchPosition(Vector3 pos, float phaseOffsetTime = 0)
		{
			// find out where we are compared to centre
			pos -= _centre;

			bool xIsZero = Mathf.Approximately(_range.x, 0);
			bool yIsZero = Mathf.Approximately(_range.y, 0);
			bool zIsZero = Mathf.Approximately(_range.z, 0);

			float x = xIsZero ? 0 : Mathf.Abs(pos.x) / _range.x;
			float y = yIsZero ? 0 : Mathf.Abs(pos.y) / _range.y;
			float z = zIsZero ? 0 : Mathf.Abs(pos.z) / _range.z;

			// find normalization constant to ensure the position lies within the sine range
			float max = Mathf.Max(Mathf.Max(x, y), z);
			// The floor of 1 keeps offsets already inside the range from being scaled up.
			max = Mathf.Max(max, 1);

			pos *= (1 / max);
			pos.x /= xIsZero ? 1 : _range.x;
			pos.y /= yIsZero ? 1 : _range.y;
			pos.z /= zIsZero ? 1 : _range.z;

			// Asin returns phases only from -pi/2 to pi/2, so the match always lands on the rising
			// half of each wave.
			_phase.x = Mathf.Asin(MathUtil.Clamp11(pos.x));
			_phase.y = Mathf.Asin(MathUtil.Clamp11(pos.y));
			_phase.z = Mathf.Asin(MathUtil.Clamp11(pos.z));

			// offset by time to push further along
			if (phaseOffsetTime > 0)
			{
				// phaseOffsetTime moves each phase forward as if that much time had passed.
				_phase.x = Mathf.Repeat(_phase.x + _rate.x * phaseOffsetTime, 2 * Mathf.PI);
				_phase.y = Mathf.Repeat(_phase.y + _rate.y * phaseOffsetTime, 2 * Mathf.PI);
				_phase.z = Mathf.Repeat(_phase.z + _rate.z * phaseOffsetTime, 2 * Mathf.PI);
			}

			UpdatePosition();
		}

		public void Update(float dt)
		{
			// Position is computed before the phase advances, so it reflects the phase left by the
			// previous call.
			UpdatePosition();
			UpdatePhase(dt);
		}

		public void UpdateAndSetCentre(Vector3 centre, float dt)
		{
			_centre = centre;

			UpdatePosition();
			UpdatePhase(dt);
		}

		private void UpdatePosition()
		{
			_position.x = _centre.x + Mathf.Sin(_phase.x) * _range.x;
			_position.y = _centre.y + Mathf.Sin(_phase.y) * _range.y;
			_position.z = _centre.z + Mathf.Sin(_phase.z) * _range.z;
		}

		private void UpdatePhase(float dt)
		{
			// Repeat wraps each phase into 0..2pi so it does not grow without bound.
			_phase.x = Mathf.Repeat(_phase.x + _rate.x * dt, 2 * Mathf.PI);
			_phase.y = Mathf.Repeat(_phase.y + _rate.y * dt, 2 * Mathf.PI);
			_phase.z = Mathf.Repeat(_phase.z + _rate.z * dt, 2 * Mathf.PI);
		}
	}
}
