/*
 * PlayMaker action that fades the screen from the chosen colour to clear over the set time,
 * sending each frame's colour to ScreenFadeManager, then fires the finish event. OnEnter fixes the
 * timing: in chapter 4 with the menu hidden it adds a five-second hold and shortens the fade to
 * two seconds, and with the menu showing it waits six extra seconds before finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	[Tooltip("Fade from a fullscreen Colour")]
	public class VRCameraFadeIn : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Colour to fade from. E.g., Fade up from black.")]
		public FsmColor colour;

		[RequiredField]
		[HasFloatSlider(0f, 10f)]
		[Tooltip("Fade in time in seconds.")]
		public FsmFloat time;

		float waitTime = 0.0f;
		
		[Tooltip("Event to send when finished.")]
		public FsmEvent finishEvent;
		
		[Tooltip("Ignore TimeScale. Useful if the game is paused.")]
		public bool realTime;
		
		public bool fromMenu;
		
		float extraTime = 0f;
		
		float totalFadeTime;
		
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
			
			colourLerp = colour.Value;
				
			totalFadeTime = time.Value;
			
			if(jalmebex.earth.ChapterManager.Instance.ChapterNumber == 4 && !jalmebex.earth.GameMenu.isShowing)
			{
				waitTime = 5f;	
				totalFadeTime = 2f;
			}
			
			if(jalmebex.earth.ChapterManager.Instance.ChapterNumber == 4 && jalmebex.earth.GameMenu.isShowing)
			{
				extraTime = 6f;	
			}
		}
		
		public override void OnUpdate()
		{
			if(fromMenu && jalmebex.earth.ChapterManager.Instance.ChapterNumber == 4)
			{
				if(finishEvent!=null)
				{
					Fsm.Event(finishEvent);
				}
				
				Finish();
				return;	
			}
			
			// During the hold, startTime keeps moving forward each frame so the real-time clock
			// reads zero when the fade actually begins.
			if(waitTime > 0)
			{
				waitTime -= Time.deltaTime;
				startTime = FsmTime.RealtimeSinceStartup;
				return;	
			}
			
			
			
			if(realTime)
			{
				currentTime = FsmTime.RealtimeSinceStartup - startTime;
			}
			else
			{
				currentTime = currentTime + Time.deltaTime;
			}
	
			float _t = currentTime;
			
			if(_t>totalFadeTime)
			{
				_t = totalFadeTime;
			}
			
			// Clamping _t holds the colour at clear once the fade is over; e.g. with a 2 s fade,
			// at 1 s the colour is halfway to clear.
			colourLerp = Color.Lerp(colour.Value, Color.clear, _t/totalFadeTime);
			
			if(!jalmebex.earth.GameMenu.isShowing || fromMenu)
			{
				if (Time.timeScale != 0f || realTime)
				{
					jalmebex.earth.ScreenFadeManager.Instance.DoFade(colourLerp,false);
				}
			}
			
			
			
			// Compares the unclamped time, so with extraTime 6 and a 2 s fade the action finishes
			// only after 8 s.
			if(currentTime >= (totalFadeTime + extraTime))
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
