/*
 * PlayMaker action that fades the screen from clear to the chosen colour over the set time,
 * sending each frame's colour to ScreenFadeManager, then fires the finish event and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	[Tooltip("Fade to a fullscreen Colour")]
	public class VRCameraFadeOut : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Color to fade to. E.g., Fade to black.")]
		public FsmColor colour;
		
		[RequiredField]
		[HasFloatSlider(0f, 10f)]
		[Tooltip("Fade out time in seconds.")]
		public FsmFloat time;
		
		[Tooltip("Event to send when finished.")]
		public FsmEvent finishEvent;
		
		[Tooltip("Ignore TimeScale. Useful if the game is paused.")]
		public bool realTime;
		
		public bool fromMenu;
		
		public bool dontFadeMenu;

		float startTime;
		float currentTime;
		
		Color colourLerp;
		
		public override void Reset()
		{
			colour = Color.black;
			time = 1f;
			finishEvent = null;
		}
		
		public override void OnEnter()
		{
			startTime = FsmTime.RealtimeSinceStartup;
			currentTime = 0f;
			colourLerp = Color.clear;
		}
		
		public override void OnUpdate()
		{
			if(realTime)
			{
				currentTime = FsmTime.RealtimeSinceStartup - startTime;
			}
			else
			{
				// Unscaled delta keeps the fade moving even when timeScale is zero, as during a
				// pause.
				currentTime = currentTime + Time.unscaledDeltaTime;
			}
			
			colourLerp = Color.Lerp(Color.clear, colour.Value, currentTime/time.Value);
			
			// While the menu is showing, an action not started from the menu pushes clear instead
			// of its colour.
			if(jalmebex.earth.GameMenu.isShowing && !fromMenu)
			{
				colourLerp = Color.clear;
			}
			
			jalmebex.earth.ScreenFadeManager.Instance.DoFade(colourLerp,dontFadeMenu);
			
			// Color.Lerp clamps its fraction, so the final frame shows the full colour; e.g. with
			// time 1 s, at 0.5 s the colour is half on.
			if(currentTime>time.Value)
			{
				if(finishEvent!=null)
				{
					Fsm.Event(finishEvent);
				}
				
				Finish();
			}				
		}	
	}
}
