/*
 * Mixes up to four looping ambient layers by where the camera is over a texture. Each frame
 * SetVolumes reads the pixel under the camera and uses its red, green, blue and alpha bytes as the
 * volumes of layers 0 to 3, while a default loop gets whatever is left of the overall level. Start
 * creates every AudioSource and the world-to-pixel mapping, and Init starts all loops in sync.
 * SetVolumes must then be called repeatedly to fade them in. While the selector beam holds a
 * creature, optional hero sources crossfade in over the matching layers.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace jalmebex.earth
{
    public class AudioMap : MonoBehaviour
    {
        public AudioMixerGroup mixer;
        public AudioClip[] clips;
        public AudioClip[] heroLassoedClips;

        private Transform _camera;
        private Texture2D tex;

        private Vector3 scale;
        private Vector3 offset;
        private int width;
        private int height;
        private float texScale;

        /// <summary>
        /// 1/255, converting a colour byte into a 0-1 volume.
        /// </summary>
        private float oneOver255 = 0.003921569f;

        /// <summary>
        /// Sum of the layer volumes from the last sampled pixel, scaled by volumeMultiplier; stays
        /// 0 when the camera is off the map.
        /// </summary>
        public float combinedVolume;
        public bool enable;

        public AudioClip defaultClip;
        public AudioClip heroDefaultClip;

        private AudioSource defaultSource;
        private AudioSource defaultHeroSource;
        /// <summary>
        /// Overall fade level that SetVolumes moves by 0.5 per second toward 1 or below 0; Init
        /// sets it to 0 so everything starts silent.
        /// </summary>
        public float volumeMultiplier;
        /// <summary>
        /// Hero mix amount from 0 to 1: normal sources are scaled by 1 - heroCrossFade and hero
        /// sources by heroCrossFade.
        /// </summary>
        private float heroCrossFade;

        private AudioSource[] _audioSources;
        private AudioSource[] _heroAudioSources;

        private bool hasInit;

        private bool swapWhenHeroLassoed;

        private int _total;

        // Use this for initialization
        void Start()
        {
            _camera = Camera.main.transform;

            // Only the first four clips get sources, one per colour channel; extra clips are
            // ignored.
            _total = Mathf.Min(clips.Length, 4);

            _audioSources = new AudioSource[_total];
            for (int i = 0; i < _total; i++)
            {
                AudioSource source = gameObject.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = mixer;
                source.clip = clips[i];
                source.playOnAwake = false;
                _audioSources[i] = source;
            }

            // Hero sources are built by index alongside the normal ones and crossfaded in while a
            // creature is locked; a channel with no hero clip crossfades into its own clip.
            if (heroLassoedClips.Length > 0)
            {
                _heroAudioSources = new AudioSource[_total];
                swapWhenHeroLassoed = true;

                for (int i = 0; i < _total; i++)
                {
                    AudioSource source = gameObject.AddComponent<AudioSource>();
                    source.outputAudioMixerGroup = mixer;
                    source.clip = i < heroLassoedClips.Length ? heroLassoedClips[i] : clips[i];
                    source.playOnAwake = false;
                    _heroAudioSources[i] = source;
                }
            }

            defaultSource = gameObject.AddComponent<AudioSource>();
            defaultSource.outputAudioMixerGroup = mixer;
            defaultSource.clip = defaultClip;
            defaultSource.playOnAwake = false; //It won't play on awake
            if (heroDefaultClip != null)
            {
                defaultHeroSource = gameObject.AddComponent<AudioSource>();
                defaultHeroSource.outputAudioMixerGroup = mixer;
                defaultHeroSource.clip = heroDefaultClip;
                defaultHeroSource.playOnAwake = false;
            }

            // Needs a Renderer whose main texture is a Texture2D readable from script, since
            // SetVolumes calls GetPixel on it.
            tex = GetComponent<Renderer>().material.mainTexture as Texture2D;
            width = tex.width;
            height = tex.height;

            scale = transform.localScale;
            offset = transform.position;

            // texScale first holds world units per pixel, taken from the object's x scale; the z
            // extent uses the same factor, so the map is treated as having square pixels. Example:
            // a 256-pixel width with scale.x 512 gives 2 units per pixel, offset.x moves 256 units
            // left to the map's edge, and the inverse, 0.5 pixels per unit, is kept.
            texScale = 1f / width * scale.x;

            offset.x -= width * 0.5f * texScale;
            offset.z -= height * 0.5f * texScale;

            texScale = 1f / texScale;

            // The map object is only data, so its renderer is hidden.
            GetComponent<Renderer>().enabled = false;
        }

        /// <summary>
        /// Starts every source looping at zero overall volume; call once after Start has created
        /// the sources, because later calls do nothing. A non-zero syncTime seeks every source to
        /// that playback time so all layers stay aligned; 0 leaves them at the start.
        /// </summary>
        public void Init(float syncTime = 0f)
        {
            if (!hasInit)
            {
                enable = true;
                hasInit = true;

                defaultSource.Play();
                defaultSource.loop = true;
                volumeMultiplier = 0f;

                if (syncTime != 0)
                {
                    defaultSource.time = syncTime;
                }

                if (heroDefaultClip != null)
                {
                    defaultHeroSource.Play();
                    defaultHeroSource.loop = true;
                    if (syncTime != 0)
                    {
                        defaultHeroSource.time = syncTime;
                    }
                }

                for (int i = 0; i < _audioSources.Length; i++)
                {
                    _audioSources[i].Play();
                    _audioSources[i].loop = true;
                    if (syncTime != 0)
                    {
                        _audioSources[i].time = syncTime;
                    }
                }

                if (swapWhenHeroLassoed)
                {
                    for (int i = 0; i < _heroAudioSources.Length; i++)
                    {
                        _heroAudioSources[i].Play();
                        _heroAudioSources[i].loop = true;
                        if (syncTime != 0)
                        {
                            _heroAudioSources[i].time = syncTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the default and hero sources untouched.
        /// </summary>
        private void StopAll()
        {
            for (int i = 0; i < _audioSources.Length; i++)
            {
                _audioSources[i].Stop();
            }
        }

        /// <summary>
        /// Pause and Resume null-check the default and hero sources but expect _audioSources to
        /// exist, so Start must have run.
        /// </summary>
        public void Pause()
        {
            if (defaultSource != null)
            {
                defaultSource.Pause();
            }

            if (defaultHeroSource != null)
            {
                defaultHeroSource.Pause();
            }

            if (_heroAudioSources != null)
            {
                for (int i = 0; i < _heroAudioSources.Length; i++)
                {
                    _heroAudioSources[i].Pause();
                }

            }

            for (int i = 0; i < _audioSources.Length; i++)
            {
                _audioSources[i].Pause();
            }
        }

        public void Resume()
        {
            if (defaultSource != null)
            {
                defaultSource.UnPause();
            }

            if (defaultHeroSource != null)
            {
                defaultHeroSource.UnPause();
            }

            if (_heroAudioSources != null)
            {

                for (int i = 0; i < _heroAudioSources.Length; i++)
                {
                    _heroAudioSources[i].UnPause();
                }
            }

            for (int i = 0; i < _audioSources.Length; i++)
            {
                _audioSources[i].UnPause();
            }
        }

        /// <summary>
        /// Call every frame: fadeOut false ramps the overall level up and true ramps it down; once
        /// the level drops below 0, the layers are stopped and nothing else is updated that frame.
        /// Does nothing until Init has set enable.
        /// </summary>
        public void SetVolumes(bool fadeOut = false)
        {
            if (enable)
            {
                if (swapWhenHeroLassoed)
                {
                    // The crossfade moves 0.5 per second, so a full swap between the normal and
                    // hero mixes takes two seconds.
                    if ((PlayerRig.Instance.SelectorBeam.LockedAndReadyObject) != null && PlayerRig.Instance.SelectorBeam.LockedAndReadyObject.InteractiveObjectType == InteractiveObjectType.GenericCreature)
                    {
                        if (heroCrossFade < 1f)
                        {
                            heroCrossFade += 0.5f * Time.deltaTime;
                        }
                        else
                        {
                            heroCrossFade = 1f;
                        }
                    }
                    else
                    {
                        if (heroCrossFade > 0f)
                        {
                            heroCrossFade -= 0.5f * Time.deltaTime;
                        }
                        else
                        {
                            heroCrossFade = 0f;
                        }
                    }

                }


                if (fadeOut)
                {
                    volumeMultiplier -= 0.5f * Time.deltaTime;
                }
                else
                {
                    volumeMultiplier += 0.5f * Time.deltaTime;
                }

                if (volumeMultiplier > 1f)
                    volumeMultiplier = 1f;

                if (volumeMultiplier < 0f)
                {
                    StopAll();
                    return;
                }

                // World position to pixel: subtract the map's corner and multiply by pixels per
                // unit. With offset.x at -256 and 0.5 pixels per unit, a camera at x = -156
                // samples column 50.
                int x = (int)((_camera.position.x - offset.x) * texScale);
                int y = (int)((_camera.position.z - offset.z) * texScale);
                combinedVolume = 0f;
                // Off the map, no layer volume is written, so layer sources keep their last
                // volumes while the default receives the full level.
                if (x >= 0 && x < width && y >= 0 && y < height)
                {
                    // The Color is converted to Color32, giving 0-255 bytes per channel.
                    Color32 pixel = tex.GetPixel(x, y);

                    float colorValue = 0f;
                    combinedVolume = 0f;

                    if (_total > 0)
                    {
                        colorValue = pixel.r * oneOver255;

                        combinedVolume += colorValue;

                        // Example: red 204 gives 0.8; with volumeMultiplier 1 and heroCrossFade
                        // 0.5, both this source and its hero source end at 0.4.
                        _audioSources[0].volume = colorValue * volumeMultiplier;

                        if (swapWhenHeroLassoed)
                        {
                            _heroAudioSources[0].volume = colorValue * volumeMultiplier;
                            _heroAudioSources[0].volume *= heroCrossFade;
                            _audioSources[0].volume *= (1f - heroCrossFade);
                        }
                    }

                    if (_total > 1)
                    {
                        colorValue = pixel.g * oneOver255;

                        combinedVolume += colorValue;

                        _audioSources[1].volume = colorValue * volumeMultiplier;

                        if (swapWhenHeroLassoed)
                        {
                            _heroAudioSources[1].volume = colorValue * volumeMultiplier;
                            _heroAudioSources[1].volume *= heroCrossFade;
                            _audioSources[1].volume *= (1f - heroCrossFade);
                        }
                    }

                    if (_total > 2)
                    {
                        colorValue = pixel.b * oneOver255;

                        combinedVolume += colorValue;

                        _audioSources[2].volume = colorValue * volumeMultiplier;

                        if (swapWhenHeroLassoed)
                        {
                            _heroAudioSources[2].volume = colorValue * volumeMultiplier;
                            _heroAudioSources[2].volume *= heroCrossFade;
                            _audioSources[2].volume *= (1f - heroCrossFade);
                        }
                    }

                    if (_total > 3)
                    {
                        colorValue = pixel.a * oneOver255;

                        combinedVolume += colorValue;

                        _audioSources[3].volume = colorValue * volumeMultiplier;

                        if (swapWhenHeroLassoed)
                        {
                            _heroAudioSources[3].volume = colorValue * volumeMultiplier;
                            _heroAudioSources[3].volume *= heroCrossFade;
                            _audioSources[3].volume *= (1f - heroCrossFade);
                        }
                    }
                }

                if (_total > 4)
                {
                    _total = 4;
                }

                // The default source gets the level not taken by the layers. Example: red 128 and
                // green 64 give about 0.502 + 0.251 = 0.753, so at level 1 the default plays at
                // about 0.247; if the channels sum past 1, the clamp below holds it at 0.
                combinedVolume *= volumeMultiplier;

                float oneMinus = 1f * volumeMultiplier - combinedVolume;

                if (oneMinus > 1f)
                    oneMinus = 1f;

                if (oneMinus < 0f)
                    oneMinus = 0f;

                defaultSource.volume = oneMinus;

                // The default hero source only exists when heroDefaultClip was set, and it follows
                // the same crossfade as the layers.
                if (swapWhenHeroLassoed && defaultHeroSource != null)
                {
                    defaultHeroSource.volume = oneMinus;
                    defaultHeroSource.volume *= heroCrossFade;
                    defaultSource.volume *= (1f - heroCrossFade);
                }

            }
        }
    }
}
