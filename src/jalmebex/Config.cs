namespace jalmebex
{
	/// <summary>
	/// Settings shared by the whole game that a chapter can change.
	/// </summary>
	public static class Config
	{
		// Same as a chapter's default scan range, so the beam reaches as far before the first
		// chapter is set.
		private static float _selectorBeamScanRange = 8.0f;
		public static float SelectorBeamScanRange { get { return _selectorBeamScanRange; } }

		public static void SetSelectorBeamScanRange(float range)
		{
			_selectorBeamScanRange = range;
		}
	}
}
