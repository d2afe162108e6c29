/*
 * When step is at least 1, skips the splash menu and fires the start events, enabling the optional
 * voice-over object between them. Step exactly 1 also starts the camera moving.
 */
using UnityEngine;

namespace jalmebex.earth
{
public class SkipSteps : MonoBehaviour {

	// Use this for initialization
	public GameObject otterKelpVO;
	public int step = 1;
	void Start () {
		if(step>=1){
			Object.FindObjectOfType<SplashMenu>().Skip();
			GameEventManager.Instance.BroadcastEvent("OnGameStarted");
			if(otterKelpVO!=null){
				otterKelpVO.SetActive(true);
			}
			GameEventManager.Instance.BroadcastEvent("OnReadyToStart");
		}
		if(step==1){
			PlayerRig.Instance.GetComponent<MoveToSurface>().StartCameraMoving();
		}

	}


}
}
