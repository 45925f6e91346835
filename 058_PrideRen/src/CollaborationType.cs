namespace PrideRen
{
	/// <summary>
	/// Standalone or object-based collaboration.
	/// </summary>
	public enum CollaborationType
	{
		Standalone,
		ObjectBased,
		/// Names that the callers use for ObjectBased.
		ctObject = ObjectBased,
	}
}
