/*
 * PlayMaker action that hands the assigned InteractiveObject to the player rig's selector beam to
 * auto-lock onto, then finishes at once.
 */
using System;
using HutongGames.PlayMaker;
using jalmebex;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions{
	[ActionCategory("EarthVR")]
	
	public class AutoLock : FsmStateAction
	{
			[ObjectType(typeof(InteractiveObject))]
			[Tooltip("Object to Lock to")]
			public FsmObject InteractiveObject;
			

			public AutoLock ()
			{

			}

			public override void OnEnter ()
			{
			// The 'as' cast gives null for a value of another type, and that null is passed on.
			PlayerRig.Instance.SelectorBeam.AutoLockObject (InteractiveObject.Value as InteractiveObject);
				  Finish ();
			}
	}
}
