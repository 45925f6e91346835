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
		/// <summary>Names that the callers use for DB (export into database tables).</summary>
		SQL = DB, DataBaseExport = DB, Database = DB, Table = DB, DataTable = DB,
		/// <summary>Names that the callers use for XML (XML file / data-contract export).</summary>
		XmlExport = XML, XMLExport = XML, Xml = XML, ExportXml = XML, XMLSEQUENTIAL = XML, ClassExportXML = XML, DataContract = XML, Elements = XML,
		/// <summary>Names that the callers use for CSV (delimited text file) and XLSX (Excel).</summary>
		UTL = CSV, File = CSV, Excel = XLSX, ExcelReport = XLSX,
		/// <summary>Names that the callers use for SYSTEM (export into another system through a handler / API).</summary>
		ADIF_ET_USER_DEFINED = SYSTEM, Custom = SYSTEM, JiraExport = SYSTEM, Object = SYSTEM, WORKWISE_OBJECT = SYSTEM, Interface = SYSTEM,
	}
}
