/*
 * Fades in every AudioSource under this object. Awake records each source's authored volume as its
 * ceiling, then Update raises a shared factor by 0.5 per second and writes factor times ceiling,
 * reaching full volume after about two seconds.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class FadeInVolume : MonoBehaviour
    {

        private float volume;

        private AudioSource[] sources;
        private float[] maxVol;

        private void Awake()
        {
            volume = 0f;
            // Only sources present at Awake are faded.
            sources = GetComponentsInChildren<AudioSource>();
            maxVol = new float[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                maxVol[i] = sources[i].volume;
            }
        }

        private void Update()
        {
            if (volume < 1)
            {
                volume += 0.5f * Time.deltaTime;
                SetVolumes();
            }
        }

        private void SetVolumes()
        {
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i].volume = volume * maxVol[i];
            }

        }
    }
}
