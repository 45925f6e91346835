/*
 * Declares the design-time members shared by report query objects: a name, a query-language
 * editor, a native SQL editor and a plain-text Query member. ReportQueryTemplate adds a Cascading
 * string. The member keys AQLEditor, NativeSqlEditor, Query and Name are the names that the query
 * descriptors look up to check queries and to show or hide editors.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class ReportQueryBaseTemplate
	{
		[AlfaDMember("Name","Name", Group="Common")]
		public string Name;
		
		[AlfaDMember("Briritor Query", "AQLEditor", Group = "Query", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Define an Briritor query for a report of the Type Query using the Briritor Query Builder.")]
		public string sql;
		
		[AlfaDMember("Native SQL","NativeSqlEditor", Group="Query", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Define a native SQL query for a report of the Type NativeSQL using a text editor.")]
		public string nativeSql;

		[AlfaDMember("Query as Text", "Query", Group = "Query", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Description = "Define a query for a report using a text editor.")]
		public string sqlAsText;
	}

	[AlfaClass("AlfaDesignTemplate")]
	public class ReportQueryTemplate : ReportQueryBaseTemplate
	{		
		[AlfaDMember("Cascading","Cascading", Group="Query")]
		public string Cascading;
	}
}
