// Stand-in for the GVR audio plug-in's GvrAudioSource: a binaural source that plays its clip through a Unity
// AudioSource on its object, starting when enabled if playOnAwake is set.
using UnityEngine;

public class GvrAudioSource : MonoBehaviour
{
	public bool playOnAwake = true;
	public AudioClip clip;

	AudioSource Source { get { return GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>(); } }

	void OnEnable()
	{
		if (playOnAwake && clip != null) Play();
	}

	public void Play()
	{
		AudioSource source = Source;
		source.clip = clip;
		source.Play();
	}

	public void Stop()
	{
		Source.Stop();
	}
}
