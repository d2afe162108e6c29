/*
 * Keeps one persistent instance that holds progress and settings in PlayerPrefs. Awake loads the
 * saved state, picks a language from the Android device locale when none is saved, sets a default
 * subtitle mode, and passes the language to LanguageManager. Discoveries and audio icons are bool
 * arrays packed as bit fields into single ints. Load also copies the unlocked chapter into
 * ChapterManager, so that instance must already exist. GetProgress turns chapters, discoveries and
 * icons into a 0 to 100 percentage.
 */
using UnityEngine;

// Singleton for tracking discoveries and doing disk saving.

namespace jalmebex.earth
{
    public class GameSave : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys. Changing one makes previously saved values unreadable.
        /// </summary>
        public const string AUDIOICONS = "AUDIOICONS";
        public const string DISCOVERIES = "DISCOVERIES";
        public const string CHAPTERS = "CHAPTERS";
        public const string LANGUAGE = "LANGUAGE";
        public const string COMPLETED = "COMPLETED";
        public const string VOICEOVEROFF = "VOICEOVEROFF";
        public const string SUBTITLEOFF = "SUBTITLEOFF";

        /// <summary>
        /// Only the first GameSave to wake sets this. Later copies destroy themselves.
        /// </summary>
        private static GameSave _instance;
        public static GameSave Instance { get { return _instance; } }

        /// <summary>
        /// Six discoveries and four audio icons are fixed in Awake. A bit field holds them, and
        /// indices above 30 would not fit in an int.
        /// </summary>
        bool[] _discoveries;
        bool[] _audioIcons;
        /// <summary>
        /// When true, the IsDiscoveryFound and IsAudioIconFound queries report everything as found.
        /// </summary>
        private bool UnLockAll;

        public int maxChapterUnlock;
        public int languageID;

        bool _completed;

        /// <summary>
        /// subtitleOff holds 1 or 2, or 0 when nothing is saved. ToggleSubtitles reports 1 as
        /// subtitles off.
        /// </summary>
        public bool voiceOverOff;
        public int subtitleOff;

        #region Flow

        private void Awake()
        {
            if (_instance != null)
            {
                // Returns before the arrays or Load run, so a duplicate never touches saved state.
                DestroyImmediate(this.gameObject);
                return;
            }

            _instance = this;

            _discoveries = new bool[6];
            _audioIcons = new bool[4];

            // Load runs before language detection, so a saved language (non-zero) wins over the
            // device locale.
            Load();

            //Language Settings
            if (languageID == 0)
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so 0 means no language chosen
                // yet. Locales not listed get language 1.
                switch(GetLocaleCode())
                {
                    case "ja_JP":
                        languageID = 2;
                        break;
                    
                    case "ko_KR":
                        languageID = 3;
                        break;

                    case "de_DE":
                    case "de_AT":
                    case "de_BE":
                    case "de_CH":
                    case "de_LI":
                    case "de_LU":
                        languageID = 4;
                        break;

                    case "fr_FR":
                    case "fr_BE":
                    case "fr_LU":
                    case "fr_CH":
                        languageID = 5;
                        break;

                    case "es_ES":
                    case "es_IC":
                        languageID = 6;
                        break;

                    case "en_US":
                        languageID = 7;
                        break;

                    case "fr_CA":
                        languageID = 8;
                        break;

                    case "it_IT":
                    case "it_IM":
                    case "it_CM":
                        languageID = 9;
                        break;

                    case "es_US":
                    case "es_AR":
                    case "es_BO":
                    case "es_CL":
                    case "es_CR":
                    case "es_CU":
                    case "es_DO":
                    case "es_DR":
                    case "es_EC":
                    case "es_SV":
                    case "es_HN":
                    case "es_MX":
                    case "es_NI":
                    case "es_PA":
                    case "es_PY":
                    case "es_PE":
                    case "es_PR":
                    case "es_UY":
                    case "es_VE":
                        languageID = 10;
                        break;

                    default:
                        languageID = 1;
                        break;
                }
            }

            // With no saved subtitle mode, languages 1 and 7 get 2 and all others get 1. The
            // choice is not written to PlayerPrefs here.
            if (subtitleOff == 0)
            {
                if (languageID == 1 || languageID == 7)
                {
                    subtitleOff = 2;
                }
                else
                {
                    subtitleOff = 1;
                }
            }
            // LanguageManager uses a zero-based index. Example: languageID 4 becomes 3.
            LanguageManager.language = languageID - 1;
        }

        private string GetLocaleCode()
        {
            // Fallback used when the Java Locale class or the default locale cannot be obtained.
            string localeCode = "en_GB";

            // Get device locale data from android.
            using (AndroidJavaClass javaLocaleClass = new AndroidJavaClass("java.util.Locale"))
            {
                if (javaLocaleClass != null)
                {
                    // The using blocks dispose the Java references. Example result: language "de"
                    // and country "AT" give "de_AT".
                    using (AndroidJavaObject localeObj = javaLocaleClass.CallStatic<AndroidJavaObject>("getDefault"))
                    {
                        if (localeObj != null)
                        {
                            string language = localeObj.Call<string>("getLanguage");
                            string country = localeObj.Call<string>("getCountry");
                            localeCode = language + "_" + country;
                        }
                    }
                }
            }
            return localeCode;
        }

        void Start()
        {
            // Registered in Start, not in Awake, so the GameEventManager instance is looked up
            // after all Awakes.
            GameEventManager.Instance.RegisterListener("GameComplete", GameComplete);
        }

        /// <summary>
        /// Writes the pref but does not call Save, so it is flushed by the next PlayerPrefs.Save.
        /// </summary>
        public void SetMaxChapter(int chapter)
        {
            maxChapterUnlock = chapter;
            PlayerPrefs.SetInt(CHAPTERS, chapter);
        }

        /// <summary>
        /// Sets the completed flag so GetProgress returns 100 from now on.
        /// </summary>
        void GameComplete()
        {
            allChaptersCompleted = true;
            PlayerPrefs.SetInt(COMPLETED, 1);
            Save();
        }

        #endregion

        private bool allChaptersCompleted;

        #region Discoveries

        /// <summary>
        /// Counts set flags. It reads the in-memory array, which Load or FoundDiscovery keeps up to
        /// date.
        /// </summary>
        public int TotalDiscoveriesFound()
        {
            int total = 0;
            for (int i = 0; i < _discoveries.Length; ++i)
            {
                if (_discoveries[i])
                    total++;
            }
            return total;
        }

        public int TotalAudioIconsFound()
        {
            int total = 0;
            for (int i = 0; i < _audioIcons.Length; ++i)
            {
                if (_audioIcons[i])
                    total++;
            }
            return total;
        }

        /// <summary>
        /// Returns true only on the first find of a valid id and saves at once. Repeated or
        /// too-large ids return false and change nothing.
        /// </summary>
        public bool FoundDiscovery(int id)
        {
            if (id < _discoveries.Length && !_discoveries[id])
            {
                _discoveries[id] = true;
                SaveDiscovery();
                return true;
            }
            return false;
        }

        public bool FoundAudioIcon(int id)
        {
            if (id < _audioIcons.Length && !_audioIcons[id])
            {
                _audioIcons[id] = true;
                SaveAudioIcons();
                return true;
            }
            return false;
        }

        public void SetLanguage(int id)
        {
            languageID = id;
            PlayerPrefs.SetInt(LANGUAGE, languageID);
        }

        /// <summary>
        /// Unlike FoundDiscovery, this has no range check on id.
        /// </summary>
        public bool IsDiscoveryFound(int id)
        {
            if (UnLockAll) { return true; }
            return _discoveries[id];
        }

        public bool IsAudioIconFound(int id)
        {
            if (UnLockAll) { return true; }
            return _audioIcons[id];
        }

        #endregion

        #region Saving

        /// <summary>
        /// Packs flag i into bit i. Example: discoveries 0 and 2 found give 1 + 4 = 5.
        /// </summary>
        void SaveDiscovery()
        {
            int val = 0;
            for (int i = 0; i < _discoveries.Length; ++i)
            {
                if (_discoveries[i])
                    val += 1 << i;
            }
            PlayerPrefs.SetInt(DISCOVERIES, val);
            Save();
        }

        void SaveAudioIcons()
        {
            int val = 0;
            for (int i = 0; i < _audioIcons.Length; ++i)
            {
                if (_audioIcons[i])
                    val += 1 << i;
            }
            PlayerPrefs.SetInt(AUDIOICONS, val);
            Save();
        }

        /// <summary>
        /// Clears progress keys and reloads, so the arrays and chapter mirror return to empty.
        /// Language, voice-over and subtitle prefs are kept.
        /// </summary>
        public void ResetData()
        {
            _completed = false;
            PlayerPrefs.SetInt(DISCOVERIES, 0);
            PlayerPrefs.SetInt(CHAPTERS, 0);
            PlayerPrefs.SetInt(COMPLETED, 0);
            PlayerPrefs.SetInt(AUDIOICONS, 0);
            allChaptersCompleted = false;
            Save();
            Load();
        }

        /// <summary>
        /// Chapters give 15 each for up to 4 chapters (60), icons give 2.5 each (10), and the
        /// remaining 30 is split across six discoveries at 5 each. Example: maxChapterUnlock 3 with
        /// 2 discoveries and 1 icon gives 30 + 10 + 2.5 = 42.5, returned as 42.
        /// </summary>
        public int GetProgress()
        {
            
            if(allChaptersCompleted)
            {
                return 100;
            }

            int chapterVal = 15;
            float audioIconPer = 2.5f;
            float discoveryPerc = ((100 - ((chapterVal * 4) + (4 * audioIconPer))) / _discoveries.Length);// 4 is the total chapters which unlock discoveries    
            int chapterCount = 0;
            // Chapter 1 or lower counts 0. Values 2 to 4 count one less than the chapter.
            if (maxChapterUnlock >= 2 && maxChapterUnlock < 6)
            {
                chapterCount = maxChapterUnlock-1;
            }
            // Chapter 5 and above is capped at 4 counted chapters.
            if (maxChapterUnlock >= 5)
            {
                chapterCount = 4;
            }
            float progress = chapterCount * chapterVal;

            if (progress < 0)
                progress = 0;

            progress+=discoveryPerc*TotalDiscoveriesFound();
            

            progress+=audioIconPer*TotalAudioIconsFound();

            if (progress > 100) 
                progress = 100;

            // Reaching more than 99 sets the flag in memory only, so later calls return 100
            // without needing the COMPLETED key.
            if(progress > 99)
            {
                allChaptersCompleted = true;
            }

            return (int)Mathf.Floor(progress);
        }

        /// <summary>
        /// Stores the new value (1 means voice-over off) before flipping the field. Tracking
        /// receives whether voice-over is now on.
        /// </summary>
        public void ToggleVoiceOver()
        {
            if (voiceOverOff) {
                PlayerPrefs.SetInt(VOICEOVEROFF, 0);
            }else{
                PlayerPrefs.SetInt(VOICEOVEROFF, 1);
            }
            voiceOverOff = !voiceOverOff;
            Tracking.TrackToggledVO(!voiceOverOff);
            Save();
        }

        /// <summary>
        /// Flips between 1 and 2. A 0 from an unset pref also lands on 1.
        /// </summary>
        public void ToggleSubtitles()
        {
            if (subtitleOff == 1)
            {
                PlayerPrefs.SetInt(SUBTITLEOFF, 2);
                subtitleOff = 2;
            }
            else
            {
                PlayerPrefs.SetInt(SUBTITLEOFF, 1);
                subtitleOff = 1;
            }

            Tracking.TrackToggledSubtitles(subtitleOff == 1);
            Save();
        }

        void Save()
        {
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Unpacks bit i into flag i. It is the reverse of SaveDiscovery and SaveAudioIcons.
        /// Missing keys read as 0, so everything starts unfound.
        /// </summary>
        public void Load()
        {
            int val = PlayerPrefs.GetInt(DISCOVERIES);
            for (int i = 0; i < _discoveries.Length; ++i)
            {
                _discoveries[i] = ((val >> i) & 1) > 0;
            }

            int val2 = PlayerPrefs.GetInt(AUDIOICONS);
            for (int i = 0; i < _audioIcons.Length; ++i)
            {
                _audioIcons[i] = ((val2 >> i) & 1) > 0;
            }

            voiceOverOff = PlayerPrefs.GetInt(VOICEOVEROFF) == 1 ? true : false;
            subtitleOff = PlayerPrefs.GetInt(SUBTITLEOFF);
            maxChapterUnlock = PlayerPrefs.GetInt(CHAPTERS);
            allChaptersCompleted = PlayerPrefs.GetInt(COMPLETED) == 1 ? true : false;
            // Keeps ChapterManager in step with the saved chapter. Load throws if that instance
            // does not exist yet.
            ChapterManager.Instance.MaxChapterUnlock = maxChapterUnlock;
            // Read last, and Awake then replaces 0 with the detected locale language.
            languageID = PlayerPrefs.GetInt(LANGUAGE);
        }

        #endregion
    }
}
