/*
 * Shows subtitles for voiced audio clips. A clip is mapped to a subtitle string id through
 * serialized links, the localized text is split into short pages, and Update steps through the
 * pages at an interval derived from the clip length. Visibility follows the saved subtitle setting
 * (1 shows, 2 hides) and the vocal mute state, and nothing is shown while the game menu is open. A
 * language change swaps the font and re-splits the current subtitle, keeping the reading position
 * in proportion.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

namespace jalmebex.earth
{
	[System.Serializable]
	public class ClipSubLink
    {
		public AudioClip clip; //Clip to look up subtitle for
		public int stringID; //ID of the string for the clip
		public string englishText; //English Text for editor
	}

	public class SubtitleManager : MonoBehaviour
	{
		private static SubtitleManager _instance;
		public static SubtitleManager Instance { get { return _instance; } }

		[SerializeField] private int maxWordCount = 5;
		[SerializeField] private int maxLines = 2;

		private Transform background;
		private Renderer backgroundRenderer;
		private Vector3 backgroundScale;

		[SerializeField] private AudioMixer _mixer;
		public float minRot = -5f, maxRot=30f;

		private AudioClip clip;

		/// <summary>
		/// time counts seconds spent on the current page; step is how long each page stays up.
		/// </summary>
		private float time;
		private float step;
		private float totalTime;


		private string[] words;
		private string[] sentences;

		private string completeSentence;

		/// <summary>
		/// True when no subtitle is running; it starts true so nothing shows before SetText.
		/// </summary>
		private bool complete = true;

		private int sentenceNum;

		private int stringId;

		[SerializeField]
		ClipSubLink[] clipSubLinks = null;

		void Awake()
		{
			//Set up singleton
			if (_instance != null)
			{
				// A second copy destroys its object at once.
				DestroyImmediate(gameObject);
				return;
			}
			_instance = this;
		}

		Transform rotTransform;
		Transform cam, playerRig;
		Vector3 rot;
		private float defaultScale;
		Vector3 newScale;

        void Start()
		{
			//Set up subs
			background = transform.Find("Background");
			backgroundRenderer = background.GetComponent<Renderer>();
			backgroundRenderer.enabled = false;
			// Only x is changed later, per page; y and z keep these values.
			backgroundScale = background.localScale;
			text = GetComponent<TMPro.TMP_Text>();
            stringBuilder = new StringBuilder();

            //seperator for words
            wordSeparator = new char[] { ' ' };

            text.font = LanguageManager.GetFontAsset(FontWeight.Subtitle);
            text.enabled = false;

			rotTransform = transform.parent;
			defaultScale = rotTransform.localScale.x;
			cam = Camera.main.transform;
            playerRig = PlayerRig.Instance.transform;

			rot = Vector3.zero;

			// The WhaleSubtitle game event plays the next whale clip's subtitle.
			GameEventManager.Instance.RegisterListener("WhaleSubtitle", WhaleSubtitle);
		}

		int whaleSubtitleCount = 0;

		void WhaleSubtitle()
        {
            // The counter keeps rising past the end, so events after the last clip show nothing.
            if (whaleSubtitleCount < whaleAudioClips.Length)
                Instance.SetText(whaleAudioClips[whaleSubtitleCount]);
            whaleSubtitleCount++;
        }

        void Update()
		{
            // Layer 16 is reapplied whenever the object is on another layer.
            if (gameObject.layer != 16)
                gameObject.SetLayer(16, true);

			//Only show/update subtitles if the game isn't paused
			if(!GameMenu.isShowing)
            {
                //subtitle scale
                float mult = defaultScale / playerRig.localScale.x; ;
                newScale.x = newScale.y = newScale.z = mult;
                

                if (text.enabled)
                {
                    // Hides a running subtitle as soon as the setting becomes 2 or vocals are
                    // muted.
                    if (GameSave.Instance.subtitleOff == 2 || AudioManager.Instance.IsVocalMuted())
                    {
                        text.text = string.Empty;
                        text.enabled = false;
                        backgroundRenderer.enabled = false;
                    }
                }

                //enable subs if they are true and there is clip playing
                if (!text.enabled && !complete && GameSave.Instance.subtitleOff == 1 && !AudioManager.Instance.IsVocalMuted())
                {
                    text.enabled = true;
                    backgroundRenderer.enabled = true;
                }


                //if there is a word displaying on screen and a clip is playing based on the step length
                if (!complete && sentences != null)
                {
                    // Once a page has been up for step seconds, the next page replaces it; after
                    // the last page everything is hidden and complete is set.
                    if (time < step)
                        time += Time.deltaTime;
                    else
                    {
                        time = 0;
                        sentenceNum++;
                        if (sentenceNum < sentences.Length)
                        {
                            text.text = sentences[sentenceNum];
                            SetBackgroundWidth();
                        }
                        else
                        {
                            //clip is complete and subs are done
                            text.text = string.Empty;
                            text.enabled = false;
                            backgroundRenderer.enabled = false;
                            complete = true;
                        }
                    }
                }
            }

		}

		public void Pause()
        {
			// Only hides the text; page, timer and complete are kept, so Resume can show it again.
			if (!complete)
			{
				text.enabled = false;
				backgroundRenderer.enabled = false;
			}
        }

		public void Resume()
        {
			// Shows again only under the same conditions Update uses.
			if (!complete && GameSave.Instance.subtitleOff == 1 && !AudioManager.Instance.IsVocalMuted())
			{
				text.enabled = true;
				backgroundRenderer.enabled = true;
			}
		}

		void SetBackgroundWidth()
		{
			// Width follows the current page's text plus 1.5 units of padding.
			backgroundScale.x = text.preferredWidth + 1.5f;
			background.localScale = backgroundScale;
		}

		public void LanguageChange()
        {
			text.font = LanguageManager.GetFontAsset(FontWeight.Subtitle);
			if (!complete)
			{
				// Re-split with updated = true, which reuses stringId instead of looking the clip
				// up again.
				SetText(clip, true);
			}
        }

		TMPro.TMP_Text text;
		float totalClipTime;

		public AudioClip[] whaleAudioClips;

		char[] wordSeparator;

		StringBuilder stringBuilder;

		public void SetText(AudioClip clip, bool updated = false)
        {
			int wasLineCount = 0;
			if (sentences != null) wasLineCount = sentences.Length;
			//set the text to the string from the clip
			if (!updated) stringId = GetStringIDFromClip(clip);
			// An unlinked clip returns here and leaves any running subtitle untouched.
			if (stringId == -1) return;
			completeSentence = LanguageManager.Instance.GetText(ContentType.Subtitle, stringId);
            words = completeSentence.Split(wordSeparator);

			//total sentences
			float count = words.Length;
			// Example: 12 words with maxWordCount 5 give 3 lines.
			int lines = (int)Mathf.Ceil(count / maxWordCount);

			//Create a new array based on how many lines there are
			sentences = new string[words.Length];
			//Look through string and divide
			int num = 0;
            stringBuilder = new StringBuilder();

            // For every language except index 1, a newline goes before every fifth word and a page
            // closes before every tenth word. Example: 12 words give page 0 = words 1 to 9 with a
            // newline before word 5, and page 1 = words 10 to 12.
            if (LanguageManager.language != 1)
            {
                for (int i = 0; i < count; i++)
                {
                    if ((i + 1) % 10 == 0)
                    {
                        sentences[num] = stringBuilder.ToString();
                        num++;
                        stringBuilder = new StringBuilder();
                    }

                    if ((i + 1) % 5 == 0 && (i + 1) % 10 != 0)
                        stringBuilder.Append("\n");

                    stringBuilder.Append(words[i] + " ");
                }

                //for the last one that doesn't get used
                sentences[num] = stringBuilder.ToString();
            }
            else
            {
                // At index 1, each page holds two words on two lines; the decrement after the loop
                // leaves num at the last filled page.
                for (int i = 0; i < count; i += 2)
                {
                    sentences[num] = words[i] + "\n";
                    if (i < words.Length - 1)
                    {
                        sentences[num] += words[i + 1];
                    }
                    num++;
                }
                num--;
            }

			//Resizes the array
			System.Array.Resize<string>(ref sentences, num + 1);

            if (LanguageManager.language == 1)
            {
                // For index 1 the line count is twice the page count, so step below works out to
                // totalTime divided by the pages.
                lines = sentences.Length * 2;
            }
            
			//Display first word, but not if we're resetting the subtitle
			if (!updated)
			{
				sentenceNum = 0;
			}
			else
			{
				// Keeps the reading position in proportion, then clamps it. Example: page 2 of 4
				// becomes page 3 of 6.
				sentenceNum = (int)(((float)sentences.Length / wasLineCount) * sentenceNum);
				if (sentenceNum < 0) sentenceNum = 0;
				if (sentenceNum >= sentences.Length) sentenceNum = sentences.Length - 1;
			}
			if (GameSave.Instance.subtitleOff != 2 && !AudioManager.Instance.IsVocalMuted() && !GameMenu.isShowing) text.enabled = true;
			text.text = sentences[sentenceNum];
			SetBackgroundWidth();


			//Set step to the total time of the clip divided by total lines of the subtitle, multiplied by 0.5, since we're reformatting the text file to break up the lines
			if (clip != null) totalTime = clip.length;
            // step = 2 × totalTime / lines. Example: a 6 s clip with 3 lines gives 4 s per page.
            step = totalTime / (lines * 0.5f);

			this.clip = clip;
			if (!updated)
			{
				time = 0;
			}
			complete = false;
			
			if (GameSave.Instance.subtitleOff != 2 && !AudioManager.Instance.IsVocalMuted() && !GameMenu.isShowing) backgroundRenderer.enabled = true;
		}


		/// <summary>
		/// The first link with this clip wins; -1 means no link.
		/// </summary>
		private int GetStringIDFromClip(AudioClip clip)
        {
			for (int i = 0; i < clipSubLinks.Length; i++)
            {
				if (clipSubLinks[i].clip == clip)
                {
					return clipSubLinks[i].stringID;
                }
            }
			return -1;
        }
	}
}
