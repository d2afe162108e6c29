/*
 * On state entry, broadcasts the named game event through the GameEventManager singleton, then
 * finishes at once.
 */
using jalmebex;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class GameEventAction : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The game event to send.")]
		public FsmString gameEvent;

		public GameEventAction()
		{}
	
		public override void OnEnter()
		{
			GameEventManager.Instance.BroadcastEvent(gameEvent.ToString());

			Finish();
		}

	}
}
