/*
 * Runs an about/settings panel. On start it reads the voice-over and subtitle settings from
 * GameSave and shows a matching label through two LanguageSelector fields. It then polls those
 * settings every frame and rewrites a label only when its value has changed. The public methods
 * set the Animator bools Yes, Confirm and Language, which switch the panel between its
 * reset-confirmation and language-selection states.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class AboutScreen : MonoBehaviour
    {
        bool toggled;
        public LanguageSelector voiceoverText;
        public LanguageSelector subtitleText;
        bool subtitleToggled;

        Animator _animator;

        void Start()
        {
            _animator = GetComponent<Animator>();

            // Only a subtitleOff value of 2 counts as toggled; any other value shows the other
            // label.
            subtitleToggled = GameSave.Instance.subtitleOff == 2;
            toggled = GameSave.Instance.voiceOverOff;
            if (toggled)
                voiceoverText.stringId = 37; // on
            else
                voiceoverText.stringId = 36; // off

            voiceoverText.SetText();

            if (subtitleToggled)
                subtitleText.stringId = 37; // on
            else
                subtitleText.stringId = 36; // off
            
            subtitleText.SetText();
        }

        public void ResetSave()
        {
            // ResetSave and ConfirmReset set Yes and Confirm to opposite values, so after either
            // call at most one of the two is true.
            _animator.SetBool("Yes", true);
            _animator.SetBool("Confirm", false);
        }

        public void ConfirmReset()
        {
            _animator.SetBool("Confirm", true);
            _animator.SetBool("Yes", false);
        }

        public void SelectLanguage()
        {
            _animator.SetBool ("Language", true);
            _animator.SetBool("Yes", false);
        }
        public void SelectLanguageCancel()
        {
            _animator.SetBool("Language", false);
            _animator.SetBool("Yes", false);
        }

        public void CancelReset()
        {
            _animator.SetBool("Confirm", false);
        }

        void Update()
        {
            // The cached flags make SetText run only on a change, for example when the setting
            // flips elsewhere while the panel is open.
            if (toggled != GameSave.Instance.voiceOverOff)
            {
                toggled = GameSave.Instance.voiceOverOff;
                if (toggled)
                    voiceoverText.stringId = 37; // on
                else
                    voiceoverText.stringId = 36; // off

                voiceoverText.SetText();
            }

            if (subtitleToggled != (GameSave.Instance.subtitleOff == 2))
            {
                subtitleToggled = GameSave.Instance.subtitleOff == 2;
                if (subtitleToggled)
                    subtitleText.stringId = 37; // on
                else
                    subtitleText.stringId = 36; // off
                subtitleText.SetText();
            }
        }
    }
}
