// Stand-in for Unity's Collider, SphereCollider and BoxCollider: shapes that the physics stand-in tests in
// world space (a sphere scaled by the largest axis of the object's scale, a box oriented and scaled by its
// transform).
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		internal Collider() { Physics.s_colliders.Add(this); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The rigidbody on this object or on the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal abstract Shape GetShape();

		/// <summary>The ray against this collider alone, as Physics.Raycast tests each collider.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			if (ray.direction == Vector3.zero || !Physics.Sweep(GetShape(), ray.origin, ray.direction, 0f, maxDistance, out hitInfo)) { hitInfo = default; return false; }
			hitInfo.collider = this;
			return true;
		}

		internal override void OnCloned() { Physics.s_colliders.Add(this); }
		internal override void OnComponentDestroy() { Physics.s_colliders.Remove(this); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Shape GetShape()
		{
			Vector3 s = transform.lossyScale;
			float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return new Shape { center = transform.TransformPoint(center), radius = radius * scale };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Shape GetShape()
		{
			Quaternion q = transform.rotation;
			Vector3 s = transform.lossyScale;
			Vector3 half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
			return new Shape
			{
				box = true, center = transform.TransformPoint(center), half = half, radius = half.magnitude,
				axisX = q * Vector3.right, axisY = q * Vector3.up, axisZ = q * Vector3.forward
			};
		}
	}
}
