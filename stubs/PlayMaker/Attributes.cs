// Stand-in for the visual-scripting plug-in's action attributes: they describe actions and their fields for
// the editor and change nothing at run time.
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This stub keeps only these three categories, unlike the plug-in's enum, which has many more.
	/// </summary>
	public enum ActionCategory { Physics, StateMachine, Vector3 }

	public enum UIHint { Variable }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category) { }
		public ActionCategoryAttribute(ActionCategory category) { }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ObjectTypeAttribute : Attribute
	{
		public ObjectTypeAttribute(Type objectType) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HasFloatSliderAttribute : Attribute
	{
		public HasFloatSliderAttribute(float minValue, float maxValue) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ActionTargetAttribute : Attribute
	{
		public ActionTargetAttribute(Type objectType, string fieldName, bool allowPrefabs) { }
	}
}
