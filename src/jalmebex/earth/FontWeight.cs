namespace jalmebex.earth
{
	/// <summary>
	/// Which font of the current language a text uses.
	/// </summary>
	public enum FontWeight
	{
		Regular,
		Medium,
		Bold,
		MediumOnTop,
		Subtitle
	}
}
