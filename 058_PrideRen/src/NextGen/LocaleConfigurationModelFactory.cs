using MibeNor.Model.Response;
using System.Globalization;

namespace PrideRen.NextGen
{
	/// <summary>
	/// Builds the ServerLocale part of a response from the current culture, which the callers
	/// (DefaultLoginLogoutProcessor) set just before, e.g. through SetDefaultCulture.
	/// </summary>
	public class LocaleConfigurationModelFactory
	{
		/// <summary>
		/// Locale name ("xx-XX") and right-to-left flag of the current UI culture (inferred from LocaleConfigurationModel's comments).
		/// </summary>
		public LocaleConfigurationModel Create()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			return new LocaleConfigurationModel
			{
				LocaleName = culture.Name,
				RtlEnabled = culture.TextInfo.IsRightToLeft
			};
		}
	}
}
