using System;
using System.Collections.Generic;
using BellaTra;
using AlfaCore;
using QuanoLix;

namespace AlfaDesign
{
	/// <summary>
	/// Represents the class definition for TorlafenInputFormDef.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaInputFormDefTemplate
	{
		/// <summary>
		/// Title of the form
		/// </summary>
		[AlfaDMember("Name", "Name", IsEditable = true, ShowInExpand = false)]
		public string name; //name of the Form

		/// <summary>
		/// Type of the form
		/// </summary>
		[AlfaDMember("Type", "FormType", IsEditable = true, ShowInExpand = false)]
		public AlfaCustomReportType type;

		/// <summary>
		/// A description of the form and its purpose
		/// </summary>
		[AlfaDMember("Comments", "Comment", EditorType = typeof(AlfaPropGridTextEditor), ShowInExpand = false)]
		public string comment;

		/// <summary>
		/// Name of the DLL that contains the callback code
		/// </summary>
		[AlfaDMember("Assembly", "AssemblyName", IsEditable = false, ShowInExpand = false)]
		public string assembly;

		/// <summary>
		/// Name of the .NET class that handles the event of the DLL "GetData" entry point
		/// </summary>
		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "InputFormHandler", ShowInExpand = false)]
		public string assemblyClass;

		/// <summary>
		/// Command line parameters to further specialize the .Net assembly behavior
		/// </summary>
		[AlfaDMember("Parameter", "Parameters", Group = "Base", EditorType = typeof(AlfaPropGridTextEditor), ShowInExpand = false)]
		public string parameters;


		/// <summary>
		/// Database table name
		/// </summary>
		[AlfaDMember("Object Class", "ClassName", Group = "Base", IsEditable = true, HasConverter = true, ShowInExpand = false)]
		public string objectClass;

		/// <summary>
		/// List of object properties
		/// </summary>
		[AlfaDMember("Object Properties", "ObjectProperties", Group = "Base", IsEditable = true,
		EditorType = typeof(AlfaCheckObjectsDlg), ShowInExpand = false, Description = "Defines a list of object properties.")]
		public string properties;

		/// <summary>
		/// List of properties that are disabled for specified object
		/// </summary>
		[AlfaDMember("Disabled for Object", "DisabledForObject", Group = "Base", IsEditable = true, ShowInExpand = false,
		EditorType = typeof(AlfaCheckObjectsDlg), Description = "Defines a list of properties that are disabled for the object.")]
		public string disabledForObject;

		/// <summary>
		/// SQL string of the query inside the form panel
		/// </summary>
		[AlfaDMember("Query", "Query", Group = "Base", EditInExpand = ExpandEditModes.ReadOnly
		, IsEditable = true, EditorType = typeof(AlfaSqlBuilderExDlg), Description = "Define an Briritor query in the Briritor Query Builder in order to assemble the content of the form.")]
		public string sql;

		/// <summary>
		/// SQL text of the query inside the form panel
		/// </summary>
		[AlfaDMember("Query as Text", "QueryAsText", Group = "Base", EditInExpand = ExpandEditModes.ReadOnly
		, EditorType = typeof(AlfaPropGridTextEditor), Description = "Define an Briritor query in the text editor in order to assemble the content of the form.")]
		public string sqlText;

		/// <summary>
		/// The name of required classes
		/// </summary>
		[AlfaDMember("Base Classes", "BaseClasses", Group = "Base", ShowInExpand = false, EditorType = typeof(AlfaCheckObjectsDlg),
		Description = "Defines a list of classes required to access this form.")]
		public AlfaStrArray baseClasses;

		/// <summary>
		/// Base culture name for form form translation
		/// </summary>
		[AlfaDMember("Base Culture", "DesignBaseCulture", HasConverter = true, Group = "Base", ShowInExpand = false, Description = "Defines the name of the base culture for the form.")]
		public string baseCulture;

		/// <summary>
		/// The name of MSWord format template of the graphical document
		/// </summary>
		[AlfaDMember("Form MS Word Doc File", "FormDocFile", HasConverter = true, Group = "Form", ShowInExpand = false, Description = "Defines the name of the form document file.")]
		public string xslFile;

		/// <summary>
		/// Defines the form controls source code in text.
		/// </summary>
		[AlfaDMember("Form Controls as Text", "FormControlsAsString", Group = "Form", EditorType = typeof(AlfaPropGridTextEditor),
		ShowInExpand = false, Description = "Description of the form controls definition.")]
		public string formControlsAsText;

		/// <summary>
		/// Defines the form controls as a list of TorlafenInputFormControlTemplate objects.
		/// </summary>
		[AlfaDMember("Form Controls", "Controls", Group = "Form", IsEditable = false, EditorType = typeof(AlfaCollectionEditor),
		ShowInExpand = false, Description = "Description of the form controls definition.")]
		public string formControls;

		/// <summary>
		/// Shown under the "Form" group, but marked DoNotUse for expand editing, so it is only set
		/// in the property grid. The default false keeps the Generate Form page view from offering
		/// this form.
		/// </summary>
		[AlfaDMember("Export Available", "ExportAvailable", Group = "Form", EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Select True if it should be possible to create the form in the Generate Form page view.")]
		public bool bExportAvailable;

		/// <summary>
		/// Also kept out of expand editing. Left at the default false, the Upload Form page view
		/// cannot write this form's data back to the database.
		/// </summary>
		[AlfaDMember("Import Available", "ImportAvailable", Group = "Form", EditInExpand = ExpandEditModes.ReadOnly,
		Description = "Select True if it should be possible to import the data in the form to the database in the Upload Form page view.")]
		public bool bImportAvailable;

		/// <summary>
		/// The first attribute argument matches the CodeClassType "InputFormHandler" on
		/// assemblyClass, which ties this stub to the class chosen there. "OnGetData" is the event
		/// name, and "Methods" is the group it is listed under.
		/// </summary>
		[AlfaDMethod("InputFormHandler", "OnGetData", "Methods")]
		public void OnGetData()
		{ /* Here comes your method */
		}

		/// <summary>
		/// Pairs with OnGetData under the same handler type and group. The empty body is a template
		/// the handler class fills in. This is the write side, used when form data is put back.
		/// </summary>
		[AlfaDMethod("InputFormHandler", "OnPutData", "Methods")]
		public void OnPutData()
		{ /* Here comes your method */
		}
	}
}
