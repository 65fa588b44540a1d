// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TextMeshPro: hold their string and font settings; nothing is drawn, no glyph metrics
// (for link hits the visible characters are taken as spread evenly over one line of the rect).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }
	public enum VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Baseline = 0x800, Geometry = 0x1000, Capline = 0x2000 }

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected TMP_SpriteAsset m_spriteAsset;
		protected TMP_TextInfo m_textInfo = new TMP_TextInfo();

		public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? string.Empty; SetVerticesDirty(); SetLayoutDirty(); } }
		public TMP_FontAsset font { get => m_fontAsset; set { if (m_fontAsset == value) return; m_fontAsset = value; SetAllDirty(); } }
		public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }
		public float fontSize { get; set; } = 36;
		public bool enableAutoSizing { get; set; }
		public virtual bool autoSizeTextContainer { get; set; }
		public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
		public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;
		public float wordSpacing { get; set; }
		public TMP_TextInfo textInfo { get { m_textInfo.Parse(m_text); return m_textInfo; } }
		/// <summary>
		/// Always 0 here, as there are no glyph metrics; in TMP it is the size the text needs.
		/// </summary>
		public virtual float preferredWidth => 0;
		public virtual float preferredHeight => 0;

		public void SetText(string sourceText) { text = sourceText; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }

	public class TMP_TextInfo
	{
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public int characterCount;

		internal void Parse(string text)
		{
			var links = new List<TMP_LinkInfo>();
			int count = 0;
			foreach (Match m in Regex.Matches(text ?? string.Empty, "</?link(=\"?([^\">]*)\"?)?>|<[^>]+>|[^<]+|<"))
			{
				if (m.Value.StartsWith("</link") && links.Count > 0) { TMP_LinkInfo l = links[links.Count - 1]; l.linkTextLength = count - l.linkTextfirstCharacterIndex; links[links.Count - 1] = l; }
				else if (m.Value.StartsWith("<link")) links.Add(new TMP_LinkInfo { linkId = m.Groups[2].Value, linkTextfirstCharacterIndex = count });
				else if (m.Value[0] != '<' || m.Length == 1) count += m.Length;
			}
			linkInfo = links.ToArray();
			characterCount = count;
		}
	}

	public struct TMP_LinkInfo
	{
		internal string linkId;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		public string GetLinkID() { return linkId ?? string.Empty; }
	}

	public static class TMP_TextUtilities
	{
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			TMP_TextInfo info = text.textInfo;
			RectTransform rt = text.rectTransform;
			if (info.characterCount == 0 || !RectTransformUtility.RectangleContainsScreenPoint(rt, position, camera)) return -1;
			Rect r = rt.rect;
			Vector3 a = rt.TransformPoint(new Vector2(r.xMin, r.yMin)), b = rt.TransformPoint(new Vector2(r.xMax, r.yMax));
			if (camera != null) { a = camera.WorldToScreenPoint(a); b = camera.WorldToScreenPoint(b); }
			// Guesses the character from x alone, as if on one evenly spread line; TMP tests each
			// character's real bounds.
			int index = Mathf.Clamp((int)((position.x - a.x) / (b.x - a.x) * info.characterCount), 0, info.characterCount - 1);
			for (int i = 0; i < info.linkInfo.Length; i++)
				if (index >= info.linkInfo[i].linkTextfirstCharacterIndex && index < info.linkInfo[i].linkTextfirstCharacterIndex + info.linkInfo[i].linkTextLength) return i;
			return -1;
		}
	}

	public abstract class TMP_Asset : ScriptableObject { }
	public class TMP_FontAsset : TMP_Asset { }
	public class TMP_SpriteAsset : TMP_Asset { }
}
