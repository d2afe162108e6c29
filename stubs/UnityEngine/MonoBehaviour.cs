// Stand-in for Unity's MonoBehaviour: Unity's messages called by reflection (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy, trigger and application messages), Invoke, coroutines, and the
// copy of a script that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		internal bool m_Awoken, m_Started, m_StartQueued;
		internal List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal List<PlayerLoop.Invocation> m_Invokes = new List<PlayerLoop.Invocation>();

		public MonoBehaviour() { s_all.Add(this); }

		/// <summary>The method of that name on the type or its bases, any visibility, none or one parameter.</summary>
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
			MethodInfo found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
			s_methods[(type, name)] = found;
			return found;
		}

		/// <summary>Calls a Unity message if the script has it; a Start that returns IEnumerator runs as a coroutine.</summary>
		internal object CallMessage(string message, object arg = null)
		{
			MethodInfo m = FindMethod(GetType(), message);
			if (m == null) return null;
			object result;
			try
			{
				result = m.Invoke(m.IsStatic ? null : this, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				PlayerLoop.ReportException(e.InnerException, this);
				return null;
			}
			if (result is IEnumerator routine) StartCoroutine(routine);
			return result;
		}

		internal bool HasMessage(string message) { return FindMethod(GetType(), message) != null; }

		internal override void OnHierarchyActiveChanged(bool active)
		{
			if (active)
			{
				if (!m_Awoken) { m_Awoken = true; CallMessage("Awake"); }
				if (enabled && !m_Destroyed && gameObject.activeInHierarchy) Enable();
			}
			else
			{
				if (enabled && m_Awoken) CallMessage("OnDisable");
				foreach (Coroutine c in m_Coroutines) c.m_Done = true;
				m_Coroutines.Clear();
			}
		}

		internal override void OnEnabledChanged(bool value)
		{
			if (!m_Awoken) return;
			if (value) Enable(); else CallMessage("OnDisable");
		}

		void Enable()
		{
			CallMessage("OnEnable");
			if (!m_Started && !m_StartQueued) { m_StartQueued = true; PlayerLoop.s_startQueue.Add(this); }
		}

		internal void RunStart()
		{
			m_StartQueued = false;
			// A script whose object was destroyed in Awake never starts.
			if (m_Started || m_Destroyed || !isActiveAndEnabled || s_destroyQueue.Contains(this) || s_destroyQueue.Contains(gameObject)) return;
			m_Started = true;
			CallMessage("Start");
		}

		internal override void OnComponentDestroy()
		{
			if (m_Awoken && isActiveAndEnabled) CallMessage("OnDisable");
			if (m_Awoken) CallMessage("OnDestroy");
			m_Coroutines.Clear();
			m_Invokes.Clear();
			s_all.Remove(this);
		}

		internal override void OnCloned() { s_all.Add(this); }

		/// <summary>
		/// A new script as Unity makes one for Instantiate: its field initializers run, and only its serialized fields
		/// (public or [SerializeField], not static, readonly or [NonSerialized]) and enabled state are copied.
		/// </summary>
		internal override Object CloneAsset()
		{
			var copy = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
			s_all.Remove(copy);
			copy.enabled = enabled;
			for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						f.SetValue(copy, f.GetValue(this));
			return copy;
		}

		// Coroutines.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			m_Coroutines.Add(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}

		// Invoke.
		public void Invoke(string methodName, float time) { m_Invokes.Add(new PlayerLoop.Invocation(methodName, Time.time + time)); }
		public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.Method == methodName); }

		internal void RunInvokes()
		{
			foreach (PlayerLoop.Invocation inv in m_Invokes.ToArray())
			{
				if (m_Destroyed) return;
				if (inv.Due > Time.time || !m_Invokes.Contains(inv)) continue;
				m_Invokes.Remove(inv);
				CallMessage(inv.Method);
			}
		}

	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float _until;
		public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested routines) and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour _owner;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool m_Done;
		object _wait;
		float _waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_stack.Push(routine);
		}

		bool Waiting()
		{
			switch (_wait)
			{
				case null: return false;
				case WaitForSeconds _: return Time.time < _waitUntil;
				case Coroutine c: return !c.m_Done;
				case AsyncOperation op: return !op.isDone;
				default: return false;
			}
		}

		/// <summary>Runs the routine on until its next wait, unless it is still waiting.</summary>
		internal void Advance()
		{
			if (m_Done || Waiting()) return;
			_wait = null;
			while (_stack.Count > 0)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { PlayerLoop.ReportException(e, _owner); more = false; _stack.Clear(); break; }
				if (m_Done) return;
				if (!more) { _stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is Coroutine)) { _stack.Push(nested); continue; }
				_wait = y;
				if (y is WaitForSeconds w) _waitUntil = Time.time + w.m_Seconds;
				return;
			}
			m_Done = true;
			_owner.m_Coroutines.Remove(this);
		}
	}
}
