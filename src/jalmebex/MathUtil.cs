using UnityEngine;

namespace jalmebex {
	public static class MathUtil {
		public const float TWOPI = (2.0f * Mathf.PI);

		public const float ROOT2 = 1.4142135f;

		public const float DefaultMinDampingScale = 0.125f;

		/// <summary> Scale rate by the distance to the target </summary>
		public static float MoveTowardsWithDamping(float valFrom, float valTo, float rate, float dampingRange, float minDampingScale = DefaultMinDampingScale) {
			if (dampingRange<=0.0f) {
				return Mathf.MoveTowards(valFrom, valTo, rate);
			}
			// Each branch caps at valTo so the step never passes it. Inside dampingRange the step
			// shrinks with distance but not below minDampingScale, so the target is still reached.
			// Rate 1, distance 0.5 and range 2 give a step of 0.25.
			if (valFrom<valTo) {
				float approachScale = Mathf.Clamp((valTo-valFrom)/dampingRange, minDampingScale, 1.0f);
				return Mathf.Min(valFrom + rate*approachScale, valTo);
			} else {
				float approachScale = Mathf.Clamp((valFrom-valTo)/dampingRange, minDampingScale, 1.0f);
				return Mathf.Max(valFrom - rate*approachScale, valTo);
			}
		}

		/// <summary> Scale rate by the distance to the target </summary>
		public static Vector3 MoveTowardsWithDamping(Vector3 vecFrom, Vector3 vecTo, float rate, float dampingRange, float minDampingScale = DefaultMinDampingScale) {
			float approachScale = Mathf.Clamp((vecTo-vecFrom).magnitude/dampingRange, minDampingScale, 1.0f);
			return Vector3.MoveTowards(vecFrom, vecTo, rate*approachScale);
		}

		/// <summary> Clamp in [-1.0 , 1.0f] </summary>
		public static float Clamp11(float f) {
			return Mathf.Clamp(f, -1.0f, 1.0f);
		}

		/// <summary> Remap val from [in0 , in1] into [out0 , out1], clamping that val to that input range </summary>
		public static float Remap(float val, float in0, float in1, float out0, float out1) {
			// Equal bounds would divide by zero.
			if (Mathf.Approximately(in0, in1)) {
				return out0;
			} else {
				// in0 may exceed in1, giving a descending mapping.
				float t = Mathf.Clamp01((val-in0)/(in1-in0));
				return Mathf.Lerp(out0, out1, t);
			}
		}

		/// <summary> Remap a val into the range [in0 , in1] into the range [0.0f , 1.0f], clamping that val to that input range </summary>
		public static float Remap01(float val, float in0, float in1) {
			if (Mathf.Approximately(in0, in1)) {
				return 0.0f;
			} else {
				return Mathf.Clamp01((val-in0)/(in1-in0));
			}
		}

		/// <summary> Remap val from [in0 , in1] into [out0 , out1], clamping that val to that input range </summary>
		public static Vector3 Remap(float val, float in0, float in1, Vector3 out0, Vector3 out1) {
			float t = Remap01(val, in0, in1);
			return Vector3.Lerp(out0, out1, t);
		}

		public static bool RandBool() {
			return Random.value<0.5f;
		}

		public static float Rand11() {
			return Random.value*2.0f - 1.0f;
		}

		/// <summary> Value stays near zero for the first part of the range, then accelerates in the latter part of the range to end at 1 </summary>
		public static float AccelerateBlendValue(float t, int numSquares = 1) {
			// Squaring n times raises t to the power 2^n, e.g. 0.5 with two squares gives 0.0625.
			for (int i=0; i<numSquares; i++) {
				t *= t;
			}
			return t;
		}

		/// <summary> Value accelerates in the early part of the range, then stays near 1 for the later part of the range </summary>
		public static float DecelerateBlendValue(float t, int numSquares = 1) {
			// Mirrors the accelerating curve, e.g. t=0.5 with one square gives 0.75.
			t = 1.0f - t;
			for (int i=0; i<numSquares; i++) {
				t *= t;
			}

			return 1.0f - t;
		}

		/// <summary> Value eases in and out along a sine curve, going from 0 up to 1 </summary>
		public static float EaseInAndOutBlendValue(float t) {
			float halfPi = Mathf.PI/2.0f;
			// t maps to [-pi/2, pi/2], so the sine runs from -1 to 1 before being brought back to
			// [0, 1].
			return Remap01(Mathf.Sin(Remap(t, 0.0f, 1.0f, -halfPi, halfPi)), -1.0f, 1.0f);
		}

		/// <summary> Calculates vectors vx and vy at right angles to normal, and to each other. These vectors can be used to rotate about coordinates on the plane </summary>
		public static void GetPlaneVectors(Vector3 normal, out Vector3 vx, out Vector3 vy) {
			// Mathf.Approximately can't be used in threads, so use a large fuzz value for these calculations
			if (Mathf.Abs(normal.y)>0.99f) {
				// A near-vertical normal would give an almost zero cross product with up, so the
				// right axis is used instead.
				vy	= Vector3.Cross(normal, Vector3.right).normalized;
				vx	= Vector3.Cross(normal, vy).normalized;
			} else {
				vx	= Vector3.Cross(normal, Vector3.up).normalized;
				vy	= Vector3.Cross(normal, vx).normalized;
			}
		}

		/// <summary> Returns position of closest point on a line to a given point </summary>
		/// <remarks> Uses the mathematical definition of a line i.e. extends forward and backwards </remarks>
		public static Vector3 ClosestPointOnLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
			Vector3 lineVec = (lineEnd - lineStart).normalized;
			Vector3 offset = (point - lineStart);

			return lineStart + lineVec*Vector3.Dot(lineVec, offset);
		}

		/// <summary> Returns position of closest point on a line to a given point </summary>
		public static Vector3 ClosestPointOnLineSegment(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
			Vector3 lineVec = lineEnd - lineStart;
			float lineLength = lineVec.magnitude;

			lineVec *= (1.0f / lineLength);
			Vector3 offset = (point - lineStart);

			// The clamp keeps the result between the endpoints.
			return lineStart + lineVec*Mathf.Clamp(Vector3.Dot(lineVec, offset), 0.0f, lineLength);
		}

		/// <summary> Calculates position along a 3 point spline, using p1 as the control point </summary>
		public static Vector3 Evaluate3PointSpline(Vector3 p0, Vector3 p1, Vector3 p2, float t, bool extrapolateControlPoint=true) {
			// Extrapolating the control point makes the curve pass through p1 at t=0.5, since the
			// midpoint is 0.25*p0 + 0.5*control + 0.25*p2.
			Vector3 control = extrapolateControlPoint ? p1*2.0f - (p0 + p2)*0.5f : p1;
			Vector3 p01 = Vector3.Lerp(p0, control, t);
			Vector3 p12 = Vector3.Lerp(control, p2, t);
			return Vector3.Lerp(p01, p12, t);
		}

		public static Vector3 SetPointDistanceFromOtherPoint(Vector3 pos, Vector3 other, float fixedDistance) {
			return other + (pos - other).normalized*fixedDistance;
		}

		public static Vector3 ClampPointDistanceFromOtherPoint(Vector3 pos, Vector3 other, float clampDistance) {
			Vector3 offset = pos - other;
			float d = offset.sqrMagnitude;
			// Squared lengths skip the square root when pos is already inside the limit.
			if (d<clampDistance*clampDistance) {
				return pos;
			}

			return other + offset*(clampDistance/Mathf.Sqrt(d));
		}

		public static bool IsPositionClose(Vector3 pos, Vector3 other, float closeRange) {
			return (pos - other).sqrMagnitude<=closeRange*closeRange;
		}

		public static bool IsRotationClose(Quaternion rot, Quaternion other, float closeAngleRadians) {
			// Quaternion.Angle gives degrees.
			return Mathf.Abs(Quaternion.Angle(rot, other))*Mathf.Deg2Rad<=closeAngleRadians;
		}

		public static float RandomAngleRadians() {
			return Random.Range(0.0f, MathUtil.TWOPI);
		}

		public static float RandomAngleDegrees() {
			return Random.Range(0.0f, 360.0f);
		}

		/// <summary> Calculates the velocity required to move at a given speed towards a point </summary>
		/// <param name="slowRange"> If non-zero, distance from target at which velocity is scaled down linearly, such that at t=0, velocity=0 </param>
		public static Vector3 GetVelocityToTargetPoint(Vector3 thisPoint, Vector3 targetPoint, float moveSpeed, float slowRange) {
			Vector3 dirTo = targetPoint - thisPoint;
			float dist = dirTo.magnitude;
			if (Mathf.Approximately(dist, 0.0f)) {
				return Vector3.zero;
			}

			dirTo *= (1.0f/dist);

			if (slowRange>0.0f) {
				// The input range runs from slowRange down to 0, so speed is full at slowRange or
				// beyond and falls linearly to zero at the target, e.g. slowRange 2 and distance
				// 0.5 gives 0.25.
				float damping = Remap(dist, slowRange, 0.0f, 1.0f, 0.0f);
				moveSpeed *= damping;
			}

			return dirTo*moveSpeed;
		}

		/// <summary> Blends between the current velocity and a calculated one to create velocities which ease nicely towards their goal without overshooting </summary>
		/// <param name="slowRange"> If non-zero, distance from target at which velocity is scaled down linearly, such that at t=0, velocity=0 </param>
		public static Vector3 GetBlendedVelocityToTargetPoint(Vector3 thisPoint, Vector3 targetPoint, float moveSpeed, float slowRange, Vector3 currentVelocity, float speedBlendRate) {
			Vector3 dirTo = targetPoint - thisPoint;
			float dist = dirTo.magnitude;
			if (Mathf.Approximately(dist, 0.0f)) {
				return Vector3.zero;
			}

			dirTo *= (1.0f/dist);

			if (slowRange>0.0f) {
				float damping = Remap(dist, slowRange, 0.0f, 1.0f, 0.0f);
				moveSpeed *= damping;
			}

			Vector3 targetVelocity = dirTo*moveSpeed;
			// Velocity changes by at most speedBlendRate per second.
			Vector3 blendedVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, speedBlendRate*Time.deltaTime);

			// Overshoot correction
			Vector3 newPos = thisPoint + (blendedVelocity*Time.fixedDeltaTime);
			// A negative dot means one fixed step would carry the point past the target, so the
			// velocity is set to land exactly on it in that step.
			if (Vector3.Dot(thisPoint - targetPoint, newPos - targetPoint)<0.0f) {
				blendedVelocity = (targetPoint - thisPoint)/Time.fixedDeltaTime;
			}

			return blendedVelocity;
		}

		/// <summary> Calculates the angular velocity required to rotate to a given rotation </summary>
		public static Vector3 GetAngularVelocityToTargetRotation(Quaternion currentRot, Quaternion targetRot, float rotSpeed, float slowRange = 1.0f) {
			Quaternion diff = targetRot * Quaternion.Inverse(currentRot);

			Vector3 dirTo;
			float distRadians;
			// ToAngleAxis gives the angle in degrees, converted to radians below.
			diff.ToAngleAxis(out distRadians, out dirTo);
			// A 360 degree turn is no rotation at all.
			if (Mathf.Approximately(distRadians, 360.0f)) {
				return Vector3.zero;
			}

			// Angles over 180 degrees become negative so the shorter way round is taken, e.g. 270
			// becomes -90, and the axis is flipped on return.
			if (distRadians>180.0f) {
				distRadians -= 360.0f;
			}

			distRadians *= Mathf.Deg2Rad;
			float absDist = Mathf.Abs(distRadians);

			// Within slowRange (radians) speed falls linearly to zero, e.g. slowRange 1 and
			// distance 0.25 gives a quarter of rotSpeed. A slowRange of zero or less never scales.
			if (absDist<slowRange) {
				rotSpeed *= absDist/slowRange;
			}

			return (distRadians<0.0f ? -dirTo : dirTo)*rotSpeed;
		}

		/// <summary> Blend the velocity to avoid a position linearly based on the distance to that position </summary>
		public static Vector3 GetAvoidanceVelocity(Vector3 position, Vector3 velocity, Vector3 avoidPosition, float closestDistance, float fallOffDistance, bool preserveSpeed=false) {
			Vector3 avoidDir = avoidPosition - position;
			float distSqr = avoidDir.sqrMagnitude;
			float allDistance = closestDistance + fallOffDistance;
			if (distSqr>allDistance*allDistance) {
				return velocity;
			}

			if (Mathf.Approximately(distSqr, 0.0f)) {
				return velocity;
			}

			float dist = Mathf.Sqrt(distSqr);
			avoidDir *= 1.0f/dist;

			float dot = Vector3.Dot(velocity, avoidDir);
			// Motion away from or across the point is left alone.
			if (dot<=0.0f) {
				return velocity;
			}

			// Damping is 0 at the outer edge and 1 at closestDistance or nearer, where all motion
			// towards the point is removed. With closest 1, falloff 2 and distance 2, half of it
			// is removed.
			float damping = Remap01(dist, allDistance, closestDistance);
			Vector3 modifiedVelocity = velocity - avoidDir*(dot*damping);
			if (preserveSpeed) {
				// Only the direction changes. A velocity aimed straight at the point with full
				// damping has nothing left to rescale.
				modifiedVelocity = modifiedVelocity.normalized*velocity.magnitude;
			}

			return modifiedVelocity;
		}
	}
}
