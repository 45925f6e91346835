using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AlfaCore;

namespace Briritor.Extensions.Helpers
{
	/// <summary>
	/// The user-interface cultures (those the translation tables hold, English always) offered
	/// by display name through an IAlfaContext.
	/// </summary>
	public static class AlfaContextCultureExtensions
	{
		/// <summary>
		/// The display names of the user-interface cultures.
		/// </summary>
		public static List<string> GetAllCultureUIDisplayNames(this IAlfaContext aCntx)
		{
			return Tr.GetAllCultures().Select(c => c.DisplayName).ToList();
		}

		/// <summary>
		/// The user-interface culture of the display name (or culture name) given; null when none has it.
		/// </summary>
		public static CultureInfo GetCultureInfo(this IAlfaContext aCntx, string aDisplayName)
		{
			return Tr.GetAllCultures().FirstOrDefault(c => c.DisplayName == aDisplayName || c.Name == aDisplayName);
		}
	}
}
