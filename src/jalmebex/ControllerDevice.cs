using UnityEngine;

namespace jalmebex
{
	/// <summary>
	/// The hand controller in use: where the laser and the selector beam attach, and its buttons.
	/// The click button is mouse button 0 and the app button is Escape, as Android maps the
	/// controller's app (back) button.
	/// </summary>
	public class ControllerDevice : MonoBehaviour
	{
		private static ControllerDevice _active;
		public static ControllerDevice Active { get { return _active; } }

		[SerializeField]
		private GameObject _laserObject;
		public GameObject LaserObject { get { return _laserObject; } }

		[SerializeField]
		private Transform _selectorBeamAttachTransform;
		public Transform SelectorBeamAttachTransform { get { return _selectorBeamAttachTransform; } }

		public static void SetActive(ControllerDevice controllerDevice)
		{
			_active = controllerDevice;
		}

		public bool GetClickButton()
		{
			return Input.GetMouseButton(0);
		}

		public bool GetClickButtonDown()
		{
			return Input.GetMouseButtonDown(0);
		}

		public bool GetAppButtonDown()
		{
			return Input.GetKeyDown(KeyCode.Escape);
		}
	}
}
