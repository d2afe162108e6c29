/*
 * Plays a voice-over clip once after its zone is triggered, for example by a game event, by gaze
 * on the sibling InteractiveObject, or by an animation calling PlayVoiceOverFromAnim. Activate
 * arms the zone and sets the expected play time. Update then counts down _delay, hands the clip to
 * the AudioManager, and counts down the play time. When that runs out it fires completeEvent and
 * shows the objects hidden in Awake. EnableVoiceOver and DisableVoiceOver affect only activations
 * that have not happened yet.
 */
using UnityEngine;
using UnityEngine.Events;

namespace jalmebex
{
    namespace earth
    {

        public class VoiceOver : Zone
        {

            [SerializeField] private AudioClip _voiceOver;
            [SerializeField] private float _delay;
            public UnityEvent completeEvent;
            public string gameEvent;
            bool _playing = false;
            bool _activated = false;
            [SerializeField] bool _enabled = true;
            InteractiveObject _interactiveObject;

            [SerializeField] private GameObject[] _enableOnComplete;

            float playTime;
            bool completed;

            protected override void Awake()
            {
                base.Awake();
                switch (type)
                {
                    case ZoneTrigger.Collider: break;
                    // GameEventManager.Instance must already exist here, because the listener is
                    // registered during Awake.
                    case ZoneTrigger.GameEvent: GameEventManager.Instance.RegisterListener(gameEvent, this.Activate); break;
                    case ZoneTrigger.Gaze: break;
                    case ZoneTrigger.Timer: break;
                }

                _interactiveObject = GetComponent<InteractiveObject>();

                // These objects stay hidden until the clip's play time has run out.
                for (int i = 0; i < _enableOnComplete.Length; i++)
                {
                    _enableOnComplete[i].SetActive(false);
                }


            }

            private void Update()
            {
                if (type == ZoneTrigger.Gaze && !_activated && _interactiveObject != null && _interactiveObject.IsGazeOver)
                {
                    Activate();
                }

                if (_activated && !_playing)
                {
                    _delay -= Time.deltaTime;
                    if (_delay <= 0)
                    {
                        _playing = true;
                        PlayVocal();
                    }
                }

                // When no clip is set, playTime stays 0 and completion never fires. The playTime >
                // 0 guard makes completion fire only once.
                if (_playing && completeEvent != null && playTime > 0)
                {
                    playTime -= Time.deltaTime;
                    if (playTime <= 0)
                    {
                        completeEvent.Invoke();

                        for (int i = 0; i < _enableOnComplete.Length; i++)
                        {
                            _enableOnComplete[i].SetActive(true);
                        }
                    }
                }

            }

            public void PlayVoiceOverFromAnim()
            {
                Activate();
            }

            public void EnableVoiceOver()
            {
                _enabled = true;

            }

            public void DisableVoiceOver()
            {
                _enabled = false;
            }

            protected override void Activate()
            {
                // Repeat activations are ignored, so the clip and its completion run at most once; a
                // disabled voice-over ignores them all.
                if (!_activated && _enabled)
                {
                    if (_voiceOver != null)
                    {

                        // A 3 second clip gives 3.5 seconds, and it is counted only once playback
                        // has started.
                        playTime = _voiceOver.length + .5f;
                    }
                    _activated = true;
                }
            }


            void PlayVocal()
            {
                AudioManager.Instance.PlayVocal(_voiceOver, null);
            }


            protected override void DeActivate()
            {
            }
        }
    }
}
