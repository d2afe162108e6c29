// Stand-in for the visual-scripting plug-in's action attributes: they describe actions and their fields for
// the editor and change nothing at run time; each keeps the values it is given.
using System;

namespace HutongGames.PlayMaker
{
	public enum ActionCategory { Physics, StateMachine, Vector3 }

	public enum UIHint { Variable }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public readonly string Category;
		public ActionCategoryAttribute(string category) { Category = category; }
		public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public readonly string Text;
		public TooltipAttribute(string text) { Text = text; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public readonly UIHint Hint;
		public UIHintAttribute(UIHint hint) { Hint = hint; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ObjectTypeAttribute : Attribute
	{
		public readonly Type ObjectType;
		public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HasFloatSliderAttribute : Attribute
	{
		public readonly float MinValue, MaxValue;
		public HasFloatSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public readonly Type Type;
		public CheckForComponentAttribute(Type type) { Type = type; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ActionTargetAttribute : Attribute
	{
		public readonly Type ObjectType;
		public readonly string FieldName;
		public readonly bool AllowPrefabs;
		public ActionTargetAttribute(Type objectType, string fieldName, bool allowPrefabs) { ObjectType = objectType; FieldName = fieldName; AllowPrefabs = allowPrefabs; }
	}
}
