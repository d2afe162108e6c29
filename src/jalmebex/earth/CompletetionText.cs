/*
 * Displays a localized string with the completion percentage put in place of the [XX] marker, and
 * re-renders only when that percentage changes. In play mode the percent comes from GameSave and
 * the string from LanguageManager. Outside play mode the percent is fixed at 100 and the existing
 * text is reused.
 */
using System;
using TMPro;
using UnityEngine;

namespace jalmebex.earth
{
    public class CompletetionText : LanguageSelector
    {
        private int percent;

        // If play mode, it get the current completion from GameSave.
        // If editing, it fills in 100%
        private void Update()
        {
            if (Application.isPlaying)
            {
                // Comparing against the cached percent keeps SetText, with its font and kerning
                // work, off most frames.
                if (percent != GameSave.Instance.GetProgress())
                    SetText();
            }
            else if(percent != 100)
            {
                SetText();
            }
        }

        public override void SetText()
        {
            if (Application.isPlaying)
                percent = GameSave.Instance.GetProgress();
            else
                percent = 100;

            if (kerningMultiplier == null)
                PopulateKerningMultiplier();

            // Outside play mode theText keeps the value it already holds.
            if (Application.isPlaying)
                theText = LanguageManager.Instance.GetText(contentType, stringId);

            if (text == null)
                text = GetComponent<TMP_Text>();
            
            text.font = LanguageManager.GetFontAsset(fontWeight);
            // For example, with progress 42 a string "Done [XX]%" becomes "Done 42%".
            text.text = theText.Replace("[XX]", percent.ToString());

            UpdateKerning();
        }
    }
}
