using UnityEngine;

namespace jalmebex
{
	public static class ObjectUtil
	{
		/// <summary>
		/// The first T on the collider's object or its parents that is enabled; a component that
		/// cannot be disabled always counts. Null when there is none.
		/// </summary>
		public static T GetEnabledComponentInParent<T>(Collider collider) where T : Component
		{
			for (Transform t = collider.transform; t != null; t = t.parent)
			{
				foreach (T component in t.GetComponents<T>())
				{
					Behaviour behaviour = component as Behaviour;
					if (behaviour == null || behaviour.enabled)
						return component;
				}
			}
			return null;
		}
	}
}
