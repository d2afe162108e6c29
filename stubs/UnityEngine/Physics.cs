// Stand-in for Unity's Physics, RaycastHit and QueryTriggerInteraction: rays and sphere sweeps against the
// enabled colliders of active objects, with layer masks and the trigger rule, giving the nearest hit; each
// fixed step moves the rigidbodies, then sends OnTriggerEnter/OnTriggerExit for overlaps that begin or end.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }

		/// <summary>The transform of the hit collider's rigidbody, or of the collider when it has none.</summary>
		public Transform transform
		{
			get
			{
				if (collider == null) return null;
				Rigidbody body = collider.attachedRigidbody;
				return body != null ? body.transform : collider.transform;
			}
		}
	}

	/// <summary>A collider's shape in world space: a sphere, or an oriented box.</summary>
	internal struct Shape
	{
		public bool box;
		public Vector3 center, half, axisX, axisY, axisZ;
		// The sphere's radius, or the radius of a sphere around the box.
		public float radius;

		public Vector3 Axis(int i) { return i == 0 ? axisX : i == 1 ? axisY : axisZ; }

		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 d = p - center;
			if (!box) return d.magnitude <= radius ? p : center + d.normalized * radius;
			Vector3 q = center;
			for (int i = 0; i < 3; i++) q += Axis(i) * Mathf.Clamp(Vector3.Dot(d, Axis(i)), -half[i], half[i]);
			return q;
		}
	}

	public static class Physics
	{
		// Every layer but "Ignore Raycast".
		const int k_DefaultLayers = ~(1 << 2);

		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		static readonly List<(Collider a, Collider b)> s_overlaps = new List<(Collider, Collider)>();

		static Physics()
		{
			PlayerLoop.FixedSteps.Add(Step);
			PlayerLoop.ResetHooks.Add(() => { s_colliders.Clear(); s_bodies.Clear(); s_overlaps.Clear(); });
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
			int layerMask = k_DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
			int layerMask = k_DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
		}

		/// <summary>Every collider the ray hits, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
			int layerMask = k_DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, hits, out _);
			return hits.ToArray();
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
			int layerMask = k_DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
		}

		static bool IsLive(Collider c) { return !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy; }

		static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
			QueryTriggerInteraction query, List<RaycastHit> all, out RaycastHit nearest)
		{
			nearest = default;
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			// By Unity's default setting, queries that do not say otherwise hit triggers.
			bool triggers = query == QueryTriggerInteraction.UseGlobal;
			bool found = false;
			foreach (Collider c in s_colliders)
			{
				if (!IsLive(c) || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
				if (!Sweep(c.GetShape(), origin, dir, radius, maxDistance, out RaycastHit hit)) continue;
				hit.collider = c;
				all?.Add(hit);
				if (!found || hit.distance < nearest.distance) nearest = hit;
				found = true;
			}
			all?.Sort((x, y) => x.distance.CompareTo(y.distance));
			return found;
		}

		/// <summary>Sweeps a sphere of radius r (0 for a ray) from o along the unit dir. As in Unity, a shape that the
		/// ray starts inside, or that the sphere already touches, is not hit.</summary>
		internal static bool Sweep(Shape s, Vector3 o, Vector3 dir, float r, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			float t;
			Vector3 normal = Vector3.zero;
			if (!s.box)
			{
				// The centre of the swept sphere meets the target sphere grown by r.
				Vector3 m = o - s.center;
				float reach = s.radius + r, b = Vector3.Dot(m, dir), c = m.sqrMagnitude - reach * reach;
				if (c <= 0f || b >= 0f || b * b < c) return false;
				t = -b - Mathf.Sqrt(b * b - c);
				normal = (m + dir * t) / reach;
			}
			else
			{
				if ((o - s.ClosestPoint(o)).magnitude <= r) return false;
				// Where the ray enters the box grown by r: exact for a ray, a start for the sphere.
				float enter = Mathf.NegativeInfinity, exit = Mathf.Infinity;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = s.Axis(i);
					float lo = Vector3.Dot(o - s.center, axis), ld = Vector3.Dot(dir, axis), e = s.half[i] + r;
					if (Mathf.Abs(ld) < 1e-8f) { if (Mathf.Abs(lo) > e) return false; continue; }
					float side = ld > 0f ? e : -e, t1 = (-side - lo) / ld, t2 = (side - lo) / ld;
					if (t1 > enter) { enter = t1; normal = ld > 0f ? -axis : axis; }
					exit = Mathf.Min(exit, t2);
				}
				if (enter > exit || exit < 0f) return false;
				t = Mathf.Max(enter, 0f);
				if (r > 0f && !SphereTrace(s, o, dir, r, maxDistance, ref t, ref normal)) return false;
			}
			if (t > maxDistance) return false;
			hit.distance = t;
			hit.normal = normal;
			hit.point = s.box ? s.ClosestPoint(o + dir * t) : s.center + normal * s.radius;
			return true;
		}

		/// <summary>Moves a sphere along the ray by its gap to the box until they touch; the gap only grows once the
		/// box's nearest point is no longer ahead.</summary>
		static bool SphereTrace(Shape s, Vector3 o, Vector3 dir, float r, float maxDistance, ref float t, ref Vector3 normal)
		{
			for (int i = 0; i < 64 && t <= maxDistance; i++)
			{
				Vector3 p = o + dir * t, q = s.ClosestPoint(p);
				float gap = (p - q).magnitude - r;
				if (gap <= 1e-4f) { normal = (p - q).normalized; return true; }
				if (Vector3.Dot(q - p, dir) <= 0f) return false;
				t += gap;
			}
			return false;
		}

		/// <summary>Sphere against sphere or box; the game has no trigger pair of two boxes, and such a pair never overlaps.</summary>
		static bool Overlap(Shape a, Shape b)
		{
			if ((b.center - a.center).magnitude > a.radius + b.radius || (a.box && b.box)) return false;
			if (!a.box && !b.box) return true;
			Shape sphere = a.box ? b : a, box = a.box ? a : b;
			return (box.ClosestPoint(sphere.center) - sphere.center).magnitude <= sphere.radius;
		}

		static void Step(float dt)
		{
			foreach (Rigidbody body in s_bodies.ToArray())
				if (!body.m_Destroyed && !body.isKinematic && body.gameObject.activeInHierarchy) body.Move(dt);
			FindTriggers();
		}

		/// <summary>Pairs of live colliders, one a trigger and with a rigidbody between them (not both on the same one),
		/// that overlap. A pair that ends because a collider was disabled or destroyed ends silently, as in Unity.</summary>
		static void FindTriggers()
		{
			var live = new List<(Collider c, Shape s, Rigidbody body)>();
			foreach (Collider c in s_colliders)
				if (IsLive(c)) live.Add((c, c.GetShape(), c.attachedRigidbody));
			var now = new List<(Collider a, Collider b)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					var a = live[i];
					var b = live[j];
					if ((a.c.isTrigger || b.c.isTrigger) && a.body != b.body && Overlap(a.s, b.s)) now.Add((a.c, b.c));
				}
			var before = new List<(Collider a, Collider b)>(s_overlaps);
			s_overlaps.Clear();
			s_overlaps.AddRange(now);
			foreach (var pair in before)
				if (!now.Contains(pair) && IsLive(pair.a) && IsLive(pair.b)) Send(pair, "OnTriggerExit");
			foreach (var pair in now)
				if (!before.Contains(pair)) Send(pair, "OnTriggerEnter");
		}

		static void Send((Collider a, Collider b) pair, string message)
		{
			Send(pair.a, pair.b, message);
			Send(pair.b, pair.a, message);
		}

		/// <summary>To every script of the collider's object, enabled or not as in Unity, and of its rigidbody's object.</summary>
		static void Send(Collider c, Collider other, string message)
		{
			Rigidbody body = c.attachedRigidbody;
			SendTo(c.gameObject, other, message);
			if (body != null && body.gameObject != c.gameObject) SendTo(body.gameObject, other, message);
		}

		static void SendTo(GameObject go, Collider other, string message)
		{
			if (go == null) return;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				if (!mb.m_Destroyed && mb.m_Awoken) mb.CallMessage(message, other);
		}
	}
}
