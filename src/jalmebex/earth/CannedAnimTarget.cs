using UnityEngine;

//Each gameObject which is a canned (animated) ObjectOfFocus (targetable object like a imprint) should have one of these components attached.  This will help
//communicate to the character where the object (and the dedicated waypoint) is so that they can head towards it.  It also holds some initiation parameters
//that may be specific to an object.

//Animation is also specific to an object (though the use of similar animations will be common), so we make them triggers


namespace jalmebex.earth{
/// <summary>
/// Gives the character the spot to walk to and the trigger and root motion values for this object.
/// </summary>
public class CannedAnimTarget : MonoBehaviour {
	[SerializeField] string _animTriggerName;
	[SerializeField] Transform _targetProp;
	[SerializeField] bool _fixUpVector = true;
	[SerializeField] float _waypointDistance = 2f;
	[SerializeField] float _rootMotionBlendTime = 0.25f;
	[SerializeField] float _rootMotionApproxSpeed = 1f;
	
	Vector3 _waypoint;
	public Vector3 Waypoint{ get{ return _waypoint; } }
	public string AnimTriggerName { get { return _animTriggerName; } }
	public float RootMotionBlendTime { get { return _rootMotionBlendTime; } }
	public float RootMotionApproxSpeed { get { return _rootMotionApproxSpeed; } }
	public Transform TargetProp { get { return _targetProp; } }

	void Awake(){
		//fix up vector if need be...
		if(_fixUpVector)
			transform.rotation = Quaternion.LookRotation( transform.forward, Vector3.up );
		
		//set base waypoint
		_waypoint = transform.position - transform.forward * _waypointDistance;
	}


}
}
