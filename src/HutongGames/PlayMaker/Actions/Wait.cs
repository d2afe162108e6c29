/*
 * Holds the state for time seconds, then finishes and sends finishEvent if one is set. A time of
 * zero or less finishes on entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Delays a State from finishing by the specified time. NOTE: Other actions continue, but FINISHED can't happen before Time.")]
	public class Wait : FsmStateAction
	{
		[RequiredField]
		public FsmFloat time;
		public FsmEvent finishEvent;

		private bool realTime;
		private float startTime;
		private float timer;

		public override void Reset()
		{
			time = 1f;
			finishEvent = null;
			realTime = false;
		}

		public override void OnEnter()
		{
			if (time.Value <= 0f)
			{
				Fsm.Event(finishEvent);
				Finish();
			}
			else
			{
				// Captured for real-time mode, which measures wall-clock seconds since entry
				// regardless of timeScale. Otherwise scaled frame time is summed below.
				startTime = FsmTime.RealtimeSinceStartup;
				timer = 0f;
			}
		}
	
		public override void OnUpdate()
		{
			if (realTime)
			{
				timer = FsmTime.RealtimeSinceStartup - startTime;
				
			}
			else
			{
				timer += Time.deltaTime;
			}
		
			if (timer >= time.Value)
			{
				// Finish comes before the event is sent.
				Finish();
				if (finishEvent != null) Fsm.Event(finishEvent);	
			}
		}
	}
}
