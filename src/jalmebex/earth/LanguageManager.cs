/*
 * Holds the localized subtitle, UI and credit strings and the font assets and kerning for each
 * language, all chosen by the static language index. CollectText reads three CSV sheets through
 * CSVReader into per-language arrays, then packs them into jagged tables indexed [language][id].
 * Lookups build these tables on first use. The static accessors find the scene's manager when no
 * instance is set yet. LanguageChanged saves the choice, refreshes every registered
 * LanguageSelector and has SubtitleManager re-split its current subtitle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
	[ExecuteInEditMode]
    public class LanguageManager : MonoBehaviour
    {
		/// <summary>
		/// Current language index shared by every lookup here and in LanguageSelector and
		/// SubtitleManager; values 0 to 9 match the table slots filled in CollectText, and Fonts
		/// needs an entry at this index.
		/// </summary>
		public static int language = 0;

		public LanguageFonts[] Fonts;
		/// <summary>
		/// Filled in Start with ten names in the same order as the text tables.
		/// </summary>
		public static string[] LanguageNames;
		/// <summary>
		/// Selectors refreshed on a language change; AddSelector keeps duplicates out and
		/// LevelReloaded drops destroyed ones.
		/// </summary>
		public static List<LanguageSelector> selectors;

		/// <summary>
		/// Per-language string arrays; the Load methods replace them with fresh arrays read from
		/// CSV each time CollectText runs, so values set in the Inspector are overwritten then.
		/// </summary>
		public string[] EnglishSubtitles;
		public string[] JapaneseSubtitles;
		public string[] KoreanSubtitles;
		public string[] GermanSubtitles;
		public string[] FrenchSubtitles;
		public string[] SpanishSubtitles;
		public string[] USEnglishSubtitles;
		public string[] CanadianFrenchSubtitles;
		public string[] ItalianSubtitles;
		public string[] LatAmSubtitles;
		public string[] RussianSubtitles;

		public string[] EnglishUI;
		public string[] JapaneseUI;
		public string[] KoreanUI;
		public string[] GermanUI;
		public string[] FrenchUI;
		public string[] SpanishUI;
		public string[] USEnglishUI;
		public string[] CanadianFrenchUI;
		public string[] ItalianUI;
		public string[] LatAmUI;
		public string[] RussianUI;

		public string[] EnglishCredits;
		public string[] JapaneseCredits;
		public string[] KoreanCredits;
		public string[] GermanCredits;
		public string[] FrenchCredits;
		public string[] SpanishCredits;
		public string[] USEnglishCredits;
		public string[] CanadianFrenchCredits;
		public string[] ItalianCredits;
		public string[] LatAmCredits;
		public string[] RussianCredits;

		/// <summary>
		/// Jagged tables [language][id] built by CollectText; ui still being null is the signal
		/// that they have not been built.
		/// </summary>
		string[][] subtitles;
		string[][] ui;
		string[][] credits;

		/// <summary>
		/// The setter is public so the static helpers can store the manager they find with
		/// FindObjectOfType.
		/// </summary>
		public static LanguageManager Instance { get { return _instance; } set { _instance = value; } }
		static LanguageManager _instance = null;

		void Start()
		{
			// Start sets the instance, but the static helpers also look one up themselves when it
			// is still null.
			_instance = this;
			LanguageNames = new string[10];
			LanguageNames[0] = "English";
			LanguageNames[1] = "Japenese";
			LanguageNames[2] = "Korean";
			LanguageNames[3] = "German";
			LanguageNames[4] = "French";
			LanguageNames[5] = "Spanish";
			LanguageNames[6] = "US English";
			LanguageNames[7] = "Canadian French";
			LanguageNames[8] = "Italian";
			LanguageNames[9] = "Latin American";
		}

		/// <summary>
		/// An id of -1 means no string and returns empty before any manager is needed; if no
		/// manager is found, Instance stays null and the next call throws.
		/// </summary>
		public static string EditorText(ContentType contentType, int id)
        {
			if (id == -1) return string.Empty;
			if (Instance == null)
			{
				Instance = FindObjectOfType<LanguageManager>();
			}
			return Instance.GetText(contentType, id);
		}

		public static int TotalText(ContentType contentType)
        {
			if (Instance == null)
			{
				Instance = FindObjectOfType<LanguageManager>();
			}
			return Instance.GetTotal(contentType);
		}

		/// <summary>
		/// Regular and any other weight not listed fall to the default and get StandardBOK.
		/// </summary>
		public static TMPro.TMP_FontAsset GetFontAsset(FontWeight fontWeight)
		{
			if (Instance == null)
			{
				Instance = FindObjectOfType<LanguageManager>();
			}

			switch(fontWeight)
			{
				case FontWeight.Bold:
					return Instance.Fonts[language].Bold;
				case FontWeight.Medium:
					return Instance.Fonts[language].Medium;
				case FontWeight.MediumOnTop:
					return Instance.Fonts[language].MediumOnTop;
				case FontWeight.Subtitle:
					return Instance.Fonts[language].Subtitle;
                default:
                    return Instance.Fonts[language].StandardBOK;
			}
		}

        /// <summary>
        /// MediumOnTop shares MediumKerning with Medium; Subtitle, Regular and any other weight use
        /// StandardKerning.
        /// </summary>
        public static float GetFontKerning(FontWeight fontWeight)
        {
            if (Instance == null)
            {
                Instance = FindObjectOfType<LanguageManager>();
            }

            switch (fontWeight)
            {
                case FontWeight.Bold:
                    return Instance.Fonts[language].BoldKerning;
                case FontWeight.Medium:
                    return Instance.Fonts[language].MediumKerning;
                case FontWeight.MediumOnTop:
                    return Instance.Fonts[language].MediumKerning;
                default:
                    return Instance.Fonts[language].StandardKerning;
            }
        }

        /// <summary>
        /// Writes the same fields GetFontKerning reads, so setting MediumOnTop also changes Medium
        /// for the current language.
        /// </summary>
        public static void SetFontKerning(FontWeight fontWeight, float value)
        {
            if (Instance == null)
            {
                Instance = FindObjectOfType<LanguageManager>();
            }

            switch (fontWeight)
            {
                case FontWeight.Bold:
                    Instance.Fonts[language].BoldKerning = value;
                    break;
                case FontWeight.Medium:
                    Instance.Fonts[language].MediumKerning = value;
                    break;
                case FontWeight.MediumOnTop:
                    Instance.Fonts[language].MediumKerning = value;
                    break;
                default:
                    Instance.Fonts[language].StandardKerning = value;
                    break;
            }
        }

		/// <summary>
		/// Credit, and any content type not listed, falls to the default and counts the credits
		/// table.
		/// </summary>
		public int GetTotal(ContentType contentType)
		{
			if (ui == null) CollectText();

			switch (contentType)
            {
				case ContentType.Subtitle:
					return subtitles[language].Length;
				case ContentType.UI:
					return ui[language].Length;
				default:
					return credits[language].Length;
			}
		}

		/// <summary>
		/// Example: language 3 and UI id 12 return GermanUI[12], the German (de) cell of the
		/// thirteenth UI row. An id outside the table throws IndexOutOfRangeException.
		/// </summary>
		public string GetText(ContentType contentType, int id)
        {
			if (id == -1) return string.Empty;
			if (ui == null) CollectText();

			switch(contentType)
            {
				case ContentType.Subtitle:
					return subtitles[language][id];
				case ContentType.UI:
					return ui[language][id];
				default:
					return credits[language][id];
			}
		}

		/// <summary>
		/// Loading must come before packing: the Load methods assign new arrays, so packing first
		/// would leave the tables pointing at the old ones.
		/// </summary>
		public void CollectText()
		{
			LoadSubtitles();
			LoadUI();
			LoadCredits();

			// Exactly ten slots, so language must stay in 0 to 9.
			subtitles = new string[10][];
			ui = new string[10][];
			credits = new string[10][];

			subtitles[0] = EnglishSubtitles;
			subtitles[1] = JapaneseSubtitles;
			subtitles[2] = KoreanSubtitles;
			subtitles[3] = GermanSubtitles;
			subtitles[4] = FrenchSubtitles;
			subtitles[5] = SpanishSubtitles;
			subtitles[6] = USEnglishSubtitles;
			subtitles[7] = CanadianFrenchSubtitles;
			subtitles[8] = ItalianSubtitles;
			subtitles[9] = LatAmSubtitles;

			ui[0] = EnglishUI;
			ui[1] = JapaneseUI;
			ui[2] = KoreanUI;
			ui[3] = GermanUI;
			ui[4] = FrenchUI;
			ui[5] = SpanishUI;
			ui[6] = USEnglishUI;
			ui[7] = CanadianFrenchUI;
			ui[8] = ItalianUI;
			ui[9] = LatAmUI;

			credits[0] = EnglishCredits;
			credits[1] = JapaneseCredits;
			credits[2] = KoreanCredits;
			credits[3] = GermanCredits;
			credits[4] = FrenchCredits;
			credits[5] = SpanishCredits;
			credits[6] = USEnglishCredits;
			credits[7] = CanadianFrenchCredits;
			credits[8] = ItalianCredits;
			credits[9] = LatAmCredits;
		}

		/// <summary>
		/// Stepping i back after RemoveAt re-checks the element that shifted into slot i. Example:
		/// [A, null, null, B] removes at index 1 twice and ends as [A, B]. Throws if AddSelector
		/// was never called, since the list is still null.
		/// </summary>
		public void LevelReloaded()
        {
			for (int i = 0; i < selectors.Count; i++)
            {
				if (selectors[i] == null)
                {
					selectors.RemoveAt(i);
					i--;
                }
            }
        }

		/// <summary>
		/// Creates the list on first use and compares by reference, so a selector already
		/// registered is not added again.
		/// </summary>
		public static void AddSelector(LanguageSelector selector)
        {
			if (selectors == null) selectors = new List<LanguageSelector>();
			bool found = false;
			for (int i = 0; i < selectors.Count; i++)
            {
				if (selectors[i] == selector)
                {
					found = true;
					break;
                }
            }

			if (!found) selectors.Add(selector);
		}
        
		/// <summary>
		/// Each CSV row is one string id and each language column holds that id's text, so all ten
		/// arrays share one length and an id valid in one language is valid in every one. A row
		/// missing one of these column keys makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		void LoadUI()
        {
			List<Dictionary<string, object>> data = CSVReader.Read("UI");
			int total = data.Count;
			EnglishUI = new string[total];
			JapaneseUI = new string[total];
			KoreanUI = new string[total];
			GermanUI = new string[total];
			FrenchUI = new string[total];
			SpanishUI = new string[total];
			USEnglishUI = new string[total];
			CanadianFrenchUI = new string[total];
			ItalianUI = new string[total];
			LatAmUI = new string[total];

			for (int i = 0; i < total; i++)
			{
				JapaneseUI[i] = (string)data[i]["Japanese (ja)"];
				KoreanUI[i] = (string)data[i]["Korean (ko)"];
				// English comes from the en-GB source column, which LookUpStringID also matches
				// against.
				EnglishUI[i] = (string)data[i]["Source Text (en-GB)"];
				GermanUI[i] = (string)data[i]["German (de)"];
				FrenchUI[i] = (string)data[i]["French (fr)"];
				SpanishUI[i] = (string)data[i]["Spanish (es)"];
				USEnglishUI[i] = (string)data[i]["US English (en-US)"];
				CanadianFrenchUI[i] = (string)data[i]["Canadian French (fr-CA)"];
				ItalianUI[i] = (string)data[i]["Italian (it)"];
				LatAmUI[i] = (string)data[i]["LatAm Spanish (es-419)"];
			}
		}

		void LoadCredits()
        {
			// Same row and column layout as LoadUI, read from the credits sheet.
			List<Dictionary<string, object>> data = CSVReader.Read("credits");
			int total = data.Count;
			EnglishCredits = new string[total];
			JapaneseCredits = new string[total];
			KoreanCredits = new string[total];
			GermanCredits = new string[total];
			FrenchCredits = new string[total];
			SpanishCredits = new string[total];
			USEnglishCredits = new string[total];
			CanadianFrenchCredits = new string[total];
			ItalianCredits = new string[total];
			LatAmCredits = new string[total];

			for (int i = 0; i < total; i++)
			{
				JapaneseCredits[i] = (string)data[i]["Japanese (ja)"];
				KoreanCredits[i] = (string)data[i]["Korean (ko)"];
				EnglishCredits[i] = (string)data[i]["Source Text (en-GB)"];
				GermanCredits[i] = (string)data[i]["German (de)"];
				FrenchCredits[i] = (string)data[i]["French (fr)"];
				SpanishCredits[i] = (string)data[i]["Spanish (es)"];
				USEnglishCredits[i] = (string)data[i]["US English (en-US)"];
				CanadianFrenchCredits[i] = (string)data[i]["Canadian French (fr-CA)"];
				ItalianCredits[i] = (string)data[i]["Italian (it)"];
				LatAmCredits[i] = (string)data[i]["LatAm Spanish (es-419)"];
			}
		}
		void LoadSubtitles()
		{
            // Row indexes here are the string ids that ClipSubLink.stringID refers to.
            List<Dictionary<string, object>> data = CSVReader.Read("subtitles");
			int total = data.Count;
			EnglishSubtitles = new string[total];
			JapaneseSubtitles = new string[total];
			KoreanSubtitles = new string[total];
			GermanSubtitles = new string[total];
			FrenchSubtitles = new string[total];
			SpanishSubtitles = new string[total];
			USEnglishSubtitles = new string[total];
			CanadianFrenchSubtitles = new string[total];
			ItalianSubtitles = new string[total];
			LatAmSubtitles = new string[total];

			for (int i = 0; i < total; i++)
			{
				JapaneseSubtitles[i] = (string)data[i]["Japanese (ja)"];
				KoreanSubtitles[i] = (string)data[i]["Korean (ko)"];
				EnglishSubtitles[i] = (string)data[i]["Source Text (en-GB)"];
				GermanSubtitles[i] = (string)data[i]["German (de)"];
				FrenchSubtitles[i] = (string)data[i]["French (fr)"];
				SpanishSubtitles[i] = (string)data[i]["Spanish (es)"];
				USEnglishSubtitles[i] = (string)data[i]["US English (en-US)"];
				CanadianFrenchSubtitles[i] = (string)data[i]["Canadian French (fr-CA)"];
				ItalianSubtitles[i] = (string)data[i]["Italian (it)"];
				LatAmSubtitles[i] = (string)data[i]["LatAm Spanish (es-419)"];
			}
		}
		
		//Save language preference and update UI
		public void LanguageChanged()
        {
			// The saved value is one-based: language 0 is stored as 1. The save comes first, then
			// selectors are refreshed, then the running subtitle is re-split.
			GameSave.Instance.SetLanguage(language + 1);
			UpdateSelectors();
			SubtitleManager.Instance.LanguageChange();
		}

		/// <summary>
		/// up = true moves to the lower index. Wrapping uses the table length of ten: from 0 going
		/// up gives 9, and from 9 going down gives 0. The subtitles table must already be built or
		/// the Length read throws. This path does not save the choice.
		/// </summary>
		private void ToggleLanguage(bool up = false)
		{
			if (up == true)
			{
				--language;
				
			}
			else
			{
				++language;
			}

			if (language < 0)
			{
				language = subtitles.Length - 1;
			}
            if (language >= subtitles.Length)
            {
				language = 0;
            }

			UpdateSelectors();
			// Subtitles are only re-split while the game is playing.
			if (Application.isPlaying) SubtitleManager.Instance.LanguageChange();
		}

		/// <summary>
		/// Returns the first row whose English text matches exactly. Text with no match returns 0,
		/// the same id as the first row. It reads the English arrays directly, so they must already
		/// hold values, loaded or serialized.
		/// </summary>
		public static int LookUpStringID(ContentType contentType, string text)
        {
			if (Instance == null)
			{
				Instance = FindObjectOfType<LanguageManager>();
			}

			if (contentType == ContentType.Subtitle)
            {
				for (int i = 0; i < Instance.EnglishSubtitles.Length; i++)
                {
                    if (Instance.EnglishSubtitles[i] == text) return i;
                }
            }

            if (contentType == ContentType.UI)
            {
                for (int i = 0; i < Instance.EnglishUI.Length; i++)
                {
                    if (Instance.EnglishUI[i] == text) return i;
                }
            }

            if (contentType == ContentType.Credit)
            {
                for (int i = 0; i < Instance.EnglishCredits.Length; i++)
                {
                    if (Instance.EnglishCredits[i] == text) return i;
                }
            }

            return 0;
        }

		/// <summary>
		/// In edit mode, or before any selector has registered, the list is rebuilt from every
		/// LanguageSelector in the scene; in play mode the registered list is used. Entries for
		/// destroyed selectors are skipped.
		/// </summary>
		public static void UpdateSelectors()
        {
			if (selectors == null || !Application.isPlaying)
			{
				selectors = new List<LanguageSelector>();

				LanguageSelector[] _temp = FindObjectsOfType<LanguageSelector>();

				for (int i = 0; i < _temp.Length; i++)
                {
					AddSelector(_temp[i]);
                }
			}

			for (int i = 0; i < selectors.Count; i++)
            {
				if (selectors[i] != null) selectors[i].SetText();
            }
        }
	}

	/// <summary>
	/// One font set per language; the kerning factors default to 1, which leaves spacing unchanged
	/// when LanguageSelector.UpdateKerning multiplies them in.
	/// </summary>
	[System.Serializable]
	public class LanguageFonts
    {
		public string name;
		public TMPro.TMP_FontAsset StandardBOK;
		public TMPro.TMP_FontAsset Medium;
		public TMPro.TMP_FontAsset Bold;
		public TMPro.TMP_FontAsset MediumOnTop;
		public TMPro.TMP_FontAsset Subtitle;
		public float StandardKerning = 1;
		public float MediumKerning = 1;
		public float BoldKerning = 1;
	}
}
