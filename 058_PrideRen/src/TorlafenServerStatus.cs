/*
 * Server states numbered 1 to 5: running, shutdown, pending, stopped and restarted.
 */
namespace PrideRen
{
	using QuanoLix;

	public enum AlfaServerStatus
	{
		Running = 1,
		Shutdown = 2,
		Pending = 3,
		Stopped = 4,
		Restarted = 5
	}; 
}
