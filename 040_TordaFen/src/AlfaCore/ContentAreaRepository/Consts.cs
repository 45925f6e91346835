using PrideRen;

namespace AlfaCore.ContentAreaRepository
{
	/// <summary>
	/// Names of the content area usage table (ALFA_CONTENTAREA_USAGE) and of its columns, as used in the
	/// SQL of CA_ExpandCustomizationManager; the same names as CA_CustomizationManagerDef and the native SQL
	/// of ViewConfigurationTable (REFSTR, OWNER, OBJECT, CONTENT, LAYOUT).
	/// </summary>
	public static class Consts
	{
		public const string AlfaContentAreaUsageTableName = CA_CustomizationManagerDef.CA_CSTMZ_TABLE_NAME;
		public const string AlfaContentAreaUsageTable_REFSTR = "REFSTR";
		public const string AlfaContentAreaUsageTable_OWNER = CA_CustomizationManagerDef.OWNER_COL;
		public const string AlfaContentAreaUsageTable_OBJECT = CA_CustomizationManagerDef.OBJECT_COL;
		public const string AlfaContentAreaUsageTable_CONTENT = CA_CustomizationManagerDef.CONTENT_COL;
		public const string AlfaContentAreaUsageTable_LAYOUT = CA_CustomizationManagerDef.LAYOUT_COL;
	}
}
