/*
 * Changes chapter from a PlayMaker state. It first reports entry into the requested chapter's
 * initial tracking area to Tracking, then asks ChapterManager to set that chapter, then finishes.
 */
using HutongGames.PlayMaker;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	
	public class ChangeChapter : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The chatper To Change To")]
		public FsmInt chapterNumber;
		
		public ChangeChapter ()
		{

		}

		public override void OnEnter()
		{
			jalmebex.earth.Tracking.TrackEnterArea (ChapterManager.Instance.GetInitialTrackingAreaForChapter (chapterNumber.Value), false);
			ChapterManager.Instance.SetChapter (chapterNumber.Value, false);
			Finish();
		}
	}
}
