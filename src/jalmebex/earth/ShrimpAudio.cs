/*
 * Starts this object's audio when the camera comes near and sets its volume from distance, with an
 * optional fade-out. Distances are compared as squared values, and the emitter position is cached
 * once at Start.
 */
using UnityEngine;

namespace jalmebex.earth {
public class ShrimpAudio : MonoBehaviour {
	Transform Cam;
	float fadeVolume = 1f;
	int maxDistance = 225;
	int minDistance = 25;
	float volMultiplier = 0.75f;

	Vector3 pos;
	AudioSource audioSource;
	bool playing;
	float vol;
	float totalVolumeRange;
	bool fadeOut;

	void Start(){
		audioSource = GetComponent<AudioSource> ();
		Cam = Camera.main.transform;
		pos = transform.position;
		totalVolumeRange = 1f/(maxDistance - minDistance);

	}
	public void FadeOut(){
		fadeOut = true;
	}
	// Update is called once per frame
	void Update ()
	{
		if (fadeOut) {
			// The fade drops by 0.5 per second, so playback stops about 2 seconds after FadeOut.
			fadeVolume -=  Time.deltaTime*0.5f;
		}

		if (fadeVolume < 0) {
			audioSource.Stop ();
		}

		var sqrDistance =  (pos-Cam.position).sqrMagnitude;
		if (sqrDistance < maxDistance && !playing) {
			audioSource.Play ();
			playing = true;
		}

		// The squared distance maps linearly onto the volume: 25 gives 1, 125 gives 0.5 and 225
		// gives 0, clamped to that range, then scaled by the fade and 0.75.
		vol = 1 - totalVolumeRange*(sqrDistance-minDistance);
		if (vol > 1) {
			vol = 1;
		} else if (vol < 0) {
			vol = 0;
		}
		audioSource.volume =  vol*fadeVolume*volMultiplier;

	}
	
}
}
