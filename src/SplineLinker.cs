/*
 * Pins this object each frame, in edit mode too, to the end of a parent spline or to a parent
 * transform, and drags the last control point of its own spline onto an end transform.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SplineLinker : MonoBehaviour {
    public BezierSpline parentSpline;
    public Transform parentTransform;
    public Transform endTransform;
    private BezierSpline _myBezierSpline;

    // Use this for initialization
    private Transform myTransform;
    void Start () {
        myTransform = transform;
        _myBezierSpline = GetComponent<BezierSpline>();
    }
	
	// Update is called once per frame
	void Update () {

        // The transform and spline are fetched again every frame, so a BezierSpline added later is
        // still found.
        Start();
		if(parentSpline != null)
        {
            myTransform.position = parentSpline.GetPoint(1f);
        }
        if(parentTransform != null)
        {
            // This runs after the spline step, so a parent transform wins when both are set.
            myTransform.position = parentTransform.position;
        }
        if(endTransform != null && _myBezierSpline != null)
        {
            _myBezierSpline.SetControlPoint(_myBezierSpline.LastPointIndex, endTransform.position - transform.position);
        }
	}
}
