/*
 * Finds every Rigidbody in the scene and calls WakeUp on each, once on entry or on every update
 * when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Rigid bodies start sleeping when they come to rest. This action wakes up all rigid bodies in the scene. E.g., if you Set Gravity and want objects at rest to respond.")]
	public class WakeAllRigidBodies : FsmStateAction
	{
	    public bool everyFrame;

        private Rigidbody[] bodies;

		public override void Reset()
		{
            everyFrame = false;
		}

		public override void OnEnter()
		{
			bodies = Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
            DoWakeAll();

            if (!everyFrame)
            {
                Finish();
            }
        }


        public override void OnUpdate()
        {
            DoWakeAll();
        }


        void DoWakeAll()
        {
            // The search runs again on each call, so bodies created after entry are included, and
            // the array found in OnEnter is replaced.
            bodies = Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
            // Covers the 'as' cast, which yields null when the returned array is not a
            // Rigidbody[].
            if (bodies != null)
            {
                foreach (var bod in bodies)
                {
                    bod.WakeUp();
                }
            }   
        }
    }
}
