/*
 * Otter sound effects: each public Play method passes one clip or one clip array, and a volume, to
 * the base AudioControl Play, but only while `enable` is set. Two looping modes, for squeaks and
 * breaths, are armed by flags and driven by countdown timers in Update. Once armed, each loop
 * plays every 2 seconds at volume 1 for as long as `enable` stays true. The PlaySqueaks property
 * can switch the squeak loop off again.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class OtterAudioControl : AudioControl
	{
		[SerializeField]
		private AudioClip[] _BreathSFX;

		[SerializeField]
		private AudioClip[] _SqueakSFX;

		[SerializeField]
		private AudioClip _BigSqueakSFX;

		[SerializeField]
		private AudioClip[] _DiveSFX;

		[SerializeField]
		private AudioClip[] _AtSurfaceSFX;

		[SerializeField]
		private AudioClip[] _FeetKickSFX;

		[SerializeField]
		private AudioClip _UrchinSnatchSFX;

		private bool _playSqueaks;
		private bool _playBreath;

		private float _squeakTime;
		private float _breathTime;

		#region Properties

		public bool PlaySqueaks
		{
			get
			{
				return this._playSqueaks;
			}
			set
			{
				this._playSqueaks = value;
			}
		}

		#endregion

		private void Start()
		{
		}

		public void PlayBreath(float volume = 1)
		{
			if (this.enable)
			{
				Play(this._BreathSFX, volume);
			}
		}

		public void PlaySqueak(float volume = 1)
		{
			if (this.enable)
			{
				Play (this._SqueakSFX, volume);
			}
		}

		public void PlayBigSquaek(float volume = 1)
		{
			if (this.enable)
			{
				Play (this._BigSqueakSFX, volume);
			}
		}

		public void PlayDive(float volume = 1)
		{
			if (this.enable)
			{
				Play (this._DiveSFX, volume);
			}
		}

		public void PlaySurface(float volume = 1)
		{
			if (this.enable)
			{
				Play (this._AtSurfaceSFX, volume);
			}
		}

		public void PlaySplash(float volume = 1)
		{
			if (this.enable)
			{
				// Splash reuses the dive clips, not a clip array of its own.
				Play (this._DiveSFX, volume);
			}
		}

		public void PlayRandomSqueaks(int frequency = 5, float volume = 1)
		{
			// The countdown restarts at 2 seconds even when disabled, but the loop is only armed
			// when enabled; the first sound therefore comes 2 seconds after arming.
			this._squeakTime = 2;
			if (this.enable)
			{
				this._playSqueaks = true;
			}
		}

		public void PlayRandomBreath(int frequency = 5, float volume = 1)
		{
			this._breathTime = 2f;
			if (this.enable)
			{
				this._playBreath = true;
			}
		}

		private void AnimEventSFX(string sfx)
		{
			// Only "SwimSFX" and "UrchinSnatchSFX" are handled; any other string does nothing.
			switch (sfx)
			{
			case "SwimSFX":
				this.PlaySwimSFX();
				break;

			case "UrchinSnatchSFX":
				this.PlayUrchinSnatch();
				break;
			}
		}

		private void PlayUrchinSnatch()
		{
			if (this.enable)
			{
				Play (this._UrchinSnatchSFX, 1f);
			}
		}

		private void PlaySwimSFX()
		{
			if (this.enable)
			{
				// Feet-kick sounds play at half volume.
				Play (this._FeetKickSFX, 0.5f);
			}
		}

		private void Update()
		{
			if (this.enable)
			{
				if (this._playSqueaks)
				{
					this._squeakTime -= Time.deltaTime;
					// Reloading to 2 rather than adding 2 means a long frame pushes the next
					// squeak back and does not play two in a row.
					if (this._squeakTime < 0)
					{
						this._squeakTime = 2;
						Play (this._SqueakSFX, 1);
					}
				}
				if (this._playBreath)
				{
					this._breathTime -= Time.deltaTime;
					if (this._breathTime < 0)
					{
						this._breathTime = 2;
						Play (this._BreathSFX, 1);
					}
				}
			}
		}


	}
}
