// Stand-in for NGUI: EventDelegate, a callback kept in the delegate lists of buttons, toggles, sliders and tweens
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;
	GameObject mParameter;

	public EventDelegate(Callback call) { mCallback = call; }

	/// <summary>The designer's delegate: the target's method of that name (a view's "PATH METHOD").</summary>
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	/// <summary>The designer's delegate with its one parameter, an object of the view (a view's "PATH METHOD OBJECT").</summary>
	public EventDelegate(MonoBehaviour target, string methodName, GameObject parameter) : this(target, methodName) { mParameter = parameter; }

	public void Execute()
	{
		if (mCallback != null) mCallback();
		else if (mTarget != null && mParameter != null) Bind<Action<GameObject>>()(mParameter);
		else if (mTarget != null) Bind<Callback>()();
	}

	/// <summary>The target's method of that name: an instance method of the target, or a static method of its class.</summary>
	T Bind<T>() where T : class
	{
		return (Delegate.CreateDelegate(typeof(T), mTarget, mMethodName, false, false) ?? Delegate.CreateDelegate(typeof(T), mTarget.GetType(), mMethodName)) as T;
	}

	/// <summary>Runs every delegate of the list in order; a callback may change the list while it runs.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; i++)
		{
			EventDelegate del = list[i];
			if (del != null) del.Execute();
		}
	}

	/// <summary>Adds the callback unless the list already holds it.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].mCallback == callback) return list[i];
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>Makes the callback the only one in the list.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}
}
