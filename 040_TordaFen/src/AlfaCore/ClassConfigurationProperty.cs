/*
 * Holds the property names under which class configuration records store their values; callers
 * pass these strings as propName to the configuration lookups.
 */
using System;

namespace AlfaCore
{
	/// <summary>
	/// Definitions of the Torlafen Classes configuration properties.
	/// </summary>
	public class ClassConfigurationProperty
	{
		public ClassConfigurationProperty() { }
		public const String CostTypes = "CostTypes";
		public const String MaintenanceCostTypes = "MaintenanceCostTypes";
		public const String IncomeTypes = "IncomeTypes";
		public const String EvaluationTypes = "EvaluationTypes";
		public const String PrioritizationSchemes = "PrioritizationSchemes";
		public const String ITPortfolios = "ITPortfolios";
		/// <summary>
		/// GetConfRefArray reads this property through the RoleTypeConfig join instead of the
		/// record's own reference list.
		/// </summary>
		public const String RoleTypes = "RoleTypes";
		public const String DefaultRoleType = "DefaultRoleType";
	}
}
