namespace jalmebex
{
	/// <summary>
	/// How the selector beam and the interactions treat an interactive object.
	/// </summary>
	public enum InteractiveObjectType
	{
		Default,
		UI,
		LassoableUI,
		NavHandle,
		GenericCreature
	}
}
