/*
 * Each frame eases this object toward the player's selector beam. If a ray of up to 8 units along
 * the beam hits something with a Kelp component, the object moves toward the hit point. If the ray
 * hits nothing, it moves toward the point on the beam nearest to it. A hit on anything without
 * Kelp leaves it where it is.
 */
using UnityEngine;
using jalmebex;

namespace jalmebex
{
    public class PushBeamKelpInteraction : MonoBehaviour {

        void Update() {
            Vector3 kelpPosition = transform.position;
            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;
            Vector3 beamStart = selectorBeam.RayStartPoint;
            Vector3 beamEnd = selectorBeam.RayEndPoint;
            Vector3 closestPointOnBeam = MathUtil.ClosestPointOnLine(kelpPosition, beamStart, beamEnd);
            float beamLength = 8;
            RaycastHit hitInfo;
            bool beamRaycast = Physics.Raycast(beamStart, beamEnd - beamStart, out hitInfo, beamLength);
            if (beamRaycast)
            {
                if (hitInfo.transform.GetComponent<Kelp>())
                {
                    // A factor of 2 * deltaTime covers about 3% of the remaining gap per frame at
                    // 60 fps, so the motion slows as the target nears.
                    transform.position = Vector3.Lerp(transform.position, hitInfo.point, 2 * Time.deltaTime);
                }
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, closestPointOnBeam, 2 * Time.deltaTime);
            }
        }
    }
}
