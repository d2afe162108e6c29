/*
 * Otter variant of the lasso interaction. It saves the close range and drag point left by the base
 * Awake and swaps in intro values with UseIntroValues. UseSavedValues restores the saved values.
 * Lock-release tracking is reported under the Otter label.
 */
using UnityEngine;
using jalmebex;

namespace jalmebex.earth
{
    public class OtterLassoInteraction : LassoInteraction
    {
        private float _savedCloseRange;
        private Transform _savedDragPoint;
        private const string _trackingLabel = "Otter";
        [SerializeField]
        private float _introCloseRange = 0.05f;
        [SerializeField]
        private Transform _introDragPoint;

        protected override void Awake()
        {
            base.Awake();
            _savedCloseRange = _closeRange;
            _savedDragPoint = _dragPoint;
        }

        public void UseIntroValues()
        {
            _closeRange = _introCloseRange;
            // With no intro drag point set, the saved one is kept, so only the close range
            // changes.
            _dragPoint = _introDragPoint != null ? _introDragPoint : _savedDragPoint;
        }

        public void UseSavedValues()
        {
            _closeRange = _savedCloseRange;
            _dragPoint = _savedDragPoint;
        }

        public override void TrackLockReleased(float lockTime)
        {
            Tracking.TrackCreatureLassoed(_trackingLabel, lockTime);
        }
    }
}
