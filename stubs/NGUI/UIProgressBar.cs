// Stand-in for NGUI: UIProgressBar, UISlider and UIScrollBar (a 0..1 value that raises onChange; a slider takes the value of the place a drag reaches)
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	float mValue = 1f;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>Clamped to 0..1; onChange runs (with current set to this bar) when the value changes.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIProgressBar previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

public class UISlider : UIProgressBar
{
	/// <summary>Sent by the UI while the slider is dragged: the value is the place that the touch reaches along the
	/// foreground widget, from its left edge (0) to its right edge (1).</summary>
	void OnDrag(Vector2 delta)
	{
		if (foregroundWidget == null) return;
		Vector3[] corners = foregroundWidget.localCorners;
		float x = foregroundWidget.transform.InverseTransformPoint(UICamera.lastWorldPosition).x;
		value = (x - corners[0].x) / (corners[2].x - corners[0].x);
	}
}

public class UIScrollBar : UISlider
{
}
