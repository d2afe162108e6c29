using UnityEngine;

namespace jalmebex.earth
{
	/// <summary>
	/// Debug lines and points for the scene view, drawn through Debug.DrawLine.
	/// </summary>
	public static class DebugDraw
	{
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
			Debug.DrawLine(start, end, color);
		}

		/// <summary>
		/// A point is three crossing lines along the axes, each size long and centred on it.
		/// </summary>
		public static void DrawPoint(Vector3 position, float size, Color color)
		{
			float half = size * 0.5f;
			Debug.DrawLine(position - Vector3.right * half, position + Vector3.right * half, color);
			Debug.DrawLine(position - Vector3.up * half, position + Vector3.up * half, color);
			Debug.DrawLine(position - Vector3.forward * half, position + Vector3.forward * half, color);
		}
	}
}
