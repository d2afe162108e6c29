/*
 * Waits out a start delay, then plays every AudioSource on this object once, while each frame
 * sweeping each source's mixer volume with a sine wave shifted by its index.
 */
using UnityEngine;
using UnityEngine.Audio;


public class AudioTest : MonoBehaviour {

    public float delay;
    AudioSource[] sources;
    public AudioMixer[] mixers;
    bool playing;

    // Use this for initialization
    void Start () {
        sources = GetComponents<AudioSource>();
        mixers = new AudioMixer[sources.Length];
        for (int i=0; i<sources.Length; i++)
        {
            mixers[i] = sources[i].outputAudioMixerGroup.audioMixer;
        }
    }

    // Update is called once per frame
    void Update () {
        delay -= Time.deltaTime;
        if (delay <= 0 && !playing)
        {
            playing = true;
            for (int i=0; i<sources.Length; i++)
            {
                sources[i].Play();
            }
        }

        for (int i=0; i<mixers.Length; i++)
        {
            var v = Mathf.Sin(delay * 3 + i * 0.25f);
            // Maps the sine's -1..1 range to -80..0, so v = 1 gives 0 and v = -1 gives -80.
            mixers[i].SetFloat("Volume" + i, v * 40 - 40);
        }
    }
}
