namespace jalmebex.earth
{
	/// <summary>
	/// Creature groups that others can avoid; None belongs to no group and avoids none.
	/// </summary>
	public enum CreatureGroupID
	{
		None,
		Fish,
		Otter,
		Squid,
		Urchin,
		Whale
	}
}
