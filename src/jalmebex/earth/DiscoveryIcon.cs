/*
 * A clickable discovery tile that shows a rollover label while the selector beam is over it. It
 * shows itself locked or unlocked depending on whether GameSave reports its id as found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalmebex.earth
{
    public class DiscoveryIcon : ClickInteraction
    {
        Sprite UnlockImage;
        public Sprite LockImage;
        Image Icon;
        public int id;
        Image background;
        public string chapterName;
        public string titleText;
        RolledOverLabel label;
        private Collider _collider;
        public override void Awake()
        {
            Icon = transform.Find("DiscoveryIcon").GetComponent<Image>();
            background = transform.Find("BackgroundImage").GetComponent<Image>();
            UnlockImage = background.sprite;
            // The label is looked up as a child named RolloverLabel of this icon's grandparent, so
            // the icon must sit two levels below that object.
            label = transform.parent.parent.Find("RolloverLabel").GetComponent<RolledOverLabel>();
            base.Awake();
        }

        public override void OnBeamOver()
        {
            // This check runs before the base call, so the label text is set only while IsBeamOver
            // is still false.
            if (!IsBeamOver)
            {
                label.SetText(chapterName, titleText);
            }
            base.OnBeamOver();
        }

        public override void OnBeamOff()
        {
            if (IsBeamOver)
            {
                label.RolledOff();
            }
            base.OnBeamOff();
        }

         public void CheckUnlock()
        {
            _collider = GetComponent<Collider>();

            if (GameSave.Instance.IsDiscoveryFound(id))
            {

                // An unlocked tile uses the background sprite captured in Awake, shows the icon
                // and accepts clicks. A locked tile swaps to LockImage, hides the icon and
                // disables its collider.
                background.sprite = UnlockImage;
                Icon.enabled = true;
                _collider.enabled = true;
            }
            else
            {
                background.sprite = LockImage;
                Icon.enabled = false;
                _collider.enabled = false;
            }
        }
    }
}
