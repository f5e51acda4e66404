// Stand-in for NGUI: UILabel (text, colours, font size, effect settings, a simple text measure) and UIFont
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ClampContent, ResizeHeight }

	string mText = "";
	int mFontSize = 16;
	Overflow mOverflow = Overflow.ClampContent;

	public UIFont bitmapFont;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	/// <summary>The game's own addition: the colour of the second outline ring (Outline8).</summary>
	public Color effect2Color = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public int spacingX;
	public int spacingY;
	/// <summary>0 means no limit.</summary>
	public int maxLineCount;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (mOverflow == Overflow.ResizeHeight) height = Mathf.Max(2, Mathf.CeilToInt(printedSize.y));
		}
	}

	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(1, value); } }

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			mOverflow = value;
			if (mOverflow == Overflow.ResizeHeight) height = Mathf.Max(2, Mathf.CeilToInt(printedSize.y));
		}
	}

	/// <summary>The text as it is printed: wrapped at the label's width and cut to maxLineCount lines.</summary>
	public string processedText { get { return string.Join("\n", WrapLines().ToArray()); } }

	/// <summary>The size of the printed text.</summary>
	public Vector2 printedSize
	{
		get
		{
			List<string> lines = WrapLines();
			float w = 0f;
			for (int i = 0; i < lines.Count; i++) w = Mathf.Max(w, MeasureLine(lines[i]));
			float h = lines.Count * mFontSize + Mathf.Max(0, lines.Count - 1) * spacingY;
			return new Vector2(w, h);
		}
	}


	// Glyph widths are taken as half the font size for Latin characters and the full size for others (CJK);
	// colour and style codes in square brackets take no room.
	float CharWidth(char c) { return (c < 0x2E80 ? mFontSize * 0.5f : mFontSize) + spacingX; }

	static int CodeLength(string s, int i)
	{
		if (s[i] != '[') return 0;
		int end = s.IndexOf(']', i);
		if (end < 0 || end - i > 9) return 0;
		string code = s.Substring(i + 1, end - i - 1);
		if (code == "-" || code == "b" || code == "/b" || code == "i" || code == "/i" || code == "u" || code == "/u" || code == "s" || code == "/s"
			|| code == "c" || code == "/c" || code == "sub" || code == "/sub" || code == "sup" || code == "/sup") return end - i + 1;
		if (code.Length != 6 && code.Length != 8) return 0;
		for (int k = 0; k < code.Length; k++) if (!System.Uri.IsHexDigit(code[k])) return 0;
		return end - i + 1;
	}

	float MeasureLine(string line)
	{
		float w = 0f;
		for (int i = 0; i < line.Length; i++)
		{
			int skip = CodeLength(line, i);
			if (skip > 0) { i += skip - 1; continue; }
			w += CharWidth(line[i]);
		}
		return line.Length > 0 ? Mathf.Max(0f, w - spacingX) : 0f;
	}

	List<string> WrapLines()
	{
		List<string> lines = new List<string>();
		string[] paragraphs = mText.Split('\n');
		for (int p = 0; p < paragraphs.Length; p++)
		{
			string para = paragraphs[p];
			StringBuilder sb = new StringBuilder();
			float w = 0f;
			for (int i = 0; i < para.Length; i++)
			{
				int skip = CodeLength(para, i);
				if (skip > 0) { sb.Append(para, i, skip); i += skip - 1; continue; }
				float cw = CharWidth(para[i]);
				if (sb.Length > 0 && w + cw - spacingX > mWidth)
				{
					lines.Add(sb.ToString());
					if (maxLineCount > 0 && lines.Count >= maxLineCount) return lines;
					sb.Length = 0;
					w = 0f;
				}
				sb.Append(para[i]);
				w += cw;
			}
			lines.Add(sb.ToString());
			if (maxLineCount > 0 && lines.Count >= maxLineCount) return lines;
		}
		return lines;
	}
}
