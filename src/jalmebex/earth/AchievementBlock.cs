/*
 * Reveals an achievement panel once after activation. Activate sets a flag, Update counts the
 * serialized _delay down in seconds, and Show then turns on the text objects and plays the
 * "Reveal" animation and sounds. Show starts a ten-second countdown, after which Update plays
 * "Hide". Nothing resets shown or _activated, so each instance reveals at most once.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class AchievementBlock : Zone
	{
		[SerializeField] private AudioClip _clip;
		[SerializeField] private AudioClip _vocal;
		[SerializeField] private float _delay;

		private GameObject line;
		private GameObject txtName;
		private GameObject txtCount;

		private float hideCountdown;
		private bool shown;

		private Animator anim;

		private bool _activated;

		public float alpha;

        protected override void Awake()
		{
			// The Line child is optional: a failed Find returns null, the .gameObject access
			// throws, and that exception is swallowed, leaving line null; txtName and txtCount
			// have no such guard.
			try
			{
				line = transform.Find("Line").gameObject;
			}
			catch (System.Exception)
			{

			}

			txtName = transform.Find("txtName").gameObject;
			txtCount = transform.Find("txtCount").gameObject;
			if (line != null)
			{
				line.SetActive(false);
			}
			txtName.SetActive(false);
			txtCount.SetActive(false);

			anim = GetComponent<Animator>();

			base.Awake();
		}

        protected override void Activate()
        {
            if (!_activated)
            {
                _activated = true;
            }
        }

        private void Show()
        {
            if (!shown)
            {
                anim.Play("Reveal");
                hideCountdown = 10;
                if (line != null)
                {
                    line.SetActive(true);
                }
                txtName.SetActive(true);
                txtCount.SetActive(true);
                shown = true;
                AudioManager.Instance.PlayOneShot(_clip);
                if (_vocal)
                {
                    AudioManager.Instance.PlayVocal(_vocal, null);
                }
            }
        }

        protected override void DeActivate()
		{

		}

        private void Update()
        {
            if (_activated && !shown)
            {
                // _delay is consumed in place, so the inspector value is not restored afterwards.
                _delay -= Time.deltaTime;
                if (_delay <= 0)
                {
                    Show();
                }
            }

            if (hideCountdown > 0)
            {
                hideCountdown -= Time.deltaTime;

                if (hideCountdown <= 0)
                {
                    anim.Play("Hide");
                }
            }
        }
    }
}
