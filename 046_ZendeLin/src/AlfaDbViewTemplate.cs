/*
 * Declares the design-time member layout for a database view. AlfaDbViewTemplate holds no logic.
 * Each public field carries an AlfaDMember attribute that gives a property-grid entry its label,
 * its member name, and optionally a group, an editor and how it can be edited in Expand. Field
 * names do not always match the member names they describe, so the second attribute argument is
 * what ties a field to a member. Every member except Created and Last Error is marked
 * ExpandEditModes.ReadOnly.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ZendeLin
{
#region DesignObject       
		/// <summary>
		/// The AlfaClass attribute tags the class as AlfaDesignTemplate. Descriptors locate
		/// templates like this through an assembly-qualified type string such as
		/// "ZendeLin.AlfaDbViewTemplate,ZendeLin".
		/// </summary>
		[AlfaClass("AlfaDesignTemplate")]
		public class AlfaDbViewTemplate 
		{
			[AlfaDMember("Name","Name",EditInExpand=ExpandEditModes.ReadOnly,Description="")]
			public string name=null;
			[AlfaDMember("Description","Description",EditInExpand=ExpandEditModes.ReadOnly,Description="Provides information about the database view.",DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
			public string comment = null;
			[AlfaDMember("Technical Name","TechName",EditInExpand=ExpandEditModes.ReadOnly,HasConverter=true,Description="")]
			public string techName = null;
			/// <summary>
			/// Two entries name the member Query: this one opens the AQL editor, while
			/// sqlQueryAsText shows the same member name through a plain text editor under another
			/// label.
			/// </summary>
			[AlfaDMember("Query","Query",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,DesignEditorType=AlfaPropGridEditorTypes.AQLEditor,Description="Define the query to create the database view.")]
			public string query = null;
			/// <summary>
			/// This entry and queryAsText both name the member AQLQuery. Only this one sets
			/// IsEditable=true explicitly, and it uses the AQL editor where queryAsText uses a text
			/// editor.
			/// </summary>
			[AlfaDMember("Query","AQLQuery",Group="Query Definition",IsEditable=true,EditInExpand=ExpandEditModes.ReadOnly,DesignEditorType=AlfaPropGridEditorTypes.AQLEditor,Description="Define the query to create the database view.")]
			public string aqlQuery = null;
			[AlfaDMember("AQL Query as Text","AQLQuery",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,DesignEditorType=AlfaPropGridEditorTypes.TextEditor,Description="View the Briritor query that specifies the database view.")]
			public string queryAsText = null;
			[AlfaDMember("Native SQL Query as Text","Query",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,DesignEditorType=AlfaPropGridEditorTypes.TextEditor,Description="View the native SQL query that specifies the database view.")]
			public string sqlQueryAsText = null;
			/// <summary>
			/// The value 0 is the zero value of the AlfaDbView.Types enum.
			/// </summary>
			[AlfaDMember("Type","Type",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Specifies the query type (AQL or SQL) specified for the database view.")]
			public AlfaDbView.Types type = 0;
			/// <summary>
			/// The five Exclude fields that follow name FilterShowProperties as their
			/// MasterProperty, which ties them to this switch.
			/// </summary>
			[AlfaDMember("Filter Show Properties","FilterShowProperties",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Filter the properties to display in the database view This option applies to views with no Show properties that have been manually added via the Briritor Query Builder.")]
			public bool filterShowProperties;
			[AlfaDMember("Exclude Reference Properties","ExcludeReferenceProperties",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Exclude all reference properties from the database view's Show properties.",MasterProperty="FilterShowProperties")]
			public bool excludeReferenceProperties = false;
			[AlfaDMember("Exclude Boolean Properties","ExcludeBooleanProperties",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Exclude all Boolean properties from the database view's Show properties.",MasterProperty="FilterShowProperties")]
			public bool excludeBooleanProperties = false;
			[AlfaDMember("Exclude Color Properties","ExcludeColorProperties",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Exclude the Color and ForeColor properties from the  database view's Show properties.",MasterProperty="FilterShowProperties")]
			public bool excludeColorProperties;
			[AlfaDMember("Exclude Icons","ExcludeIcons",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Exclude the Icon properties from the database view's Show properties.",MasterProperty="FilterShowProperties")]
			public bool excludeIcons;
			[AlfaDMember("Exclude Last Update","ExcludeLastUpdate",Group="Query Definition",EditInExpand=ExpandEditModes.ReadOnly,Description="Exclude the Last Update and Creation properties from the database view's Show properties.",MasterProperty="FilterShowProperties")]
			public bool excludeLastUpdate = false;
			/// <summary>
			/// Created and Last Error use IsReadOnly instead of an EditInExpand mode, and Last
			/// Error also sets ShowInExpand.
			/// </summary>
			[AlfaDMember("Created","IsCreated",IsReadOnly=true,Description="")]
			public bool bIsCreated=false;
			[AlfaDMember("Last Error","LastError",IsReadOnly=true,ShowInExpand=true,Description="")]
			public string lastErr=null;
			[AlfaDMember("Accessibility","Accessibility",Group="Expert",EditInExpand=ExpandEditModes.ReadOnly,Accessibilities=Accessibilities.All,Description="Specifies to what extent the class can be modified")]
			public AlfaAccessibility accessibility = 0;
			[AlfaDMember("Visibility","Visibility",Group="Expert",EditInExpand=ExpandEditModes.ReadOnly,Description="Specifies whether the class is visible in Briritor Expand.")]
			public Visibility visibility = 0;
			/// <summary>
			/// Although the field is typed int, its attribute names IxviDexInfoTemplate as its
			/// DesignTemplate.
			/// </summary>
			[AlfaDMember("Tech Info","TechInfo",Group="Expert",DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin",EditInExpand=ExpandEditModes.ReadOnly,Description="Contains technical information about the implementation.")]
			public int techInfo = 0;
			/// <summary>
			/// A string array with a converter, marked IsEditable=false and grouped with the query
			/// settings.
			/// </summary>
			[AlfaDMember("Base Class","BaseClass",IsEditable=false,HasConverter=true,EditInExpand=ExpandEditModes.ReadOnly,Group="Query Definition")]
			public AlfaStrArray baseClass;
			[AlfaDMember("Applicable For AlfaBot","ApplicableForAlfaBot",EditInExpand=ExpandEditModes.ReadOnly)]
			public bool bApplicableForAlfaBot = false;
		}


#endregion //Design template



}
