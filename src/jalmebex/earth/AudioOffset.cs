using UnityEngine;

namespace jalmebex.earth
{
public class AudioOffset : MonoBehaviour
{
	public float timeOffset = 30;

	void Start()
	{
		// Seeks the sibling AudioSource to timeOffset seconds (30 by default) when the component
		// starts.
		this.GetComponent<AudioSource>().time = timeOffset;
	}
}
}
