/*
 * Lets one of several snap points take hold of the scene object named PlayerRig while editing.
 * Snap releases the previous holder through the static fields and tells RouteManager which route
 * to start at. While the game is not playing, the holder's Update copies its own pose, or a point
 * on its spline, onto the rig each frame.
 */
using UnityEngine;
using UnityEngine.UI;
namespace jalmebex {
	[ExecuteInEditMode]
    public class PlayerRigSnap : MonoBehaviour {
        
        private Transform playerRig;
        private static PlayerRigSnap snapTo;
        private static PlayerRigSnap prevSnap;
        public bool snapped;
        public BezierSpline spline;
        public float splinePos = 0f;
        public float routeStep = 0;

        public void Snap()
        {   
            spline = GetComponent<BezierSpline>();
            if (prevSnap != null)
            {
                prevSnap.UnSnap();
            }
            this.playerRig = GameObject.Find("PlayerRig").transform;
            snapTo = this;
            snapped = true;
            prevSnap = this;
            // The cast drops the fraction, so a routeStep of 2.7 starts at route 2;
            // RouteManager.Instance must already be set here.
            RouteManager.Instance.startAtIndex = (int)routeStep;

        }

        public void UnSnap()
        {
            snapTo = null;
            snapped = false;
        }

        // Update is called once per frame
        public void Update() {
            if(!Application.isPlaying)
            {
                if(snapTo == this)
                {

                    // If splinePos is zero or less, the rig takes this object's own position and
                    // rotation; above zero it sits at that spline point, and its angles combine
                    // the spline direction, this rotation and 90 degrees on Y.
                    if (splinePos > 0f && spline != null)
                    {
                        playerRig.position = spline.GetPoint(splinePos);
                        playerRig.localEulerAngles = spline.GetDirection(splinePos) + transform.localRotation.eulerAngles +new Vector3(0,90f,0);
                    }
                    else{
                        playerRig.position = transform.position;
                        playerRig.localRotation = transform.localRotation;
                    }

                    playerRig.localScale = transform.localScale;
                }
            }
        }
    }
}
