// Stand-in for NGUI: UIToggle (an on/off value that raises onChange) and UIToggledObjects (objects shown or hidden by a toggle)
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	static readonly List<UIToggle> sEnabled = new List<UIToggle>();

	bool mValue;
	bool mStarted;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>Toggles of one group other than 0 are radio buttons: one turned on turns the others off; none is turned off alone.</summary>
	public int group;

	public bool value { get { return mValue; } set { if (group == 0 || value) Set(value); } }

	void OnEnable() { sEnabled.Add(this); }

	void OnDisable() { sEnabled.Remove(this); }

	/// <summary>A toggle announces its starting value (the one set before Start): onChange runs once at Start, whatever the value.</summary>
	void Start()
	{
		mStarted = true;
		UIToggle previous = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = previous;
	}

	/// <summary>Changes the value; onChange runs (with current set to this toggle) only when the value changes after Start.</summary>
	public void Set(bool state)
	{
		if (mValue == state) return;
		if (state && group != 0) foreach (UIToggle t in sEnabled.ToArray()) if (t != this && t.group == group) t.Set(false);
		mValue = state;
		if (!mStarted) return;
		UIToggle previous = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = previous;
	}

	/// <summary>Sent by the UI when the toggle is clicked.</summary>
	public virtual void OnClick()
	{
		if (enabled) value = !value;
	}
}

public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();
	public List<GameObject> deactivate = new List<GameObject>();

	protected virtual void Awake()
	{
		UIToggle toggle = GetComponent<UIToggle>();
		if (toggle != null) EventDelegate.Add(toggle.onChange, Toggle);
	}

	public void Toggle()
	{
		if (!enabled || UIToggle.current == null) return;
		bool val = UIToggle.current.value;
		for (int i = 0; i < activate.Count; i++) if (activate[i] != null) activate[i].SetActive(val);
		for (int i = 0; i < deactivate.Count; i++) if (deactivate[i] != null) deactivate[i].SetActive(!val);
	}
}
