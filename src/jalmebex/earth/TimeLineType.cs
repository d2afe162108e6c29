namespace jalmebex.earth
{
	/// <summary>
	/// Kind of a timeline entry.
	/// </summary>
	public enum TimeLineType
	{
		Default
	}
}
