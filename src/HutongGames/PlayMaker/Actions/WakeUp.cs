/*
 * Wakes the Rigidbody on the owner, or on a chosen GameObject, once on entry and then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Forces a Game Object's Rigid Body to wake up.")]
	public class WakeUp : ComponentAction<Rigidbody>
	{
		[RequiredField]
		[CheckForComponent(typeof(Rigidbody))]
		public FsmOwnerDefault gameObject;

		public override void Reset()
		{
			gameObject = null;
		}

        public override void OnEnter()
        {    
            DoWakeUp();

            Finish();
        }

        void DoWakeUp()
		{
            // UseOwner selects the FSM's owner; any other option reads the GameObject variable.
            var go = (gameObject.OwnerOption == OwnerDefaultOption.UseOwner) ? Owner : gameObject.GameObject.Value;

			// WakeUp runs only when UpdateCache(go) returns true.
			if (UpdateCache(go))
			{
			    rigidbody.WakeUp();
			}
		}
	}
}
