/*
 * Copies another TMP text's whole color, alpha included, onto this object's text every frame.
 */
using UnityEngine;
using TMPro;

public class LinkTMPAlpha : MonoBehaviour
{
	public TMP_Text ToMatchTo;
	TMP_Text _myText;
	void Start()
	{
		_myText = GetComponent<TMP_Text>();
	}

	void Update()
	{
		_myText.color = ToMatchTo.color;
	}
}
