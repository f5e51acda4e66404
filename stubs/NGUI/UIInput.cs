// Stand-in for NGUI: UIInput, a text field (its value and whether it has the focus)
using UnityEngine;

public class UIInput : MonoBehaviour
{
	string mValue = "";

	public bool isSelected { get; set; }
	public string value { get { return mValue; } set { mValue = value ?? ""; } }
}
