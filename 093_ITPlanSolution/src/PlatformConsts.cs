namespace ITPlanSolution
{
	/// <summary>
	/// Names of the platform element classes and of the attributes that place an element in a
	/// platform (tier, layer, component).
	/// </summary>
	public static class PlatformConsts
	{
		public const string PlatformElementClass = "PlatformElement";
		public const string PlatformElementDependencyClass = "PlatformElementDependency";
		public const string TierAttribute = "Tier";
		public const string LayerAttribute = "Layer";
		public const string ComponentClass = "Component";
	}
}
