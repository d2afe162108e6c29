/*
 * Runs one scene-wide audio service. Awake claims the static Instance, builds a pool of twelve
 * spatialized child sources, and wraps six AudioSources on its own GameObject in AudioLinker
 * channels: ambience, two music tracks, creature, 2D effects and vocals. PlayOneShot calls either
 * lend out a pooled source, which Manage3DSFX returns once it stops, or play on the 2D effects
 * channel. Update fades the outgoing music track and recycles pool sources. Unless paused, it also
 * advances the vocal queue, the lasso layer and the chapter's AudioMap. Most public calls do
 * nothing when the private enable flag is false.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

namespace jalmebex.earth {
  public class AudioManager : MonoBehaviour {
    //The following region does the following: Sets up the audio sources that play music and SFX.
    //They link the mixer channels with unity mixing. It also sets up the pool of 3D SFX.
    #region Setup_Region
    private static AudioManager _instance;
    /// <summary>
    /// Gates nearly every entry point; Pause, Resume, PassCommand and the audio-map setters ignore
    /// it.
    /// </summary>
    private bool enable = true;
    public static AudioManager Instance {
      get { return _instance; }
    }

    AudioClip _queuedClip;
    [SerializeField]
    AudioClip _startingNote;
    [SerializeField]
    private AudioClip _ambienceClip;
    public AudioClip firstClip;
    public AudioClip secondClip;
    /// <summary>
    /// Setup binds each channel to one AudioSource and one mixer parameter name.
    /// </summary>
    AudioLinker _ambience, _track1, _track2, _creature, _sfx, _vocal;
    GameObject[] _sfx3DPool;
    [SerializeField]
    List<ResonanceAudioSource> _sfx3DAvailable;
    /// <summary>
    /// Sources lent out by PlayOneShot; together with _sfx3DAvailable this holds every pool entry,
    /// and an entry moves between the two lists.
    /// </summary>
    List<ResonanceAudioSource> _sfx3DInUse;
    int _sfx3DPlayCount; //This is just for debug.
    private bool _lassoing = false;
    private bool _fadeAudio;

	/// <summary>
	/// Holds the pooled source started with a nonzero startAt, so that Pause, Resume and
	/// Manage3DSFX can treat it apart from other pool sources.
	/// </summary>
	public AudioSource krillBallAudio;
	public AudioClip underSea;

    private void Awake() {
      // A second manager destroys its own GameObject at once and returns before building a pool or
      // channels, leaving the first Instance in place.
      if (_instance != null) {
        DestroyImmediate(this.gameObject);
        return;
      }
      _instance = this;
      // Both lists must exist before Create3DAudioPool, because AddResonanceAudioSource appends to
      // _sfx3DAvailable.
      _sfx3DInUse = new List<ResonanceAudioSource>();
      _sfx3DAvailable = new List<ResonanceAudioSource>();
      _oneSecondClip = new VocalClip();
      _oneSecondClip.clip = _oneSecondSilence;
      Create3DAudioPool();
      Setup();
    }

    public bool IsVocalMuted() {
      // Exact comparison with the -80 that ManageVocalAudio writes when voice-over is turned off.
      return ( _vocal.mixerVolume == -80.0f);
    }
    void Create3DAudioPool() {
      int numberOfSources = 12;
      // The flag stops a second pool from being built when PlayOneShot calls this lazily after
      // Awake already has.
      if (!_poolCreated) {
        _poolCreated = true;
        _sfx3DPool = new GameObject[numberOfSources];
        for (int i = 0; i < numberOfSources; i++) {
          _sfx3DPool[i] = new GameObject();
          _sfx3DPool[i].transform.parent = this.transform;
          _sfx3DPool[i].name = "_sfx3D" + (i + 1);
          AddResonanceAudioSource(_sfx3DPool[i]);
        }
      }
    }
    private bool _poolCreated;
    void AddResonanceAudioSource(GameObject go) {
      // Loads the "Global" mixer for each source and routes output to the first group whose path
      // matches "Resonance".
      AudioMixer globalMixer=Resources.Load("Global") as AudioMixer;
      AudioSource audioSource=go.AddComponent<AudioSource>();
			audioSource.outputAudioMixerGroup = globalMixer.FindMatchingGroups("Resonance")[0];


      audioSource.spatialize = true;
      audioSource.spatialBlend = 1.0f;
      _sfx3DAvailable.Add(go.AddComponent<ResonanceAudioSource>());
      // Pool entries start disabled and are enabled only while lent out by PlayOneShot.
      audioSource.enabled = false;
      go.GetComponent<ResonanceAudioSource>().enabled = false;
    }
    void Setup() {
      if (enable) {
        // Expects at least six AudioSources on this GameObject, in this fixed order. The pool
        // sources sit on child objects, so they are not picked up here. Index 4 is also addressed
        // directly by PlayOneShot(clip, volume, startAt, spatialBlend).
        AudioSource[] sources = GetComponents<AudioSource>();
        _ambience = new AudioLinker().Init(sources[0], "AmbienceVolume");
        _track1 = new AudioLinker().Init(sources[1], "Volume1");
        _track2 = new AudioLinker().Init(sources[2], "Volume2");
        _creature = new AudioLinker().Init(sources[3], "CreatureVolume");
        _sfx = new AudioLinker().Init(sources[4], "SFXVolume");
        _vocal = new AudioLinker().Init(sources[5], "VocalVolume");
        _defaultVocalVolume = 1.0f;
        if (_startingNote != null) {
          _track1.Play(_startingNote);
          _track1.loop = false;
        }
        if (_ambienceClip != null) {
          _ambience.Play(_ambienceClip);
          _ambience.loop = true;
          // The ambience loop starts at mixer volume 0; UnderWater raises it to 1 and AboveWater
          // sets it back to 0.
          _ambience.mixerVolume = 0f;
        }
        _vocalQueue = new List<VocalClip>();
      }
    }
    #endregion Setup_Region

    //The following region does the following: Allows 3D and 2D entities through a single
    //function barring call to do any given sound effect.
    #region PlaySound_Region
    public void PlayOneShot(Vector3 position, AudioClip clip, bool spatialise, float volume = 1.0f) {
      if (enable) {
        if (spatialise) {
          if (!_poolCreated) {
            Create3DAudioPool();
          }
          // When all twelve sources are lent out, the request is dropped without sound.
          if (_sfx3DAvailable.Count > 0) {
            _sfx3DAvailable[0].enabled = true;
            _sfx3DAvailable[0].audioSource.enabled = true;
            _sfx3DAvailable[0].transform.parent = this.transform;
            _sfx3DAvailable[0].transform.position = position;
            _sfx3DAvailable[0].audioSource.clip = clip;
            _sfx3DAvailable[0].audioSource.volume = volume;

      _sfx3DAvailable[0].gainDb = 0f;
      // Volume above 1 becomes extra gain at 3 dB per unit over 1. For example, a volume of 2
      // gives 3 dB and a volume of 1.5 gives 1.5 dB.
      if (volume > 1f)
      {
        _sfx3DAvailable[0].gainDb = 3.0f* (volume - 1f);
      }
      _sfx3DAvailable[0].audioSource.Play();
            _sfx3DInUse.Add(_sfx3DAvailable[0]);
            _sfx3DAvailable.RemoveAt(0);

          }
        } else if (_sfx != null) {
          // Non-spatial requests play on the 2D effects channel from time 0.
          _sfx.PlayOneShot(clip, volume, 0f);
        }
      }
    }

		public void PlayOneShot(Transform target, AudioClip clip, bool enableSpatialization = true, float volume = 1.0f, float startAt = 0f, float spatialBlend = 1.0f) {
			if (enable) {

				if (enableSpatialization) {
					if (!_poolCreated) {
						Create3DAudioPool();
					}
					if (_sfx3DAvailable.Count > 0) {
            _sfx3DAvailable[0].enabled = true;
						_sfx3DAvailable[0].audioSource.enabled = true;
            // Parenting at local zero makes the sound follow the target as it moves.
            _sfx3DAvailable[0].transform.parent = target;
						_sfx3DAvailable[0].transform.localPosition = Vector3.zero;

            _sfx3DAvailable[0].audioSource.clip = clip;
						_sfx3DAvailable[0].audioSource.volume = volume;
						_sfx3DAvailable[0].audioSource.spatialBlend = spatialBlend;

						_sfx3DAvailable[0].gainDb = 0f;
						if (volume > 1f)
						{
							_sfx3DAvailable[0].gainDb = 3.0f * (volume - 1f);
						}
						_sfx3DAvailable[0].audioSource.Play();
            // The time is set after Play so playback jumps to startAt. A source started this way
            // becomes krillBallAudio, which replaces any earlier one.
            if (startAt > 0) {
              _sfx3DAvailable[0].audioSource.time = startAt;
			  krillBallAudio = _sfx3DAvailable[0].audioSource;
            } else {
              _sfx3DAvailable[0].audioSource.time = 0;
            }
						_sfx3DInUse.Add(_sfx3DAvailable[0]);
            _sfx3DAvailable.RemoveAt(0);

					}
				}
        else if (_sfx != null) {
					_sfx.PlayOneShot (clip, volume, 0f);
				}
			}
		}

    void Update() {
      if (enable) {
        // Once PlayMusic blends, the outgoing track sits in _track2 and loses 0.5 volume per
        // second, so it goes from 1 to 0 in two seconds.
        _track2.volume -= 0.5f * Time.deltaTime;
        // Recycling runs even while paused; the vocal, lasso and map steps run only when not
        // paused.
        Manage3DSFX();
        if (!_isPaused) {
          ManageVocalAudio();
          ManageLassoedCreature();

		  ManageAudioMap();
        }
      }
    }
	public bool audioMapShouldFade = false;

    void Manage3DSFX() {
      for (int i = 0; i < _sfx3DInUse.Count; i++) {
        // While paused, the krill source reports not playing, so it is skipped here to keep it
        // from being reclaimed before Resume unpauses it.
        if (_isPaused && _sfx3DInUse[i].audioSource == krillBallAudio) {
          continue;
        }
        if (!_sfx3DInUse[i].audioSource.isPlaying) {
		  if (_sfx3DInUse[i].audioSource == krillBallAudio) {
			krillBallAudio = null;
		  }
          _sfx3DInUse[i].audioSource.enabled = false;
          _sfx3DInUse[i].enabled=false;
          // Back under the manager, so destroying the object it followed leaves the pool whole.
          _sfx3DInUse[i].transform.parent = this.transform;
          _sfx3DAvailable.Add(_sfx3DInUse[i]);
          _sfx3DInUse.RemoveAt(i);
          // RemoveAt shifts the later entries down, so the index steps back to check the entry
          // that moved into slot i.
          i--;
        }
      }
    }
    #endregion PlaySound_Region

    //Since not all protagonists have vocals, we have a cover so that nothing appears to be happening.
    //This function manages a queue of any vocal clips that come in while a vocal clip is playing.
    #region Vocal_Region
    public void PlayVocal(AudioClip clip, AudioProgress tracker = null) {
      if (enable) {
        // While a vocal is audible, a new one waits behind the silence clip, leaving a gap between
        // lines. When the vocal is muted or idle, the new clip plays at once and cuts off any
        // current one.
        if (_vocal.isPlaying && _vocal.mixerVolume != -80.0f) {
          VocalClip vClip = new VocalClip();
          vClip.clip = clip;
          vClip.tracker = tracker;
          _vocalQueue.Add(_oneSecondClip);
          _vocalQueue.Add(vClip);
        } else {
          SubtitleManager.Instance.SetText(clip, false);
          if (_vocal.isPlaying) {
            _vocal.Stop();
          }
          _vocal.Play(clip);
          if (tracker!=null) {
            tracker.clipToTrack = _vocal;
            _somethingTrackingVocalAudio = true;
          } else {
            _somethingTrackingVocalAudio = false;
          }
        }
      }
    }

    void ManageVocalAudio() {
      // When voice-over is off but a tracker is following the vocal, the channel is raised to the
      // default volume. Once tracking ends, the next block mutes it again.
      if (_disableVocal && _somethingTrackingVocalAudio && !_overRideDisableVocal) {
        _vocal.mixerVolume = _defaultVocalVolume;
        _overRideDisableVocal = true;
      }
      if (_overRideDisableVocal && _disableVocal && !_somethingTrackingVocalAudio) {
        _vocal.mixerVolume = -80;
        _overRideDisableVocal = false;
      }
      // Applies the saved voice-over setting only when it differs from the last one seen, so the
      // override above is not undone each frame.
      if (_disableVocal != GameSave.Instance.voiceOverOff) {
        _disableVocal = GameSave.Instance.voiceOverOff;
        if (_disableVocal) {
          _vocal.mixerVolume = -80;
        } else {
          _vocal.mixerVolume = _defaultVocalVolume;
        }
      }
      // Queued entries play one per stop of the vocal channel. The silence entry has no tracker,
      // so it clears the tracking flag.
      if (_vocalQueue.Count > 0 && !_vocal.isPlaying) {
        SubtitleManager.Instance.SetText(_vocalQueue[0].clip, false);
        _vocal.Play(_vocalQueue[0].clip);
        if (_vocalQueue[0].tracker!=null) {
          _vocalQueue[0].tracker.clipToTrack = _vocal;
          _somethingTrackingVocalAudio = true;
        } else {
          _somethingTrackingVocalAudio = false;
        }
        _vocalQueue.RemoveAt(0);
      }
    }
    VocalClip _oneSecondClip; //A silence.
    [SerializeField]
    AudioClip _oneSecondSilence;
    List<VocalClip> _vocalQueue;
    bool _overRideDisableVocal;
    bool _somethingTrackingVocalAudio;
    #endregion Vocal_Region

    [SerializeField]
    AudioMap[] _audioMaps;

    //The following region handles loading and managing music.
    #region Track_Region
    AudioClip[] _musicQueue;
    [SerializeField]
    private bool _useAudioMap;
    public void Pause() {
      if (!_isPaused) {
        _track1.Pause();
        _track2.Pause();
        _creature.Pause();
        _sfx.Pause();
        _vocal.Pause();
		if (krillBallAudio != null) {
		  krillBallAudio.Pause();
		}
        _isPaused = true;
        // _audioMaps is indexed by chapter number, so it needs a slot for every chapter reached.
        // The ambience channel is left playing.
        if (_audioMaps[ChapterManager.Instance.ChapterNumber] != null) {
          _audioMaps[ChapterManager.Instance.ChapterNumber].Pause();
        }
      }
    }
    public void Resume() {
      if (_isPaused) {
        _track1.Resume();
        _track2.Resume();
        _creature.Resume();
        _sfx.Resume();
		if (krillBallAudio != null) {
		  krillBallAudio.UnPause();
		}
        _vocal.Resume();
        if (_audioMaps[ChapterManager.Instance.ChapterNumber] != null) {
          _audioMaps[ChapterManager.Instance.ChapterNumber].Resume();
        }
        _isPaused = false;
      }
    }
    private bool _isPaused;
    public void PlayOneShot(AudioClip clip) {
      if (enable) {
        _sfx.PlayOneShot(clip, 1f, 0f);
      }
    }

    public void PlayOneShot(AudioClip clip, float volume, float startAt = 0f, float spatialBlend = 0f) {
      if (enable) {
        // This AudioSource backs _sfx. The blend stays set for later _sfx calls, because no other
        // overload resets it.
        GetComponents<AudioSource>()[4].spatialBlend = spatialBlend;
        _sfx.PlayOneShot(clip, volume, startAt);
      }
    }

    public void PassCommand(string command) {
      // Only "prepareUnderWaterLoops" is recognised; any other command is ignored.
      switch (command) {
        case "prepareUnderWaterLoops":
          prepareUnderWaterLoops = true;
          break;
      }
    }

    public void PlayMusic(AudioClip clip, float blendTime = 0.0f, bool queue = false, bool fadeIn = false, bool fadeOut = true) {
      if (enable) {
        // An immediate, unqueued change clears the music queue and cancels any pending SwapClip.
        if (blendTime == 0f && !queue) {
          _musicQueue = new AudioClip[0];
          CancelInvoke("SwapClip");
        }
        if (queue) {
          QueueTrack(clip);
        } else {
          if (blendTime == 0f) {
            _track1.Play(clip);
          } else {
            // Any nonzero blendTime only triggers the swap; the old track becomes _track2 and
            // fades at Update's fixed rate.
            AudioLinker temp = _track1;
            _track1 = _track2;
            _track2 = temp;
            _track1.Play(clip);
          }
        }
      }
    }

    public void PlayMusic(AudioClip[] clips) {
    }

    public void PlayMusic(AudioClip[] clips, float blendTime) {
    }

	public void UnderWater() {
	  if (enable) {
		_sfx.PlayOneShot(underSea, 1f, 0f);
        _ambience.mixerVolume = 1f;
	  }
	}

	public void AboveWater() {
	  if (enable) {
        _ambience.mixerVolume = 0f;
	  }
	}

    public void QueueTrack(AudioClip clip) {
      if (enable) {
        // Schedules the swap for when the current track ends; for example, a length of 120 s at
        // time 90 s fires after 30 s. A second call before the swap replaces _queuedClip, so each
        // pending SwapClip plays the latest clip.
        Invoke("SwapClip", _track1.length - _track1.time);
        _queuedClip = clip;
      }
    }

    public void PlayLasso(AudioClip audio) {
      if (enable) {
        if (!_lassoing) {
          _creature.loop = true;
          _creature.Play(audio);
          // Starts the creature loop at the music's position, when that position lies within the
          // loop's length, so the layer lines up with the track.
          if (_track1.isPlaying && _track1.time < _creature.length) {
            _creature.time = _track1.time;
          }
          _lassoing = true;
        }
      }
    }

    public void ReleaseLasso() {
      if (enable) {
        _lassoing = false;
      }
    }

    void ManageLassoedCreature() {
      if (_lassoing) {
        // While lassoed, volume rises by 1 per second and the mixer level by 0.5 per second. The
        // mixer level stops rising in the frame volume is clamped at 1.
        _creature.volume += Time.deltaTime;
        if (_creature.volume > 1f) {
          _creature.volume = 1f;
        } else {
          _creature.mixerVolume += Time.deltaTime * 0.5f;
        }
      } else {
        // After release only the mixer level falls, floored at 0; volume stays where it reached.
        _creature.mixerVolume -= Time.deltaTime * 0.5f;
        if (_creature.mixerVolume < 0f) {
          _creature.mixerVolume = 0f;
        }
      }
    }

    /// <summary>
    /// Called by name through Invoke from QueueTrack.
    /// </summary>
    void SwapClip() {
      _track1.Stop();
      _track1.Play(_queuedClip);

    }
    #endregion Track_Region
    #region Lasso_Region


    #endregion Lasso_Region

    #region AudioMap_Region

    public void FadeAudioMap() {
      audioMapShouldFade = true;
    }

    /// <summary>
    /// Changing chapter turns the map off and clears the fade and the squid's lasso until
    /// ManageAudioMap meets its start conditions again.
    /// </summary>
    public void ChapterChanged() {
	  audioMapShouldFade = false;
      _useAudioMap = false;
      squidIsLassoed = false;
    }
    void ManageAudioMap() {
      if (_useAudioMap) {
        // Each frame the map is positioned relative to where track1 crossed its start point. For
        // example, track1 at 80 s outside chapter 3 gives Init(5.852).
        if (_audioMaps[ChapterManager.Instance.ChapterNumber] != null) {
          AudioMap map = _audioMaps[ChapterManager.Instance.ChapterNumber];
          if (ChapterManager.Instance.ChapterNumber == 3) {
            map.Init(_track1.time - 28.167f);
          } else {
            map.Init(_track1.time - 74.148f);
          }
		  map.SetVolumes(audioMapShouldFade);
        }

      } else {
        // The map starts only in chapter 1 or earlier, with track1 playing past 74.148 s after the
        // prepareUnderWaterLoops command. It also starts once the squid is lassoed and track1 has
        // passed 28.167 s.
        if (ChapterManager.Instance.ChapterNumber <= 1 && _track1.isPlaying &&
            prepareUnderWaterLoops && !_useAudioMap && _track1.time > 74.148f) {
          _useAudioMap = true;
        }
        if (squidIsLassoed && !_useAudioMap && _track1.time>28.167f) {
          _useAudioMap = true;
        }
      }
    }

    private bool squidIsLassoed = false;

    public void CheckIfThisIsSquid() {
      // Only chapter 3 counts; calls in other chapters leave the flag unchanged.
      if (ChapterManager.Instance.ChapterNumber == 3) {
        squidIsLassoed = true;
      }
    }

    private bool prepareUnderWaterLoops = false;
    #endregion AudioMap_Region


	private float _defaultVocalVolume;
    private bool _disableVocal;
  }
}
