// Stand-in for NGUI: UIWidgetContainer, UIButtonColor, UIButton, UIEventTrigger and UIPlaySound (click delegates that fire on OnClick; a trigger's press and release delegates on OnPress, its drag delegates on OnDrag)
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
}

public class UIButton : UIButtonColor
{
	string mNormalSprite;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>The sprite shown in the normal state; setting it changes the button's sprite.</summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(value)) sprite.spriteName = value;
		}
	}

	/// <summary>Sent by the UI when the button is clicked.</summary>
	public virtual void OnClick()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onDrag = new List<EventDelegate>();

	/// <summary>Sent by the UI when the object is pressed (onPress) and released (onRelease).</summary>
	public virtual void OnPress(bool pressed)
	{
		if (enabled) EventDelegate.Execute(pressed ? onPress : onRelease);
	}

	/// <summary>Sent by the UI when the object is clicked.</summary>
	public virtual void OnClick()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}

	/// <summary>Sent by the UI while the object is dragged (onDrag).</summary>
	public virtual void OnDrag(Vector2 delta)
	{
		if (enabled) EventDelegate.Execute(onDrag);
	}
}

public class UIPlaySound : MonoBehaviour
{
}
