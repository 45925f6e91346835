/*
 * Property bag that carries an editable class view's report definition, property dataset,
 * configuration manager and frozen-column count; STORAGETAG names it for storage.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen
{
	public class EditableClassView_ConfigurationData
	{
		public const string STORAGETAG = "EditableClassView_ConfigurationData";
		public EditableClassViewReportDef ReportDef { get; set; }
		public AlfaDataSet PropertiesDs { get; set; }
		public EditableClassView_UserConfigurationManager ConfigurationManager { get; set; }

		public int NumberOfFrozenColumns { get; set; }
	}	
}
