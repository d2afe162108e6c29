using UnityEngine;

namespace jalmebex.earth
{
	public class RaycastBetweenPlayerAndCentre : MonoBehaviour
	{
		Transform _playerRig;
		Transform _parent;

		// Use this for initialization
		void Start ()
		{
			// PlayerRig.Instance must already exist when Start runs.
			_playerRig = PlayerRig.Instance.transform;
			_parent = transform.parent;
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Where is the floor?
			RaycastHit hit;
			// Casts from the player rig toward the parent; on a miss this object keeps its last
			// position.
			if(Physics.Raycast(_playerRig.position, _parent.position - _playerRig.position, out hit, Mathf.Infinity, EarthVRApp.LayerBitInteractive))
			{
				transform.position = hit.point;
			}
		}


	}
}
