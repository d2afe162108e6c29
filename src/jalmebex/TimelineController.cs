/*
 * Plays the PlayableDirector's timeline once, when a named game event fires, and also answers
 * Pause and Resume events. A Waiting, Playing and Finished state limits it to a single run. At the
 * start and at the end it sends OnTimelineSequenceStart and OnTimelineSequenceFinish by
 * SendMessage to the listed objects, passing itself. It also switches an optional
 * WhaleConstrainPlayerRig on and off, and at the end it can broadcast a finish event.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;


namespace jalmebex
{
	public class TimelineController : MonoBehaviour
	{
		public enum State
		{
			Waiting,
			Playing,
			Finished,
		}

		[SerializeField]
		private GameObject[] _notifyObjects;

		[SerializeField]
		private string _receiveEventStart;

		[SerializeField]
		private string _sendEventFinish;

		[SerializeField]
		private Transform _playerRigTrackingTarget;

		[SerializeField]
		private WhaleConstrainPlayerRig _playerRigConstrainer;

		/// <summary>
		/// When set, reaching the end skips the notifications, the finish event and Stop, so the
		/// director holds its last frame while the state still becomes Finished.
		/// </summary>
		[SerializeField]
		private bool _tempHackHoldAtEnd;

		private PlayableDirector _playableDirector;
		private State _state;

		private string _pause = "Pause";
		private string _resume = "Resume";

		public Transform PlayerRigTrackingTarget
		{
			get
			{
				return _playerRigTrackingTarget;
			}
		}

		
		private void Awake()
		{
			// listen
			_playableDirector = GetComponent<PlayableDirector>();

			GameEventManager.Instance.TryRegisterListener(_receiveEventStart, EventStart);
			GameEventManager.Instance.TryRegisterListener(_pause, Pause);
			GameEventManager.Instance.TryRegisterListener(_resume, Resume);

			_state = State.Waiting;
		}

		/// <summary>
		/// Removes every listener this object registered, including the Pause and Resume handlers.
		/// </summary>
		private void OnDestroy()
		{
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
		}

		private void EventStart()
		{
			// Only the first start event is acted on, and later ones are ignored once the state
			// leaves Waiting.
			if(_state == State.Waiting)
			{
				// notify

				int count = _notifyObjects.Length;
				for(int i=0; i<count; ++i)
				{
					GameObject go = _notifyObjects[i];
					if (go != null)
					{
						go.SendMessage("OnTimelineSequenceStart", this, SendMessageOptions.DontRequireReceiver);
					}
				}

				if (_playerRigConstrainer != null)
				{
					_playerRigConstrainer.enabled = true;
				}

				// play
				_playableDirector.Play(_playableDirector.playableAsset, DirectorWrapMode.Hold);

				_state = State.Playing;
			}
		}

		private void Pause()
		{
			if (_state == State.Playing)
			{
				// Pause and Resume act only in the Playing state, and only when the director is in
				// the opposite play state, so duplicate events have no effect.
				if(_playableDirector.state == PlayState.Playing)
					_playableDirector.Pause();
			}
		}

		private void Resume()
		{
			if (_state == State.Playing)
			{
				if (_playableDirector.state == PlayState.Paused)
					_playableDirector.Resume();
			}
		}

		private void OnApplicationPause(bool pause)
		{
		}

		private void Update()
		{
			if(_state == State.Playing)
			{
				// The end is found by checking time against duration every frame. Playing with
				// DirectorWrapMode.Hold keeps time from looping back past the end.
				if(_playableDirector.time >= _playableDirector.duration)
				{
					if (!_tempHackHoldAtEnd)
					{
						// notify

						int count = _notifyObjects.Length;
						for (int i = 0; i < count; ++i)
						{
							GameObject go = _notifyObjects[i];
							if (go != null)
							{
								// Passing this lets receivers such as PlayerRig read the tracking
								// target.
								go.SendMessage("OnTimelineSequenceFinish", this, SendMessageOptions.DontRequireReceiver);
							}
						}

						if (!string.IsNullOrEmpty(_sendEventFinish))
						{
							GameEventManager.Instance.BroadcastEvent(_sendEventFinish);
						}

						if (_playerRigConstrainer != null)
						{
							_playerRigConstrainer.enabled = false;
						}

						// end
						_playableDirector.Stop();
					}
					_state = State.Finished;
				}
			}
		}
	}
}
