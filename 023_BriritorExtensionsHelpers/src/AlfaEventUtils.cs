using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Rest.v2;

namespace Briritor.Extensions.Helpers;
public class AlfaEventUtils
{
	/// <summary>
	/// Deserialize the ServerTaskAndEvents.Args (restTaskEvent.Args) (where args / user params are located)
	/// </summary>
	/// <param name="ev">Restevent which contains the user params</param>
	/// <returns></returns>
	public static RestTaskEventRequest GetEventUserArgs(Event ev)
    {
        RestTaskEventRequest evReq = null;
		if (!string.IsNullOrWhiteSpace(ev.Args))
		{
			evReq = JsonUtils.DeserializeObject<RestTaskEventRequest>(ev.Args, false);
		}
        return evReq;
	} // END: GetEventUserArgs

	/// <summary>
	/// Deserialize the ServerTaskAndEvents.Args (restTaskEvent.Args) (where args / user params are located)
	/// </summary>
	/// <param name="ev">Restevent which contains the user params</param>
	/// <returns></returns>
	public static RestAdifImportRequest GetImportEventUserArgs(Event ev)
	{
		RestAdifImportRequest evReq = null;
		if (!string.IsNullOrWhiteSpace(ev.Args))
		{
			evReq = JsonUtils.DeserializeObject<RestAdifImportRequest>(ev.Args, false);
		}
		return evReq;
	} // END: GetImportEventUserArgs

	/// <summary>
	/// Is event state an error type? 
	/// </summary>
	/// <param name="state"></param>
	/// <returns></returns>
	public static bool IsErrorState(EventStates state)
	{
		if (state == EventStates.ERROR || state == EventStates.CANCELED || state == EventStates.EXECUTION_FORCEFULLY_TERMINATED)
			return true;
		return false;
	}
} // END: AlfaEventUtils
