// Stand-in for NGUI: UIInput, a text field (its value, whether it has the focus, and its submit delegates)
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>The input whose onSubmit is running.</summary>
	public static UIInput current;

	string mValue = "";

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	/// <summary>Run (with current set to this input) when the value changes.</summary>
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>The label that shows the value.</summary>
	public UILabel label;

	public bool isSelected { get; set; }
	public string value
	{
		get { return mValue; }
		set
		{
			string text = value ?? "";
			if (text == mValue) return;
			mValue = text;
			if (label != null) label.text = mValue;
			UIInput previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	/// <summary>Sent when the text is submitted (the Enter key): onSubmit runs with current set to this input.</summary>
	public void Submit()
	{
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = previous;
	}
}
