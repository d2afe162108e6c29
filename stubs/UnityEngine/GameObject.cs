// Stand-in for Unity's GameObject: components, activation (Awake when first active, OnEnable/OnDisable),
// layers, tags, lookups by name, path and tag, SendMessage, and cloning for Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		// While above 0 (a scene or a clone is being built), new components wait for ActivatePending.
		internal static int s_loading;
		static readonly List<Component> s_pending = new List<Component>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_DontDestroyOnLoad;
		bool _activeSelf = true;
		Transform _transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new Transform();
			_transform.m_GameObject = this;
			m_Components.Add(_transform);
			s_all.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return _transform; } }
		/// <summary>
		/// This stub keeps any int as the layer, unlike Unity, which accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// This stub accepts any string as a tag, and CompareTag just compares strings. Unity
		/// rejects a tag that is not defined in the tag manager, both when the tag is set and in
		/// CompareTag.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = _transform; t != null; t = t.parent)
					if (!t.m_GameObject._activeSelf) return false;
				return true;
			}
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (_activeSelf == value || m_Destroyed) return;
			bool parentActive = _transform.parent == null || _transform.parent.gameObject.activeInHierarchy;
			_activeSelf = value;
			if (parentActive) NotifyActive(this, value, true);
		}

		internal static void NotifyActive(GameObject go, bool active, bool root = false)
		{
			if ((!go._activeSelf && !root) || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray())
				if (!c.m_Destroyed && !c.m_Pending) c.OnHierarchyActiveChanged(active);
			foreach (Transform child in go._transform.m_Children.ToArray()) NotifyActive(child.m_GameObject, active);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			// This stub adds a second Transform, or a second component of a type marked
			// DisallowMultipleComponent, even when the object already has one. Unity refuses such
			// a duplicate and returns null.
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (s_loading > 0) { c.m_Pending = true; s_pending.Add(c); }
			else if (activeInHierarchy) c.OnHierarchyActiveChanged(true);
			return c;
		}

		/// <summary>Sends the first activation to the components made while a scene or a clone was built.</summary>
		internal static void ActivatePending()
		{
			if (s_loading > 0) return;
			while (s_pending.Count > 0)
			{
				Component c = s_pending[0];
				s_pending.RemoveAt(0);
				c.m_Pending = false;
				if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) c.OnHierarchyActiveChanged(true);
			}
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go._transform.m_Children) CollectInChildren(child.m_GameObject, includeInactive, found);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			for (Transform t = _transform; t != null; t = t.parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy) found.AddRange(t.m_GameObject.GetComponents<T>());
			return found.ToArray();
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				MethodInfo m = MonoBehaviour.FindMethod(mb.GetType(), methodName);
				if (m == null) continue;
				received = true;
				m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in s_all)
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (slash < 0) { if (go.name == first) return go; continue; }
				if (go.name != first || go._transform.parent != null) continue;
				Transform t = go._transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			foreach (Transform child in _transform.m_Children.ToArray()) child.m_GameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray())
			{
				if (c is Transform) continue;
				c.DestroyNow();
			}
			m_Destroyed = true;
			_transform.m_Destroyed = true;
			_transform.parent?.m_Children.Remove(_transform);
			s_all.Remove(this);
		}

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name) { layer = layer, tag = tag };
			copy._activeSelf = _activeSelf;
			map[this] = copy;
			map[_transform] = copy._transform;
			copy._transform.localPosition = _transform.localPosition;
			copy._transform.localRotation = _transform.localRotation;
			copy._transform.localScale = _transform.localScale;
			foreach (Component c in m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component cc = c.CloneTo(copy);
				copy.m_Components.Add(cc);
				cc.m_Pending = true;
				s_pending.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in _transform.m_Children)
				child.m_GameObject.CloneHierarchy(map)._transform.SetParent(copy._transform, false);
			return copy;
		}
	}
}
