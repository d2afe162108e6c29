/*
 * Forwards a named event to the active FSM through PlayMakerManager.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class PlayMakerAnimation : MonoBehaviour
	{
		public void SendEvent(string _event)
		{
			PlayMakerManager.Instance.SendEvent (_event);
		}
	}
}
