/*
 * Scope of a rights rule: global at zero, local at one.
 */
namespace AlfaCore
{
	public enum RightsRuleType
	{
		Global   = 0,
		Local    = 1
	}
}
