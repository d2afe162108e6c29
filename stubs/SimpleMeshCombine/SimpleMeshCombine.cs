// Stand-in for the mesh-combine asset's SimpleMeshCombine: a small working replacement written from its
// callers. CombineMeshes merges the meshes of the renderers under its object (those without a DontCombine
// marker) into one new child object, `combined`, and turns the originals off; EnableRenderers turns them back.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SimpleMeshCombine : MonoBehaviour
{
	/// <summary>The object holding the merged mesh, or null before a combine.</summary>
	public GameObject combined;
	/// <summary>The objects whose meshes were merged.</summary>
	public GameObject[] combinedGameOjects;

	public void CombineMeshes()
	{
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>()
			.Where(f => f.sharedMesh != null && f.GetComponent<MeshRenderer>() != null && !f.GetComponents<MonoBehaviour>().Any(m => m.GetType().Name == "DontCombine"))
			.ToArray();
		if (filters.Length == 0) return;
		var parts = new List<CombineInstance>();
		Matrix4x4 toLocal = transform.worldToLocalMatrix;
		foreach (MeshFilter f in filters)
			parts.Add(new CombineInstance { mesh = f.sharedMesh, transform = toLocal * f.transform.localToWorldMatrix });
		var mesh = new Mesh { name = name + " combined" };
		mesh.CombineMeshes(parts.ToArray());
		combined = new GameObject(name + " combined");
		combined.transform.SetParent(transform, false);
		combined.AddComponent<MeshFilter>().sharedMesh = mesh;
		combined.AddComponent<MeshRenderer>().sharedMaterial = filters[0].GetComponent<MeshRenderer>().sharedMaterial;
		combinedGameOjects = filters.Select(f => f.gameObject).ToArray();
		EnableRenderers(false);
	}

	public void EnableRenderers(bool enable)
	{
		if (combinedGameOjects == null) return;
		foreach (GameObject go in combinedGameOjects)
			if (go != null) go.GetComponent<MeshRenderer>().enabled = enable;
	}
}
