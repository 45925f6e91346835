/*
 * Client device kind, browser (1) or app (2); zero is not a named value.
 */
namespace PrideRen
{
	public enum DeviceClientType
	{
		Browser = 1,
		App = 2
	}
}
