using System;
using System.ComponentModel;
using TorlafenCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
	/// <summary>
	/// Design template only: each field declares one grid row through its attribute, with the
	/// caption first and the bound property name second.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class MappingInfoTemplate
	{
		[TorlafenDMember("Name", "Name")]
		public string Name;
		[TorlafenDMember("Source Type", "SourceTypeDesign", HasConverter = true)]
		public TorlafenMappingInfo.MappingSourceType SourceType;
		/// <summary>
		/// Query Column, View, Configured Report, both Briritor Query rows, Native SQL Query and
		/// Property Path all bind to the same SourceValue property, so editing any one of them
		/// overwrites what the others show.
		/// </summary>
		[TorlafenDMember("Query Column", "SourceValue", Group = "Source", IsEditable = true)]
		public string QueryColumn;
		[TorlafenDMember("View", "SourceValue", Group = "Source", HasConverter = true, IsEditable = true)]
		public string View;
		/// <summary>
		/// IsEditable = false here, with a converter, so the value is not typed in as text.
		/// </summary>
		[TorlafenDMember("Configured Report", "SourceValue", Group = "Source", HasConverter = true, IsEditable = false, Description = "Select the configured report from which the output will be taken for this bookmark.")]
		public string CustomReport;
		[TorlafenDMember("String Formatting Type", "StringFormattingType", Group = "Source", IsEditable = true)]
		public TorlafenMappingInfo.MappingStringFormatting FormattingType;
		[TorlafenDMember("Delimiter", "StringDelimiter", Group = "Source", IsEditable = true)]
		public string StringDelimiter;
		[TorlafenDMember("Format String", "StringFormat", Group = "Source", IsEditable = true, DesignEditorType = TorlafenPropGridEditorTypes.TextBoxMultiline)]
		public string StringFormat;
		[TorlafenDMember("Use New Line for Each Row", "UseNewLineForEachRow", Group = "Source", IsEditable = true)]
		public bool UseNewLineForEachRow;
		[TorlafenDMember("Briritor Query", "SourceValue", IsEditable = true, DesignEditorType = TorlafenPropGridEditorTypes.TorlafenQueryEditor, Group = "Source", Description = "Define an Briritor query for the publication using the Briritor Query Builder.")]
		public string Sql;
		[TorlafenDMember("Briritor Query as Text", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = TorlafenPropGridEditorTypes.TextBoxMultiline, Description = "Define an Briritor query for the publication using a text editor.")]
		public string SqlAsText;
		[TorlafenDMember("Native SQL Query", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = TorlafenPropGridEditorTypes.TextBoxMultiline, Description = "Define a native SQL query for the publication using a text editor.")]
		public string NativeSql;
		[TorlafenDMember("Property Path", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = TorlafenPropGridEditorTypes.TextBoxMultiline)]
		public string PropertyPath;
		/// <summary>
		/// Apply to Class is needed for ObjectView reports, and for Custom or Query reports when
		/// the query uses :BASE.
		/// </summary>
		[TorlafenDMember("Apply to Class", "ApplyToClass", Group = "Source", HasConverter = true, IsEditable = false, Description = "Select an object class to refer to a single object of the selected entry in the publication. This parameter is mandatory for reports of the Type ObjectView. For reports of the Type Custom or Query, set this parameter when you plan to use the parameter :BASE, referring to the current object, in the Briritor query of the publication.")]
		public string ApplyToClass;
		/// <summary>
		/// Layout and Placeholder both take their values through converters and cannot be typed in
		/// as text.
		/// </summary>
		[TorlafenDMember("Layout", "SlideName", HasConverter = true, IsEditable = false, Group = "Source")]
		public String SlideName;
		[TorlafenDMember("Placeholder", "SlideShape", HasConverter = true, IsEditable = false, Group = "Source")]
		public String SlideShape;
		[TorlafenDMember("Fit to Placeholder", "FitToPlaceholder", Group = "Source")]
		public bool FitToPlaceholder;
		[TorlafenDMember("Dataset Cell Font Height", "FontHeight", Group = "Source")]
		public bool FontHeight;
		[TorlafenDMember("Dataset Cell Text Margin", "TextMargin", Group = "Source")]
		public bool TextMargin;
	}
}
