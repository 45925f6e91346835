/*
 * Holds, as settable properties, the runtime details of one content area: its name and base
 * reference, access rights, formatting, help sources, profile, data quality violations,
 * editability and customization data.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQuality;

namespace PrideRen
{
	public class ContentAreaRuntimeInfo
	{
		public string Name { get; set; } = "";
		public string QualifiedName { get; set; } = "";
		public AlfaReference BaseReference { get; set; } = AlfaReference.Empty;
		public string FullClassName { get; set; } = "";
		/// <summary>
		/// Rights default to Master and IsEditable to true, so an area counts as fully accessible
		/// and editable until set otherwise.
		/// </summary>
		public AccessRights Rights { get; set; } = AccessRights.Master;
		public string FormatString { get; set; } = "";
		public string FormatSql { get; set; } = "";
		public bool StandardHelpVisible { get; set; } = true;
		public string HelpFile { get; set; } = "";
		public string HelpIndex { get; set; } = "";
		public string CustomHelpFile { get; set; } = "";
		public string CustomHelpIndex { get; set; } = "";
		public string AutomatedHelpFile { get; set; } = "";
		public string ProfileName { get; set; } = "";
		public DataQuality ViolatedDataQualityRules { get; set; } = null;
		public bool IsEditable { get; set; } = true;
		public AlfaObjectViewCstm Customization { get; set; } = null;
		public ClassContentAreaSettings ClassSettings { get; set; } = null;
		public AlfaDataSet? CustomizationDataSet { get; set; } = null;
		public AlfaViewScheme? LocalViewScheme { get; set; } = null;
	}
}
