using UnityEngine;

namespace jalmebex.earth
{
public class RenderCuller : MonoBehaviour {

	public bool useSetActive;
	public bool notMoving;
	public float cullDistance = 30;
	public int chapterNum = 1;
	public int secondChapterNum = -1;

	// Use this for initialization
	void Start () {
		// -1 means unset, so the entry covers a single chapter.
		if (secondChapterNum == -1) { // unless specified, make it the same
			secondChapterNum = chapterNum;
		}
		CullingManager.Instance.Add(gameObject, useSetActive, notMoving, cullDistance, chapterNum, secondChapterNum);
	}

}
}
