/*
 * Animates a flag by offsetting each mesh vertex's y with a travelling sine wave every frame. The
 * offsets are computed from the vertex copies cached at Start, so they never accumulate. The wave
 * height is scaled by the vertex's UV x, so vertices at uv.x 0 stay still.
 */
using Telnenex.SailCraft.Game.UI;
using UnityEngine;

namespace Telnenex.SailCraft.Effect
{
	public class ModifyMeshForFlag : MonoBehaviour
	{
		private Mesh mesh;
		private Vector3[] baseVerts;
		public float amplitude = 1f;
		public float speed = 3f;
		public float wave = 3f;

		void Start ()
		{
			mesh = GetComponent<MeshFilter> ().mesh;
			baseVerts = mesh.vertices;
		}

		void Update ()
		{
			Vector3[] vertices = new Vector3[baseVerts.Length];
			for (int i = 0; i < vertices.Length; i++) {
				Vector3 vertex = baseVerts [i];
				float time = Time.time;
				// Reverse coordinate
				float u = 1 - mesh.uv [i].x;
				// The phase runs along 1 - uv.x while the amplitude grows with uv.x.
				vertex.y += Mathf.Sin (time * speed + u * wave) * mesh.uv [i].x * amplitude;
				vertices [i] = vertex;
			}
			mesh.vertices = vertices;
		}
	}
}
