/*
 * At Awake, sets the render queue of the shared material on the first Renderer found on this
 * object or its children; because the material is shared, every renderer using it is affected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetMatRenderQueue : MonoBehaviour
{
	public int Queue;
	// Use this for initialization
	void Awake ()
	{

		var renderers = gameObject.GetComponentsInChildren<Renderer> ();
		if (renderers != null && renderers.Length > 0) {
			renderers [0].sharedMaterial.renderQueue = Queue;
		}
	}
}
