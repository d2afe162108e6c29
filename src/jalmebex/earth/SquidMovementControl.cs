/*
 * Squid movement built on MovementControl. Around the base update it runs an optional
 * speed-pulsing cycle and a check for a target falling behind. It also keeps a trail of recent
 * positions; the direction found one back-body length along that trail drives the back bend, and
 * the front bends toward the target. Update runs the cycle and turn check before base.Update, and
 * the trail and bends after it. The avoidance overrides push velocity off static-world surfaces
 * hit by a ray along it, skirt other creatures, and record a nearby whale as the repel whale.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
	public class SquidMovementControl : MovementControl
	{
		protected SquidAnimControl _animControl;

		[SerializeField]
		protected bool _allowBackBending = true;
		protected bool _bodyBendForwards;

		[SerializeField]
		protected bool _avoidEnvironmentCollision;

		protected bool _updateBodyBend = true;

		/// <summary>
		/// Rough body radius: scaled by 5 and 8 for creature avoidance, and subtracted from the ray
		/// length for the wall push.
		/// </summary>
		protected const float _approxRadius = 0.1f;
		protected const float _approxHeight = 1.3f;
		/// <summary>
		/// Back length at scale 1; multiplied by the x scale wherever it is used.
		/// </summary>
		protected const float _backBodyLength = 0.35f;

		/// <summary>
		/// When set, each trail walk also bends the back toward this transform's position, before
		/// the direction bend is applied.
		/// </summary>
		protected Transform _lockedBackBendTarget = null;

		protected bool _isInGenericAccelerateCycle = false;
		protected float _genericAccelerateCyclePeriod = 0;
		protected float _genericAccelerateCycleTime = 0;
		protected float _genericAccelerateMoveSpeedScale = 0;
		protected float _genericAccelerateRampUp = 0;
		[SerializeField]
		protected float _genericAccelerateMoveSpeedScaleMin = 0.3f;
		[SerializeField]
		protected float _genericAccelerateMoveSpeedScaleMax = 2.0f;
		[SerializeField]
		protected float _genericAccelerateCyclePeriodMin = 2.0f;
		[SerializeField]
		protected float _genericAccelerateCyclePeriodMax = 5.0f;

		protected bool _turnDetectionEnabled = true;
		protected bool _doingTurn = false;

		protected bool _creatureAvoidanceEnabled = true;

		/// <summary>
		/// Set by creature avoidance to a whale found close by; once set, no other whale is checked
		/// until ResetRepeatSwim clears it.
		/// </summary>
		protected Transform _repelWhaleTransform = null;

		public bool UpdateBodyBend { get { return _updateBodyBend; } set { _updateBodyBend = value; } }
		public bool BodyBendForwards { get { return _bodyBendForwards; } set { _bodyBendForwards = value; } }
		public Transform LockedBackBendTarget { get { return _lockedBackBendTarget; } set { _lockedBackBendTarget = value; } }
		public bool CreatureAvoidanceEnabled { get { return _creatureAvoidanceEnabled; } set { _creatureAvoidanceEnabled = value; } }
		public bool AvoidEnvironmentCollision { get { return _avoidEnvironmentCollision; } set { _avoidEnvironmentCollision = value; } }
		public Transform RepelWhaleTransform { get { return _repelWhaleTransform; } }
		public bool TurnDetectionEnabled { get { return _turnDetectionEnabled; } set { _turnDetectionEnabled = value; } }
		
		void Start()
		{
			_animControl = GetComponent<SquidAnimControl>();
			_isInGenericAccelerateCycle = false;
			_lockedBackBendTarget = null;

			_doingTurn = false;

			// Passes the back length already scaled, for example 0.35 at scale 1 or 0.7 at scale
			// 2.
			InitPositionHistory(_allowBackBending, _backBodyLength * transform.localScale.x);
		}

		public void ResetRepeatSwim()
		{
			_repelWhaleTransform = null;

		}

		protected override void Update()
		{
			UpdateGenericAccelerateCycle();

			UpdateTurn180Detection();
			
			base.Update();

			// Runs after base.Update, so the trail reads the position base.Update leaves.
			UpdatePositionHistory();

			if (_updateBodyBend)
			{
				// Bending along forward takes precedence over target rotation, which takes
				// precedence over the target point.
				if (_bodyBendForwards || _isUnderAnimationControl)
				{
					_animControl.UpdateFrontBendToTargetDirection(transform.forward, 2.0f);
				}
				else if (_useTargetRotation && _isApplyingTargetRotation)
				{
					_animControl.UpdateFrontBendToTargetDirection(_targetRotation * Vector3.forward, 0.5f);
				}
				else
				{
					_animControl.UpdateFrontBendToTargetPoint(_targetPoint, 2.0f);
				}
			}

		}

		/// <summary>
		/// Flags a turn when the target falls behind (dot below zero, over 90 degrees). It ends the
		/// turn once the target lies within about 26 degrees ahead (dot above 0.9), and turns
		/// rotation snapping with blending back on.
		/// </summary>
		protected void UpdateTurn180Detection()
		{
			if (_turnDetectionEnabled == false)
				return;

			if (_doingTurn)
			{
				if (Vector3.Dot(_transform.forward, (_targetPoint - _transform.position).normalized) > 0.9f)
				{
					_doingTurn = false;
					_snapRotation = true;
					_snapRotationBlend = true;
				}
			}
			else
			{
				// Stopping or a direction lock stops a turn from starting, but not one already
				// under way from ending.
				if (_isStopping || _directionLock)
					return;

				if (Vector3.Dot(_transform.forward, (_targetPoint - _transform.position).normalized) < 0)
				{
					_doingTurn = true;
					_snapRotation = false;
				}
			}

		}

		/// <summary>
		/// Adds a position once the squid has moved more than 0.02 from the newest entry. It then
		/// walks the trail back from the current position until one back length is covered, blends
		/// the stored directions at that point, and drops older entries.
		/// </summary>
		protected void UpdatePositionHistory()
		{
			if (_recordPositionHistory == false)
				return;
			
			Vector3 pPos = _transform.position;
			// Both lists must already hold an entry, since First is read directly.
			Vector3 lastPPos = _positionHistory.First.Value;
			float lastPMovment = (pPos - lastPPos).magnitude;
			
			float posHistoryInterval = 0.02f;
			
			if (lastPMovment > posHistoryInterval)
			{
				_positionHistory.AddFirst(pPos);
				// Positions and directions are added in pairs; each direction points from the new
				// position back toward the previous one.
				_directionHistory.AddFirst((lastPPos - pPos).normalized);
				
				lastPMovment = 0;
			}
			
			Vector3 lastPosBackward = pPos;
			Vector3 lastDirBackward = _directionHistory.First.Value;
			float accumLengthBackward = 0;
			
			float squidBackLength = _backBodyLength * _transform.localScale.x;
			
			LinkedListNode<Vector3> curDirNode = _directionHistory.First;
			
			for (LinkedListNode<Vector3> curPosNode = _positionHistory.First; curPosNode != null; curPosNode = curPosNode.Next)
			{
				Vector3 curPosBackward = curPosNode.Value;
				Vector3 curDirBackward = curDirNode.Value;
				
				float posDist = (curPosBackward - lastPosBackward).magnitude;
				accumLengthBackward += posDist;
				
				if (accumLengthBackward >= squidBackLength)
				{
					float lastLength = accumLengthBackward - squidBackLength;
					// Example: back length 0.35, with 0.30 accumulated before a 0.10 segment,
					// gives an overshoot of 0.05 and a blend of 0.5, halfway between the two
					// directions.
					float lastBlend = 1.0f - lastLength / posDist;
					
					Vector3 backDir = Vector3.Slerp(lastDirBackward, curDirBackward, lastBlend);
					
					if (_lockedBackBendTarget != null)
					{
						_animControl.UpdateBackBendToPosition(_lockedBackBendTarget.position, 2.0f, true);
					}

					if (_bodyBendForwards || _isUnderAnimationControl)
					{
						_animControl.UpdateBackBendToDirection(-transform.forward, 2.0f, false);
					}
					else
					{
						_animControl.UpdateBackBendToDirection(backDir, 2.0f, false);
					}
					
					// Removes everything older than the node that reached the length, so the trail
					// holds just over one back length.
					while(curPosNode != _positionHistory.Last)
					{
						_positionHistory.RemoveLast();
						_directionHistory.RemoveLast();
					}
					break;
				}
				
				lastPosBackward = curPosBackward;
				lastDirBackward = curDirBackward;
				curDirNode = curDirNode.Next;
			}
		}

		/// <summary>
		/// When the animation plays reversed, the rotation turns 180 degrees about y and the
		/// forward direction is negated.
		/// </summary>
		protected override Quaternion ModifyRotForTurnAnim(Quaternion rot)
		{
			if (_animControl.Reverse)
				return rot * Quaternion.Euler(0, 180, 0);
			return rot;
		}
		protected override Vector3 ModifyForwardDirForTurnAnim(Vector3 dir)
		{
			if (_animControl.Reverse)
				return -dir;
			return dir;
		}

		/// <summary>
		/// Outside a cycle the multiplier is 1.
		/// </summary>
		protected override float GetMoveSpeedModifier()
		{
			if (_isInGenericAccelerateCycle)
				return _genericAccelerateMoveSpeedScale;
			return 1;
		}

		/// <summary>
		/// Cycle time starts equal to the period, so the next update triggers an accelerate at
		/// once. The ramp-up starts at 0 and takes two seconds at 0.5 per second, so the speed
		/// multiplier begins at 1.
		/// </summary>
		public void StartGenericAccelerateCycle()
		{
			_isInGenericAccelerateCycle = true;
			_genericAccelerateCyclePeriod = Random.Range(_genericAccelerateCyclePeriodMin, _genericAccelerateCyclePeriodMax);
			_genericAccelerateCycleTime = _genericAccelerateCyclePeriod;
			_genericAccelerateMoveSpeedScale = _genericAccelerateMoveSpeedScaleMin;
			_genericAccelerateRampUp = 0;
		}
		public void EndGenericAccelerateCycle()
		{
			_isInGenericAccelerateCycle = false;
		}

		protected void UpdateGenericAccelerateCycle()
		{
			float dt = Time.deltaTime;
			if (_isInGenericAccelerateCycle == false)
				return;

			if (_genericAccelerateRampUp < 1)
			{
				float rampUpSpeed = 0.5f;
				_genericAccelerateRampUp = Mathf.Min(_genericAccelerateRampUp + rampUpSpeed * dt, 1f);
			}
			
			float animAccelerateBlend = 0;
			
			_genericAccelerateCycleTime += dt;
			if (_genericAccelerateCycleTime >= _genericAccelerateCyclePeriod)
			{
				_animControl.TriggerAccelerate = true;
				
				_genericAccelerateCyclePeriod = Random.Range(_genericAccelerateCyclePeriodMin, _genericAccelerateCyclePeriodMax);
				_genericAccelerateCycleTime = 0;
				animAccelerateBlend = 0;
			}
			else
			{
				// Outside 0..1 the animation counts as finished (blend 1); inside, only its second
				// half counts, so normalized time 0.75 gives 0.5.
				animAccelerateBlend = _animControl.AccelerateNormalizedTime;
				if (animAccelerateBlend < 0 || animAccelerateBlend > 1)
					animAccelerateBlend = 1.0f;
				else
					animAccelerateBlend = Mathf.Clamp01(animAccelerateBlend * 2 - 1.0f);
			}
			
			// Fraction of the period still left: 1 just after a trigger, falling to 0 at the next,
			// shaped by DecelerateBlendValue.
			float interval01 = 1.0f - (_genericAccelerateCycleTime / _genericAccelerateCyclePeriod);
			interval01 = MathUtil.DecelerateBlendValue(interval01, 1);
			
			// The product picks a scale between the min and max: with 0.3 and 2.0, a blend of 0.5
			// gives 1.15.
			animAccelerateBlend = animAccelerateBlend * interval01;
			
			_genericAccelerateMoveSpeedScale = Mathf.Lerp(_genericAccelerateMoveSpeedScaleMin,
			                                              _genericAccelerateMoveSpeedScaleMax,
			                                              animAccelerateBlend);

			Vector3 frowardDir = _transform.forward;
			Vector3 velDir = Velocity.normalized;
			float dot = Vector3.Dot(frowardDir, velDir);
			// Also capped by both z components, so facing or moving toward negative z lowers it;
			// Remap sends -1 to 0 and 0.707 to 1.
			dot = Mathf.Min(dot, Mathf.Min(frowardDir.z, velDir.z));
			animAccelerateBlend = MathUtil.Remap(dot, -1.0f, 0.707f, 0, 1);
			
			// The boost fades toward 1 first by how well facing and motion agree, then by the
			// ramp-up; at ramp-up 0.5, a scale of 2.0 becomes 1.5.
			_genericAccelerateMoveSpeedScale = Mathf.Lerp(1, _genericAccelerateMoveSpeedScale, animAccelerateBlend);
			
			_genericAccelerateMoveSpeedScale = Mathf.Lerp(1, _genericAccelerateMoveSpeedScale, _genericAccelerateRampUp);
		}

		/// <summary>
		/// Non-whale creatures bend the velocity away from them. A whale never changes the velocity
		/// here; it becomes the repel whale when the squid is within 4.5 of its 16-long body axis
		/// and not behind a point 2 beyond its rear end.
		/// </summary>
		protected override Vector3 ApplyAvoidanceVelocityVsCreatures(Vector3 vel)
		{
			if (_avoidList == null || _creatureAvoidanceEnabled == false)
				return vel;

			Vector3 pos = transform.position;
			
			foreach (GameObject avoidGo in _avoidList)
			{
				// Parses as (avoidGo == gameObject) == false, so the squid skips itself.
				if (avoidGo == gameObject == false && avoidGo != null)
				{
					if (avoidGo.CompareTag("Whale") == false)
					{
						// Avoidance radii are 0.5 and 0.8.
						vel = MathUtil.GetAvoidanceVelocity(pos, vel, avoidGo.transform.position, _approxRadius * 5.0f, _approxRadius * 8.0f, false);
					}
					else if (_repelWhaleTransform == null)
					{
						// The body is modelled as a segment 8 either side of the whale's position
						// along its forward.
						Transform whaleTran = avoidGo.transform;
						Vector3 whalePos = whaleTran.position;
						Vector3 whaleDir = whaleTran.forward;

						float whaleLength = 16.0f;

						Vector3 whaleSideA = whalePos - whaleDir * (whaleLength * 0.5f);
						Vector3 whaleSideB = whalePos + whaleDir * (whaleLength * 0.5f);

						Vector3 closestPos = MathUtil.ClosestPointOnLineSegment(pos, whaleSideA, whaleSideB);

						whaleSideA = whaleSideA - whaleDir * (2.0f);

						float radius = 4.5f;

						if (MathUtil.IsPositionClose(pos, closestPos, radius) && Vector3.Dot(whaleSideA - pos, whaleDir) <= 0.0f)
						{
							_repelWhaleTransform = whaleTran;
						}
					}
				}
			}

			return vel;
		}

		/// <summary>
		/// Casts a ray along the velocity against static-world layers. On a hit the velocity is
		/// facing, it pushes the velocity out along the surface normal, more when the hit is nearer
		/// and more head-on.
		/// </summary>
		protected override Vector3 ApplyAvoidanceVelocityVsEnvironment(Vector3 vel)
		{
			if (_avoidEnvironmentCollision == false || _moveSpeed <= 0)
				return vel;

			float velMag = vel.magnitude;
			// A zero velocity returns unchanged, which avoids dividing by zero on the next line.
			if (Mathf.Approximately(velMag, 0))
				return vel;

			Vector3 velDir = vel * (1.0f / velMag);
			RaycastHit hitInfo;

			int layerMask = EarthVRApp.LayerBitsStaticWorld;
			Vector3 curPos = transform.position;
			
			float rayCastLength = 0.65f;
			float additionalLength = 1.0f;
			float snapSpeed = _moveSpeed;
			// The ray grows with speed: at half of _moveSpeed it is 0.65 + 0.5 = 1.15, and at
			// _moveSpeed or faster it is 1.65.
			additionalLength *= Mathf.Clamp01(velMag / snapSpeed);
			
			float rayLength = rayCastLength + additionalLength;
			
			if (Physics.Raycast(curPos, velDir, out hitInfo, rayLength, layerMask, QueryTriggerInteraction.Ignore))
			{
				// Positive only when moving into the surface; hits from behind or edge-on are left
				// alone.
				float cosTheta = -Vector3.Dot(velDir, hitInfo.normal);
				if (cosTheta > 0)
				{
					// t rises from 0 at the ray's far end toward 1 at distance 0.55, which is 0.65
					// less the radius.
					float t = MathUtil.Remap01(hitInfo.distance, rayLength, rayCastLength - _approxRadius);
					t *= cosTheta;

					// This removes the fraction t of the speed going into the surface; head-on
					// with t at 1, the velocity becomes zero.
					vel = vel + hitInfo.normal * (velMag * t);
				}
			}

			return vel;
		}
	}
}
