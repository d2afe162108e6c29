/*
 * Shows one chapter panel as locked or unlocked by comparing its ChapterNumber with
 * ChapterManager's highest unlocked chapter. It swaps the panel sprite, the lock icon and the
 * collider to match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace jalmebex.earth
{
    public class ChapterButton : MonoBehaviour
    {

        public Sprite UnlockImage;
        Sprite DefaultSprite;
        Image panelImage;
        Image panelLock;
        public int ChapterNumber;

        [SerializeField]
        private Collider _collider;

        public bool allow;

        void Awake()
        {
            // Keeps the sprite assigned in the scene so a later CheckUnlock can restore it for a
            // locked chapter.
            panelImage = transform.Find("Elements/PanelImage").GetComponent<Image>();
            DefaultSprite = panelImage.sprite; 
        }
        public void CheckUnlock()
        {
            panelLock = transform.Find("Elements/PanelLock").GetComponent<Image>();

            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            // With MaxChapterUnlock 3, chapters 2 and 3 unlock and chapter 4 stays locked. The
            // collider is on only when a chapter is unlocked and allow is set, so a locked chapter
            // cannot be clicked whatever allow says.
            if (ChapterManager.Instance.MaxChapterUnlock >= ChapterNumber)
            {
                panelImage.sprite = UnlockImage;
                panelLock.enabled = false;
                _collider.enabled = allow;
            }
            else
            {
                panelImage.sprite = DefaultSprite;
                panelLock.enabled = true;
                _collider.enabled = false;
            }
        }
    }
}
