/*
 * Holds an inspector-set delay, animation name and play flags, and caches the object's Animator at
 * Awake; nothing here plays it.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class AnimationTrigger : MonoBehaviour
    {
        protected Animator _animator;
        [SerializeField] protected float _delayBy;
        [SerializeField] protected string _animName;
        protected bool _allowPlay;
        protected bool _playing;
        void Awake()
        {
            // Null when no Animator is attached.
            _animator = GetComponent<Animator>();
        }
    }
}
