/*
 * Describes an export entry for a property grid: a template of editable fields for target,
 * formatting and Excel options, plus two handler method hooks, and a descriptor that binds an
 * ADIF_ExportEntry to that template. The descriptor sets member visibility from the entry's
 * ExportType and IsExcelType, first when it is constructed and again after each change the base
 * accepts, then refreshes the grid. It validates Name before the base applies a change. It also
 * supplies drop-down lists for ClassName and ExportTypeAsString, and flags both as exclusive. The
 * assembly class and name are taken from the entry's Scheme.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using System.ComponentModel;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Unlike the read-only design templates, most fields here are editable in expand mode
	/// (ExpandEditModes.All). A few fields are hidden from expand mode entirely.
	/// </summary>
	[AlfaClass(AlfaClassmodelConstr.ClassnameAlfaDesignTemplate)]
	public class ADIF_ExportEntryTemplate
	{
		[AlfaDMember("(Name)","Name",EditInExpand=ExpandEditModes.All)]
		public String name;

		[AlfaDMember("Empty Table Before Export","EmptyTableBeforeExport",EditInExpand=ExpandEditModes.All)]
		public bool bEmptyTableBeforeExport;
		
		[AlfaDMember("Save Parameter","SaveParameters",EditInExpand=ExpandEditModes.All)]
		public bool bSaveParameters;

		[AlfaDMember("Separator Columns","SeparatorColumns",EditInExpand=ExpandEditModes.All
		          ,Description="For internal use only.")]
		public String separatorColumns;
		
		[AlfaDMember("Export Start Column","ExportStartColumn",EditInExpand=ExpandEditModes.All
		          ,Description="For excel export only.")]
		public int exportStartCol;		
		
		[AlfaDMember("Delete Table After Export","DeleteTableAfterExport",EditInExpand=ExpandEditModes.All)]
		public bool bDeleteTableAfterExport;
		
		[AlfaDMember("Export Table","ExportTable",EditInExpand=ExpandEditModes.All)]
		public String exportTable;
				
		[AlfaDMember("Export File Template","ExportFileTemplate",ShowInExpand=false)]
		public String exportFileTemplate;
		
		/// <summary>
		/// HasConverter lets the descriptor below supply the fixed CSV/XLS/XLSX/XLSM/XML/SYSTEM
		/// list for this member.
		/// </summary>
		[AlfaDMember("Export Type","ExportTypeAsString",HasConverter=true,EditInExpand=ExpandEditModes.All)]
		public String exportType;
		
		[AlfaDMember("Header Text","HeaderText"
		             ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor
		             ,EditInExpand=ExpandEditModes.All)]
		public String headerText;		
		
		[AlfaDMember("XML Root Tag","XmlRootTag",EditInExpand=ExpandEditModes.All)]
		public String rootXmlTag;
		
		[AlfaDMember("Encoding","Encoding",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public ADIF_Encoding encoding;						
		
		[AlfaDMember("Delimiter","Delimiter",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String delimiter;
					
		[AlfaDMember("Date Format","DateFormat",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String dateFormat;
		
		[AlfaDMember("Number Decimal Digits","NumberDecimalDigits",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public int numDecimalDigits;
		
		[AlfaDMember("Number Decimal Separator","NumberDecimalSeparator",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String numDecimalSeparator;
		
		[AlfaDMember("Number Group Separator","NumberGroupSeparator",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String numGroupSeparator;
		
		[AlfaDMember("Boolean 'True'","BooleanTrueValue",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String booleanTrueValue;
		
		[AlfaDMember("Boolean 'False'","BooleanFalseValue",Group="Formatting",EditInExpand=ExpandEditModes.All)]
		public String booleanFalseValue;
		
		[AlfaDMember("Comments","Comments",EditInExpand=ExpandEditModes.All
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String comments;
		
		[AlfaDMember("Max. Excel Records","ExcelMaxRecords")]
		public int excelCount;
		
		[AlfaDMember("Is Active","IsActive",IsEditable=true
		             ,EditInExpand=QuanoLix.ExpandEditModes.All
		             ,Description="Defines if object is active.")]
		public bool bActive;													
		
		/// <summary>
		/// The choices come from GetMemberCollection, which lists only model classes that have a
		/// table.
		/// </summary>
		[AlfaDMember("Class Name","ClassName",HasConverter=true,Group = "Class",EditInExpand=ExpandEditModes.All)]
		public String className;
		
		[AlfaDMember("Generate Help","GenerateDoc",EditInExpand=ExpandEditModes.All)]
		public bool bGenerateDoc;
		
		[AlfaDMember("User Data","XmlDef",DesignEditorType=AlfaPropGridEditorTypes.TextEditor,EditInExpand=ExpandEditModes.All)]
		public String xmlDef;
		
		[AlfaDMember("Visibility","Visibility",ShowInExpand=false
		             ,Description="Select one of the predefined types.")]
		public Visibility visibility;
		
		[AlfaDMember("Accessibility","Accessibility",ShowInExpand=false
		             ,Description="Select one of the predefined types.")]
		public AlfaAccessibility accessibility;
		
		[AlfaDMember("Execution Instructions","ExecutionInstructions",DesignEditorType=AlfaPropGridEditorTypes.TextEditor
		          ,ShowInExpand=false
		          ,Description="Updated based on creating entries from data connection.")]
		public String executionInstructions;
		
		[AlfaDMember("Assistant","Assistant"			
			,EditInExpand = ExpandEditModes.ReadOnly
			,Description = "For internal use only.")]
		public String Assistant;
		
			  // Methods
		[AlfaDMethod(AlfaClassmodelConstr.ClassnameADIF_ExportHandler,"OnProcess","Methods")]
		public void OnProcess()
		{
			
		}

		/// <summary>
		/// Both handler methods have empty bodies. Their attributes list them under the "Methods"
		/// group together with the export handler class name constant.
		/// </summary>
		[AlfaDMethod(AlfaClassmodelConstr.ClassnameADIF_ExportHandler,"OnComplete","Methods")]
		public void OnComplete()
		{
			
		}
	} // Class ADIF_ExportEntryTemplate

	public class ADIF_ExportEntryDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The base call passes the entry twice, once as the described object and once as the last
		/// argument.
		/// </summary>
		public 	ADIF_ExportEntryDescriptor(IAlfaPropertyGrid aGrid, ADIF_ExportEntry anObject)
		: base(aGrid,anObject,"ADIF Export Entry Description"
		       ,"ZendeLin.ADIF_ExportEntryTemplate,ZendeLin", false, anObject)
		{
			// Applies visibility once at construction, so the grid opens with only the members
			// that fit the current export type.
			EnableFields();
		} // ADIF_ExportEntryDescriptor()
		
		/// <summary>
		/// Reads the entry's Scheme; the result depends on the base object being an
		/// ADIF_ExportEntry with a Scheme set.
		/// </summary>
		protected override string GetAssemblyClass()
		{
			ADIF_ExportEntry obj = baseObject as ADIF_ExportEntry;
			return obj.Scheme.AssemblyClass;
		} // GetAssemblyClass()
		
		protected override string GetAssemblyName()
		{
			ADIF_ExportEntry obj = baseObject as ADIF_ExportEntry;				         
			return obj.Scheme.AssemblyName;
		} // GetAssemblyName()
		
		/// <summary>
		/// Virtual so a subclass can add or change rules. Excel-only members follow IsExcelType,
		/// while XML, DB and CSV members follow ExportType. ExportFileTemplate is touched only in
		/// design mode; outside it, that member keeps whatever visibility it already had.
		/// </summary>
		protected virtual void EnableFields()
		{
			ADIF_ExportEntry obj = baseObject as ADIF_ExportEntry;

			SetMemberVisible("ClassName",obj.IsExcelType);
			SetMemberVisible("HeaderText",obj.IsExcelType);
			SetMemberVisible("SeparatorColumns",obj.IsExcelType);
			if (IsDesign)
				SetMemberVisible("ExportFileTemplate",obj.IsExcelType);
			SetMemberVisible("SaveParameters",obj.IsExcelType);
			SetMemberVisible("ExcelMaxRecords",obj.IsExcelType);
			SetMemberVisible("ExportStartColumn",obj.IsExcelType);

			// For example, a DB entry shows both table options but hides ExportTypeAsString,
			// DateFormat and the two boolean values. A CSV entry with IsExcelType false shows
			// Delimiter, the three number options and DateFormat, and hides XmlRootTag.
			SetMemberVisible("XmlRootTag",obj.ExportType == ADIF_ExportType.XML);
			SetMemberVisible("EmptyTableBeforeExport",obj.ExportType == ADIF_ExportType.DB);
			SetMemberVisible("DeleteTableAfterExport",obj.ExportType == ADIF_ExportType.DB);
			SetMemberVisible("ExportTypeAsString",obj.ExportType != ADIF_ExportType.DB);
			SetMemberVisible("Delimiter",
			                 obj.ExportType == ADIF_ExportType.CSV || obj.ExportType == ADIF_ExportType.CSV);
			SetMemberVisible("DateFormat",
			                 !obj.IsExcelType && obj.ExportType != ADIF_ExportType.DB);
			SetMemberVisible("NumberDecimalDigits",
			                 obj.ExportType == ADIF_ExportType.CSV || obj.ExportType == ADIF_ExportType.CSV);
			SetMemberVisible("NumberDecimalSeparator",
			                 obj.ExportType == ADIF_ExportType.CSV || obj.ExportType == ADIF_ExportType.CSV);
			SetMemberVisible("NumberGroupSeparator",
			                 obj.ExportType == ADIF_ExportType.CSV || obj.ExportType == ADIF_ExportType.CSV);
			SetMemberVisible("BooleanTrueValue",obj.ExportType != ADIF_ExportType.DB);
			SetMemberVisible("BooleanFalseValue",obj.ExportType != ADIF_ExportType.DB);
			// GenerateDoc needs both an Excel-type entry and design mode.
			SetMemberVisible("GenerateDoc",obj.IsExcelType && IsDesign);						

			// Refreshes once, after all toggles, so the grid redraws with the final member set.
			grid.Refresh();
		} // EnableFields()
		
		/// <summary>
		/// Name is passed to CheckName with the arguments false and 128 before the base stores
		/// anything. If CheckName throws, the change is never applied.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name.Equals("Name"))
				MMDesignUtils.CheckName((string)aVal, false, 128);
			
			bool b = base.ChangeMember(md,aVal);
			// Visibility is recomputed only when the base accepted the change, because a new
			// export type can change which members apply.
			if (b)
				EnableFields();
			return b;
		} // ChangeMember()
		
		/// <summary>
		/// Both ClassName and ExportTypeAsString offer a list; every other member defers to the
		/// base.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")  
				return true;
			if (md.Name == "ExportTypeAsString")
				return true;
			return base.HasMemberCollection(md);
		} // HasMemberCollection()
		
		/// <summary>
		/// Both lists are flagged exclusive, the usual TypeConverter signal that only listed values
		/// are offered.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName") 
				return true;
			
			if (md.Name == "ExportTypeAsString")
				return true;
			
			return base.IsMemberCollectionExclusive(md);
		} // IsMemberCollectionExclusive()
		
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// Collects the names of model classes that have a table and sorts them. An empty
			// result does not return here; it falls through and reaches the base lookup.
			if (md.Name == "ClassName")
			{
				AlfaStrArray strColl = new AlfaStrArray(300);
				
				for (int i=0; i<ms.Classes.Count; i++)
				{						        	
					if (ms.Classes[i].HasTable)
						strColl.Add(ms.Classes[i].Name);
				} // for

				strColl.Sort();
				
				if (strColl.Count > 0)
					return new System.ComponentModel.TypeConverter.StandardValuesCollection((System.Collections.ICollection)strColl);
			} // if ClassName

			if (md.Name == "ExportTypeAsString")
			{
				  // Builds the six export type names by splitting a comma-separated string.
				  AlfaStrArray strColl = new AlfaStrArray("CSV,XLS,XLSX,XLSM,XML,SYSTEM", ',');
				  return new System.ComponentModel.TypeConverter.StandardValuesCollection((System.Collections.ICollection)strColl);
			}
			
			return base.GetMemberCollection(md);
		} // GetMemberCollection()
		
	} // ADIF_ExportEntryDescriptor
} // Namespace
