// Stand-in for NGUI: UIToggle (an on/off value that raises onChange) and UIToggledObjects (objects shown or hidden by a toggle)
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	bool mValue;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public bool value { get { return mValue; } set { Set(value); } }

	/// <summary>Changes the value; onChange runs (with current set to this toggle) only when the value changes.</summary>
	public void Set(bool state)
	{
		if (mValue == state) return;
		mValue = state;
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
