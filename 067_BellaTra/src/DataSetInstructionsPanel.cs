/*
 * Provides a user control for writing a dataset instruction script: a multiline text box sits
 * under a tool strip whose single "New Instruction" menu inserts call templates. Callers load the
 * script as one string through SetInstructions and read it back through GetInstructions, while the
 * menu handlers only append to that same text box. Most handlers append a fixed template, putting
 * a CR LF first when the box already holds text so that each inserted call starts on its own line.
 * Five handlers instead open a FilterDefineDlg seeded with an AlfaDsFilter under a rule name, and
 * append the instruction text that filter returns once the dialog is accepted. Nothing here parses
 * or checks the script, and placeholder names such as ColumnName are inserted literally for the
 * user to replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// Summary description for DataSetInstructionsPanel.
	/// </summary>
	public class DataSetInstructionsPanel : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The script editor. Its Text is the only state this control keeps, and every handler and
		/// both public accessors read and write it directly. The designer makes it multiline and
		/// fill-docked, and it accepts Return and Tab, so Tab indents inside the script instead of
		/// moving focus.
		/// </summary>
		private TextBox edtInstructions;
		/// <summary>
		/// Holds one drop-down, "New Instruction", which groups the templates under
		/// DataManipulation, Dataset Structure, Data Translation, Formatting Instruction and Math
		/// Instructions.
		/// </summary>
		private ToolStrip tsInstructions;
		private ToolStripMenuItem miNewInstruction;
		private ToolStripMenuItem miCreateColorRule;
		private ToolStripMenuItem miConvertToBoolean;
		private ToolStripMenuItem miConvertBooleanToString;
		private ToolStripMenuItem miCreatePictureRule;
		private ToolStripMenuItem miCreateRowColorRule;
		private ToolStripMenuItem miSetColumnFormat;
		private ToolStripMenuItem miCreateColumnSum;
		private ToolStripMenuItem miCreateRowSum;
		private ToolStripMenuItem nTileWeightedToolStripMenuItem;
		private ToolStripMenuItem miFormating;
		private ToolStripMenuItem miColorRule;
		private ToolStripMenuItem moConvert2Bool;
		private ToolStripMenuItem miConvertBool2String;
		private ToolStripMenuItem moConvert2Posix;
		private ToolStripMenuItem miReplaceValues;
		private ToolStripMenuItem miRetrieveIDOCPath;
		private ToolStripMenuItem miPictureRule;
		private ToolStripMenuItem miRowColorRule;
		private ToolStripMenuItem miColumnFormat;
		private ToolStripMenuItem miMathInstructions;
		private ToolStripMenuItem miColSum;
		private ToolStripMenuItem miRowSum;
		private ToolStripMenuItem miTile;
		private ToolStripMenuItem miDataManipulation;
		private ToolStripMenuItem miGroupBy;
		private ToolStripMenuItem miJoinColumns;
		private ToolStripMenuItem miCreateRefImage;
		private ToolStripMenuItem miRemoveEmptyRows;
		private ToolStripMenuItem miSetClassCaption;
		private ToolStripMenuItem miGetClassSettingInfo;
		private ToolStripMenuItem miSetClassCaptionByRow;
		private ToolStripMenuItem miSetClassNameByRow;
		private ToolStripMenuItem miSetClassName;
		private ToolStripMenuItem miSetRowCategories;
		private ToolStripMenuItem miSetRowReference;
		private ToolStripMenuItem miSetStereotypeCaption;
		private ToolStripMenuItem miSetRowsStereotypeIndex;
		private ToolStripMenuItem miSortBy;
		private ToolStripMenuItem dataSetStructureToolStripMenuItem;
		private ToolStripMenuItem miAddColumns;
		private ToolStripMenuItem miInsertColumn;
		private ToolStripMenuItem miCreateDSInfo;
		private ToolStripMenuItem miRenameColumn;
		private ToolStripMenuItem miRemoveColumn;
		private ToolStripMenuItem miRemoveSortColumns;
		private ToolStripMenuItem miSetColumnShowName;
		private ToolStripMenuItem miSetObjectIcon;
		private ToolStripMenuItem miDynamicColorAssignment;
		private ToolStripMenuItem miDynamicPictureAssignment;
		private ToolStripMenuItem miDataTranslation;
		private ToolStripMenuItem miTranslateEnums;
		private ToolStripMenuItem miTranslateColumnContent;
		private ToolStripMenuItem miTranslateIndicators;
		private ToolStripMenuItem miDateSubType;
		private ToolStripMenuItem linkAssignmentToolStripMenuItem;
		private ToolStripMenuItem makeReferenceValueToolStripMenuItem;
		private ToolStripMenuItem miEditLinkAssignment;
		private ToolStripMenuItem miDynEditLinkAssignment;
		private ToolStripMenuItem miDynamicLinkAssignment;
		private ToolStripMenuItem miNavigateToResolution;
		private ToolStripMenuItem miShowEnumeration;
		private ToolStripMenuItem miEnumerationChartColor;
		private ToolStripMenuItem miSetTranslatedValue;
		private ToolStripMenuItem miReplaceServerVariable;
		private ToolStripMenuItem miJoinUrlLink;
		private ToolStripMenuItem miSetColumnsAlignment;
		private ToolStripMenuItem miSetCellAlignment;
		private ToolStripMenuItem fontStyleAssignmentToolStripMenuItem;
		private ToolStripMenuItem fontStyleToolStripMenuItem;
		private ToolStripMenuItem miSetFreezeHeader;
		private ToolStripMenuItem translateLifecycle;
		private ToolStripMenuItem setDynamicWebLinkToolStripMenuItem;

		public DataSetInstructionsPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must run after InitializeComponent, because edtInstructions is created there. It
			// switches to the generic monospace family but keeps the point size of the designer
			// font, so columns typed in the script stay aligned.
			this.edtInstructions.Font = new System.Drawing.Font(FontFamily.GenericMonospace, edtInstructions.Font.SizeInPoints);
		}

		public string GetInstructions()
		{
			// Returns the full script exactly as it stands, including every CR LF separator the
			// menu handlers inserted; nothing is trimmed.
			return edtInstructions.Text;
		}

		public void SetInstructions(string aText)
		{
			// Replaces the whole script, and later menu insertions append after this text. Passing
			// "" means the next inserted template becomes the first line with no leading
			// separator.
			edtInstructions.Text = aText;
		}

		private void OnSetRowCategories(object sender, EventArgs e)
		{
			// This separator rule repeats in every handler: a CR LF is added only when the box is
			// non-empty. With text "SortBy(...);" the result is
			// "SortBy(...);\r\nSetRowCategories(...);", and an empty box gets the template with no
			// blank first line. Text that already ends in a newline still gets another CR LF,
			// which leaves an empty line.
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetRowCategories(\"Stereotype,Type\");";
		}

		private void OnJoinColumns(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Inserted with the example source columns Application.Name and Application.Version as
			// one quoted comma-separated string, the target "Name", and the literal " v. " as the
			// third argument. The user edits all of them afterwards.
			edtInstructions.Text += "JoinColumns(\"Application.Name,Application.Version\",\"Name\", \" v. \");";
		}

		private void OnCreateRefImage(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Uses the same argument layout as the JoinColumns template, but its second argument
			// names Application.REFSTR.
			edtInstructions.Text += "CreateRefImage(\"Application.Name,Application.Version\",\"Application.REFSTR\", \" v. \");";
		}

		private void OnRenameColumns(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "RenameColumn(\"Application.Name\",\"Name\");";
		}

		private void OnRemoveColumns(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Column names go inside one quoted string separated by commas, not as separate
			// arguments.
			edtInstructions.Text += "RemoveColumns(\"ApplicationGroup.REFSTR,Application.REFSTR\");";
		}

		private void OnRemoveSortColumns(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "RemoveSortColumns(\"Application.Version,Application.Status\");";
		}

		private void OnSetColumnFormat(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetColumnFormat(\"Application.StartDate\", \"dd-MM-yyyy\");";
		}

		private void OnSetRowReference(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetRowReference(\"ICTObject.REFSTR\");";
		}

		private void OnGroupBy(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The menu item is labelled GroupBy, but the inserted call is GroupBy_Ex with four
			// arguments, the last a bare 0. Keep this call name if the label changes.
			edtInstructions.Text += "GroupBy_Ex(\"ApplicationGroup.REFSTR\",\"Application.REFSTR\",\"ApplicationGroup\",0);";
		}

		private void OnTranslateEnums(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// TranslateEnums, TranslateIndicators and TranslateLifecycle share the single quoted
			// comma-separated list form. The "..." is literal text meant to be replaced.
			edtInstructions.Text += "TranslateEnums(\"ColName1,ColName2,...\");";
		}

		private void OnTranslateColumnContent(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Takes one column name and then a quoted list of the values to translate.
			edtInstructions.Text += "TranslateColumnContent(\"ColName\",\"Untranslated value1,Untranslated value2,...\");";
		}

		private void OnTranslateIndicators(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "TranslateIndicators(\"ColName1,ColName2,...\");";
		}
		
		private void OnTranslateLifecycle(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Bound to the menu entry labelled TranslateTimeStatus, so the label and the inserted
			// call name differ.
			edtInstructions.Text += "TranslateLifecycle(\"ColName1,ColName2,...\");";
		}


		private void OnSetColumnShowName(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetColumnShowName(\"Application.Name\",\"Application Name\");";
		}

		private void OnSetObjectIcon(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The second argument lists the display modes in square brackets separated by "|"; the
			// user keeps one.
			edtInstructions.Text += "SetObjectIcon(\"ColumnName\",\"[Icon|iconText|TextIcon]\");";
		}

		private void OnRemoveEmptyRows(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The only template with no arguments.
			edtInstructions.Text += "RemoveEmptyRows();";
		}

		/// <summary>
		/// The five rule handlers (cell colour, row colour, picture, font style, font style colour)
		/// differ only in the name passed to TorlafenDsFilter. The instruction text comes from the
		/// filter, not from a fixed template.
		/// </summary>
		private void OnCreateColorRule(object sender, EventArgs e)
		{
			// The separator is added before the dialog opens. If the dialog is not accepted, this
			// trailing CR LF stays in the box and nothing else is appended.
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";

			FilterDefineDlg lColorRuleDlg = new FilterDefineDlg();
			// The dialog gets a fresh AlfaDsFilter named "ColorAssignment". This name is the only
			// difference between this handler and the four other dialog-based handlers.
			lColorRuleDlg.Filter = new AlfaDsFilter("ColorAssignment");
			DialogResult lResult = lColorRuleDlg.ShowDialog();
			// The dialog is disposed as soon as ShowDialog returns, before the result is checked;
			// the filter is then read through lColorRuleDlg.Filter.
			lColorRuleDlg.Dispose();
			// Any result other than OK, such as Cancel or closing the window, returns without
			// inserting text.
			if (lResult != DialogResult.OK)
				return;

			// Unlike the fixed templates, this text is produced by the filter from what the user
			// entered in the dialog.
			edtInstructions.Text += lColorRuleDlg.Filter.GetInstructionText();
		}

		private void OnCreateRowColorRule(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";

			FilterDefineDlg lColorRuleDlg = new FilterDefineDlg();
			// "RowColorAssignment" is what separates this rule from the cell colour rule bound to
			// the "ColorAssignment (Cell)" menu item.
			lColorRuleDlg.Filter = new AlfaDsFilter("RowColorAssignment");
			DialogResult lResult = lColorRuleDlg.ShowDialog();
			lColorRuleDlg.Dispose();
			if (lResult != DialogResult.OK)
				return;

			edtInstructions.Text += lColorRuleDlg.Filter.GetInstructionText();
		}

		private void OnCreatePictureRule(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";

			FilterDefineDlg lColorRuleDlg = new FilterDefineDlg();
			// "PictureAssignment" is the rule name passed to the filter; the rest of the flow
			// matches OnCreateColorRule.
			lColorRuleDlg.Filter = new AlfaDsFilter("PictureAssignment");
			DialogResult lResult = lColorRuleDlg.ShowDialog();
			lColorRuleDlg.Dispose();
			if (lResult != DialogResult.OK)
				return;

			edtInstructions.Text += lColorRuleDlg.Filter.GetInstructionText();
		}

		private void OnSortBy(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Takes one quoted comma-separated column list, inserted in the order shown.
			edtInstructions.Text += "SortBy(\"Application.Name,Application.Version\");";
		}

		private void OnConvert2Boolean(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// From here on, several templates use unquoted placeholders; the square brackets mark
			// an optional pattern and are inserted literally.
			edtInstructions.Text += "Convert2Boolean(ColumnName, [aPattern]);";
		}

		private void OnReplaceValues(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The template shows two quoted comma-separated lists of N entries each, written so
			// that value and replacement pair by position.
			edtInstructions.Text += "ReplaceValues(\"ColumnName\",\"value1,...,valueN\",\"replacementvalue1,...,replacementvalueN\");";
		}

		private void OnConvert2Posix(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The optional second argument offers UTC or unDefined, separated by "|".
			edtInstructions.Text += "Convert2Posix(ColumnName, [Conversion UTC|unDefined]);";
		}

		private void OnReplaceServerVariable(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "ReplaceServerVariable(ColumnName,ServerVariableName);";
		}

		private void OnJoinUrlLink(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Two bare placeholders: the column holding the URL and the column whose text is used
			// with it.
			edtInstructions.Text += "JoinUrlLink(URL_Column, Column_with_replacing_text);";
		}

		private void OnConvertBoolean2String(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The column comes first, then the strings written for true and for false.
			edtInstructions.Text += "ConvertBoolean2String(BooleanColumnName, aTrueString, aFalseString);";
		}

		private void OnRetrieveIDOCPath(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "RetrieveIDOCPath(IDOCRefColName);";
		}
		
		private void OnSetClassNameByRow(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetClassNameByRow(ColumnName);";
		}

		private void OnSetClassCaptionByRow(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetClassCaptionByRow(ColumnName);";
		}

		private void OnSetClassName(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetClassName(SourceColumn, TargetColumn);";
		}

		private void OnSetClassCaption(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetClassCaption(SourceColumn, TargetColumn);";
		}
		
		private void OnGetClassSettingInfo(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Five column placeholders in fixed order: the two input columns come first, then the
			// three target columns for icon, fore colour and back colour.
			edtInstructions.Text += "GetClassSettingInfo(ClassNameCol,StereotypeNameCol,TargetIconNameCol,TargetForeColorCol,TargetBackColorCol);";
		}
		
		private void OnSetStereotypeCaption(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The bracketed fourth argument is optional and offers the same display modes as
			// SetObjectIcon.
			edtInstructions.Text += "SetStereotypeCaption(ReferenceColumn, StereotypeColumn, TargetColumn [,Icon|TextIcon|IconText]);";
		}

		private void OnSetRowsStereotypeIndex(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Bound to the menu entry labelled SetStereotypeIndex, while the inserted call is
			// SetRowsStereotypeIndex.
			edtInstructions.Text += "SetRowsStereotypeIndex(StereotypeColumn);";
		}

		private void OnCreateDSInfo(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Two quoted comma-separated lists: column names and their captions, written to pair
			// by position.
			edtInstructions.Text += "CreateDSInfo(\"ColumnName1,ColumnName2,...\", \"Caption1,Caption2,...\");";
		}

		private void OnAddColumns(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "AddColumns(\"ColumnName1,ColumnName2,...\");";
		}

		private void OnInsertColumn(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Position comes first, then the column name, both as bare placeholders.
			edtInstructions.Text += "InsertColumn(Position, ColumnName);";
		}

		private void OnCreateColumnSum(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "CreateColumnSum(aCol, aResultCol, aResultCaption);";
		}

		private void OnCreateRowSum(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "CreateRowSum(aCols, aSumCol);";
		}

		private void OnNTileWeighted(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The menu label is NTileWeighted, but the inserted call is NTile_Weighted, with
			// placeholders for source column, target column and tile.
			edtInstructions.Text += "NTile_Weighted(aFromCol, aToCol, aTile);";
		}

		private void OnSetColumnDateSubType(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetColumnDateSubType(aCols, aDateFormat);";
		}

		private void OnCreateLink(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The second argument is a colon-separated ObjectView target written unquoted, while
			// the trailing column list is quoted.
			edtInstructions.Text += "LinkAssignment(aLinkCol, ObjectView:APP_ObjectView:Cockpit, aRefCol, \"Col1,...,ColN\");";
		}

		private void OnCreateMakeReferenceValue(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "MakeReferenceValue(RefStringColName, ValueStringColName);";
		}

		private void OnCreateEditLink(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The Editor and Wizard alternatives are separated by "|". The bracketed step, page
			// and tooltip arguments are optional, and the template states that page numbers count
			// from 1.
			edtInstructions.Text += "LinkAssignment_Edit(aLinkCol, Editor:APP_Editor|Wizard:APP_Wizard, [\"Step:StepName\"], [\"Page:Page_Number_Starting_From_1\"], [\"Cell Tooltip Text\"]);";
		}

		private void OnCreateDynamicLink(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// One template covers both forms: for Editor or Wizard the third argument is a step
			// column, and for GraphicView or Report it is a quoted column list.
			edtInstructions.Text += "DynamicLinkAssignment(aLinkCol, Editor|Wizard|GraphicView|Report:Name Col, [Step Col(Editor/Wizard)]|[\"Col1,...,ColN\"(GraphicView/Report)], [Page Number Col(Editor/Wizard)], [Cell Tooltip Text Col]);";
		}

		private void OnCreateNavigateToResolution(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The last two bracketed arguments are optional columns for tooltip text and for the
			// UseBaseObjectViewNavigation setting.
			edtInstructions.Text += "NavigateToResolution(ColumnName, ObjectDataQualityFindingReferenceColumn, [Cell Tooltip Text Col], [Cell UseBaseObjectViewNavigation Col]);";
		}

		private void OnCreateShowEnumeration(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The icon and color arguments are shown with their bool type after a colon.
			edtInstructions.Text += "ShowEnumeration(ColumnName, EnumerationName, icon:bool, color:bool);";
		}

		private void OnCreateEnumerationChartColor(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "EnumerationChartColor(ColumnName, EnumerationName);";
		}

		private void OnSetTraslatedValue(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Takes a single quoted column list.
			edtInstructions.Text += "SetTranslatedValue(\"Col1,...,ColN\");";
		}

		private void OnSetColumnsAlignment(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Three quoted groups, each prefixed Left:, Center: or Right: and followed by column
			// names. SetCellAlignment below inserts the same layout under a different call name.
			edtInstructions.Text += "SetColumnsAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
		}
		private void OnSetCellAlignment(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			edtInstructions.Text += "SetCellAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
		}

		private void OnCreateFontStyleRule(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";

			FilterDefineDlg lColorRuleDlg = new FilterDefineDlg();
			// "FontStyleAssignment" is bound to the FontStyleAssignment menu item; the flow
			// matches the other dialog-based handlers.
			lColorRuleDlg.Filter = new AlfaDsFilter("FontStyleAssignment");
			DialogResult lResult = lColorRuleDlg.ShowDialog();
			lColorRuleDlg.Dispose();
			if (lResult != DialogResult.OK)
				return;

			edtInstructions.Text += lColorRuleDlg.Filter.GetInstructionText();
		}


		private void OnCreateFontStyleColorRule(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";

			FilterDefineDlg lColorRuleDlg = new FilterDefineDlg();
			// "FontStyleColorAssignment" is bound to the item whose field is
			// fontStyleToolStripMenuItem, even though that field name suggests the plain font
			// style rule.
			lColorRuleDlg.Filter = new AlfaDsFilter("FontStyleColorAssignment");
			DialogResult lResult = lColorRuleDlg.ShowDialog();
			lColorRuleDlg.Dispose();
			if (lResult != DialogResult.OK)
				return;

			edtInstructions.Text += lColorRuleDlg.Filter.GetInstructionText();
		}

		private void OnSetFreezeHeader(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// A single numeric placeholder for how many columns are frozen.
			edtInstructions.Text += "SetFreezeHeader(NumberOfFrozenColumns);";
		}

		private void translateToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}

		private void OnSetDynamicWebLink(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// Six column placeholders in fixed order. This handler is bound to
			// setDynamicWebLinkToolStripMenuItem under Formatting Instruction.
			edtInstructions.Text += "SetDynamicWebLink(ObjectColumn, WebViewColumn, WebLinkColumn, ButtonCaptionColumn, OperationCaptionColumn, RowCategoryColumn);";
		}

		private void OnCreateDynamicColorAssignment(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The bracketed fore colour and legend columns are optional. Unlike the dialog-based
			// ColorAssignment handler, this inserts a fixed template without opening a dialog.
			edtInstructions.Text += "DynamicColorAssignment(ColumnName, BackColorColumn, [ForeColorColumn], [LegendItemTextColumn]);";
		}

		private void OnCreateDynamicPictureAssignment(object sender, EventArgs e)
		{
			if (edtInstructions.Text != "")
				edtInstructions.Text += "\r\n";
			// The last four arguments are bracketed as optional and come in the order legend,
			// render style, alignment, alt text.
			edtInstructions.Text += "DynamicPictureAssignment(ColumnName, IconColumn, [LegendItemTextColumn], [RenderStyleColumn], [AlignmentColumn], [AltTextColumn]);";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The shown InitializeComponent never assigns components, so it stays null and
				// this branch is skipped; the null check keeps Dispose from throwing.
				if (components != null)
				{
					components.Dispose();
				}
			}
			// The base call disposes the child controls, including the text box and the tool
			// strip, so they need no separate disposal here.
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.edtInstructions = new System.Windows.Forms.TextBox();
			this.tsInstructions = new System.Windows.Forms.ToolStrip();
			this.miNewInstruction = new System.Windows.Forms.ToolStripMenuItem();
			this.miDataManipulation = new System.Windows.Forms.ToolStripMenuItem();
			this.miGroupBy = new System.Windows.Forms.ToolStripMenuItem();
			this.miJoinColumns = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateRefImage = new System.Windows.Forms.ToolStripMenuItem();
			this.miRemoveEmptyRows = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetClassCaption = new System.Windows.Forms.ToolStripMenuItem();
			this.miGetClassSettingInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetClassNameByRow = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetClassCaptionByRow = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetClassName = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetRowCategories = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetRowReference = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetStereotypeCaption = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetRowsStereotypeIndex = new System.Windows.Forms.ToolStripMenuItem();
			this.miSortBy = new System.Windows.Forms.ToolStripMenuItem();
			this.miReplaceServerVariable = new System.Windows.Forms.ToolStripMenuItem();
			this.miReplaceValues = new System.Windows.Forms.ToolStripMenuItem();
			this.miRetrieveIDOCPath = new System.Windows.Forms.ToolStripMenuItem();
			this.miJoinUrlLink = new System.Windows.Forms.ToolStripMenuItem();
			this.dataSetStructureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miAddColumns = new System.Windows.Forms.ToolStripMenuItem();
			this.miInsertColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateDSInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.miRenameColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.miRemoveColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.miRemoveSortColumns = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetColumnShowName = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetObjectIcon = new System.Windows.Forms.ToolStripMenuItem();
			this.miDynamicColorAssignment = new System.Windows.Forms.ToolStripMenuItem();
			this.miDynamicPictureAssignment = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetFreezeHeader = new System.Windows.Forms.ToolStripMenuItem();
			this.miDataTranslation = new System.Windows.Forms.ToolStripMenuItem();
			this.miTranslateEnums = new System.Windows.Forms.ToolStripMenuItem();
			this.miTranslateIndicators = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetTranslatedValue = new System.Windows.Forms.ToolStripMenuItem();
			this.translateLifecycle = new System.Windows.Forms.ToolStripMenuItem();
			this.miTranslateColumnContent = new System.Windows.Forms.ToolStripMenuItem();
			this.miFormating = new System.Windows.Forms.ToolStripMenuItem();
			this.miColorRule = new System.Windows.Forms.ToolStripMenuItem();
			this.moConvert2Bool = new System.Windows.Forms.ToolStripMenuItem();
			this.miConvertBool2String = new System.Windows.Forms.ToolStripMenuItem();
			this.moConvert2Posix = new System.Windows.Forms.ToolStripMenuItem();
			this.linkAssignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.makeReferenceValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miEditLinkAssignment = new System.Windows.Forms.ToolStripMenuItem();
			this.miDynamicLinkAssignment = new System.Windows.Forms.ToolStripMenuItem();
			this.miNavigateToResolution = new System.Windows.Forms.ToolStripMenuItem();
			this.miShowEnumeration = new System.Windows.Forms.ToolStripMenuItem();
			this.miEnumerationChartColor = new System.Windows.Forms.ToolStripMenuItem();
			this.miPictureRule = new System.Windows.Forms.ToolStripMenuItem();
			this.miRowColorRule = new System.Windows.Forms.ToolStripMenuItem();
			this.miDateSubType = new System.Windows.Forms.ToolStripMenuItem();
			this.miColumnFormat = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetColumnsAlignment = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetCellAlignment = new System.Windows.Forms.ToolStripMenuItem();
			this.fontStyleAssignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fontStyleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miMathInstructions = new System.Windows.Forms.ToolStripMenuItem();
			this.miColSum = new System.Windows.Forms.ToolStripMenuItem();
			this.miRowSum = new System.Windows.Forms.ToolStripMenuItem();
			this.miTile = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateColorRule = new System.Windows.Forms.ToolStripMenuItem();
			this.miConvertToBoolean = new System.Windows.Forms.ToolStripMenuItem();
			this.miConvertBooleanToString = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreatePictureRule = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateRowColorRule = new System.Windows.Forms.ToolStripMenuItem();
			this.miSetColumnFormat = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateColumnSum = new System.Windows.Forms.ToolStripMenuItem();
			this.miCreateRowSum = new System.Windows.Forms.ToolStripMenuItem();
			this.nTileWeightedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setDynamicWebLinkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsInstructions.SuspendLayout();
			this.SuspendLayout();
			// 
			// edtInstructions
			// 
			this.edtInstructions.AcceptsReturn = true;
			this.edtInstructions.AcceptsTab = true;
			this.edtInstructions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.edtInstructions.Location = new System.Drawing.Point(0, 25);
			this.edtInstructions.MaxLength = 0;
			this.edtInstructions.Multiline = true;
			this.edtInstructions.Name = "edtInstructions";
			this.edtInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtInstructions.Size = new System.Drawing.Size(512, 444);
			this.edtInstructions.TabIndex = 7;
			// 
			// tsInstructions
			// 
			this.tsInstructions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewInstruction});
			this.tsInstructions.Location = new System.Drawing.Point(0, 0);
			this.tsInstructions.Name = "tsInstructions";
			this.tsInstructions.Size = new System.Drawing.Size(512, 25);
			this.tsInstructions.TabIndex = 8;
			// 
			// miNewInstruction
			// 
			this.miNewInstruction.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDataManipulation,
            this.dataSetStructureToolStripMenuItem,
            this.miDataTranslation,
            this.miFormating,
            this.miMathInstructions});
			this.miNewInstruction.Name = "miNewInstruction";
			this.miNewInstruction.Size = new System.Drawing.Size(103, 25);
			this.miNewInstruction.Text = "New Instruction";
			// 
			// miDataManipulation
			// 
			this.miDataManipulation.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miGroupBy,
            this.miJoinColumns,
            this.miCreateRefImage,
            this.miRemoveEmptyRows,
            this.miSetClassCaption,
            this.miGetClassSettingInfo,
            this.miSetClassNameByRow,
            this.miSetClassCaptionByRow,
            this.miSetClassName,
            this.miSetRowCategories,
            this.miSetRowReference,
            this.miSetStereotypeCaption,
            this.miSetRowsStereotypeIndex,
            this.miSortBy,
            this.miReplaceServerVariable,
            this.miReplaceValues,
            this.miRetrieveIDOCPath,
            this.miJoinUrlLink});
			this.miDataManipulation.Name = "miDataManipulation";
			this.miDataManipulation.Size = new System.Drawing.Size(193, 22);
			this.miDataManipulation.Text = "DataManipulation";
			// 
			// miGroupBy
			// 
			this.miGroupBy.Name = "miGroupBy";
			this.miGroupBy.Size = new System.Drawing.Size(195, 22);
			this.miGroupBy.Text = "GroupBy";
			this.miGroupBy.Click += new System.EventHandler(this.OnGroupBy);
			// 
			// miJoinColumns
			// 
			this.miJoinColumns.Name = "miJoinColumns";
			this.miJoinColumns.Size = new System.Drawing.Size(195, 22);
			this.miJoinColumns.Text = "JoinColumns";
			this.miJoinColumns.Click += new System.EventHandler(this.OnJoinColumns);
			// 
			// miCreateRefImage
			// 
			this.miCreateRefImage.Name = "miCreateRefImage";
			this.miCreateRefImage.Size = new System.Drawing.Size(195, 22);
			this.miCreateRefImage.Text = "CreateRefImage";
			this.miCreateRefImage.Click += new System.EventHandler(this.OnCreateRefImage);
			// 
			// miRemoveEmptyRows
			// 
			this.miRemoveEmptyRows.Name = "miRemoveEmptyRows";
			this.miRemoveEmptyRows.Size = new System.Drawing.Size(195, 22);
			this.miRemoveEmptyRows.Text = "RemoveEmptyRows";
			this.miRemoveEmptyRows.Click += new System.EventHandler(this.OnRemoveEmptyRows);
			// 
			// miSetClassCaption
			// 
			this.miSetClassCaption.Name = "miSetClassCaption";
			this.miSetClassCaption.Size = new System.Drawing.Size(195, 22);
			this.miSetClassCaption.Text = "SetClassCaption";
			this.miSetClassCaption.Click += new System.EventHandler(this.OnSetClassCaption);
			// 
			// miGetClassSettingInfo
			// 
			this.miGetClassSettingInfo.Name = "miGetClassSettingInfo";
			this.miGetClassSettingInfo.Size = new System.Drawing.Size(195, 22);
			this.miGetClassSettingInfo.Text = "GetClassSettingInfo";
			this.miGetClassSettingInfo.Click += new System.EventHandler(this.OnGetClassSettingInfo);
			// 
			// miSetClassNameByRow
			// 
			this.miSetClassNameByRow.Name = "miSetClassNameByRow";
			this.miSetClassNameByRow.Size = new System.Drawing.Size(195, 22);
			this.miSetClassNameByRow.Text = "SetClassNameByRow";
			this.miSetClassNameByRow.Click += new System.EventHandler(this.OnSetClassNameByRow);
			// 
			// miSetClassCaptionByRow
			// 
			this.miSetClassCaptionByRow.Name = "miSetClassCaptionByRow";
			this.miSetClassCaptionByRow.Size = new System.Drawing.Size(195, 22);
			this.miSetClassCaptionByRow.Text = "SetClassCaptionByRow";
			this.miSetClassCaptionByRow.Click += new System.EventHandler(this.OnSetClassCaptionByRow);
			// 
			// miSetClassName
			// 
			this.miSetClassName.Name = "miSetClassName";
			this.miSetClassName.Size = new System.Drawing.Size(195, 22);
			this.miSetClassName.Text = "SetClassName";
			this.miSetClassName.Click += new System.EventHandler(this.OnSetClassName);
			// 
			// miSetRowCategories
			// 
			this.miSetRowCategories.Name = "miSetRowCategories";
			this.miSetRowCategories.Size = new System.Drawing.Size(195, 22);
			this.miSetRowCategories.Text = "SetRowCategories";
			this.miSetRowCategories.Click += new System.EventHandler(this.OnSetRowCategories);
			// 
			// miSetRowReference
			// 
			this.miSetRowReference.Name = "miSetRowReference";
			this.miSetRowReference.Size = new System.Drawing.Size(195, 22);
			this.miSetRowReference.Text = "SetRowReference";
			this.miSetRowReference.Click += new System.EventHandler(this.OnSetRowReference);
			// 
			// miSetStereotypeCaption
			// 
			this.miSetStereotypeCaption.Name = "miSetStereotypeCaption";
			this.miSetStereotypeCaption.Size = new System.Drawing.Size(195, 22);
			this.miSetStereotypeCaption.Text = "SetStereotypeCaption";
			this.miSetStereotypeCaption.Click += new System.EventHandler(this.OnSetStereotypeCaption);
			// 
			// miSetRowsStereotypeIndex
			// 
			this.miSetRowsStereotypeIndex.Name = "miSetRowsStereotypeIndex";
			this.miSetRowsStereotypeIndex.Size = new System.Drawing.Size(195, 22);
			this.miSetRowsStereotypeIndex.Text = "SetStereotypeIndex";
			this.miSetRowsStereotypeIndex.Click += new System.EventHandler(this.OnSetRowsStereotypeIndex);
			// 
			// miSortBy
			// 
			this.miSortBy.Name = "miSortBy";
			this.miSortBy.Size = new System.Drawing.Size(195, 22);
			this.miSortBy.Text = "SortBy";
			this.miSortBy.Click += new System.EventHandler(this.OnSortBy);
			// 
			// miReplaceServerVariable
			// 
			this.miReplaceServerVariable.Name = "miReplaceServerVariable";
			this.miReplaceServerVariable.Size = new System.Drawing.Size(195, 22);
			this.miReplaceServerVariable.Text = "ReplaceServerVariable";
			this.miReplaceServerVariable.Click += new System.EventHandler(this.OnReplaceServerVariable);
			// 
			// miReplaceValues
			// 
			this.miReplaceValues.Name = "miReplaceValues";
			this.miReplaceValues.Size = new System.Drawing.Size(195, 22);
			this.miReplaceValues.Text = "ReplaceValues";
			this.miReplaceValues.Click += new System.EventHandler(this.OnReplaceValues);
			// 
			// miRetrieveIDOCPath
			// 
			this.miRetrieveIDOCPath.Name = "miRetrieveIDOCPath";
			this.miRetrieveIDOCPath.Size = new System.Drawing.Size(195, 22);
			this.miRetrieveIDOCPath.Text = "RetrieveIDOCPath";
			this.miRetrieveIDOCPath.Click += new System.EventHandler(this.OnRetrieveIDOCPath);
			// 
			// miJoinUrlLink
			// 
			this.miJoinUrlLink.Name = "miJoinUrlLink";
			this.miJoinUrlLink.Size = new System.Drawing.Size(195, 22);
			this.miJoinUrlLink.Text = "JoinUrlLink";
			this.miJoinUrlLink.Click += new System.EventHandler(this.OnJoinUrlLink);
			// 
			// dataSetStructureToolStripMenuItem
			// 
			this.dataSetStructureToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAddColumns,
            this.miInsertColumn,
            this.miCreateDSInfo,
            this.miRenameColumn,
            this.miRemoveColumn,
            this.miRemoveSortColumns,
            this.miSetColumnShowName,
            this.miSetFreezeHeader});
			this.dataSetStructureToolStripMenuItem.Name = "dataSetStructureToolStripMenuItem";
			this.dataSetStructureToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
			this.dataSetStructureToolStripMenuItem.Text = "Dataset Structure";
			// 
			// miAddColumns
			// 
			this.miAddColumns.Name = "miAddColumns";
			this.miAddColumns.Size = new System.Drawing.Size(194, 22);
			this.miAddColumns.Text = "AddColumns";
			this.miAddColumns.Click += new System.EventHandler(this.OnAddColumns);
			// 
			// miInsertColumn
			// 
			this.miInsertColumn.Name = "miInsertColumn";
			this.miInsertColumn.Size = new System.Drawing.Size(194, 22);
			this.miInsertColumn.Text = "InsertColumn";
			this.miInsertColumn.Click += new System.EventHandler(this.OnInsertColumn);
			// 
			// miCreateDSInfo
			// 
			this.miCreateDSInfo.Name = "miCreateDSInfo";
			this.miCreateDSInfo.Size = new System.Drawing.Size(194, 22);
			this.miCreateDSInfo.Text = "CreateDSInfo";
			this.miCreateDSInfo.Click += new System.EventHandler(this.OnCreateDSInfo);
			// 
			// miRenameColumn
			// 
			this.miRenameColumn.Name = "miRenameColumn";
			this.miRenameColumn.Size = new System.Drawing.Size(194, 22);
			this.miRenameColumn.Text = "RenameColumn";
			this.miRenameColumn.Click += new System.EventHandler(this.OnRenameColumns);
			// 
			// miRemoveColumn
			// 
			this.miRemoveColumn.Name = "miRemoveColumn";
			this.miRemoveColumn.Size = new System.Drawing.Size(194, 22);
			this.miRemoveColumn.Text = "RemoveColumns";
			this.miRemoveColumn.Click += new System.EventHandler(this.OnRemoveColumns);
			// 
			// miRemoveSortColumns
			// 
			this.miRemoveSortColumns.Name = "miRemoveSortColumns";
			this.miRemoveSortColumns.Size = new System.Drawing.Size(194, 22);
			this.miRemoveSortColumns.Text = "RemoveSortColumns";
			this.miRemoveSortColumns.Click += new System.EventHandler(this.OnRemoveSortColumns);
			// 
			// miSetColumnShowName
			// 
			this.miSetColumnShowName.Name = "miSetColumnShowName";
			this.miSetColumnShowName.Size = new System.Drawing.Size(194, 22);
			this.miSetColumnShowName.Text = "SetColumnShowName";
			this.miSetColumnShowName.Click += new System.EventHandler(this.OnSetColumnShowName);
			// 
			// miSetFreezeHeader
			// 
			this.miSetFreezeHeader.Name = "miSetFreezeHeader";
			this.miSetFreezeHeader.Size = new System.Drawing.Size(194, 22);
			this.miSetFreezeHeader.Text = "SetFreezeHeader";
			this.miSetFreezeHeader.Click += new System.EventHandler(this.OnSetFreezeHeader);
			// 
			// miDataTranslation
			// 
			this.miDataTranslation.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTranslateEnums,
            this.miTranslateIndicators,
            this.miSetTranslatedValue,
            this.translateLifecycle,
            this.miTranslateColumnContent});
			this.miDataTranslation.Name = "miDataTranslation";
			this.miDataTranslation.Size = new System.Drawing.Size(193, 22);
			this.miDataTranslation.Text = "Data Translation";
			// 
			// miTranslateEnums
			// 
			this.miTranslateEnums.Name = "miTranslateEnums";
			this.miTranslateEnums.Size = new System.Drawing.Size(212, 22);
			this.miTranslateEnums.Text = "TranslateEnumerations";
			this.miTranslateEnums.Click += new System.EventHandler(this.OnTranslateEnums);
			// 
			// miTranslateIndicators
			// 
			this.miTranslateIndicators.Name = "miTranslateIndicators";
			this.miTranslateIndicators.Size = new System.Drawing.Size(212, 22);
			this.miTranslateIndicators.Text = "TranslateIndicators";
			this.miTranslateIndicators.Click += new System.EventHandler(this.OnTranslateIndicators);
			// 
			// miSetTranslatedValue
			// 
			this.miSetTranslatedValue.Name = "miSetTranslatedValue";
			this.miSetTranslatedValue.Size = new System.Drawing.Size(212, 22);
			this.miSetTranslatedValue.Text = "SetTranslatedValue";
			this.miSetTranslatedValue.Click += new System.EventHandler(this.OnSetTraslatedValue);
			// 
			// translateLifecycle
			// 
			this.translateLifecycle.Name = "translateLifecycle";
			this.translateLifecycle.Size = new System.Drawing.Size(212, 22);
			this.translateLifecycle.Text = "TranslateTimeStatus";
			this.translateLifecycle.Click += new System.EventHandler(this.OnTranslateLifecycle);
			// 
			// miTranslateColumnContent
			// 
			this.miTranslateColumnContent.Name = "miTranslateColumnContent";
			this.miTranslateColumnContent.Size = new System.Drawing.Size(212, 22);
			this.miTranslateColumnContent.Text = "TranslateColumnContents";
			this.miTranslateColumnContent.Click += new System.EventHandler(this.OnTranslateColumnContent);
			// 
			// miFormating
			// 
			this.miFormating.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miColorRule,
            this.moConvert2Bool,
            this.miConvertBool2String,
            this.moConvert2Posix,
            this.linkAssignmentToolStripMenuItem,
            this.miDynamicLinkAssignment,
            this.miEditLinkAssignment,
            this.miPictureRule,
            this.makeReferenceValueToolStripMenuItem,
            this.miRowColorRule,
            this.miDateSubType,
            this.miColumnFormat,
            this.miSetColumnsAlignment,
            this.miSetCellAlignment,
            this.fontStyleAssignmentToolStripMenuItem,
            this.fontStyleToolStripMenuItem,
            this.setDynamicWebLinkToolStripMenuItem,
            this.miSetObjectIcon,
            this.miDynamicColorAssignment,
            this.miDynamicPictureAssignment,
            this.miNavigateToResolution,
            this.miShowEnumeration,
            this.miEnumerationChartColor});
			this.miFormating.Name = "miFormating";
			this.miFormating.Size = new System.Drawing.Size(193, 22);
			this.miFormating.Text = "Formatting Instruction";
			// 
			// miColorRule
			// 
			this.miColorRule.Name = "miColorRule";
			this.miColorRule.Size = new System.Drawing.Size(215, 22);
			this.miColorRule.Text = "ColorAssignment (Cell)";
			this.miColorRule.Click += new System.EventHandler(this.OnCreateColorRule);
			// 
			// moConvert2Bool
			// 
			this.moConvert2Bool.Name = "moConvert2Bool";
			this.moConvert2Bool.Size = new System.Drawing.Size(215, 22);
			this.moConvert2Bool.Text = "Convert2Boolean";
			this.moConvert2Bool.Click += new System.EventHandler(this.OnConvert2Boolean);
			// 
			// miConvertBool2String
			// 
			this.miConvertBool2String.Name = "miConvertBool2String";
			this.miConvertBool2String.Size = new System.Drawing.Size(215, 22);
			this.miConvertBool2String.Text = "ConvertBoolean2String";
			this.miConvertBool2String.Click += new System.EventHandler(this.OnConvertBoolean2String);
			// 
			// moConvert2Posix
			// 
			this.moConvert2Posix.Name = "moConvert2Posix";
			this.moConvert2Posix.Size = new System.Drawing.Size(215, 22);
			this.moConvert2Posix.Text = "Convert2Posix";
			this.moConvert2Posix.Click += new System.EventHandler(this.OnConvert2Posix);
			// 
			// linkAssignmentToolStripMenuItem
			// 
			this.linkAssignmentToolStripMenuItem.Name = "linkAssignmentToolStripMenuItem";
			this.linkAssignmentToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.linkAssignmentToolStripMenuItem.Text = "LinkAssignment";
			this.linkAssignmentToolStripMenuItem.Click += new System.EventHandler(this.OnCreateLink);
			// 
			// miDynamicLinkAssignment
			// 
			this.miDynamicLinkAssignment.Name = "miDynamicLinkAssignment";
			this.miDynamicLinkAssignment.Size = new System.Drawing.Size(215, 22);
			this.miDynamicLinkAssignment.Text = "DynamicLinkAssignment";
			this.miDynamicLinkAssignment.Click += new System.EventHandler(this.OnCreateDynamicLink);
			// 
			// miNavigateToResolution
			// 
			this.miNavigateToResolution.Name = "miNavigateToResolution";
			this.miNavigateToResolution.Size = new System.Drawing.Size(215, 22);
			this.miNavigateToResolution.Text = "NavigateToResolution";
			this.miNavigateToResolution.Click += new System.EventHandler(this.OnCreateNavigateToResolution);
			// 
			// miShowEnumeration
			// 
			this.miShowEnumeration.Name = "miShowEnumeration";
			this.miShowEnumeration.Size = new System.Drawing.Size(215, 22);
			this.miShowEnumeration.Text = "ShowEnumeration";
			this.miShowEnumeration.Click += new System.EventHandler(this.OnCreateShowEnumeration);
			// 
			// miEnumerationChartColor
			// 
			this.miEnumerationChartColor.Name = "miEnumerationChartColor";
			this.miEnumerationChartColor.Size = new System.Drawing.Size(215, 22);
			this.miEnumerationChartColor.Text = "EnumerationChartColor";
			this.miEnumerationChartColor.Click += new System.EventHandler(this.OnCreateEnumerationChartColor);
			// 
			// miEditLinkAssignment
			// 
			this.miEditLinkAssignment.Name = "miEditLinkAssignment";
			this.miEditLinkAssignment.Size = new System.Drawing.Size(215, 22);
			this.miEditLinkAssignment.Text = "EditLinkAssignment";
			this.miEditLinkAssignment.Click += new System.EventHandler(this.OnCreateEditLink);
			// 
			// makeReferenceValueToolStripMenuItem
			// 
			this.makeReferenceValueToolStripMenuItem.Name = "makeReferenceValueToolStripMenuItem";
			this.makeReferenceValueToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.makeReferenceValueToolStripMenuItem.Text = "MakeReferenceValue";
			this.makeReferenceValueToolStripMenuItem.Click += new System.EventHandler(this.OnCreateMakeReferenceValue);
			// 
			// miPictureRule
			// 
			this.miPictureRule.Name = "miPictureRule";
			this.miPictureRule.Size = new System.Drawing.Size(215, 22);
			this.miPictureRule.Text = "PictureAssignment";
			this.miPictureRule.Click += new System.EventHandler(this.OnCreatePictureRule);
			// 
			// miSetObjectIcon
			// 
			this.miSetObjectIcon.Name = "miSetObjectIcon";
			this.miSetObjectIcon.Size = new System.Drawing.Size(194, 22);
			this.miSetObjectIcon.Text = "SetObjectIcon";
			this.miSetObjectIcon.Click += new System.EventHandler(this.OnSetObjectIcon);
			// 
			// miDynamicColorAssignment
			// 
			this.miDynamicColorAssignment.Name = "miDynamicColorAssignment";
			this.miDynamicColorAssignment.Size = new System.Drawing.Size(215, 22);
			this.miDynamicColorAssignment.Text = "DynamicColorAssignment";
			this.miDynamicColorAssignment.Click += new System.EventHandler(this.OnCreateDynamicColorAssignment);
			// 
			// miDynamicPictureAssignment
			// 
			this.miDynamicPictureAssignment.Name = "miDynamicPictureAssignment";
			this.miDynamicPictureAssignment.Size = new System.Drawing.Size(215, 22);
			this.miDynamicPictureAssignment.Text = "DynamicPictureAssignment";
			this.miDynamicPictureAssignment.Click += new System.EventHandler(this.OnCreateDynamicPictureAssignment);
			// 
			// miRowColorRule
			// 
			this.miRowColorRule.Name = "miRowColorRule";
			this.miRowColorRule.Size = new System.Drawing.Size(215, 22);
			this.miRowColorRule.Text = "RowColorAssignment";
			this.miRowColorRule.Click += new System.EventHandler(this.OnCreateRowColorRule);
			// 
			// miDateSubType
			// 
			this.miDateSubType.Name = "miDateSubType";
			this.miDateSubType.Size = new System.Drawing.Size(215, 22);
			this.miDateSubType.Text = "SetColumnDateSubType";
			this.miDateSubType.Click += new System.EventHandler(this.OnSetColumnDateSubType);
			// 
			// miColumnFormat
			// 
			this.miColumnFormat.Name = "miColumnFormat";
			this.miColumnFormat.Size = new System.Drawing.Size(215, 22);
			this.miColumnFormat.Text = "SetColumnFormat";
			this.miColumnFormat.Click += new System.EventHandler(this.OnSetColumnFormat);
			// 
			// miSetColumnsAlignment
			// 
			this.miSetColumnsAlignment.Name = "miSetColumnsAlignment";
			this.miSetColumnsAlignment.Size = new System.Drawing.Size(215, 22);
			this.miSetColumnsAlignment.Text = "SetColumnsAlignment";
			this.miSetColumnsAlignment.Click += new System.EventHandler(this.OnSetColumnsAlignment);
			// 
			// miSetCellAlignment
			// 
			this.miSetCellAlignment.Name = "miSetCellAlignment";
			this.miSetCellAlignment.Size = new System.Drawing.Size(215, 22);
			this.miSetCellAlignment.Text = "SetCellAlignment";
			this.miSetCellAlignment.Click += new System.EventHandler(this.OnSetCellAlignment);
			// 
			// fontStyleAssignmentToolStripMenuItem
			// 
			this.fontStyleAssignmentToolStripMenuItem.Name = "fontStyleAssignmentToolStripMenuItem";
			this.fontStyleAssignmentToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.fontStyleAssignmentToolStripMenuItem.Text = "FontStyleAssignment";
			this.fontStyleAssignmentToolStripMenuItem.Click += new System.EventHandler(this.OnCreateFontStyleRule);
			// 
			// fontStyleToolStripMenuItem
			// 
			this.fontStyleToolStripMenuItem.Name = "fontStyleToolStripMenuItem";
			this.fontStyleToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.fontStyleToolStripMenuItem.Text = "FontStyleColorAssignment";
			this.fontStyleToolStripMenuItem.Click += new System.EventHandler(this.OnCreateFontStyleColorRule);
			// 
			// miMathInstructions
			// 
			this.miMathInstructions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miColSum,
            this.miRowSum,
            this.miTile});
			this.miMathInstructions.Name = "miMathInstructions";
			this.miMathInstructions.Size = new System.Drawing.Size(193, 22);
			this.miMathInstructions.Text = "Math Instructions";
			// 
			// miColSum
			// 
			this.miColSum.Name = "miColSum";
			this.miColSum.Size = new System.Drawing.Size(175, 22);
			this.miColSum.Text = "CreateColumnSum";
			this.miColSum.Click += new System.EventHandler(this.OnCreateColumnSum);
			// 
			// miRowSum
			// 
			this.miRowSum.Name = "miRowSum";
			this.miRowSum.Size = new System.Drawing.Size(175, 22);
			this.miRowSum.Text = "CreateRowSum";
			this.miRowSum.Click += new System.EventHandler(this.OnCreateRowSum);
			// 
			// miTile
			// 
			this.miTile.Name = "miTile";
			this.miTile.Size = new System.Drawing.Size(175, 22);
			this.miTile.Text = "NTileWeighted";
			this.miTile.Click += new System.EventHandler(this.OnNTileWeighted);
			// 
			// miCreateColorRule
			// 
			this.miCreateColorRule.Name = "miCreateColorRule";
			this.miCreateColorRule.Size = new System.Drawing.Size(32, 19);
			// 
			// miConvertToBoolean
			// 
			this.miConvertToBoolean.Name = "miConvertToBoolean";
			this.miConvertToBoolean.Size = new System.Drawing.Size(32, 19);
			// 
			// miConvertBooleanToString
			// 
			this.miConvertBooleanToString.Name = "miConvertBooleanToString";
			this.miConvertBooleanToString.Size = new System.Drawing.Size(32, 19);
			// 
			// miCreatePictureRule
			// 
			this.miCreatePictureRule.Name = "miCreatePictureRule";
			this.miCreatePictureRule.Size = new System.Drawing.Size(32, 19);
			// 
			// miCreateRowColorRule
			// 
			this.miCreateRowColorRule.Name = "miCreateRowColorRule";
			this.miCreateRowColorRule.Size = new System.Drawing.Size(32, 19);
			// 
			// miSetColumnFormat
			// 
			this.miSetColumnFormat.Name = "miSetColumnFormat";
			this.miSetColumnFormat.Size = new System.Drawing.Size(32, 19);
			// 
			// miCreateColumnSum
			// 
			this.miCreateColumnSum.Name = "miCreateColumnSum";
			this.miCreateColumnSum.Size = new System.Drawing.Size(32, 19);
			// 
			// miCreateRowSum
			// 
			this.miCreateRowSum.Name = "miCreateRowSum";
			this.miCreateRowSum.Size = new System.Drawing.Size(32, 19);
			// 
			// nTileWeightedToolStripMenuItem
			// 
			this.nTileWeightedToolStripMenuItem.Name = "nTileWeightedToolStripMenuItem";
			this.nTileWeightedToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
			// 
			// setDynamicWebLinkToolStripMenuItem
			// 
			this.setDynamicWebLinkToolStripMenuItem.Name = "setDynamicWebLinkToolStripMenuItem";
			this.setDynamicWebLinkToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.setDynamicWebLinkToolStripMenuItem.Text = "SetDynamicWebLink";
			this.setDynamicWebLinkToolStripMenuItem.Click += new System.EventHandler(this.OnSetDynamicWebLink);
			// 
			// DataSetInstructionsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.edtInstructions);
			this.Controls.Add(this.tsInstructions);
			this.Name = "DataSetInstructionsPanel";
			this.Size = new System.Drawing.Size(512, 469);
			this.tsInstructions.ResumeLayout(false);
			this.tsInstructions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
