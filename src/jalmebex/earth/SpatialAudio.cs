using UnityEngine;

namespace jalmebex.earth
{
	[System.Serializable]
	public class SpatialClip
	{
		public string name;

		public AudioClip clip;

		public float volume;
	}

	/// <summary>
	/// Holds the serialized clip list; it does no playback itself.
	/// </summary>
	public class SpatialAudio : MonoBehaviour
	{
		[SerializeField]
		SpatialClip[] _clips;

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{

		}
	}
}
