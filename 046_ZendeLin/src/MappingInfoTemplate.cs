/*
 * Lays out the property-grid rows for a single mapping. Each field's AlfaDMember attribute gives
 * the row caption, the property of the mapped object that the row reads and writes, and optionally
 * a group, a converter flag, an editor type and help text. Every row except Name, Source Type and
 * Briritor Query is in the Source group. Because rows are bound by the second argument, several
 * rows can point at one property.
 */
using System;
using System.ComponentModel;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate")]
	public class MappingInfoTemplate
	{
		[AlfaDMember("Name", "Name")]
		public string Name;
		/// <summary>
		/// Binds to SourceTypeDesign rather than to a property named SourceType, and this row is
		/// marked with HasConverter.
		/// </summary>
		[AlfaDMember("Source Type", "SourceTypeDesign", HasConverter = true)]
		public AlfaMappingInfo.MappingSourceType SourceType;
		/// <summary>
		/// Query Column, View, Configured Report, both Briritor Query rows, Native SQL Query and
		/// Property Path all bind to the same SourceValue property, so editing any one of them
		/// overwrites what the others show.
		/// </summary>
		[AlfaDMember("Query Column", "SourceValue", Group = "Source", IsEditable = true)]
		public string QueryColumn;
		/// <summary>
		/// View uses the same SourceValue as Query Column but adds HasConverter.
		/// </summary>
		[AlfaDMember("View", "SourceValue", Group = "Source", HasConverter = true, IsEditable = true)]
		public string View;
		/// <summary>
		/// This is the only SourceValue row with IsEditable = false, and it also sets HasConverter.
		/// </summary>
		[AlfaDMember("Configured Report", "SourceValue", Group = "Source", HasConverter = true, IsEditable = false, Description = "Select the configured report from which the output will be taken for this bookmark.")]
		public string CustomReport;
		/// <summary>
		/// Formatting Type, Delimiter, Format String and Use New Line for Each Row each bind their
		/// own property. Writing SourceValue through any source row therefore leaves these four
		/// values unchanged.
		/// </summary>
		[AlfaDMember("String Formatting Type", "StringFormattingType", Group = "Source", IsEditable = true)]
		public AlfaMappingInfo.MappingStringFormatting FormattingType;
		[AlfaDMember("Delimiter", "StringDelimiter", Group = "Source", IsEditable = true)]
		public string StringDelimiter;
		[AlfaDMember("Format String", "StringFormat", Group = "Source", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string StringFormat;
		[AlfaDMember("Use New Line for Each Row", "UseNewLineForEachRow", Group = "Source", IsEditable = true)]
		public bool UseNewLineForEachRow;
		/// <summary>
		/// Briritor Query offers the AQLEditor and Briritor Query as Text offers a plain text
		/// editor for the same SourceValue. Native SQL Query writes there too, so a mapping holds
		/// only one query text at a time.
		/// </summary>
		[AlfaDMember("Briritor Query", "SourceValue", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, Group = "Source", Description = "Define an Briritor query for the publication using the Briritor Query Builder.")]
		public string Sql;
		[AlfaDMember("Briritor Query as Text", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define an Briritor query for the publication using a text editor.")]
		public string SqlAsText;
		[AlfaDMember("Native SQL Query", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Define a native SQL query for the publication using a text editor.")]
		public string NativeSql;
		[AlfaDMember("Property Path", "SourceValue", IsEditable = true, Group = "Source", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string PropertyPath;
		/// <summary>
		/// Apply to Class binds its own ApplyToClass property, so its value stays put when the
		/// query text changes.
		/// </summary>
		[AlfaDMember("Apply to Class", "ApplyToClass", Group = "Source", HasConverter = true, IsEditable = false, Description = "Select an object class to refer to a single object of the selected entry in the publication. This parameter is mandatory for reports of the Type ObjectView. For reports of the Type Custom or Query, set this parameter when you plan to use the parameter :BASE, referring to the current object, in the Briritor query of the publication.")]
		public string ApplyToClass;
		/// <summary>
		/// Layout and Placeholder bind SlideName and SlideShape. Like Configured Report, they set
		/// HasConverter and IsEditable = false.
		/// </summary>
		[AlfaDMember("Layout", "SlideName", HasConverter = true, IsEditable = false, Group = "Source")]
		public String SlideName;
		[AlfaDMember("Placeholder", "SlideShape", HasConverter = true, IsEditable = false, Group = "Source")]
		public String SlideShape;
		/// <summary>
		/// Fit to Placeholder, Dataset Cell Font Height and Dataset Cell Text Margin are bool rows,
		/// each bound to its own property.
		/// </summary>
		[AlfaDMember("Fit to Placeholder", "FitToPlaceholder", Group = "Source")]
		public bool FitToPlaceholder;
		[AlfaDMember("Dataset Cell Font Height", "FontHeight", Group = "Source")]
		public bool FontHeight;
		[AlfaDMember("Dataset Cell Text Margin", "TextMargin", Group = "Source")]
		public bool TextMargin;
	}
}
