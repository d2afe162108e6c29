/*
 * Turns a chain of bones toward a look target. Update copies _lookAtTarget into the target state,
 * or clears it. LateUpdate, running after animation, builds a rate-limited rotation toward the
 * target and splits its angle evenly across _frontChain.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class TestMess : MonoBehaviour
    {
        [SerializeField]
        private float _rotOffset = 0.0f;

        [SerializeField]
        private Transform _pivot;

        [SerializeField]
        private Transform[] _frontChain;

        [SerializeField]
        private Transform[] _backChain;

        [SerializeField]
        private Transform _lookAtTarget;

        /// <summary>
        /// Update rewrites this state every frame, so values passed to SetTargetPos from outside
        /// last only until the next Update.
        /// </summary>
        bool _hasTarget = false;
        Vector3 _targetPos;

        /// <summary>
        /// This is the rate limiter's memory. It is not updated while there is no target, so a new
        /// target turns from the last facing.
        /// </summary>
        Quaternion _lastTargetRot;

        float _lastRot;
        Vector3 _lastAxis;

        private void Start()
        {
            _lastTargetRot = this.transform.rotation;
            _lastRot = 0.0f;
            _lastAxis = Vector3.up;
        }

        private void Update()
        {
            if (_lookAtTarget != null)
            {
                //compute target and pass it on
                SetTargetPos(_lookAtTarget.position);
            }
            else
            {
                SetNoTarget();
            }
        }

        private void LateUpdate()
        {
            float deltaTime = Time.deltaTime;

            int nFrontBones = _frontChain.Length;

            float totAngleFront = 0;
            Vector3 frontRotAxis = this.transform.up;

            if (_hasTarget)
            {
                // The target rotation faces the target using the object's own up.
                Quaternion targetRot = Quaternion.LookRotation((_targetPos - transform.position).normalized, transform.up);

                // The rotation turns at most 300° per second toward the target.
                targetRot = Quaternion.RotateTowards(_lastTargetRot, targetRot, 300.0f * deltaTime);
                _lastTargetRot = targetRot;

                (targetRot * Quaternion.Inverse(this.transform.rotation)).ToAngleAxis(out totAngleFront, out frontRotAxis);

                // ToAngleAxis returns an angle in 0..360, and a value near 360 means no turn, so
                // it is reset to zero about up.
                if (Mathf.Approximately(totAngleFront, 360.0f))
                {
                    frontRotAxis = this.transform.up;
                    totAngleFront = 0;
                }

                // This makes the turn take the short way; for example 270° becomes -90°.
                if (totAngleFront > 180.0f)
                {
                    totAngleFront -= 360.0f;
                }
            }
            

            if (nFrontBones > 0)
            {
                // Example: 60° over 3 bones is 20° each. If each bone is a child of the previous
                // one, the turns add up and the last bone faces the full 60°.
                float rotPerBone = totAngleFront / nFrontBones;

                foreach (Transform tr in _frontChain)
                {
                    RotateBone(tr, frontRotAxis, rotPerBone);
                }
            }
            
        }

        public void SetTargetPos(Vector3 v)
        {
            _targetPos = v;
            _hasTarget = true;
        }

        public void SetNoTarget()
        {
            _hasTarget = false;
        }

        private void RotateBone(Transform tr, Vector3 worldAxis, float rot)
        {
            // Pre-multiplying applies the turn about the world axis, not the bone's local axis.
            Quaternion targetRot = Quaternion.AngleAxis(rot, worldAxis) * tr.rotation;

            tr.rotation = targetRot;
        }
    }
}
