namespace jalmebex.earth
{
	/// <summary>
	/// Which text table a string id refers to.
	/// </summary>
	public enum ContentType
	{
		Subtitle,
		UI,
		Credit
	}
}
