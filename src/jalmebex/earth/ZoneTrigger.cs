namespace jalmebex.earth
{
	/// <summary>
	/// What activates a zone.
	/// </summary>
	public enum ZoneTrigger
	{
		Collider,
		GameEvent,
		Gaze,
		Timer
	}
}
