// Stand-in for Unity's ScriptableObject: a data object that is not in a scene; CreateInstance calls its Awake
// and OnEnable if it has them.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var obj = (ScriptableObject)Activator.CreateInstance(type, true);
			foreach (string message in new[] { "Awake", "OnEnable" })
			{
				MethodInfo m = MonoBehaviour.FindMethod(type, message);
				if (m == null || m.GetParameters().Length > 0) continue;
				try { m.Invoke(m.IsStatic ? null : obj, null); }
				catch (TargetInvocationException e) { PlayerLoop.ReportException(e.InnerException, obj); }
			}
			return obj;
		}
	}
}
