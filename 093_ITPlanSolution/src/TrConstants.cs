/*
 * Holds the information-flow and interface model names as constants. Several have the same text as
 * constants in SolutionFactory and TaggedProperty, such as FromOwner and ObjectState.
 */
namespace ITPlanSolution
{
	/// <summary>
	/// Names of the meta-model classes and properties of information flows, interfaces and their
	/// owners; each constant holds the name it is called by.
	/// </summary>
	public static class TrConstants
	{
		public const string Base = "Base";
		public const string Component = "Component";
		public const string ConnectionType = "ConnectionType";
		public const string EndDate = "EndDate";
		public const string From = "From";
		public const string FromOwner = "FromOwner";
		public const string InformationFlow = "InformationFlow";
		public const string Inputs = "Inputs";
		public const string InterfaceSystem = "InterfaceSystem";
		public const string InterfaceType = "InterfaceType";
		public const string LocalComponent = "LocalComponent";
		public const string Name = "Name";
		/// <summary>
		/// In expressions inside this class, Object means this string rather than the System.Object
		/// type; the object keyword still names the type.
		/// </summary>
		public const string Object = "Object";
		public const string ObjectState = "ObjectState";
		public const string Outputs = "Outputs";
		public const string Owner = "Owner";
		public const string Predecessor = "Predecessor";
		public const string SourceInterface = "SourceInterface";
		public const string StartDate = "StartDate";
		public const string Successor = "Successor";
		/// <summary>
		/// Inside this class the simple name System means this constant, so an expression here that
		/// reaches the System namespace needs global::System.
		/// </summary>
		public const string System = "System";
		public const string TargetInterface = "TargetInterface";
		public const string TechnicalOperations = "TechnicalOperations";
		public const string TechnicalServices = "TechnicalServices";
		public const string To = "To";
		public const string ToOwner = "ToOwner";
	}
}
