/*
 * Plays sound effects from an event name. AnimEventSFX maps "Pulse", "TailUp" and "TailDown" to
 * the inherited Play at full volume, with a single clip or a clip array, and ignores any other
 * name.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class EchoVisionAudio : AudioControl
    {
        public AudioClip PulseSFX;

        public AudioClip[] WhaleTailUp;
        public AudioClip[] WhaleTailDown;


        /// <summary>
        /// Names must match exactly, including case.
        /// </summary>
        void AnimEventSFX(string anim)
        {
            switch (anim)
            {
                case "Pulse": PlayPulse();
                    break;
                case "TailUp": PlayTailUp();
                    break;
                case "TailDown": PlayTailDown();
                    break;
                default:
                    break;
            }
        }

        private void PlayTailUp()
        {
            Play(WhaleTailUp, 1f);
        }

        void PlayTailDown()
        {

            Play(WhaleTailDown, 1f);
        }

        void PlayPulse()
        {
            Play(PulseSFX, 1f);
        }
    }
}
