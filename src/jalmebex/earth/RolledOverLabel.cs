/*
 * Shows a chapter and a title label, looked up by numeric string id, while at least one item is
 * rolled over. totalOn counts overlapping rollovers, so the labels clear only when the last
 * rollover ends.
 */
using UnityEngine;

namespace jalmebex.earth{
public class RolledOverLabel : MonoBehaviour {

	public LanguageSelector _chapter;
	public LanguageSelector _title;

	private bool show = false;
	public int totalOn = 0;

	// Use this for initialization
	void Start () {
		_chapter.text.text = string.Empty;
		_title.text.text = string.Empty;
	}
	
	
	public void SetText(string chapter, string title){
		totalOn++;
		
		
		// int.Parse throws if either argument is not an integer.
		_chapter.stringId = int.Parse(chapter);
		_title.stringId = int.Parse(title);

		_chapter.SetText();
		_title.SetText();
	}

	public void RolledOff(){
		totalOn--;
		
		// Using <= rather than == means extra RolledOff calls still leave the labels empty.
		if(totalOn <= 0){
			_chapter.text.text = string.Empty;
			_title.text.text = string.Empty;
		}
	}
}
}
