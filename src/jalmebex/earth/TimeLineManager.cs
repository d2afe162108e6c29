/*
 * Keeps one scene-wide list of named, typed timeline entries, each carrying UnityEvents. The first
 * instance becomes the singleton, and any later one destroys its whole GameObject in Awake.
 */
using UnityEngine;
using UnityEngine.Events;

namespace jalmebex.earth
{
	[System.Serializable]
	public class TimeLineItem
	{
		public string name;
		public TimeLineType type;
		private bool complete;
		public UnityEvent[] events;
	}

	public class TimeLineManager : MonoBehaviour 
	{
		private static TimeLineManager _instance;
		public TimeLineItem[] _timeline;

		// Use this for initialization
		void Awake () {
			if (_instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}

			_instance = this;
		}


		public static TimeLineManager Instance
		{
			get
			{ 
				return _instance; 
			}
		}
	}
}
