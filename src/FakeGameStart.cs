using UnityEngine;
using jalmebex;

public class FakeGameStart : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// GetMouseButton is true on every frame the button is held, so the event is broadcast once
		// per frame while pressed.
		if (Input.GetMouseButton(0))
        {
            GameEventManager.Instance.BroadcastEvent("OnGameStarted");
        }
	}
}
