/*
 * Controls a chapter-select menu with three ChapterButton children, which Awake finds by name.
 * Open and SaveReset both refresh the discoveries counter from GameSave and make every chapter
 * button recheck its lock state. The enable and disable methods set a button's allow flag and then
 * recheck it, so a change to allow reaches the collider at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace jalmebex.earth
{

    public class ChapterMenu : MonoBehaviour
    {
        ChapterButton chapter2;
        ChapterButton chapter3;
        ChapterButton chapter4;

        void Awake()
        {
            // transform.Find returns null when a child named Chapter2, Chapter3 or Chapter4 is
            // missing, and calling GetComponent on that null throws, so these names must match the
            // hierarchy.
            chapter2 = transform.Find("Chapter2").GetComponent<ChapterButton>();
            chapter3 = transform.Find("Chapter3").GetComponent<ChapterButton>();
            chapter4 = transform.Find("Chapter4").GetComponent<ChapterButton>();
        }
        public void Open()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // The counter is rewritten on every open so it includes discoveries found since the
            // last visit.
            transform.Find("Btn-Discoveries/text-counter").GetComponent<TextMeshProUGUI>().text = GameSave.Instance.TotalDiscoveriesFound().ToString();
#pragma warning restore CS0618 // Type or member is obsolete
            chapter2.CheckUnlock();
            chapter3.CheckUnlock();
            chapter4.CheckUnlock();
        }

        public void SaveReset()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            transform.Find("Btn-Discoveries/text-counter").GetComponent<TextMeshProUGUI>().text = GameSave.Instance.TotalDiscoveriesFound().ToString();
#pragma warning restore CS0618 // Type or member is obsolete
            chapter2.CheckUnlock();
            chapter3.CheckUnlock();
            chapter4.CheckUnlock();
        }

        public void EnableButtons()
        {
            EnableChapter2Button();
            EnableChapter3Button();
            EnableChapter4Button();
        }

        public void DisableButtons()
        {
            DisableChapter2Button();
            DisableChapter3Button();
            DisableChapter4Button();
        }

        public void EnableChapter2Button()
        {
            // allow is set before CheckUnlock because CheckUnlock reads it. A chapter that is
            // still locked keeps its collider off even after this call.
            chapter2.allow = true;
            chapter2.CheckUnlock();
        }

        public void EnableChapter3Button()
        {
            chapter3.allow = true;
            chapter3.CheckUnlock();
        }

        public void EnableChapter4Button()
        {
            chapter4.allow = true;
            chapter4.CheckUnlock();
        }

        public void DisableChapter2Button()
        {
            chapter2.allow = false;
            chapter2.CheckUnlock();
        }

        public void DisableChapter3Button()
        {
            chapter3.allow = false;
            chapter3.CheckUnlock();
        }

        public void DisableChapter4Button()
        {
            chapter4.allow = false;
            chapter4.CheckUnlock();
        }
    }
}
