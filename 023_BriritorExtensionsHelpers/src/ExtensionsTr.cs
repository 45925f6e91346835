using AlfaCore;

namespace Briritor.Extensions.Helpers
{
	public static class ExtensionsTr
	{
		/// <summary>
		/// Translates against the "ITPlan" solution; when translate is false it returns sSource
		/// unchanged.
		/// </summary>
		public static string Translate(this string sSource, bool translate = true)
		{
			if (translate)
				return AlfaCore.Tr.TranslateSolution("ITPlan", sSource);
			else
				return sSource;
		}

		/// <summary>
		/// Translate string to the current culture
		/// </summary>
		public static string Tr(this string sSource)
		{
			return AlfaCore.Tr.TranslateSolution("ITPlan", sSource);
		}

		/// <summary>
		/// Translate string to given culture
		/// </summary>
		public static string Tr(this string sSource, int iCulture)
		{
			return AlfaCore.Tr.TranslateSolution("ITPlan", sSource, iCulture);
		}

		/// <summary>
		/// Translate string to given culture
		/// </summary>
		public static string TrMM(this string sSource, int iCulture)
		{
			// Uses TranslateMM rather than the "ITPlan" solution translation.
			return AlfaCore.Tr.TranslateMM(sSource, iCulture);
		}

		public static string TrMM(this string sSource)
		{
			return AlfaCore.Tr.TranslateMM(sSource);
		}
	}

}
