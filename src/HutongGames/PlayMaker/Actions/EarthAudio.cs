/*
 * Base for the audio actions PlayAudio and PlayMusic: it plays nothing itself but times the clip.
 * OnEnter sets a countdown to the clip's length plus half a second, and OnUpdate sends
 * finishedEvent once that countdown drops below zero. With no finishedEvent the countdown never
 * runs, and the action never calls Finish.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("EarthVR")]
    public class EarthAudio : FsmStateAction
    {
        [HasFloatSlider(0, 10)]
        [Tooltip("Set the volume.")]
        public FsmFloat volume;
        
        [ObjectType(typeof(AudioClip))]
        [Tooltip("Audio Clip")]
        public FsmObject audio;
        
        [Tooltip("Event to send when the audio finishes playing.")]
        public FsmEvent finishedEvent;

        private float _playTime;

        public EarthAudio()
        {

        }

        public override void Reset()
        {
            volume = 1f;
            audio = null;
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            var clip = (AudioClip)audio.Value;
            // Example: a 2 s clip gives 2.5 s before finishedEvent is sent.
            _playTime = clip.length + 0.5f;
        }
        public override void OnUpdate()
        {
            if (finishedEvent != null)
            {
                _playTime -= Time.deltaTime;
                if (_playTime < 0f)
                {
                    Fsm.Event(finishedEvent);
                }
            }
        }
    }
}
