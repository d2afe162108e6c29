/*
 * Multiplies a Vector3 variable in place by the frame's deltaTime on entry, and on every update
 * when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Multiplies a Vector3 variable by Time.deltaTime. Useful for frame rate independent motion.")]
	public class Vector3PerSecond : FsmStateAction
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
			vector3Variable.Value = vector3Variable.Value*Time.deltaTime;
	
			if (!everyFrame)
			{
				Finish();
			}
		}
        public override void OnUpdate()
        {
            // The product is written back, so frames compound: (10,0,0) at 0.02 s per frame
            // becomes (0.2,0,0) on entry, then (0.004,0,0) after the first update.
            vector3Variable.Value = vector3Variable.Value * Time.deltaTime;
        }
    }
}
