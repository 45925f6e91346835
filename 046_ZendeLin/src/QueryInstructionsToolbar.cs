/*
 * Handles toolbar actions by appending instruction text to the Instructions value of the view's
 * base reference. OnExecuteAction maps most button names to a fixed instruction template and
 * appends it on a new line. Five buttons instead create a named filter, store it in the object's
 * Globals under curr_filter and ask for an edit dialog through ShowFilterEditor. When that edit
 * ends, OnAfterEdit takes the stored filter and appends the text it produces. Exceptions in either
 * handler are recorded in the object's error state instead of propagating.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin;

[AlfaClass("PresentationObjectHandler")]
public class QueryInstructionsToolbar : AlfaExecutable
{
    public QueryInstructionsToolbar()
        : base()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        // Stays empty for unknown button names and for the filter buttons, which is how the append
        // step below knows to do nothing.
        string strToAddToInstr = "";

        try
        {
            // The action name is matched exactly against the case labels, so a difference in case
            // falls through to no template.
            string idTool = (anInfo.Name);

            switch (idTool)
            {
                // Each template is inserted verbatim, placeholders included; some use sample
                // column names such as Application.Name and others generic ones like SourceColumn,
                // and nothing here checks or fills them in.
                case "btnGroupBy":
                    strToAddToInstr = "GroupBy_Ex(\"ApplicationGroup.REFSTR\",\"Application.REFSTR\",\"ApplicationGroup\",0);";
                    break;

                case "btnJoinColumns":
                    strToAddToInstr = "JoinColumns(\"Application.Name,Application.Version\",\"Name\", \" v. \");";
                    break;

                case "btnCreateRefImage":
                    strToAddToInstr = "CreateRefImage(\"Application.Name,Application.Version\",\"Application.REFSTR\", \" v. \");";
                    break;

                case "btnRemoveEmptyRows":
                    strToAddToInstr = "RemoveEmptyRows();";
                    break;

                case "btnSetClassCaption":
                    // Some templates use bare identifiers rather than quoted strings; the toolbar
                    // keeps whichever form the template has.
                    strToAddToInstr = "SetClassCaption(SourceColumn, TargetColumn);";
                    break;

                case "btnGetClassSettingInfo":
                    strToAddToInstr = "GetClassSettingInfo(ClassNameCol,StereotypeNameCol,TargetIconNameCol,TargetForeColorCol,TargetBackColorCol);";
                    break;

                case "btnSetClassCaptionByRow":
                    strToAddToInstr = "SetClassCaptionByRow(ColumnName);";
                    break;

                case "btnSetClassNameByRow":
                    strToAddToInstr = "SetClassNameByRow(ColumnName);";
                    break;

                case "btnSetClassName":
                    strToAddToInstr = "SetClassName(SourceColumn, TargetColumn);";
                    break;

                case "btnSetRowCategories":
                    strToAddToInstr = "SetRowCategories(\"Stereotype,Type\");";
                    break;

                case "btnSetRowReference":
                    strToAddToInstr = "SetRowReference(\"ICTObject.REFSTR\");";
                    break;

                case "btnSetStereotypeCaption":
                    // Bracketed parts and alternatives separated by a pipe are part of the literal
                    // text too; the toolbar does not pick one.
                    strToAddToInstr = "SetStereotypeCaption(ReferenceColumn, StereotypeColumn, TargetColumn [,Icon|TextIcon|IconText]);";
                    break;

                case "btnSetStereotypeIndex":
                    strToAddToInstr = "SetRowsStereotypeIndex(StereotypeColumn);";
                    break;

                case "btnSortBy":
                    strToAddToInstr = "SortBy(\"Application.Name,Application.Version\");";
                    break;

                case "btnReplaceServerVariable":
                    strToAddToInstr = "ReplaceServerVariable(ColumnName,ServerVariableName);";
                    break;

                case "btnJoinUrlLink":
                    strToAddToInstr = "JoinUrlLink(URL_Column, Column_with_replacing_text);";
                    break;

                case "btnReplaceValues":
                    strToAddToInstr = "ReplaceValues(\"ColumnName\",\"value1,...,valueN\",\"replacementvalue1,...,replacementvalueN\");";
                    break;

                case "btnRetrieveIDOCPath":
                    strToAddToInstr = "RetrieveIDOCPath(IDOCRefColName);";
                    break;

                case "btnAddColumns":
                    strToAddToInstr = "AddColumns(\"ColumnName1,ColumnName2,...\");";
                    break;

                case "btnInsertColumn":
                    strToAddToInstr = "InsertColumn(Position, ColumnName);";
                    break;

                case "btnCreateDSInfo":
                    strToAddToInstr = "CreateDSInfo(\"ColumnName1,ColumnName2,...\", \"Caption1,Caption2,...\");";
                    break;

                case "btnSetColumnsAlignment":
                    strToAddToInstr = "SetColumnsAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
                    break;

                case "btnSetCellAlignment":
                    strToAddToInstr = "SetCellAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
                    break;

                case "btnRenameColumn":
                    strToAddToInstr = "RenameColumn(\"Application.Name\",\"Name\");";
                    break;

                case "btnRemoveColumns":
                    strToAddToInstr = "RemoveColumns(\"ApplicationGroup.REFSTR,Application.REFSTR\");";
                    break;

                case "btnRemoveSortColumns":
                    strToAddToInstr = "RemoveSortColumns(\"Application.Version,Application.Status\");";
                    break;

                case "btnSetColumnShowName":
                    strToAddToInstr = "SetColumnShowName(\"Application.Name\",\"Application Name\");";
                    break;

                case "btnSetFreezeHeader":
                    strToAddToInstr = "SetFreezeHeader(NumberOfFrozenColumns);";
                    break;

                case "btnTranslateEnumerations":
                    strToAddToInstr = "TranslateEnums(\"ColName1,ColName2,...\");";
                    break;

                case "btnTranslateColumnContents":
                    strToAddToInstr = "TranslateColumnContent(\"ColName\",\"Untranslated value1,Untranslated value2,...\");";
                    break;

                case "btnTranslateIndicators":
                    strToAddToInstr = "TranslateIndicators(\"ColName1,ColName2,...\");";
                    break;

                case "btnTranslateLifecycle":
                    strToAddToInstr = "TranslateLifecycle(\"ColName1,ColName2,...\");";
                    break;

                case "btnSetTranslatedValue":
                    strToAddToInstr = "SetTranslatedValue(\"Col1,...,ColN\");";
                    break;

                // Filter buttons append nothing at this point: the filter is kept in Globals so
                // OnAfterEdit can read it after the dialog, and any later filter button overwrites
                // the same curr_filter key.
                case "btnColorAssignment":
                    {
                        AlfaDsFilter filtr = new AlfaDsFilter("ColorAssignment");
                        anObject.Globals["curr_filter"] = filtr;
                        // The name passed here, btnColorAssign, differs from the case label; it
                        // becomes the name of the edit button that ShowFilterEditor puts on
                        // anInfo.
                        ShowFilterEditor(anObject, anInfo, "btnColorAssign");
                    }
                    break;

                case "btnConvert2Boolean":
                    strToAddToInstr = "Convert2Boolean(ColumnName, [aPattern]);";
                    break;

                case "btnConvert2Posix":
                    strToAddToInstr = "Convert2Posix(ColumnName, [Conversion UTC|unDefined]);";
                    break;

                case "btnConvertBoolean2String":
                    strToAddToInstr = "ConvertBoolean2String(BooleanColumnName, aTrueString, aFalseString);";
                    break;

                case "btnLinkAssignment":
                    strToAddToInstr = "LinkAssignment(aLinkCol, ObjectView:APP_ObjectView:Cockpit, aRefCol, \"Col1,...,ColN\");";
                    break;

                case "btnEditLinkAssignment":
                    strToAddToInstr = "LinkAssignment_Edit(aLinkCol, Editor:APP_Editor|Wizard:APP_Wizard, [\"Step:StepName\"], [\"Page:Page_Number_Starting_From_1\"], [\"Cell Tooltip Text\"]);";
                    break;

                case "btnDynLinkAssignment":
                    // Several alternative forms sit in this one line, with the parenthesised notes
                    // inside it; the whole line is appended as written.
                    strToAddToInstr = "DynamicLinkAssignment(aLinkCol, Editor|Wizard|GraphicView|Report:Name Col, [Step Col(Editor/Wizard)]|[\"Col1,...,ColN\"(GraphicView/Report)], [Page Number Col(Editor/Wizard)], [Cell Tooltip Text Col]);";
                    break;

                case "btnNavigateToResolution":
                    strToAddToInstr = "NavigateToResolution(ColumnName, ObjectDataQualityFindingReferenceColumn, [Cell Tooltip Text Col], [Cell UseBaseObjectViewNavigation Col]);";
                    break;

                case "btnEnumerationChartColor":
                    strToAddToInstr = "EnumerationChartColor(ColumnName, EnumerationName);";
                    break;

                case "btnShowEnumeration":
                    strToAddToInstr = "ShowEnumeration(ColumnName, EnumerationName, icon:bool, color:bool);";
                    break;

                case "btnMakeReferenceValue":
                    strToAddToInstr = "MakeReferenceValue(RefStringColName, ValueStringColName);";
                    break;

                case "btnSetObjectIcon":
                    strToAddToInstr = "SetObjectIcon(\"ColumnName\",\"[Icon|iconText|TextIcon]\");";
                    break;

                case "btnPictureAssignment":
                    {
                        // The filter's constructor name is the case label without its btn prefix;
                        // the name handed to ShowFilterEditor is shortened again for this case and
                        // for row colour assignment.
                        AlfaDsFilter filtr = new AlfaDsFilter("PictureAssignment");
                        anObject.Globals["curr_filter"] = filtr;
                        ShowFilterEditor(anObject, anInfo, "btnPictAssign");
                    }
                    break;

                case "btnRowColorAssignment":
                    {
                        AlfaDsFilter filtr = new AlfaDsFilter("RowColorAssignment");
                        anObject.Globals["curr_filter"] = filtr;
                        ShowFilterEditor(anObject, anInfo, "btnRowColorAssign");
                    }
                    break;

                case "btnSetColumnDateSubType":
                    strToAddToInstr = "SetColumnDateSubType(aCols, aDateFormat);";
                    break;

                case "btnSetColumnFormat":
                    // The sample format dd-MM-yyyy is only text in the template and is not applied
                    // to any column here.
                    strToAddToInstr = "SetColumnFormat(\"Application.StartDate\", \"dd-MM-yyyy\");";
                    break;

                case "btnFontStyleAssignment":
                    {
                        AlfaDsFilter filtr = new AlfaDsFilter("FontStyleAssignment");
                        anObject.Globals["curr_filter"] = filtr;
                        // Here the button name passed on equals the case label, unlike the colour
                        // and picture cases.
                        ShowFilterEditor(anObject, anInfo, "btnFontStyleAssignment");
                    }
                    break;

                case "btnFontStyleColorAssignment":
                    {
                        AlfaDsFilter filtr = new AlfaDsFilter("FontStyleColorAssignment");
                        anObject.Globals["curr_filter"] = filtr;
                        ShowFilterEditor(anObject, anInfo, "btnFontStyleColorAssignment");
                    }
                    break;

                case "btnCreateColumnSum":
                    strToAddToInstr = "CreateColumnSum(aCol, aResultCol, aResultCaption);";
                    break;

                case "btnCreateRowSum":
                    strToAddToInstr = "CreateRowSum(aCols, aSumCol);";
                    break;

                case "btnNTile_Weighted":
                    strToAddToInstr = "NTile_Weighted(aFromCol, aToCol, aTile);";
                    break;

                case "btnSetDynamicWebLink":
                    strToAddToInstr = "SetDynamicWebLink(ObjectColumn, WebViewColumn, WebLinkColumn, ButtonCaptionColumn, OperationCaptionColumn, RowCategoryColumn);";
                    break;

                case "btnDynamicColorAssignment":
                    strToAddToInstr = "DynamicColorAssignment(ColumnName, BackColorColumn, [ForeColorColumn], [LegendItemTextColumn]);";
                    break;

                // Last case; any button name not listed leaves the switch with no template chosen.
                case "btnDynamicPictureAssignment":
                    strToAddToInstr = "DynamicPictureAssignment(ColumnName, IconColumn, [LegendItemTextColumn], [RenderStyleColumn], [AlignmentColumn], [AltTextColumn]);";
                    break;
            }

            // An empty string means no template was chosen; appending it would add only a line
            // break to existing instructions.
            if (strToAddToInstr != "")
            {
                // The current text is read again from the base reference on each click, so the new
                // template goes after whatever the value holds now.
                string instr = Cntx.GetValue(anObject.View.BaseReference, "Instructions").ToString();

                // A line break goes in only between entries: with Instructions empty,
                // RemoveEmptyRows(); becomes the whole text, and with Instructions holding a
                // SortBy line the result is that line, CRLF, then RemoveEmptyRows();.
                if (instr != "")
                {
                    instr = instr + "\r\n";
                }

                instr = instr + strToAddToInstr;

                // Writes the whole text back, replacing the previous Instructions value.
                Cntx.PutValue(anObject.View.BaseReference, "Instructions", instr);
            }
        }
        catch (System.Exception e)
        {
            // Any failure ends here, including ShowFilterEditor not finding its view or class; a
            // failure before PutValue leaves Instructions unchanged.
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
    public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
    {
        try
        {
            // Only a true bRes appends; the filter stays in Globals either way.
            if (bRes)
            {
                // Relies on a filter stored under curr_filter by one of the five filter buttons;
                // the cast throws if another kind of value sits under that key, and the catch
                // below records it.
                AlfaDsFilter filtr = (AlfaDsFilter)anObject.Globals["curr_filter"];

                string instr = Cntx.GetValue(anObject.View.BaseReference, "Instructions").ToString();

                // Same joining rule as in OnExecuteAction: a CRLF goes in only when text already
                // exists.
                if (instr != "")
                {
                    instr = instr + "\r\n";
                }

                // On this path the appended text is whatever the filter generates, with no fixed
                // template involved.
                instr = instr + filtr.GetInstructionText();

                Cntx.PutValue(anObject.View.BaseReference, "Instructions", instr);
            }
        }
        catch (System.Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }

    /// <summary>
    /// Sets anInfo up for an Edit operation on the QueryInstructionsFilterDlg view with a fresh
    /// temporary instance. The lookups throw before the button and instance are set, so a missing
    /// view or class leaves anInfo with only NextOperation and View changed.
    /// </summary>
    private void ShowFilterEditor(AlfaPresentationObject anObject, AlfaActionInfo anInfo, string aBtnName)
    {
        anInfo.NextOperation = ButtonOperation.Edit;
        anInfo.View = "QueryInstructionsFilterDlg";

        AlfaModelSource ms = Cntx.ModelSource;
        // The view must exist as an edit view, because its definition supplies the name of the
        // class to instantiate.
        AlfaViewDef vd = ms.ViewManager.GetEditViewDef(anInfo.View);
        if (vd == null)
        {
            throw new AlfaSolutionException(string.Format(Tr.Translate("{0} has not been found."), anInfo.View));
        }

        // The class name comes from the view definition, so the two lookups have to succeed in
        // this order.
        AlfaClass cl = ms.FindClassByName(vd.ClassName);
        if (cl == null)
        {
            throw new AlfaException(String.Format(Tr.Translate("Class {0} has not been found."), vd.ClassName));
        }

        // Set button for edit actions
        AlfaButton btn = new AlfaButton();
        // The button repeats the Edit operation and view already put on anInfo, so the button and
        // anInfo agree.
        btn.Name = aBtnName;
        btn.Operation = ButtonOperation.Edit;
        btn.View = anInfo.View;

        anInfo.SetButton(btn);

        // A temporary instance of the dialog's class is created on every call rather than reused.
        anInfo.Instance = ms.CreateTmpInstance(cl);
    }
}
