/*
 * Gathers every LODGroup child and keeps those whose renderer is visible, sorted nearest-first by
 * squared distance to the main camera; in play mode it then deactivates all the children. The
 * nearest drawTotal strands are drawn each frame with Graphics.DrawMeshInstanced. With instancing
 * off, the visible strands are instead baked as copies into one mesh on this object's MeshFilter.
 * Update waits until its third call to run Initialise, which does its work only while total is 0.
 * Update then clamps drawTotal and rebuilds the matrix array whenever that count changes.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class KelpOptimiser : MonoBehaviour
{
	/// <summary>
	/// Picks the LOD or HD source mesh, then samples camera distances and matrices once; they are
	/// not refreshed afterwards.
	/// </summary>
	private void Initialise()
	{
		if (this.useLOD)
		{
			this.kelpMesh = this.kelpLODMesh;
		}
		else
		{
			this.kelpMesh = this.kelpMeshHD;
		}
		if (this.total == 0)
		{
			// Each LODGroup's own object must carry a Renderer, since its isVisible is read below.
			this.kelpies = base.GetComponentsInChildren<LODGroup>();
			this.total = this.kelpies.Length;
			this.kelpTransform = new Transform[this.total];
			this.kelp = new GameObject[this.total];
			this.distances = new List<KelpDist>();
			this.matrix = new Matrix4x4[this.drawTotal];
			Vector3 camPosition = Camera.main.transform.position;
			for (int i = 0; i < this.total; i++)
			{
				this.kelpTransform[i] = this.kelpies[i].transform;
				this.kelp[i] = this.kelpTransform[i].gameObject;
				if (this.kelpies[i].gameObject.GetComponent<Renderer>().isVisible)
				{
					Vector3 offsetToCam = camPosition - this.kelpTransform[i].position;
					float sqrDistance = offsetToCam.sqrMagnitude;
					KelpDist kelpDist = new KelpDist();
					kelpDist.kelp = this.kelpTransform[i].gameObject;
					kelpDist.distance = sqrDistance;
					kelpDist.kelpID = i;
					// Built from the world position but the local rotation and scale.
					kelpDist.matrix = Matrix4x4.TRS(this.kelpTransform[i].position, this.kelpTransform[i].localRotation, this.kelpTransform[i].localScale);
					if (i == 0)
					{
						this.distances.Add(kelpDist);
					}
					else
					{
						// Inserts before the first farther entry, keeping the list nearest-first,
						// with ties placed after existing equal entries. For example, with
						// distances 1, 4, 9 a new 4 is inserted at index 2.
						bool inserted = false;
						for (int j = 0; j < this.distances.Count; j++)
						{
							if (this.distances[j].distance > sqrDistance)
							{
								this.distances.Insert(j, kelpDist);
								inserted = true;
								break;
							}
						}
						if (!inserted)
						{
							this.distances.Add(kelpDist);
						}
					}
				}
			}
			// drawTotal becomes the visible count, replacing any inspector value, so by default
			// every visible strand is drawn.
			this.drawTotal = this.distances.Count;
			// Outside play mode the children stay active.
			if (Application.isPlaying)
			{
				for (int k = 0; k < this.total; k++)
				{
					this.kelp[k].SetActive(false);
				}
			}
			// -1 never equals a clamped count, so Update's next call builds the matrix array.
			this.oldDrawTotal = -1;
			if (!this.useInstancing)
			{
				this.newMesh = new Mesh();
				this.newMesh.MarkDynamic();
				// Keeps the combined mesh under the 16-bit index limit, e.g. 650 vertices gives
				// 100 copies; it also holds at most the visible count.
				int copies = 65000 / this.kelpMesh.vertices.Length;
				if (copies >= this.distances.Count)
				{
					copies = this.distances.Count;
				}
				this.verts = new Vector3[copies * this.kelpMesh.vertices.Length];
				this.uvs = new Vector2[this.kelpMesh.uv.Length * copies];
				this.tris = new int[this.kelpMesh.triangles.Length * copies];
				Vector3[] vertices = this.kelpMesh.vertices;
				Vector2[] uv = this.kelpMesh.uv;
				int[] triangles = this.kelpMesh.triangles;
				int vertCount = vertices.Length;
				int uvCount = uv.Length;
				int triCount = triangles.Length;
				for (int l = 0; l < copies; l++)
				{
					int start = l * vertCount;
					for (int m = 0; m < vertCount; m++)
					{
						// Copy l is the l-th nearest visible strand: each source vertex goes
						// through that strand's TransformPoint.
						this.verts[m + start] = this.kelpTransform[this.distances[l].kelpID].TransformPoint(vertices[m]);
					}
					start = l * uvCount;
					for (int n = 0; n < uvCount; n++)
					{
						this.uvs[n + start] = uv[n];
					}
					start = l * triCount;
					// Indices shift by the copy's vertex block, so each copy references its own
					// vertices. For example, with 650 vertices, index 5 of copy 2 becomes 1305.
					int vertOffset = l * vertCount;
					for (int t = 0; t < triCount; t++)
					{
						this.tris[t + start] = triangles[t] + vertOffset;
					}
				}
				this.newMesh.vertices = this.verts;
				this.newMesh.uv = this.uvs;
				this.newMesh.triangles = this.tris;
				this.newMesh.RecalculateBounds();
				base.GetComponent<MeshFilter>().mesh = this.newMesh;
			}
		}
	}

	/// <summary>
	/// Clears the combined mesh, refills UVs and triangle indices from the source mesh, and
	/// reassigns the vertex array built by Initialise. newMesh and these buffers exist only with
	/// instancing off.
	/// </summary>
	private void CreateMesh()
	{
		this.newMesh.Clear();
		int copies = 65000 / this.kelpMesh.vertices.Length;
		if (copies >= this.distances.Count)
		{
			copies = this.distances.Count;
		}
		Vector3[] vertices = this.kelpMesh.vertices;
		Vector2[] uv = this.kelpMesh.uv;
		int[] triangles = this.kelpMesh.triangles;
		int vertCount = vertices.Length;
		int uvCount = uv.Length;
		int triCount = triangles.Length;
		for (int i = 0; i < copies; i++)
		{
			int start = i * uvCount;
			for (int j = 0; j < uvCount; j++)
			{
				this.uvs[j + start] = uv[j];
			}
			start = i * triCount;
			int vertOffset = i * vertCount;
			for (int k = 0; k < triCount; k++)
			{
				this.tris[k + start] = triangles[k] + vertOffset;
			}
		}
		this.newMesh.vertices = this.verts;
		this.newMesh.uv = this.uvs;
		this.newMesh.triangles = this.tris;
	}

	private void Update()
	{
		// Skips the first frames so that renderer visibility has been computed before Initialise samples
		// it; only the combined mesh (instancing off) is rebuilt.
		if (this.simulateUpdate && !this.useInstancing && this.count > 3)
		{
			this.CreateMesh();
		}
		// count reaches 3 on the third call, so Initialise runs then. CreateMesh's check above
		// first sees count 4 on the fifth call, after Initialise has run.
		this.count++;
		if (this.count >= 3)
		{
			if (this.total == 0)
			{
				this.Initialise();
			}
			if (this.drawTotal < 0)
			{
				this.drawTotal = 0;
			}
			if (this.drawTotal > this.distances.Count)
			{
				this.drawTotal = this.distances.Count;
			}
			// Rebuilds the matrix list only when the requested count changes, after clamping it to
			// 0..the visible count.
			if (this.oldDrawTotal != this.drawTotal || this.matrix == null)
			{
				this.matrix = new Matrix4x4[this.drawTotal];
				this.oldDrawTotal = this.drawTotal;
				for (int i = 0; i < this.drawTotal; i++)
				{
					// distances is nearest-first, so these are the drawTotal nearest visible
					// strands.
					this.matrix[i] = this.distances[i].matrix;
				}
			}
			if (this.useInstancing)
			{
				// Submesh 0, no property block, and shadows neither cast nor received.
				Graphics.DrawMeshInstanced(this.kelpMesh, 0, this.kelpMaterial, this.matrix, this.drawTotal, null, ShadowCastingMode.Off, false);
			}
		}
	}

	private LODGroup[] kelpies;

	private Transform[] kelpTransform;

	private GameObject[] kelp;

	private List<KelpDist> distances;

	/// <summary>
	/// Initialise does its work only while this is 0, then sets it to the child count.
	/// </summary>
	public int total;

	public Mesh kelpMeshHD;

	public Mesh kelpLODMesh;

	public bool useLOD;

	public bool useInstancing;

	public int drawTotal;

	public Material kelpMaterial;

	private Matrix4x4[] matrix;

	/// <summary>
	/// Count the matrix array was last built for.
	/// </summary>
	private int oldDrawTotal;

	private int count;

	private Mesh kelpMesh;

	/// <summary>
	/// With instancing off, makes Update call CreateMesh every frame from the fifth on.
	/// </summary>
	public bool simulateUpdate;

	private Vector3[] verts;

	private Vector2[] uvs;

	private int[] tris;

	private Mesh newMesh;
}
