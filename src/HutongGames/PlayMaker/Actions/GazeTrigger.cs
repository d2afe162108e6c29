/*
 * Watches an InteractiveObject while its state is active and sends gazeEvent on every update in
 * which the object reports IsGazeOver.
 */
using System;
using jalmebex;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	[ActionTarget(typeof(AudioSource), "gameObject", false)]
	public class GazeTrigger : FsmStateAction
	{
		[ObjectType(typeof(InteractiveObject))]
		[Tooltip("Gaze Object")]
		public FsmObject GazeObject;

		[Tooltip("Event to send when Gazed")]
		public FsmEvent gazeEvent;
	
		private InteractiveObject _gazeObject;

		public GazeTrigger(){}

		public override void OnEnter()
		{
			// The object is read once here, so a change to GazeObject afterwards has no effect
			// until the state is entered again.
			_gazeObject = GazeObject.Value as InteractiveObject;
		}

		public override void OnUpdate()
		{
			if (_gazeObject.IsGazeOver) {
				Fsm.Event (gazeEvent);
			}
		}
	}
}
