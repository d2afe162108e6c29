// Stand-in for the TextMesh Pro text package: text components and font assets that keep what is set on
// them. Nothing is laid out; preferredWidth is a plain estimate from the text and the font size.
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { Center = 1 }

	public class TMP_FontAsset : Object { }

	public abstract class TMP_Text : Behaviour
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
		/// <summary>A new text starts with the package's default font, as in the editor.</summary>
		public TMP_FontAsset font { get; set; } = s_defaultFont;
		static readonly TMP_FontAsset s_defaultFont = new TMP_FontAsset { name = "Default SDF" };
		public float fontSize { get; set; } = 36f;
		public float characterSpacing { get; set; }
		public TextAlignmentOptions alignment { get; set; }

		/// <summary>World units per point of font size (a 3D text is smaller than a UI one).</summary>
		internal abstract float UnitsPerPoint { get; }

		/// <summary>The longest line at half an em a character, plus the extra character spacing.</summary>
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in (text ?? "").Split('\n')) longest = Mathf.Max(longest, line.Length);
				return longest * fontSize * (0.5f + characterSpacing * 0.01f) * UnitsPerPoint;
			}
		}
	}

	public class TextMeshPro : TMP_Text
	{
		internal override float UnitsPerPoint { get { return 0.1f; } }
	}

	public class TextMeshProUGUI : TMP_Text
	{
		internal override float UnitsPerPoint { get { return 1f; } }
	}
}
