/*
 * Static helpers format and parse dates and numbers with the current thread culture. They also
 * build input picture patterns chosen by language id, and list installed Windows cultures by LCID.
 * The three locale properties are instance members but read and write static fields, while
 * translation languages are kept per instance.
 */
using System;
using System.Threading;
using AlfaCore;
using QuanoLix;
using System.Globalization;

namespace AlfaCore
{
	public class AlfaLocale
	{
		/// <summary>
		/// Static, so setting ClientLocale through any instance changes it for every instance.
		/// </summary>
		private static int clientLocaleId = 0x0409;
		private static int serverLocaleId = 0x0409;
		private static int metamodelLocaleId = 0x0409;

		public int ClientLocale
		{
			get{ return clientLocaleId;}
			set{  clientLocaleId = value;}
		}

		public int ServerLocale
		{
			get{ return serverLocaleId;}
			set{  serverLocaleId = value;}
		}

		public int MetaModelLocale
		{
			get{ return metamodelLocaleId;}
			set{  metamodelLocaleId = value;}
		}

		public static int GetCurrentLanguageId()
		{
			return System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
		}

		public static string DateToString(DateTime aDate)
		{
			return aDate.ToShortDateString();
		}
		
		/// <summary>
		/// Parses with the current culture. Any failure returns false and leaves aDate unchanged.
		/// </summary>
		public static bool StringToDate( string aStr, ref DateTime aDate )
		{
			try
			{
				aDate = DateTime.Parse(aStr);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Temporarily sets the culture's decimal-digit count to precision for the "n" format, then
		/// restores it. The "e" format ignores that setting and uses its own six digits. For 1234.5
		/// with precision 2, "n" gives "1,234.50" in a culture with comma grouping and dot
		/// decimals.
		/// </summary>
		public static string NumberToString( double aNum, int precision, bool scientific )
		{
			int prec = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalDigits;
			System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalDigits = precision;
			string tmp = aNum.ToString("n");
			if (scientific)
			{
				tmp = aNum.ToString("e");
			}
			System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalDigits = prec;
			return tmp;
		}

		public static bool StringToNumber( string aStr, ref double aNum )
		{
			try
			{
				aNum = double.Parse(aStr);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Only two language ids are distinguished; every other id gets the same pattern as the
		/// first.
		/// </summary>
		public static string GetDatePicture()
		{
			int lo = GetCurrentLanguageId();
			if( lo == 0x0409)
				return "#[#]/#[#]/####";
			if( lo == 0x0407)
				return "#[#].#[#].####";
			return "#[#]/#[#]/####";
		}

		/// <summary>
		/// The non-scientific pattern gets one optional digit token per unit of precision:
		/// precision 2 adds "[#][#]" inside the braces, and precision 0 leaves them empty.
		/// </summary>
		public static string GetNumberPicture( int precision, bool scientific )
		{
			string result = "",
				tmpStr;
			int loc = GetCurrentLanguageId(),
				i;
			if( scientific)
			{
				result = "[{-,+}#]*#[.][*#]e[{-,+}]#*#";
			}
			else
			{
				if( loc == 0x0407)
				{
					result = "[{-,+}#]*{#,.}[;,";
					result += "{";
					for ( i = 0;i < precision;i++)
						result += "[#]";
					result += "}";
					result += "]";
				}
				else
				{
					result = "[{-,+}#]*{#,;,}[.";
					result += "{";
					for ( i = 0;i < precision;i++)
						result += "[#]";
					result += "}";
					result += "]";
				}
			}
			return result;
		}

		/// <summary>
		/// Appends to langs without clearing it, so the returned count includes entries already
		/// present.
		/// </summary>
		public static int GetAvailableLanguages( AlfaIntArray langs)
		{
			CultureInfo[] cInf = CultureInfo.GetCultures( CultureTypes.InstalledWin32Cultures );
			for ( int i = 0; i < cInf.Length; i++ )
			{
				langs.Add( cInf[i].LCID );
			}
			return langs.Count;
		}

		/// <summary>
		/// Returns an empty string when no installed culture has that id.
		/// </summary>
		public static string GetLanguageShortName( int anId)
		{
			CultureInfo[] cInf = CultureInfo.GetCultures( CultureTypes.InstalledWin32Cultures );
			for ( int i = 0; i < cInf.Length; i++ )
			{
				if( cInf[i].LCID == anId)
					return cInf[i].Name;
			}
			return "";
		}

		public static string GetLanguageFullName( int anId )
		{
			CultureInfo[] cInf = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
			for (int i = 0; i < cInf.Length; i++)
			{
				if (cInf[i].LCID == anId)
					return cInf[i].EnglishName;
			}
			return "";
		}
		
		private AlfaIntArray translationLangs = null;

		public AlfaIntArray TranslationLanguages
		{
			get {return translationLangs;}
		}

		/// <summary>
		/// The list is created on first use, so TranslationLanguages stays null until a language is
		/// added.
		/// </summary>
		public void  AddTranslationLanguage(int anId)
		{
			if (translationLangs == null)
				translationLangs = new AlfaIntArray();
			translationLangs.Adjoin(anId);
		}
	}
}
