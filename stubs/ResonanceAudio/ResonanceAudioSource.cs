// Stand-in for the Resonance Audio plug-in's ResonanceAudioSource: it spatialises the Unity AudioSource on its
// object, which does the playing; gainDb is the extra gain in decibels on top of the source's volume.
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ResonanceAudioSource : MonoBehaviour
{
	public float gainDb;

	public AudioSource audioSource { get { return GetComponent<AudioSource>(); } }
}
