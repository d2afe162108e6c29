/*
 * Plays squid sound effects from event names, but only when the main camera is within 10 units,
 * unless _alwaysPlayAudio is set. AnimEventSFX picks the sound, and each Play method also requires
 * the inherited enable flag before calling the inherited Play with a clip or array and a fixed
 * volume.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class SquidAudioControl : AudioControl
    {
        [SerializeField] private AudioClip[] _idleSFX;
        [SerializeField] private AudioClip[] _fastSFX;
        [SerializeField] private AudioClip[] _bigKickSFX;
        [SerializeField] private AudioClip _greetSFX;
        [SerializeField] private AudioClip _greetFinishSFX;

        private Transform _cam;
        private Transform _myTransform;

        // If the audio cue only exists to match an animation, and there won't be any accompanying effects, pass this as true so we can always play audio regardless of distance
        [SerializeField] private bool _alwaysPlayAudio;

        private void Start()
        {
			_cam = UnityEngine.Camera.main.transform;
            _myTransform = transform;
        }

        void AnimEventSFX(string sfx)
        {
            // Left at 0 when _alwaysPlayAudio is set, which always passes the check below;
            // otherwise Start must already have cached the camera and transform.
            float camDistSqr = 0;
            if (!_alwaysPlayAudio)
            {
                camDistSqr = (_cam.position - _myTransform.position).sqrMagnitude;
            }
            // Squared distance avoids a square root: 100 means 10 units, so a camera 8 units away
            // (64) plays and one 11 units away (121) does not.
            if (camDistSqr < 100)
            {
                switch (sfx)
                {
                    case "Greet": PlayGreet();
                        break;
                    case "GreetFinish": PlayGreetFinish();
                        break;
                    case "IdleSFX": PlayIdleSFX();
                        break;
                    // "Fins" reuses the idle sounds.
                    case "Fins": PlayIdleSFX();
                        break;
                    case "FastSFX": PlayFastSFX();
                        break;
                    case "BigKick": PlayBigKick();
                        break;
                    default:
                        break;
                }
            }
        }


        void PlayFastSFX()
        {
            if (enable)
            {
                Play(_fastSFX, 0.5f);
            }

        }


        void PlayIdleSFX()
        {
            if (enable)
            {
                // Idle sounds play at 0.2, quieter than the 0.5 of the fast and kick sounds and
                // the 1 of the greetings.
                Play(_idleSFX, 0.2f);
            }

        }

        void PlayBigKick()
        {
            if (enable)
            {
                Play(_bigKickSFX, 0.5f);
            }

        }

        void PlayGreet()
        {
            if (enable)
            {
                Play(_greetSFX, 1f);
            }

        }

        void PlayGreetFinish()
        {
            if (enable)
            {
                Play(_greetFinishSFX, 1f);
            }

        }
    }
}
