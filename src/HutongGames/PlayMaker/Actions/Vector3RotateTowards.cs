/*
 * Each frame, turns currentDirection toward targetDirection by at most rotateSpeed degrees per
 * second. It writes the result back and never finishes. Reset makes both vectors variable
 * references.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Rotates a Vector3 direction from Current towards Target.")]
	public class Vector3RotateTowards : FsmStateAction
	{
		[RequiredField]
		public FsmVector3 currentDirection;
		[RequiredField]
		public FsmVector3 targetDirection;
		[RequiredField]
        [Tooltip("Rotation speed in degrees per second")]
		public FsmFloat rotateSpeed;
		[RequiredField]
        [Tooltip("Max Magnitude per second")]
		public FsmFloat maxMagnitude;

		
		public override void Reset()
		{
			currentDirection = new FsmVector3{UseVariable=true};
			targetDirection = new FsmVector3{UseVariable=true};
			rotateSpeed = 360f;
			maxMagnitude = 1f;
		}

		public override void OnUpdate()
		{
			// Degrees become radians for this frame, e.g. 360 °/s at 0.02 s gives 7.2°, about
			// 0.126 rad. maxMagnitude is passed unscaled, so it caps the length change per frame.
			currentDirection.Value = Vector3.RotateTowards(currentDirection.Value, targetDirection.Value, rotateSpeed.Value*Mathf.Deg2Rad*Time.deltaTime, maxMagnitude.Value);
		}
	}
}
