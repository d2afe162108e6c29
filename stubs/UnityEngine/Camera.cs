// Stand-in for Unity's Camera, Screen and the XR device settings: plain objects that keep what is set on
// them. Camera.main is found as Unity finds it, and a camera's view (a perspective of fieldOfView and aspect
// between the clip planes) decides what renderers count as visible.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_all = new List<Camera>();

		Camera() { s_all.Add(this); }

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main { get { return s_all.Find(c => !c.m_Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }

		public float fieldOfView { get; set; } = 60f;
		public float aspect { get; set; } = 1f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; }
		public int cullingMask { get; set; } = -1;
		public float[] layerCullDistances { get; set; } = new float[32];

		/// <summary>Draws with another shader in Unity; nothing is drawn here.</summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { }

		/// <summary>Whether the point of an object on the layer is inside this camera's view.</summary>
		internal bool Sees(Vector3 point, int layer)
		{
			if ((cullingMask & (1 << layer)) == 0) return false;
			Vector3 p = Quaternion.Inverse(transform.rotation) * (point - transform.position);
			float far = layerCullDistances != null && layer < layerCullDistances.Length && layerCullDistances[layer] > 0f ? layerCullDistances[layer] : farClipPlane;
			if (p.z < nearClipPlane || p.z > far) return false;
			float halfHeight = p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return Mathf.Abs(p.y) <= halfHeight && Mathf.Abs(p.x) <= halfHeight * aspect;
		}

		internal static bool AnySees(Vector3 point, int layer) { return s_all.Exists(c => !c.m_Destroyed && c.isActiveAndEnabled && c.Sees(point, layer)); }

		internal override void OnCloned() { s_all.Add(this); }
		internal override void OnComponentDestroy() { s_all.Remove(this); }
	}

	public struct Resolution
	{
		public int refreshRate { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>The display's mode: 60 Hz; there is no display.</summary>
		public static Resolution currentResolution { get; } = new Resolution { refreshRate = 60 };
	}
}

namespace UnityEngine.XR
{
	/// <summary>The headset: there is none, so no model name and 60 Hz (a test sets a faster rate).</summary>
	public static class XRDevice
	{
		public static string model { get; } = "";
		public static float refreshRate { get; set; } = 60f;
	}

	public static class XRSettings
	{
		public static float eyeTextureResolutionScale { get; set; } = 1f;
	}
}
