/*
 * Starts the whale animation once the "OnGameStarted" event arrives and the base class's delay has
 * run out. It also keeps a recurring sound timer while the whale is surfaced. PlaySurface and
 * PlayDive switch that timer on and off.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class WhaleAnimationTrigger : AnimationTrigger
    {
        [UnityEngine.SerializeField]
        private float _volume;

        [UnityEngine.SerializeField]
        private AudioClip[] _clips;
        [SerializeField] private VoiceOver _voiceOver;

        enum WhaleAudio
        {
            WhaleFluke01,
            WhaleDive01,
            WhaleSplash01,
            WhaleSplash02,
            WhaleSplash03,
            WhaleSurfaces01,
            WhaleCall

        }

        /// <summary>
        /// Set by PlaySurface and PlayDive; it only gates the sound timer in Update.
        /// </summary>
        private bool _surfaced = false;

        private float _timeSinceLastSound = 0.0f;

        [SerializeField]
        private AchievementBlock _achievement;

        private void Start()
        {
            GameEventManager.Instance.RegisterListener("OnGameStarted", OnGameStarted);
        }

        private void Update()
        {

            // The delay counts down only after the game has started. Setting _playing makes the
            // animation start only once.
            if (_allowPlay && !_playing)
            {
                _delayBy -= Time.deltaTime;
                if (_delayBy < 0.0f)
                {
                    _playing = true;
                    _animator.Play(_animName);
                }
            }

            if (_surfaced)
            {
                // Overshoot carries over: -0.01 plus 5 gives 4.99, so the next interval is
                // shortened by that amount.
                if (_timeSinceLastSound > 0)
                {
                    _timeSinceLastSound -= Time.deltaTime;
                    if (_timeSinceLastSound <= 0.0f)
                    {
                        _timeSinceLastSound += Random.Range(3.0f, 8.0f);
                    }
                }
            }
        }

        private void OnGameStarted()
        {
            _allowPlay = true;
        }

        //AnimationTrigger functions:
        public void PlayVoiceOver()
        {
        }

        public void PlayAudio(int clip)
        {
        }

        public void MoveCameraDown()
        {
        }

        public void ShowAchievement()
        {
        }

        public void PlaySurface()
        {
            _surfaced = true;
            // The first interval after surfacing is fixed at 4 s, and later ones are random
            // between 3 and 8 s.
            _timeSinceLastSound = 4.0f;
        }

        public void PlayDive()
        {
            // The timer value is left as it is; PlaySurface resets it on the next surfacing.
            _surfaced = false;
        }

        public void EnableVoiceOver()
        {
        }
    }
}
