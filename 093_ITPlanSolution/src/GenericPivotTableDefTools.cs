/*
 * Binds a CustomPivotTableDef to a property grid through a template class whose attributed fields
 * give each editable member its label, member name and group. The descriptor shows or hides those
 * members according to the definition's SourceType, once on construction and again each time
 * SourceType is changed through the grid, so the grid offers only the settings that apply to the
 * chosen source.
 */
using System;
using System.ComponentModel;
using System.Data.Common;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

using static ITPlanSolution.PivotTableManager;
using ITPlanSolution;

namespace ITPlanSolution
{
	/// <summary>
	/// The descriptor names this class by the string
	/// ITPlanSolution.CustomPivotTableDefTemplate,ITPlan, so renaming or moving it means changing
	/// that string too.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class CustomPivotTableDefTemplate
	{
		public int component;

		/// <summary>
		/// The second attribute argument is the member name that CheckFieldsVisibility passes to
		/// FindMember, so the two must stay equal.
		/// </summary>
		[AlfaDMember("Cube", "Cube", Group = "Common")]
		public string cube;

		[AlfaDMember("Data Source", "DataSource", Group = "Common")]
		public string dataSource;
		
		[AlfaDMember("Initial Catalog", "InitialCatalog", Group = "Common")]
		public string initialCatalog;
		
		[AlfaDMember("Roles", "Roles", Group = "Common")]
		public string roles;
      
		[AlfaDMember("Extended Parameters", "ExtendedParams", Group = "Common", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define additional parameters using a text editor.")]
		public string extendedParams;

		[AlfaDMember("Custom Schema", "CustomSchema", Group = "Common", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define a custom schema definition using a text editor.")]
		public string customSchema;

		[AlfaDMember("Connection Type", "ConnectionType", Group = "Common")]
		public string ConnectionType;

		[AlfaDMember("Connection String", "ConnectionString", Group = "Common")]
		public string ConnectionString;

		[AlfaDMember("Query", "QueryString", Group = "Common", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define query text using a text editor.")]
		public string QueryString;

		[AlfaDMember("Briritor Ref Fields", "BriritorRefFields", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Group = "Common", IsEditable = true, Description = "Comma-separated list of fields that reference objects. Fields are fully qualified, qualifiers are in square brackets, dimensions fields start with '$'. For example: [$Application].[Technology]" )]
		public string BriritorRefFields;
    }

	public class CustomPivotTableDefDescriptor : AlfaObjDescriptor
	{
		public CustomPivotTableDefDescriptor(IAlfaPropertyGrid aGrid, CustomPivotTableDef anObject)
			: base(aGrid, anObject, "Pivot Table Description", "ITPlanSolution.CustomPivotTableDefTemplate,ITPlan")
		{
			CheckFieldsVisibility();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			
			// Visibility is recomputed only when the base change succeeded and the changed member
			// is SourceType; other edits leave the shown fields as they are.
			bool result = base.ChangeMember (md, aVal);
			
			if(result && md.Name == "SourceType")
				CheckFieldsVisibility();
			return result;
		}

		/// <summary>
		/// For each of the three handled source types, a call sets all ten members it looks up, so
		/// the result depends only on the current SourceType and not on earlier calls.
		/// </summary>
		protected void CheckFieldsVisibility()
		{
			AlfaMemberDescriptor cube = FindMember("Cube");
			AlfaMemberDescriptor dataSource = FindMember("DataSource");
			AlfaMemberDescriptor initCatalog = FindMember("InitialCatalog");
			AlfaMemberDescriptor roles = FindMember("Roles");
			AlfaMemberDescriptor exParams = FindMember("ExtendedParams");
			AlfaMemberDescriptor custSchema = FindMember("CustomSchema");
			AlfaMemberDescriptor customConnType = FindMember("ConnectionType");
			AlfaMemberDescriptor customConnString = FindMember("ConnectionString");
			AlfaMemberDescriptor customQueryString = FindMember("QueryString");
			AlfaMemberDescriptor alfRefFields = FindMember("BriritorRefFields");

			// MDX shows Cube, DataSource, InitialCatalog, Roles, ExtendedParams and
			// BriritorRefFields; RD shows CustomSchema, ConnectionType, ConnectionString and
			// QueryString instead; XML hides all ten. A SourceType outside these three cases
			// leaves visibility as it was.
			switch(((CustomPivotTableDef)baseObject).SourceType)
			{
				case PivotDataSourceType.MDX :
					cube.Visible = true;
					dataSource.Visible = true;
					initCatalog.Visible = true;
					roles.Visible = true;
					exParams.Visible = true;
					custSchema.Visible = false;
					customConnType.Visible = false;
					customConnString.Visible = false;
					customQueryString.Visible = false;
					alfRefFields.Visible = true;
					break;
				case PivotDataSourceType.RD :
					cube.Visible = false;
					dataSource.Visible = false;
					initCatalog.Visible = false;
					roles.Visible = false;
					exParams.Visible = false;
					custSchema.Visible = true;
					customConnType.Visible = true;
					customConnString.Visible = true;
					customQueryString.Visible = true;
					alfRefFields.Visible = false;
					break;
				case PivotDataSourceType.XML :
					cube.Visible = false;
					dataSource.Visible = false;
					initCatalog.Visible = false;
					roles.Visible = false;
					exParams.Visible = false;
					custSchema.Visible = false;
					customConnType.Visible = false;
					customConnString.Visible = false;
					customQueryString.Visible = false;
					alfRefFields.Visible = false;
					break;
			}
		}
	}
}
