// Stand-in for Unity's Rigidbody: each fixed step a non-kinematic body moves its transform by its velocity and
// turns it by its angular velocity. No gravity, drag or contacts: the game's bodies swim and set their own speed.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		// Unity's default limit on a body's spin, in radians per second.
		const float k_MaxAngularVelocity = 7f;

		Rigidbody() { Physics.s_bodies.Add(this); }

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }

		/// <summary>Bodies never sleep here, so there is nothing to wake.</summary>
		public void WakeUp() { }

		internal void Move(float dt)
		{
			transform.position += velocity * dt;
			angularVelocity = Vector3.ClampMagnitude(angularVelocity, k_MaxAngularVelocity);
			float speed = angularVelocity.magnitude;
			if (speed > 0f) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
		}

		internal override void OnCloned() { Physics.s_bodies.Add(this); }
		internal override void OnComponentDestroy() { Physics.s_bodies.Remove(this); }
	}
}
