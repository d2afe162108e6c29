// Stand-in for the visual-scripting plug-in's variables (FsmFloat, FsmInt, ... FsmOwnerDefault), its named
// events and its clock: each variable holds a Value, most of them set from a plain value by an implicit conversion.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>The part every variable shares: its value, and whether it names a variable of the FSM.</summary>
	public abstract class FsmVariable<T>
	{
		public T Value { get; set; }
		public bool UseVariable { get; set; }
		public override string ToString() { return Value == null ? "" : Value.ToString(); }
	}

	public sealed class FsmFloat : FsmVariable<float> { public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; } }
	public sealed class FsmInt : FsmVariable<int> { public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; } }
	public sealed class FsmBool : FsmVariable<bool> { public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; } }
	public sealed class FsmString : FsmVariable<string> { public static implicit operator FsmString(string value) { return new FsmString { Value = value }; } }
	public sealed class FsmObject : FsmVariable<Object> { public static implicit operator FsmObject(Object value) { return new FsmObject { Value = value }; } }
	public sealed class FsmVector3 : FsmVariable<Vector3> { }
	public sealed class FsmColor : FsmVariable<Color> { public static implicit operator FsmColor(Color value) { return new FsmColor { Value = value }; } }
	public sealed class FsmGameObject : FsmVariable<GameObject> { }

	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

	/// <summary>A game object field that is either the FSM's owner or a given object.</summary>
	public sealed class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; } = new FsmGameObject();
	}

	/// <summary>A named event; the same name always gives the same event.</summary>
	public sealed class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> s_events = new Dictionary<string, FsmEvent>();

		public static readonly FsmEvent Finished = GetFsmEvent("FINISHED");

		public string Name { get; }

		FsmEvent(string name) { Name = name; }

		public static FsmEvent GetFsmEvent(string name)
		{
			if (!s_events.TryGetValue(name, out FsmEvent e)) s_events[name] = e = new FsmEvent(name);
			return e;
		}

		public override string ToString() { return Name; }
	}

	public static class FsmTime
	{
		public static float RealtimeSinceStartup { get { return Time.realtimeSinceStartup; } }
	}
}
