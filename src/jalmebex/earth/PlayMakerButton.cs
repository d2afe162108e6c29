/*
 * Interactive object that turns a click into a named PlayMaker event and plays sounds as the beam
 * arrives and leaves. A click sends eventString through PlayMakerManager, but only when an
 * instance exists. Roll-over and roll-out clips play as non-spatial one-shots at full volume at
 * the button's transform.
 */
using jalmebex;
using UnityEngine;

namespace jalmebex.earth
{

    public class PlayMakerButton : InteractiveObject
    {
        [SerializeField]
        private string eventString;
        [SerializeField]
        private AudioClip _clickAudio;
        [SerializeField]
        private AudioClip _rollOverAudio;
        [SerializeField]
        private AudioClip _rollOutAudio;

        protected override void OnClickInteractionStart()
        {
            if (PlayMakerManager.Instance)
            {
                PlayMakerManager.Instance.SendEvent(eventString);
            }
        }

        public override void OnBeamOver()
        {
            // IsBeamOver is read before the base call, so the sound plays only when the flag is
            // not yet set. An unassigned clip skips the sound.
            if (!IsBeamOver && _rollOverAudio)
            {
                AudioManager.Instance.PlayOneShot(transform, _rollOverAudio, enableSpatialization:false, volume:1f, spatialBlend:0f);
            }
            base.OnBeamOver();
        }

        public override void OnBeamOff()
        {
            // The mirror of OnBeamOver: it plays only while the flag is still set, before the base
            // call runs.
            if (IsBeamOver && _rollOutAudio)
            {
                AudioManager.Instance.PlayOneShot(transform, _rollOutAudio, enableSpatialization: false, volume: 1f, spatialBlend: 0f);
            }
            base.OnBeamOff();
        }

        protected override void Update()
        {
            base.Update();
        }
    }
}
