/*
 * Puts localized text, a font and letter spacing onto one TMP text component for a single string
 * id. Reset finds the id by matching the component's current text against the English strings, and
 * both Reset and Start pick a font weight from the font asset's name. Start also registers with
 * LanguageManager, so language changes call SetText. SetText fetches the string only in play mode,
 * then applies the language's font and recomputes spacing.
 */
using UnityEngine;
using TMPro;

namespace jalmebex.earth
{
	[ExecuteInEditMode]
	public class LanguageSelector : MonoBehaviour
	{
		public ContentType contentType = ContentType.UI;

		public TMP_Text text;
		public FontWeight fontWeight;

		public int stringId;
		public string theText;
		/// <summary>
		/// -99 marks the base spacing as not yet captured; Start then takes it from the component.
		/// </summary>
		public float defaultKerning = -99;
		/// <summary>
		/// Per-language spacing factor, ten entries filled with 1 when empty or missing.
		/// </summary>
		public float[] kerningMultiplier;

		void Reset()
		{
            text = GetComponent<TMP_Text>();
			stringId = LanguageManager.LookUpStringID(contentType, text.text);

			// Font names not listed leave fontWeight unchanged.
			switch (text.font.name)
			{
				case "GOTHMBOK SDF":
					fontWeight = FontWeight.Regular;
					break;
				case "GOTHMMED SDF":
					fontWeight = FontWeight.Medium;
					break;
				case "GOTHMBOL SDF":
					fontWeight = FontWeight.Bold;
					break;
                case "GOTHMMED SDF - Ontop":
                    fontWeight = FontWeight.MediumOnTop;
                    break;
                default:
					break;
			}
			defaultKerning = text.characterSpacing;
            PopulateKerningMultiplier();
            SetText();
        }

        protected void PopulateKerningMultiplier()
        {
            if (kerningMultiplier == null || kerningMultiplier.Length == 0)
            {
                kerningMultiplier = new float[10];
                for (int i = 0; i < 10; i++)
                {
                    kerningMultiplier[i] = 1.0f;
                }
            }
        }

        public float GetKerningMultiplier()
        {
            PopulateKerningMultiplier();
            return kerningMultiplier[LanguageManager.language];
        }

        public void SetKerningMultiplier(float value)
        {
            // Assumes the array is already populated; on null it throws.
            kerningMultiplier[LanguageManager.language] = value;
        }

        void Start()
		{
			text = GetComponent<TMP_Text>();
			if (defaultKerning == -99) defaultKerning = text.characterSpacing;
			LanguageManager.AddSelector(this);

            switch (text.font.name)
            {
                case "GOTHMBOK SDF":
                    fontWeight = FontWeight.Regular;
                    break;
                case "GOTHMMED SDF":
                    fontWeight = FontWeight.Medium;
                    break;
                case "GOTHMBOL SDF":
                    fontWeight = FontWeight.Bold;
                    break;
                case "GOTHMMED SDF - Ontop":
                    fontWeight = FontWeight.MediumOnTop;
                    break;
                default:
                    break;
            }
            SetText();
        }

		public void UpdateKerning()
        {
            PopulateKerningMultiplier();
            // Spacing = base × font kerning for the language × this selector's factor. Example:
            // base 2, BoldKerning 0.5, factor 1.2 gives 1.2.
            text.characterSpacing = defaultKerning * LanguageManager.GetFontKerning(fontWeight) * kerningMultiplier[LanguageManager.language];
		}

		public virtual void SetText()
        {
			if (kerningMultiplier == null) PopulateKerningMultiplier();
			//Only look up the text in play mode, otherwise keep the current text for highlighter usage
			if (Application.isPlaying)
				theText = LanguageManager.Instance.GetText(contentType, stringId);
			if (text == null)
				text = GetComponent<TMP_Text>();

			// The font is chosen from the current language and weight, so a language switch can
			// change the typeface as well as the text.
			text.font = LanguageManager.GetFontAsset(fontWeight);
            text.text = theText;
            UpdateKerning();
		}
    }
}
