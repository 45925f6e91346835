/*
 * Converts System.Drawing colors to and from HTML-style strings: named or hex colors go through
 * ColorTranslator, plus "rgb(r,g,b)" and "rgba(r,g,b,a)" forms. The methods are static and share
 * no state, and FromHtml hands "rgb(" input to FromRGBNumbers.
 */
using System;
using System.Globalization;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaColorTranslator
	{
		public static System.Drawing.Color FromHtml(String htmlColor)
		{
			// The substring drops "rgb(" and the final character, so "rgb(10, 20, 30)" yields "10,
			// 20, 30".
			if (htmlColor.StartsWith("rgb("))
				return FromRGBNumbers(htmlColor.Substring(4, htmlColor.Length - 5));
			if (htmlColor == "grey")
				htmlColor = "gray";
			return System.Drawing.ColorTranslator.FromHtml(htmlColor);
		}

		public static String ToHtml(System.Drawing.Color aColor)
		{
			return System.Drawing.ColorTranslator.ToHtml(aColor);
		}

		/// <summary>
		/// Does nothing special if aColor is System.Drawing.Color.Empty or System.Drawing.Color.Transparent, 
		/// otherwise returns in format "#rrggbb"
		/// </summary>
		/// <param name="aColor"></param>
		/// <returns></returns>
		public static string ToHtmlHex(System.Drawing.Color aColor)
		{
			// The == test matches these two named values, so any other zero-alpha color still gets
			// hex output and loses its alpha.
			if (aColor == System.Drawing.Color.Transparent || aColor == System.Drawing.Color.Empty)
				return System.Drawing.ColorTranslator.ToHtml(aColor);

			// Each channel becomes two uppercase hex digits, so R=255, G=128, B=0 gives "#FF8000".
			return string.Format("#{0:X2}{1:X2}{2:X2}", aColor.R, aColor.G, aColor.B);
		}

		/// <summary>
		/// Does nothing special if aColor is System.Drawing.Color.Empty or System.Drawing.Color.Transparent, 
		/// otherwise returns in format "#rrggbb"
		/// </summary>
		/// <param name="aColor">The color to convert.</param>
		/// <param name="bWithHash">if set to <c>true</c> hash is added in the beginning. Otherwise no hash is returned.</param>
		/// <returns></returns>
		public static string ToHtmlHex(System.Drawing.Color aColor, bool bWithHash)
		{
			if (aColor == System.Drawing.Color.Transparent || aColor == System.Drawing.Color.Empty)
				return System.Drawing.ColorTranslator.ToHtml(aColor);

			string sult = "";
			if (bWithHash)
				sult = "#";
			sult += string.Format("{0:X2}{1:X2}{2:X2}", aColor.R, aColor.G, aColor.B);
			return sult;
		}

		public static string ToSilverlight(System.Drawing.Color aColor)
		{
			String sResult = System.Drawing.ColorTranslator.ToHtml(aColor);
			if (sResult == "LightGrey")
				sResult = "LightGray";
			return sResult;
		}

		public static System.Drawing.Color FromRGBNumbers(String aColorStr)
		{
			AlfaStrArray sa = new AlfaStrArray(aColorStr, ',');
			if (sa.Count == 3)
			{
				int r = 0, g = 0, b = 0;
				// A component that fails to parse is logged and stays 0, so "10,x,30" gives
				// (10,0,30); FromArgb still rejects values outside 0..255.
				try { r = int.Parse(sa[0].Trim()); } catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e); }
				try { g = int.Parse(sa[1].Trim()); } catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e); }
				try { b = int.Parse(sa[2].Trim()); } catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e); }
				return System.Drawing.Color.FromArgb(r, g, b);
			}
			// Any count other than three components returns Color.Empty instead of throwing.
			return System.Drawing.Color.Empty;
		}

		public static string ToHtmlRGBA(System.Drawing.Color aColor)
		{
			// Alpha is printed as a fraction with invariant culture, so A=255 gives 1 and the
			// decimal separator is a dot.
			return $"rgba({aColor.R},{aColor.G},{aColor.B},{(aColor.A / 255f).ToString(CultureInfo.InvariantCulture)})";
		}

		public static System.Drawing.Color FromHtmlRGBA(string aColorStr)
		{
			var color = aColorStr.Trim();
			if (color.StartsWith("rgba("))
			{
				// Strips "rgba(" and the final character before splitting on commas.
				var rgba = color.Substring("rgba(".Length, color.Length - "rgba(".Length -1).Split(',');
				// expects 3 or 4 items in rgba, where opacity is floating point between 0.0 and 1.0
				if (rgba.Length >= 3 && int.TryParse(rgba[0].Trim(), out int red) && int.TryParse(rgba[1].Trim(), out int green) && int.TryParse(rgba[2].Trim(), out int blue))
				{
					if (rgba.Length == 3)
						return System.Drawing.Color.FromArgb(red, green, blue);
					// Negative opacity is rejected, opacity above 1.0 is clamped to 255, and 0.5
					// truncates to alpha 127.
					if (float.TryParse(rgba[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float opacity) && opacity >= 0.0)
						return System.Drawing.Color.FromArgb(Math.Min(255, (int)(opacity * 255)), red, green, blue);
				}
			}
			// Any other shape or unparsable part ends here.
			throw new AlfaCoreException(string.Format(Tr.Translate("Invalid RGBA color string: '{0}'"), aColorStr));
		}

	}
}
