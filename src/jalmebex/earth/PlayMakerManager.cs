using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace jalmebex.earth
{
	public class PlayMakerManager : MonoBehaviour
	{
		/// <summary>
		/// Extra index is for in game when we have played the end of game text and then reset
		/// Use same chapter 4 FSM for this but dont play game start text the second time around
		/// </summary>
		PlayMakerFSM[] _fsms;

		PlayMakerFSM _activeFSM;

		static PlayMakerManager _instance = null;
		public static PlayMakerManager Instance
		{
			get
			{
				return _instance;
			}
		}

		void Awake()
		{
			// Only the first manager survives; later copies are destroyed at once.
			if (_instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}

			_instance = this;

			_fsms = GetComponents<PlayMakerFSM>();
			// Slots 0-4 hold this object's FSMs in order; slot 5 reuses slot 4, so chapter 5 runs
			// that same FSM.
			System.Array.Resize(ref _fsms, 6);
			_fsms[5] = _fsms [4];
		}

		void Start()
		{
			// Turn off all FSMs
			for (int i = 0; i < _fsms.Length; i++)
			{
				_fsms[i].enabled = false;
			}

			_activeFSM = _fsms [ChapterManager.Instance.StartChapter];
			_activeFSM.enabled = true;
		}
		
		public void ChapterChanged()
		{
			// During play, FSM 1 stays active when the chapter reports 0.
			if(Application.isPlaying && _activeFSM == _fsms[1] && ChapterManager.Instance.ChapterNumber == 0)
			{
				return;
			}

			if (_activeFSM) 
			{
				// Re-selecting the active FSM returns early, leaving it running undisturbed.
				if (_activeFSM == _fsms [ChapterManager.Instance.ChapterNumber]) 
				{
					return;
				}

				_activeFSM.enabled = false;
			}

			// Disables every slot, including the slot 5 alias, before enabling the chosen one.
			for (int i = 0; i < _fsms.Length; ++i)
			{
				_fsms[i].enabled = false;
			}

			_activeFSM = _fsms [ChapterManager.Instance.ChapterNumber];
			_activeFSM.enabled = true;
		}

		public void Gaze()
		{
			_activeFSM.SendEvent("Gaze");
		}

		public void SendEvent (string _event)
		{
			_activeFSM.SendEvent (_event);
		}
	}
}
