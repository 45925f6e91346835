using System;
using AlfaCore;

namespace Briritor.Extensions.Helpers
{
	/// <summary>
	/// Database-side values read through an IAlfaContext.
	/// </summary>
	public static class AlfaContextDbExtensions
	{
		/// <summary>
		/// The current time of the repository database (the local time when it cannot be read).
		/// </summary>
		public static DateTime GetDBTime(this IAlfaContext aCntx)
		{
			return AlfaSql.GetCurrentDbDateTime_AsDateTime(aCntx.ModelSource);
		}
	}
}
