using System;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The log subject of the core's own messages. Callers (RestModelSource) pass INSTANCE to
	/// LogHelper.WriteDebug, which takes a LogSubjects value; inferred: the core's subject, LogSubjects.Core.
	/// </summary>
	public static class AlfaSubjects
	{
		public const LogSubjects INSTANCE = LogSubjects.Core;
	}
}
