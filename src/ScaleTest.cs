/*
 * Clicking toggles the goal between normal size and 50 times, and the factor s moves toward it
 * each frame. Keys 1 to 3 pick how s is applied: mode 1 scales this object up, and modes 2 and 3
 * shrink the player rig and widen the depth shader's falloff. Mode 2 also lowers the rig, and mode
 * 3 pulls in the camera's near clip plane. Start caches the rig position and the default falloff
 * that Reset restores on each mode change.
 */
using UnityEngine;

public class ScaleTest : MonoBehaviour {

    CalculateDepth depthShader;
    int mode = 2;
    Transform playerRig;
    Vector3 playerRigPos;
    Vector3 defaultRigPos;
    Vector3 defaultFallOff;
    float goalScale = 1;
    public float scaleval = .027f;

    // Use this for initialization
    void Start () {
        depthShader = Camera.main.GetComponent<CalculateDepth>();
 
        playerRig = GameObject.Find("PlayerRig").transform;
        playerRigPos = defaultRigPos = playerRig.position;
        defaultFallOff = depthShader.Falloff;
        Reset();
    }

    void Reset()
    {
        depthShader.Falloff = defaultFallOff;

        playerRigPos = defaultRigPos;
        playerRig.position = playerRigPos;
        playerRig.localScale = Vector3.one;

        goalScale = 1;
        s = 1;
        // With s = 1 this gives -.02 + .02 = 0, so the rig starts at height zero.
        playerRigPos.y = -s * .02f + .02f;
        playerRig.position = playerRigPos;
        Camera.main.nearClipPlane = .015f;
        transform.localScale = new Vector3(s, s, s);
    }

    float s = 1;

	// Update is called once per frame
	void Update () {

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            mode = 1;
           
            Reset();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            mode = 2;
           
            Reset();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            mode = 3;
          
            Reset();
        }

        // Mode 2, or any mode heading back to 1, eases by 5% of the remaining gap, so s goes from
        // 1 to 3.45 on the first frame toward 50. Modes 1 and 3 grow s by 5% a frame until it is
        // clamped at 50.
        if (goalScale == 1 || mode == 2)
        {
            s += (goalScale - s) * .05f;
        }
        else if (s < 50) { s *= 1.05f; }
        else { s = 50; }

        if (mode == 1)
        {
            transform.localScale = new Vector3(s, s,s);
        }
        else if (mode == 2)
        {

            // At s = 50 the falloff is 1 + 6.5 = 7.5 on each axis, and x then becomes 52.5.
            depthShader.Falloff.x = depthShader.Falloff.y = depthShader.Falloff.z = 1.0f + s * .13f;
            depthShader.Falloff.x *= 7;

            playerRigPos.y = -s * scaleval - scaleval;
            playerRig.position = playerRigPos;
            playerRig.localScale = new Vector3(1.0f / s, 1.0f / s, 1.0f / s);
        }
        else
        {
            depthShader.Falloff.x = depthShader.Falloff.y = depthShader.Falloff.z = 1.0f + s * .13f;
            depthShader.Falloff.x *= 7;

            playerRig.localScale = new Vector3(1.0f / s, 1.0f / s, 1.0f / s);
            // At s = 50 this gives .015 - .014 = .001, which keeps the plane in front of the
            // camera.
            Camera.main.nearClipPlane = .015f - s * .00028f;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (goalScale == 1)
            {
                goalScale = 50;
            }
            else
            {
                goalScale = 1;
            }


        }
	}
}
