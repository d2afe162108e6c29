/*
 * Static helper whose SetDirty takes an FSM and has an empty body.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using HutongGames.Utility;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace HutongGames.PlayMaker
{
	public class UpdateHelper
	{
		public static void SetDirty(Fsm fsm)
		{

		}
	}
}
