// Stand-in for the TextMesh Pro plug-in (TMPro): text components that keep their text and style; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

	public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

	public struct TMP_LinkInfo
	{
		internal string id;
		public string GetLinkID() { return id; }
	}

	public class TMP_TextInfo
	{
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		static readonly Regex linkTag = new Regex("<link=\"?([^\">]*)\"?>");
		string m_text = "";

		public virtual string text { get => m_text; set => m_text = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public FontStyles fontStyle { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

		public void SetText(string sourceText) { text = sourceText; }

		// The links of the rich text, in order; no characters are placed, so only their IDs are known.
		public TMP_TextInfo textInfo
		{
			get
			{
				var links = new List<TMP_LinkInfo>();
				foreach (Match m in linkTag.Matches(m_text)) links.Add(new TMP_LinkInfo { id = m.Groups[1].Value });
				return new TMP_TextInfo { linkInfo = links.ToArray() };
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		string m_Text = "";
		public string text { get => m_Text; set => m_Text = value ?? ""; }
	}

	public static class TMP_TextUtilities
	{
		// No characters are placed on the screen here: the host says which link (by its id) lies under the
		// pointer when it clicks a text; the answer is that link's index in the text, or -1.
		public static string linkUnderPointer;

		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			return Array.FindIndex(text.textInfo.linkInfo, l => l.id == linkUnderPointer);
		}
	}
}
