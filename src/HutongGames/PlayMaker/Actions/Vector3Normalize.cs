/*
 * Replaces a Vector3 variable with its unit-length direction on entry. It does this again every
 * frame when everyFrame is set; otherwise it finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Normalizes a Vector3 Variable.")]
	public class Vector3Normalize : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector3 vector3Variable;
		public bool everyFrame;
		
		public override void Reset()
		{
			vector3Variable = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			// Unity's normalized returns the zero vector for a zero or very small input.
			vector3Variable.Value = vector3Variable.Value.normalized;
		
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			vector3Variable.Value = vector3Variable.Value.normalized;
		}
	}
}
