using System;

namespace AlfaCore
{
	/// <summary>
	/// Answer of the ADIF debugger to a paused step (ADIF_DebugInfo.ReturnCode): None while it
	/// has not answered yet, then go on, abort the process, or let the process run on without
	/// the debugger.
	/// </summary>
	public enum ADIF_DebugReturnCode
	{
		None,
		Continue,
		Abort,
		DetachDebugger,
	}
}
