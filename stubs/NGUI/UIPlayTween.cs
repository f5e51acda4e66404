// Stand-in for NGUI: UIPlayTween, which plays the tweens of a target object
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	/// <summary>The object whose tweens are played; none means this object.</summary>
	public GameObject tweenTarget;
	public bool includeChildren;

	/// <summary>Activates the target and plays each of its tweens forward (or in reverse) from its beginning.</summary>
	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		if (!go.activeSelf) go.SetActive(true);
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].Play(forward);
			tweens[i].ResetToBeginning();
		}
	}
}
