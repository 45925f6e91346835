/*
 * Contract for a report template that yields its translatable strings for a given report.
 */
using QuanoLix;

namespace AlfaCore
{
    public interface ITranslatableReportTemplate 
	{
		AlfaStrArray GetTranslatableStrings(AlfaReport aReport);
	}
}
