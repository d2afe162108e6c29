/*
 * Drives a splash "Begin" button: after a short countdown it enables the chapter lens flare, and
 * holding a click on it for one second fires the activation, which signals a PlayMaker FSM,
 * records tracking and starts fading the button out. During the fade, font and sprite alpha drop
 * together and the GameObject is destroyed once alpha reaches zero. Beam roll-over and roll-off
 * play optional audio and drive the child animator's "RollOn" bool. Awake must run before Update,
 * because it finds the "Begin Button" child renderers by path and caches their materials and
 * colours.
 */
using UnityEngine;

namespace jalmebex.earth {
	public class SplashMenu : InteractiveObject {

		bool fadeOut = false;
		Material _sprite;
		SpriteRenderer _buttonBorder;
		TMPro.TextMeshPro _font;

		private float _alpha;
		public float _timeOnEVLEDEX = 3f;
		float _evledexColourFade = 2f;
		float _totalEVLEDEXFadeTime;
		bool _fadedIn = false;

		Color _evledexColour;
		Color _fontColour;

		[SerializeField] AudioClip _clickAudio = null;
		[SerializeField] AudioClip _rollOverAudio = null;
		[SerializeField] AudioClip _rollOutAudio = null;

		[SerializeField] protected Transform _cursorAttachPoint;
		[SerializeField] protected Transform _dragPoint;

		Animator _animator = null;


		protected override void OnClickInteractionStart() {
			PlayerRig.Instance.SelectorBeam.LockCursorToObject(this);
			// Activation needs the click held for one second; releasing earlier reaches
			// OnClickInteractionEnd, which cancels this pending Invoke.
			Invoke("Activate", 1f);

			if (_clickAudio != null) {
				AudioManager.Instance.PlayOneShot(transform, _clickAudio);
			}
		}

		protected override void OnClickInteractionHold() {
		}

		protected override void OnClickInteractionEnd() {
			PlayerRig.Instance.SelectorBeam.UnlockCursor();
			CancelInvoke("Activate");
		}

		void Activate() {

			// Tell the Playmaker FSM command that the EVLEDEX has been clicked
			if (PlayMakerManager.Instance)
				PlayMakerManager.Instance.GetComponent<PlayMakerFSM>().SendEvent("EVLEDEX Clicked");

			Tracking.TrackClickUIButton("Begin");
			Tracking.TrackEnterArea(Tracking.Area.Chapter1Main);
			// Only starts the fade; Update does the per-frame alpha work and the destroy.
			fadeOut = true;
		}
		void Awake() {
			// Layer 0 is Unity's Default layer.
			gameObject.layer = 0;
			// Remembers the full fade length before _evledexColourFade counts down to zero.
			_totalEVLEDEXFadeTime = _evledexColourFade;

			_alpha = 1f;
			_sprite = transform.Find("Begin Button").GetComponent<Renderer>().material;
			_font = transform.Find("Begin Button/Button Hold").GetComponent<TMPro.TextMeshPro>();

			_fontColour = Color.black;
			_fontColour.a = _alpha;
			_font.color = _fontColour;

			_evledexColour = Color.white;
			_sprite.color = _evledexColour;

			_buttonBorder = transform.Find("Begin Button/ButtonBorder").GetComponent<SpriteRenderer>();
			_buttonBorder.color = _evledexColour;

			_animator = transform.Find("Begin Button").GetComponent<Animator>();

			if (_cursorAttachPoint == null) _cursorAttachPoint = transform;
			if (_dragPoint == null) _dragPoint = transform;
		}

		public override void OnBeamOver () 
		{
			// IsBeamOver is read before base.OnBeamOver runs, so the sound plays only on the frame
			// the beam first arrives, not on every repeated call.
			if (!IsBeamOver && _rollOverAudio) {
				AudioManager.Instance.PlayOneShot (_rollOverAudio);
			}
			
			if (_animator != null)
				_animator.SetBool("RollOn", true);
			base.OnBeamOver ();
		}

		public override void OnBeamOff () 
		{
			// Mirrors OnBeamOver: the roll-out sound plays only if the beam was over before the
			// base call clears it.
			if (IsBeamOver && _rollOutAudio) {
				AudioManager.Instance.PlayOneShot (_rollOutAudio);
			}
			
			if (_animator != null)
				_animator.SetBool("RollOn", false);
			base.OnBeamOff ();
		}

		public void Skip() {
			// Setting _fadedIn stops the Update countdown from enabling the lens flare a second
			// time if this object is later re-enabled.
			_fadedIn = true;
			ChapterManager.Instance.EnableLensFlare();
			gameObject.SetActive(false);
		}

		protected override void Update() {

			// Counts down _timeOnEVLEDEX (3 s by default) before the lens flare is enabled.
			if (!_fadedIn) {
				_timeOnEVLEDEX -= Time.deltaTime;
				if (_timeOnEVLEDEX < 0f) {
					_fadedIn = true;
					if (ChapterManager.Instance != null)
						ChapterManager.Instance.EnableLensFlare();
				}
			}

			if (_fadedIn && _evledexColourFade > 0f)
			{
				_evledexColourFade -= Time.deltaTime;

				if (_evledexColourFade < 0f)
					_evledexColourFade = 0f;

				_sprite.color = _evledexColour;
			}

			if (fadeOut == true) {
				if (_alpha > 0f) {
					
					// Alpha drops by one per second, so a fade from 1 takes about one second,
					// roughly 60 frames at 60 fps.
					_alpha -= Time.deltaTime;

					_fontColour.a = _evledexColour.a = _alpha;

					_font.faceColor = _fontColour;
					_sprite.color = _evledexColour;
				}
				// This is a separate check, not an else, so the frame whose subtraction crosses
				// zero destroys at once. For example, 0.01 − 0.0167 gives −0.0067 and the object
				// is destroyed on that same frame.
				if (_alpha <= 0f) 
				{
					Destroy (gameObject);
				}
			}

			// The border takes the shared colour every frame, so it fades with the sprite. Destroy
			// is deferred to the end of the frame, so this line still runs after it.
			_buttonBorder.color = _evledexColour;
			base.Update ();
		}

		private void OnDestroy() {

			// Restores full alpha on the font and copies the font's colour onto the sprite
			// material.
			_alpha = 1f;
			Color tmpText = _font.color;
			tmpText.a = _alpha;
			_font.color = tmpText;

			_sprite.color = tmpText;
		}
	}

}
