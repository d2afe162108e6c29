/*
 * Plays an Animator "Hide" bool by comparing the player rig's squared distance from a position
 * cached at Start with the squared hide distance, so no square root is taken each frame. The
 * _showing flag makes Show and Hide act only when the state changes. Because the flag starts
 * false, the first Update that finds the rig in range runs Show, and a rig exactly at hideDistance
 * counts as in range.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class HideOnDistance : MonoBehaviour
    {
        public float hideDistance = 5;
        float hideDistanceSquared;

        Transform _playerRigTransform;
        Vector3 _myPos;
        SphereCollider _collider;

        bool _showing;

        Animator _animator;

        public bool isDiscovery;

        void Start()
        {
            hideDistanceSquared = hideDistance * hideDistance;
            _playerRigTransform = PlayerRig.Instance.transform;
            // The position is read once, so moving this object after Start does not move the point
            // the distance is measured from.
            _myPos = this.transform.position;
            _collider = GetComponent<SphereCollider>();
            _showing = false;
            _animator = GetComponent<Animator>();
        }

        void Update()
        {
            var sqrDistFromRig = (_myPos - _playerRigTransform.position).sqrMagnitude;

            if (sqrDistFromRig> hideDistanceSquared)
            {
                Hide();
            } else {
                Show();
            }
        }

        void Hide()
        {
            if (_showing)
            {
                _showing = false;
                _animator.SetBool("Hide",true);
            }
        }

        void Show()
        {
            if (!_showing)
            {
                if (isDiscovery) {
                    this.transform.parent.GetComponent<Discovery>().FaceCamera();
                }

                _showing = true;
                _animator.SetBool("Hide",false);
            }
        }


    }
}
