using AlfaCore;

namespace Briritor.Extensions.Helpers
{
	public static class ExtensionsTr
	{
		/// <summary>
		/// Translates against the "ITPlan" solution; when translate is false it returns sSource
		/// unchanged. With bChangeCapitalResultToTitleCase a result written all in capitals is
		/// given in title case (each word capitalised).
		/// </summary>
		public static string Translate(this string sSource, bool translate = true, bool bChangeCapitalResultToTitleCase = false)
		{
			string sResult = translate ? AlfaCore.Tr.TranslateSolution("ITPlan", sSource) : sSource;
			if (bChangeCapitalResultToTitleCase && !string.IsNullOrEmpty(sResult) && sResult == sResult.ToUpper() && sResult != sResult.ToLower())
				sResult = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(sResult.ToLower());
			return sResult;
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
