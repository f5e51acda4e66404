// Stand-in for NGUI: NGUITools, helpers for UI objects (children, layers, components, destroying, colliders, screen size)
using UnityEngine;

public static class NGUITools
{
	static float mSoundVolume = 1f;

	public static float soundVolume { get { return mSoundVolume; } set { mSoundVolume = Mathf.Clamp01(value); } }

	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>A new empty object under the parent, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent) { return AddChild(parent, null); }

	/// <summary>An instance of the prefab (or a new empty object) under the parent, on the parent's layer, at its origin.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go;
		if (prefab != null)
		{
			go = Object.Instantiate(prefab);
			go.name = prefab.name;
		}
		else
		{
			go = new GameObject("GameObject");
		}
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>Destroys the object; a game object (or a transform's game object) leaves its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		if (obj is Transform) obj = ((Transform)obj).gameObject;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>Sets the layer of the object and all its children.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	/// <summary>Sets the layer of all the children of the transform, not of the transform itself.</summary>
	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	public static bool IsChild(Transform parent, Transform child)
	{
		if (parent == null || child == null) return false;
		while (child != null)
		{
			if (child == parent) return true;
			child = child.parent;
		}
		return false;
	}

	/// <summary>Adds (or fits) a box collider that covers the object's widget.</summary>
	public static void AddWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.AddMissingComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		if (w == null) return;
		Vector3[] c = w.localCorners;
		box.center = Vector3.Lerp(c[0], c[2], 0.5f);
		box.size = new Vector3(w.width, w.height, 0f);
	}

	/// <summary>Creates the draw calls of the object's panel at once; nothing is drawn here.</summary>
	public static void ImmediatelyCreateDrawCalls(GameObject root) { }
}
