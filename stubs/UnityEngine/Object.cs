// Stand-in for Unity's UnityEngine.Object, Component and Behaviour: Unity's null rules (a destroyed object
// equals null), Destroy at the end of the frame, DestroyImmediate, Instantiate (clones a hierarchy and points
// references inside the clone at the clone), FindObjectOfType(s) and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId = 1;
		internal static readonly List<Object> s_destroyQueue = new List<Object>();

		int _instanceId = s_nextId++;
		internal bool m_Destroyed;

		string _name = "";

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_Destroyed); }
		public override int GetHashCode() { return _instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		/// <summary>Destroys the object at the end of this frame (or after t seconds).</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { PlayerLoop.DestroyLater(obj, t); return; }
			if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, so an asset is destroyed like any other
		/// object; Unity refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		internal static void FlushDestroyQueue()
		{
			while (s_destroyQueue.Count > 0)
			{
				Object o = s_destroyQueue[0];
				s_destroyQueue.RemoveAt(0);
				if (!IsNull(o)) o.DestroyNow();
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Here a child object marks its root to be kept; Unity instead logs a warning for an
			// object that is not a root and does not keep it.
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Array typed = Array.CreateInstance(type, found.Count);
			Array.Copy(found.ToArray(), typed, found.Count);
			return (Object[])typed;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, (position, rotation)); }

		static Object Clone(Object original, (Vector3 position, Quaternion rotation)? pose)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject.s_loading++;
			GameObject clone;
			try
			{
				clone = sourceGo.CloneHierarchy(map);
				clone.name = sourceGo.name + "(Clone)";
				foreach (var pair in map) pair.Value.RemapReferences(map);
				if (pose != null) { clone.transform.position = pose.Value.position; clone.transform.rotation = pose.Value.rotation; }
			}
			finally { GameObject.s_loading--; }
			GameObject.ActivatePending();
			return original is GameObject ? clone : map[original];
		}

		/// <summary>Copies a non-scene object (a material, a mesh, a scriptable object).</summary>
		internal virtual Object CloneAsset()
		{
			// This is a shallow copy, so lists, arrays and other reference fields stay shared with
			// the original; Unity's Instantiate copies serialized data into new collections.
			Object copy = (Object)MemberwiseClone();
			copy._instanceId = s_nextId++;
			return copy;
		}

		/// <summary>Points fields that reference objects inside the cloned hierarchy at their clones.</summary>
		internal void RemapReferences(Dictionary<Object, Object> map)
		{
			for (Type t = GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (t.Assembly == typeof(Object).Assembly) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(this);
					if (value is Object o) { if (map.TryGetValue(o, out Object m)) f.SetValue(this, m); }
					else if (value is Array array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
					{
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++)
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
						f.SetValue(this, copy);
					}
					else if (value is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
					{
						IList copy = (IList)Activator.CreateInstance(f.FieldType);
						foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
						f.SetValue(this, copy);
					}
				}
			}
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Pending;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, null, options); }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			// Destroying a Transform destroys its whole object in this stub; Unity refuses and
			// logs an error telling the caller to destroy the GameObject instead.
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			OnComponentDestroy();
			m_Destroyed = true;
			m_GameObject?.m_Components.Remove(this);
		}

		/// <summary>Engine work when the component goes away (MonoBehaviour calls OnDisable and OnDestroy).</summary>
		internal virtual void OnComponentDestroy() { }

		/// <summary>Called when the component's object becomes active in the hierarchy, or inactive.</summary>
		internal virtual void OnHierarchyActiveChanged(bool active) { }

		internal virtual Component CloneTo(GameObject target)
		{
			// Every field is copied, private and non-serialized ones too; Unity's Instantiate
			// copies only serialized fields and leaves the others at their initial values.
			Component copy = (Component)CloneAsset();
			copy.m_GameObject = target;
			copy.OnCloned();
			return copy;
		}

		internal virtual void OnCloned() { }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed) OnEnabledChanged(value);
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }

		internal virtual void OnEnabledChanged(bool enabled) { }
	}
}
