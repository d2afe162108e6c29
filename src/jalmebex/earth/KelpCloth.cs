/*
 * Bends a kelp strand around moving colliders. A chain of points, taken from bone transforms or
 * from the mesh's own vertices when there are no bones, is pushed out of spheres around each
 * collider. Otherwise the points ease back toward their rest shape. Update runs Render only while
 * kelpMat.inChapter1 holds; first contact calls kelpMat.Animated. Once nearly settled with canHide
 * set, the strand snaps to rest and kelpMat.Finished is called. Point 0 is the root and never
 * moves.
 */
using UnityEngine;


namespace jalmebex.earth
{
	public class KelpCloth : MonoBehaviour
	{
		private void Start()
		{
			this.offset = base.transform.position;
			this.prevMov = Vector3.zero;
			this.total = this.bones.Length;
			// With no bones assigned, mesh vertices are simulated instead, in mesh local space
			// rather than world space; the colliders are brought into that space, where the
			// strand's root is the origin.
			if (this.total == 0)
			{
				this.mesh = base.GetComponent<MeshFilter>().mesh;
				this.total = this.mesh.vertices.Length;
				this.isMesh = true;
				this.offset = Vector3.zero;
			}
			this.allPoints = new Vector3[this.total];
			this.dists = new float[this.total];
			this.def = new Vector3[this.total];
			this.tempDef = new Vector3[this.total];
			this.mov = new Vector3[this.total];
			int i;
			if (this.isMesh)
			{
				for (i = 0; i < this.total; i++)
				{
					this.allPoints[i] = this.mesh.vertices[i];
					this.tempDef[i] = this.mesh.vertices[i];
					this.def[i] = this.mesh.vertices[i];
					this.mov[i] = Vector3.zero;
					if (i > 0)
					{
						// Rest length between points i-1 and i; the last entry stays 0 and is
						// never read.
						this.dists[i - 1] = (this.allPoints[i - 1] - this.allPoints[i]).magnitude;
					}
				}
			}
			else
			{
				for (i = 0; i < this.total; i++)
				{
					this.allPoints[i] = this.bones[i].position;
					this.tempDef[i] = this.bones[i].position;
					this.def[i] = this.bones[i].position;
					this.mov[i] = Vector3.zero;
					if (i > 0)
					{
						this.dists[i - 1] = (this.allPoints[i - 1] - this.allPoints[i]).magnitude;
					}
				}
			}
		}

		private void Update()
		{
			if (this.kelpMat.inChapter1)
			{
				this.Render();
			}
		}

		public void Render()
		{
			// Bends targets below last frame's deepest push linearly. With prevMin 4 and prevMov
			// (1,0,0), indices 3, 2 and 1 sit at rest plus 0.75, 0.5 and 0.25 in x.
			if (this.prevMin != -1 && this.prevMin != this.total)
			{
				float step = 1f / this.prevMin;
				for (int i = this.prevMin - 1; i > 0; i--)
				{
					this.tempDef[i] = this.def[i] + this.prevMov * (i * step);
				}
			}
			// total means no target; a push this frame may set a lower index.
			this.prevMin = this.total;
			float maxDisplacement = 0f;
			this.totalDist = 0f;
			for (int j = 1; j < this.total; j++)
			{
				Vector3 point = this.allPoints[j];
				// The target eases 2% back to rest and the point 1.5% toward the target; totalDist
				// sums the squared offsets.
				this.tempDef[j] += ((this.def[j] - this.tempDef[j])) * 0.02f;
				point += ((this.tempDef[j] - point)) * 0.015f;
				Vector3 toRest = this.def[j] - point;
				this.totalDist += toRest.sqrMagnitude;
				this.allPoints[j] = point;
			}
			// Once nearly at rest after a collision, snaps to rest and reports finished.
			if (this.totalDist < 0.0001f && this.canHide)
			{
				// While settled with canHide but no collision pending, the frame ends without
				// testing colliders.
				if (this.collision)
				{
					for (int k = 1; k < this.total; k++)
					{
						Vector3 restPoint = this.def[k];
						this.allPoints[k] = restPoint;
						this.tempDef[k] = restPoint;
						if (this.isMesh)
						{
							this.mesh.vertices = this.allPoints;
						}
						else
						{
							this.bones[k].position = restPoint;
						}
					}
					this.kelpMat.Finished();
					this.collision = false;
					return;
				}
			}
			else
			{
				float radius = 0.7f;
				Vector3 camPos = this.isMesh ? base.transform.InverseTransformPoint(this.cam.position) : this.cam.position;
				this.collisionLastFrame = false;
				for (int l = 1; l < this.total; l++)
				{
					Vector3 point = this.allPoints[l];
					for (int m = 0; m < this.colliders.Length; m++)
					{
						this.pos = this.isMesh ? base.transform.InverseTransformPoint(this.colliders[m].position) : this.colliders[m].position;
						radius = 0.7f;
						// A collider at the camera position, by Unity's approximate Vector3
						// equality, gets the larger radius.
						if (this.pos == camPos)
						{
							radius = 1.2f;
						}
						Vector3 delta = point - this.pos;
						float distance = delta.magnitude;
						if (distance < radius)
						{
							if (!this.collision)
							{
								this.collision = true;
								if (this.kelpMat != null)
								{
									this.kelpMat.Animated();
								}
							}
							this.collisionLastFrame = true;
							this.mov[l] = point;
							// Pushes the point to the sphere surface; for example, at distance
							// 0.35 with radius 0.7, delta is doubled. The target rises by the push
							// length.
							point = this.pos + delta * (radius / distance);
							this.mov[l] = point - this.mov[l];
							this.tempDef[l].y = this.def[l].y + this.mov[l].magnitude;
							// Only collider 0 records the deepest pushed point and its x/z offset
							// from the root.
							if (m == 0 && maxDisplacement < (point - this.def[l]).sqrMagnitude)
							{
								this.prevMin = l;
								this.prevMov.x = point.x - this.offset.x;
								this.prevMov.z = point.z - this.offset.z;
								maxDisplacement = (point - this.def[l]).sqrMagnitude;
							}
							// Later points move by the push over their chain distance (for a 0.3
							// push: 0.3, 0.15, 0.1). Each is then pulled back to at most its rest
							// length from the point before.
							for (int n = l + 1; n < this.total; n++)
							{
								this.allPoints[n] += this.mov[l] / (n - l);
								delta = this.allPoints[n - 1] - this.allPoints[n];
								if (delta.magnitude > this.dists[n - 1])
								{
									this.allPoints[n] = this.allPoints[n - 1] + (this.allPoints[n] - this.allPoints[n - 1]) * this.dists[n - 1] / delta.magnitude;
								}
							}
						}
					}
					this.allPoints[l] = point;
					if (this.isMesh)
					{
						this.mesh.vertices = this.allPoints;
					}
					else
					{
						this.bones[l].position = point;
					}
				}
			}
		}

		public Transform cam;

		public KelpMat kelpMat;

		public bool canHide;

		public Transform[] bones;

		private Mesh mesh;

		public float totalDist;

		private bool isMesh;

		private Vector3[] allPoints;

		private float[] dists;

		private Vector3[] def;

		private Vector3[] tempDef;

		private Vector3[] mov;

		private bool collision;

		private bool collisionLastFrame;

		public Transform[] colliders;

		private Vector3 pos;

		/// <summary>
		/// -1 until the first Render; afterwards the deepest pushed index, or total for none.
		/// </summary>
		private int prevMin = -1;

		private int total;

		private Vector3 offset;

		private Vector3 prevMov;

		private Vector3 o;
	}
}
