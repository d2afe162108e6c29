using UnityEngine;
using TMPro;

namespace jalmebex.earth {
	/// <summary>
	/// Shows a magnification readout; all panels start hidden.
	/// </summary>
	public class UIPointer : MonoBehaviour {

		[SerializeField] GameObject _depth;
		[SerializeField] GameObject _mag;
		[SerializeField] GameObject _temp;

		TextMeshProUGUI _magText;
		TextMeshProUGUI _depthText;
		TextMeshProUGUI _tempText;

		bool _depthShowing = false;
		bool _tempShowing = false;
		bool _magShowing = false;


		void Start () {
	
			_depth.SetActive (false);
			_mag.SetActive (false);
			_temp.SetActive (false);

			// Only the magnification text is looked up, from the panel's "Dynamic Text" child.
			_magText = _mag.transform.Find ("Dynamic Text").GetComponent<TextMeshProUGUI> ();
		}

		public void ShowMag () {

			if (!_magShowing)
			{
				_magShowing = true;
				_mag.SetActive (true);
			}
		}

		public void HideMag () {

			if (_magShowing)
			{
				_magShowing = false;
				_mag.SetActive (false);
			}


		}
			void UpdateDepth() {

			// Depth is the main camera's world y with two decimals, for example "-3.25 m".
			_depthText.text = Camera.main.transform.position.y.ToString ("F2") + " m";
		}

		void UpdateMag () {

			// Magnification is the reciprocal of the player rig's x scale, rounded to a whole
			// number. A scale of 0.01 shows "X 100".
			_magText.text = "X " + (1f / PlayerRig.Instance.transform.localScale.x).ToString ("F0");
		}
	}

}
