using UnityEngine;

namespace jalmebex.earth
{
public class SetAudioManagerKrillBall : MonoBehaviour {

	void Start () {
		// At Start, registers the sibling AudioSource as AudioManager's krill-ball audio source.
		AudioManager.Instance.krillBallAudio = this.GetComponent<AudioSource>();
	}
}
}
