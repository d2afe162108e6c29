/*
 * A collectible icon that appears once the player rig comes near, or while a clip is being
 * tracked. While it is visible, it advances its playback progress through the base class. It
 * records its discovery once, scrolls a progress-bar texture and bobs around the position it
 * started at. Start must run before Update because the cached transforms, collider and material
 * come from it. Finishing sets the animator's "Collected" flag and freezes all of this per-frame
 * logic.
 */
using UnityEngine;

namespace jalmebex.earth
{
public class AudioIcon : AudioProgress
{
	Transform _playerRigTransform;
	Transform _myTransform;
	Vector3 myPos;
	const float bobSize = 0.05f;
	float bobTime = 1;
	float bobY;
	int activeDistance = (int)Config.SelectorBeamScanRange;
	int visibleDistance = (int)Config.SelectorBeamScanRange+5;
	float scaleVal;
	float scaleGoal = 1;
	float scaleMultiplier = 1;
	Animator _myAnimator;
	Collider myCollider;
	bool _showing;
	public GameObject progressGO;
	Material progressBar;
	InteractiveObject _lasso;
	bool completed=false;
	Vector2 offset = Vector2.zero;
	bool _sentTrackingEvent;
	public int id;

	void Start()
	{
		_myTransform = this.transform;
		_playerRigTransform = PlayerRig.Instance.transform;
		myPos = _myTransform.position;
		this.myCollider = base.transform.GetComponent<Collider>();

		_lasso = _myTransform.GetComponent<InteractiveObject>();
		_myAnimator = base.GetComponent<Animator>();
		progressBar = progressGO.GetComponent<Renderer>().material;
	}

	protected override void Update()
	{
		// Icons will appear from their default state as the player approaches, so I don't set their height based on progress.
		if (!completed)
		{
			// The squared distance is scaled by 2.75 before comparing, so the icon shows within
			// range / sqrt(2.75) of the player. With a range of 10, that is about 6.03 units.
			float d = (myPos - _playerRigTransform.position).sqrMagnitude;
			d *= 2.75f;
			// A non-null clipToTrack keeps the icon shown at any distance.
			if (d < Config.SelectorBeamScanRange * Config.SelectorBeamScanRange ||
				this.clipToTrack != null)
			{
				Show();
			}
			else
			{
				Hide();
			}
			// Progress, tracking and bobbing only update while the icon is shown, so playback
			// progress pauses when the player walks away.
			if (_showing)
			{
				base.Update();
				// Send an event once the icon has actually been activated.
				if (this.progress > 0.0f && !_sentTrackingEvent)
				{
					GameSave.Instance.FoundAudioIcon(this.id);
					Tracking.TrackAccessAudioIcon(this.name);
					_sentTrackingEvent = true;
				}
				// Progress 0 gives a texture offset of -0.48 and progress 1 gives 0.52.
				this.offset.y = this.progress - 0.48f;
				this.progressBar.SetTextureOffset("_MainTex", this.offset);
				Floatbob();
			}
		}
	}

	protected override void Finished()
	{
		base.GetComponent<Animator>().SetBool("Collected", true);
		// Once set, this flag skips the whole Update body, so the icon stays as it is and stops
		// reacting to distance.
		this.completed = true;

		base.Finished();
	}
	void Floatbob()
	{
		// The phase advances at 0.5 rad/s, giving one bob cycle about every 12.6 seconds.
		bobTime += (Time.deltaTime * 0.5f);
		bobY = Mathf.Sin(bobTime) * bobSize;
		// Each frame rebuilds the position from the stored start position, so the bob never
		// drifts; the height varies by ±0.05.
		_myTransform.position = new Vector3(myPos.x, myPos.y + bobY, myPos.z);
	}

	void Show()
	{
		// Show and Hide only act on a change of state, so calling them every frame does not keep
		// resetting the animator or the collider.
		if (_showing == false)
		{
			_showing = true;
			if(_myAnimator != null)
				_myAnimator.SetBool("Show", _showing);
			this.myCollider.enabled = true;
			this._lasso.CanInteract = true;
		}
	}

	void Hide()
	{
		if (_showing == true)
		{
			_showing = false;
			if(_myAnimator != null)
				_myAnimator.SetBool("Show", _showing);
			// The collider is only disabled in play mode.
			if (Application.isPlaying)
			{
				this.myCollider.enabled = false;
			}
			this._lasso.CanInteract = false;
			// Hiding also calls OnBeamOff on the interactive object, in addition to blocking
			// interaction.
			this._lasso.OnBeamOff();
		}
	}
}
}
