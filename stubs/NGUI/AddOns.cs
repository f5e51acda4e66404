// Stand-in for an NGUI add-on: UISimpleButton, NGUIEx (grey, normal, saturation), UIEmojiWrapper, TweenSliderValue and UIScaleTexcoord
using System.Collections.Generic;
using UnityEngine;

/// <summary>A button without colour states: its onClick delegates fire when it is clicked.</summary>
public class UISimpleButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Sent by the UI when the button is clicked.</summary>
	public void OnClick()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}
}

public static class NGUIEx
{
	/// <summary>Draws every widget of the object and its children (active or not) in grey.</summary>
	public static void SetSelfAndChildrenGray(this GameObject go) { SetGrey(go, true); }

	/// <summary>Draws every widget of the object and its children (active or not) in colour again.</summary>
	public static void SetSelfAndChildrenNormal(this GameObject go) { SetGrey(go, false); }

	/// <summary>Sets the colour saturation of every widget of the object and its children (active or not).</summary>
	public static void SetSelfAndChildrenSaturation(this GameObject go, float saturation)
	{
		if (go == null) return;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; i++) widgets[i].saturation = saturation;
	}

	static void SetGrey(GameObject go, bool grey)
	{
		if (go == null) return;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; i++) widgets[i].grey = grey;
	}
}

public static class UIEmojiWrapper
{
	/// <summary>True when the text holds an emoji: a character of the emoji planes, a symbol or dingbat, or an emoji joiner or selector.</summary>
	public static bool ContainsEmoji(string text)
	{
		if (string.IsNullOrEmpty(text)) return false;
		for (int i = 0; i < text.Length; i++)
		{
			int cp = text[i];
			if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
			{
				cp = char.ConvertToUtf32(text[i], text[i + 1]);
				i++;
			}
			if (IsEmoji(cp)) return true;
		}
		return false;
	}

	static bool IsEmoji(int cp)
	{
		return (cp >= 0x1F000 && cp <= 0x1FAFF)   // mahjong, cards, enclosed, pictographs, emoticons, transport, symbols
			|| (cp >= 0x2600 && cp <= 0x27BF)     // miscellaneous symbols, dingbats
			|| (cp >= 0x2300 && cp <= 0x23FF)     // miscellaneous technical (watch, hourglass, ...)
			|| (cp >= 0x2B00 && cp <= 0x2BFF)     // arrows and stars
			|| (cp >= 0xFE00 && cp <= 0xFE0F)     // variation selectors
			|| (cp >= 0xE0020 && cp <= 0xE007F)   // tag characters (flags)
			|| cp == 0x200D || cp == 0x20E3       // zero-width joiner, keycap
			|| cp == 0x3030 || cp == 0x303D || cp == 0x3297 || cp == 0x3299;
	}
}

/// <summary>Tweens a slider's value.</summary>
public class TweenSliderValue : UITweener
{
	public float from;
	public float to = 1f;

	float value
	{
		get { UIProgressBar bar = GetComponent<UIProgressBar>(); return bar != null ? bar.value : 0f; }
		set { UIProgressBar bar = GetComponent<UIProgressBar>(); if (bar != null) bar.value = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>Tweens the slider on the object from its current value to the given one.</summary>
	public static TweenSliderValue Begin(GameObject go, float duration, float value)
	{
		TweenSliderValue comp = Begin<TweenSliderValue>(go, duration);
		comp.from = comp.value;
		comp.to = value;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

/// <summary>Runs a light across a sprite by moving the texture coordinates of its flow texture.</summary>
public class UIScaleTexcoord : MonoBehaviour
{
	bool mFlowing;

	public void StartFlowEffect() { mFlowing = true; }
	public void StopFlowEffect() { mFlowing = false; }
}
