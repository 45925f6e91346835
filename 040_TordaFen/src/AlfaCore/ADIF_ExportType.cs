using System;

namespace AlfaCore
{
	/// <summary>
	/// Target of an ADIF export entry, stored by name in the scheme XML (attribute "ExportType"):
	/// a database table (entries of DB export sets), a CSV file, an Excel workbook, an XML file or
	/// an external system reached through a connector.
	/// </summary>
	public enum ADIF_ExportType
	{
		DB,
		CSV,
		XLS,
		XLSX,
		XLSM,
		XML,
		SYSTEM,
	}
}
