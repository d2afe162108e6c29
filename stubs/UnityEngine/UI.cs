// Stand-in for Unity's UI image and its UnityEvent: plain objects that keep what is set on them; an event
// calls its listeners in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		Material _material;

		public Sprite sprite { get; set; }

		/// <summary>The image's material; one of its own is made when none was set.</summary>
		public Material material { get { return _material ?? (_material = new Material((Shader)null)); } set { _material = value; } }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[System.Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }
		public void Invoke() { foreach (UnityAction call in _listeners.ToArray()) call(); }
	}
}
