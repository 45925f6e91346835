using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using QuanoLix;
using AlfaSql = AlfaCore.AlfaSql;
#if SQLDASSEMBLY
using Microsoft.SqlServer.Server;
#else
#endif

#pragma warning disable 162
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

namespace AlfaCore
{
    /// <summary>
    /// TorlafenDataSet class holds tabular data including a transformation grammar.
    /// </summary>
    public partial class AlfaDataSet : IDisposable
    {
        public Dictionary<AlfaReference, (string, string)> GetObjectIconData()
        {
            var result = new Dictionary<AlfaReference, (string, string)>();
            void putEmpties(IEnumerable<AlfaReference> refs)
            {
                foreach (var r in refs)
                    result.TryAdd(r, (null, null));
            }

            var references = TraverseAllRows()
                .Select(row => row.Reference)
                .Where(rowRef => !AlfaReference.IsNullOrEmpty(rowRef))
                .ToList();

            //query the icon from the database
            //group by class, each class has a bunch of references

            foreach (var c in references
                .GroupBy(rowRef => rowRef.ClassId))
            {
                int classId = c.Key;
                AlfaClass classInfo = ms.FindClassById(classId);
                if (classInfo == null || !classInfo.HasTable)
                {
                    putEmpties(c);
                    continue;
                }

                AlfaProperty iconProperty = classInfo.GetProperty("Icon");
                AlfaProperty stereotypeProperty = classInfo.GetProperty("Stereotype");

                string iconColName = iconProperty != null
                    ? classInfo.DBFieldName(iconProperty)
                    : null;
                string stereotypeColName = stereotypeProperty != null
                    ? classInfo.DBFieldName(stereotypeProperty)
                    : null;

                bool bHasIconProperty = !String.IsNullOrEmpty(iconColName);
                bool bHasStereotypePropery = !String.IsNullOrEmpty(stereotypeColName);
                if (!bHasIconProperty && !bHasStereotypePropery)
                {
                    putEmpties(c);
                    continue;
                }

                var sqlCmd = new StringBuilder("SELECT REFSTR, ");
                if (bHasIconProperty)
                    sqlCmd.Append(iconColName).Append(" AS ").AppendLine("Icon");
                if (bHasStereotypePropery)
                {
                    if (bHasIconProperty)
                        sqlCmd.Append(", ");
                    sqlCmd.Append(stereotypeColName).Append(" AS ").AppendLine("Stereotype");
                }

                sqlCmd.Append("FROM ").AppendLine(classInfo.DBTableName);
                sqlCmd.Append("WHERE REFSTR IN(");
                int baseLength = sqlCmd.Length;
                foreach (var inExpr in ms.DB.GetSizeAwareInExpressions(c))
                {
                    sqlCmd.Append(inExpr).Append(")");

                    var iconsDs = ms.GetDataSetSql(sqlCmd.ToString());
                    var getIcon = new Func<AlfaDataSetRow, string>(row =>
                        bHasIconProperty ? row.GetString(1, false) : null);
                    int stereotypeColIndex = bHasIconProperty ? 2 : 1;
                    var getStereotype = new Func<AlfaDataSetRow, string>(row =>
                        bHasStereotypePropery ? row.GetString(stereotypeColIndex, false) : null);
                    foreach (AlfaDataSetRow rw in iconsDs.Rows)
                        result.TryAdd(rw.GetReference(0), (getIcon(rw), getStereotype(rw)));

                    sqlCmd.Length = baseLength;
                }
            }

            return result;
        }

        public void SetObjectIcon(AlfaDsFilter aFilter)
        {
            var iconData = GetObjectIconData();

            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                    this[i].SetObjectIcon(ms, aFilter,
                        rf => iconData.TryGetValue(rf, out var val) ? (val.Item1, val.Item2) : (null, null));
            }
        }

        public void TraslateCaptions()
        {
            if (dsInfo == null) return;

            AlfaDataSetColInfoArray allColInfo = dsInfo.GetAllColumns();
            for (int i = 0; i < allColInfo.Count; i++)
                allColInfo[i].ShowName = Tr.TranslateMM(allColInfo[i].ShowName);
        }

        public void ExecuteInstructions(string anInstructions)
        {
            rowFilters.Clear();
            var instructions = new List<AlfaDataSetInstruction>(AlfaSql.GetInstructions(anInstructions)
                .Select(f => f.Trim() )
                .Where( f => !StringExtensions.IsEmptyOrNull(f) && !AlfaSql.IsInstructionComment(f) )
                .Select(f => new AlfaDataSetInstruction(f)));

            var setCatIndex = instructions.FindIndex(instr => String.Equals(instr.Function, SetRowCategoriesInstructionName, StringComparison.InvariantCultureIgnoreCase));
            var dynWebLinkIndex =instructions.FindIndex(instr => String.Equals(instr.Function, SetDynamicWebLinkInstructionName, StringComparison.InvariantCultureIgnoreCase));
            if( dynWebLinkIndex >= 0 )
            {
                if (setCatIndex >= 0)
                {
                    if (dynWebLinkIndex > setCatIndex)
                    {
                        instructions[setCatIndex] = instructions[dynWebLinkIndex];
                        instructions.RemoveAt(dynWebLinkIndex);
                    }
                    instructions.RemoveAll(instr => String.Equals(instr.Function, SetRowCategoriesInstructionName, StringComparison.InvariantCultureIgnoreCase));

                }

            }

            instructions.ForEach(ExecuteInstruction);

            SetDefaultColumnDateSubType();
            PostProcessInstructions(instructions);
        }

        private void PostProcessInstructions(ICollection<AlfaDataSetInstruction> anInstructions)
        {
            if (anInstructions.Any(instr => String.Equals(instr.Function, SetDynamicWebLinkInstructionName, StringComparison.InvariantCultureIgnoreCase)))
            {
                foreach (var row in this.TraverseAllRows().Where(rw => rw._categories != null))
                {
                    string rowCategories = string.Join(",", row._categories);
                    row.Category = row.Category.HasContent()
                        ? row.Category + "," + rowCategories
                        : rowCategories;
                }
            }
        }

        private void ExecuteInstruction(AlfaDataSetInstruction anInstr)
        {
            if (String.Equals(anInstr.Function, "ADDCOLUMNS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteAddColumnsInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "INSERTCOLUMN", StringComparison.InvariantCultureIgnoreCase))
                ExecuteInsertColumnInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "JOINCOLUMNS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteJoinColumnsInstruction(anInstr);
            else if (String.Equals(anInstr.Function, SetRowCategoriesInstructionName, StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetRowCategoriesInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "REMOVECOLUMNS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteRemoveColumnsInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "REMOVESORTCOLUMNS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteRemoveSortColumnsInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "SETROWREFERENCE", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetRowReferenceInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "GROUPBY_EX", StringComparison.InvariantCultureIgnoreCase))
                ExecuteGroupByExInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "GROUPBY", StringComparison.InvariantCultureIgnoreCase))
                ExecuteGroupByInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "SETCOLUMNFORMAT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetColFormatInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "RENAMECOLUMN", StringComparison.InvariantCultureIgnoreCase))
                ExecuteRenameColumnInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "SETCOLUMNSHOWNAME", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetColumnShowNameInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "SETOBJECTICON", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetObjectIconInstruction(anInstr);
            else if (String.Equals(anInstr.Function, "REMOVEEMPTYROWS", StringComparison.InvariantCultureIgnoreCase))
                RemoveEmptyRows();
            else if (anInstr.Function.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                CreateColumnColorRule(anInstr);
            else if (anInstr.Function.Equals("DYNAMICCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                CreateDynamicColumnColorRule(anInstr);
            else if (anInstr.Function.Equals("ROWCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteRowColorRule(anInstr);
            else if (anInstr.Function.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                CreateColumnPictureRule(anInstr);
            else if (anInstr.Function.Equals("DYNAMICPICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                CreateDynamicColumnPictureRule(anInstr);
            else if (anInstr.Function.Equals("FontStyleAssignment", StringComparison.InvariantCultureIgnoreCase))
                CreateFontStyleRule(anInstr);
            else if (anInstr.Function.Equals("FontStyleColorAssignment", StringComparison.InvariantCultureIgnoreCase))
                CreateFontStyleColorRule(anInstr);
            else if (anInstr.Function.Equals("SORTBY", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSortByInstruction(anInstr);
            else if (anInstr.Function.Equals("CONVERT2BOOLEAN", StringComparison.InvariantCultureIgnoreCase))
                ExecuteConvertToBooleanInstruction(anInstr);
            else if (anInstr.Function.Equals("CONVERT2POSIX", StringComparison.InvariantCultureIgnoreCase))
                ExecuteConvertToPosixInstruction(anInstr);
            else if (anInstr.Function.Equals("REPLACEVALUES", StringComparison.InvariantCultureIgnoreCase))
                ExecuteReplaceValuesInstruction(anInstr);
            else if (anInstr.Function.Equals("RETRIEVEIDOCPATH", StringComparison.InvariantCultureIgnoreCase))
                ExecuteRetrieveIDOCPathInstruction(anInstr);
            else if (anInstr.Function.Equals("REPLACESERVERVARIABLE", StringComparison.InvariantCultureIgnoreCase))
                ExecuteReplaceServerVariableInstruction(ms, anInstr);
            else if (anInstr.Function.Equals("JOINURLLINK", StringComparison.InvariantCultureIgnoreCase))
                ExecuteJoinUrlLinkInstruction(ms, anInstr);
            else if (anInstr.Function.Equals("CONVERTBOOLEAN2STRING", StringComparison.InvariantCultureIgnoreCase))
                ExecuteConvertBooleanToStringInstruction(anInstr);
            else if (anInstr.Function.Equals("SETCLASSNAMEBYROW", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetClassNameByRowInstruction(anInstr);
            else if (anInstr.Function.Equals("SETCLASSCAPTIONBYROW", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetClassCaptionByRowInstruction(anInstr);
            else if (anInstr.Function.Equals("SETCLASSNAME", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetClassNameInstruction(anInstr);
            else if (anInstr.Function.Equals("SETCLASSCAPTION", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetClassCaptionInstruction(anInstr);
            else if (anInstr.Function.Equals("GETCLASSSETTINGINFO", StringComparison.InvariantCultureIgnoreCase))
                ExecuteGetClassSettingInfoInstruction(anInstr);
            else if (anInstr.Function.Equals("SETSTEREOTYPECAPTION", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetStereotypeCaptionInstruction(anInstr);
            else if (anInstr.Function.Equals("SETROWSSTEREOTYPEINDEX", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetRowsStereotypeIndexInstruction(anInstr);
            else if (anInstr.Function.Equals("CREATEDSINFO", StringComparison.InvariantCultureIgnoreCase))
                ExecuteCreateDSInfoInstruction(anInstr);
            else if (anInstr.Function.Equals("SetColumnsAlignment", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetColumnsAlignmentInstruction(anInstr);
            else if (anInstr.Function.Equals("SetCellAlignment", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetCellAlignmentInstruction(anInstr);
            else if (anInstr.Function.Equals("TRANSLATEINDICATORS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteTranslateIndicators(anInstr);
            else if (anInstr.Function.Equals("TRANSLATELIFECYCLE", StringComparison.InvariantCultureIgnoreCase))
                ExecuteTranslateLifecycle(anInstr);
            else if (anInstr.Function.Equals("TRANSLATEENUMS", StringComparison.InvariantCultureIgnoreCase))
                ExecuteTranslateEnums(anInstr);
            else if (anInstr.Function.Equals("TRANSLATECOLUMNCONTENT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteTranslateColumnContent(anInstr);
            else if (anInstr.Function.Equals("SETTRANSLATEDVALUE", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetTranslatedValue(anInstr);
            else if (anInstr.Function.Equals("DecryptColumns", StringComparison.InvariantCultureIgnoreCase))
                ExecuteDecryptValues(anInstr);
            else if (anInstr.Function.Equals("CreateColumnSum", StringComparison.InvariantCultureIgnoreCase))
                ExecuteCreateColumnSumInstruction(anInstr);
            else if (anInstr.Function.Equals("CreateRowSum", StringComparison.InvariantCultureIgnoreCase))
                ExecuteCreateRowSumInstruction(anInstr);
            else if (anInstr.Function.Equals("NTILE_WEIGHTED", StringComparison.InvariantCultureIgnoreCase))
                ExecuteNtileWeightedInstruction(anInstr);
            else if (anInstr.Function.Equals("SetColumnDateSubType", StringComparison.InvariantCultureIgnoreCase))
                SetColumnDateSubType(anInstr);
            else if (anInstr.Function.Equals("LINKASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteLinkInstruction(anInstr);
            else if (anInstr.Function.Equals("LINKASSIGNMENT_EDIT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteEditLinkInstruction(anInstr);
            else if (anInstr.Function.Equals("DYNAMICLINKASSIGNMENT_EDIT", StringComparison.InvariantCultureIgnoreCase)
                || anInstr.Function.Equals("DYNAMICLINKASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
                ExecuteDynamicLinkInstruction(anInstr);
            else if (anInstr.Function.Equals("NAVIGATETORESOLUTION", StringComparison.InvariantCultureIgnoreCase))
                ExecuteNavigateToResolutionInstruction(anInstr);
            else if (anInstr.Function.Equals("SHOWENUMERATION", StringComparison.InvariantCultureIgnoreCase))
                ExecuteShowEnumerationInstruction(anInstr);
            else if (anInstr.Function.Equals("ENUMERATIONCHARTCOLOR", StringComparison.InvariantCultureIgnoreCase))
                ExecuteEnumerationChartColorInstruction(anInstr);
            else if (anInstr.Function.Equals("MakeReferenceValue", StringComparison.InvariantCultureIgnoreCase))
                ExecuteMakeReferenceValueInstruction(anInstr);
            else if (anInstr.Function.Equals("CREATEREFIMAGE", StringComparison.InvariantCultureIgnoreCase))
                ExecuteCreateRefImageInstruction(anInstr);
            else if (anInstr.Function.Equals("DATATABLEDEF", StringComparison.InvariantCultureIgnoreCase))
                instructions = anInstr.OriginalExpression;
            else if (anInstr.Function.Equals("SetFreezeHeader", StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetFreezeHeaderInstruction(anInstr);
            else if (anInstr.Function.Equals(SetDynamicWebLinkInstructionName, StringComparison.InvariantCultureIgnoreCase))
                ExecuteSetDynamicWebLinkInstruction(anInstr);
            else if (anInstr.Function.Equals("ProcessIntegerEnums", StringComparison.InvariantCultureIgnoreCase))
                ProcessIntegerEnums(anInstr);
            else
                throw new AlfaCoreException(Tr.Translate("Invalid data set instruction.") + "\r\n" + anInstr.OriginalExpression);
        }

        public string DecodeColumnNames(string aStr)
        {
            AlfaStrArray sa = new AlfaStrArray(aStr, ",");
            AlfaStrArray temp = new AlfaStrArray();
            string errmsg = Tr.Translate("Invalid column name:");
            for (int i = 0; i < sa.Count; i++)
            {
                if (sa[i].StartsWith("#"))
                {
                    string s = sa[i].Substring(1);

                    if (s == "")
                        throw new AlfaCoreException(errmsg + " " + sa[i]);

                    int k = s.IndexOf(':');

                    if (k != -1)
                    {
                        string s1 = s.Substring(0, k);
                        string s2 = s.Substring(k + 1);
                        int index, index2;

                        if (!int.TryParse(s1, out index) || index < 0 || index >= columns.Count)
                            throw new AlfaCoreException(errmsg + " " + sa[i]);

                        if (s2 == "end")
                        {
                            for (int j = index; j < columns.Count; j++)
                                temp.Add(columns[j]);
                        }
                        else
                        {
                            if (!int.TryParse(s2, out index2) || index2 <= index || index2 >= columns.Count)
                                throw new AlfaCoreException(errmsg + " " + sa[i]);

                            for (int j = index; j <= index2; j++)
                                temp.Add(columns[j]);
                        }
                    }
                    else
                    {
                        int index;
                        if (!int.TryParse(s, out index) || index < 0 || index >= columns.Count)
                            throw new AlfaCoreException(errmsg + " " + sa[i]);

                        temp.Add(columns[index]);
                    }
                }
                else
                    temp.Add(sa[i]);
            }

            return temp.ToCommaString();
        }

        protected void ExecuteLinkInstruction(AlfaDataSetInstruction anInstr)
        {
            if (anInstr.Args.Count < 3)
                throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));

            string columnNames = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray sa = new AlfaStrArray(columnNames, ',');

            for (int i = 0; i < sa.Count; i++)
            {
                columnNames = sa[i];

                if (GetColIndex(columnNames) == -1)
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name in: {0}"), anInstr.Expression));
                AlfaDataSetColInfo ci = GetColInfo(columnNames);
                if (ci == null || ci.Columns.Count > 0)
                    throw new AlfaCoreException(String.Format(Tr.Translate("Cannot create link assignment for column {0} in {1}.") + "\r\n" +
                        Tr.Translate("Column information does not exist or has children."), columnNames, anInstr.Expression));

                string sLink = anInstr.Args[1];
                AlfaViewType linkType = AlfaObjectDef.ParseViewLink(ref sLink);

                switch (linkType)
                {
                    case AlfaViewType.PrevDiagram:
                    case AlfaViewType.NextDiagram:
                    case AlfaViewType.RefTargets:
                    case AlfaViewType.RefSources:
                        string s = DecodeColumnNames(anInstr.Args[2]);
                        if (GetColIndex(s) == -1 && !String.Equals(s, "ROW", StringComparison.InvariantCultureIgnoreCase))
                            throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name for the reference in: {0}"), anInstr.Expression));

                        AlfaDsFilter filter = new AlfaDsFilter("LINKASSIGNMENT");
                        filter.Arg = anInstr.Args[1];
                        filter.LinkType = linkType;
                        filter.ColumnName = columnNames;
                        filter.ColumnName2 = s;

                        if (anInstr.Args.Count > 3)
                            filter.Data = DecodeColumnNames(anInstr.Args[3]);
                        ci.Filters.Add(filter);
                        ApplyFilter(ci, filter);
                        break;
                    default:
                        throw new AlfaCoreException(String.Format(Tr.Translate("Invalid navigation link type in: {0}."), anInstr.Expression));
                }
            }
        }

        protected void ExecuteEditLinkInstruction(AlfaDataSetInstruction anInstr)
        {
            if (anInstr.Args.Count < 2)
                throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));

            string columnNames = DecodeColumnNames(anInstr.Args[0]);
            AlfaStrArray sa = new AlfaStrArray(columnNames, ',');

            for (int i = 0; i < sa.Count; i++)
            {
                columnNames = sa[i];

                if (GetColIndex(columnNames) == -1)
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name in: {0}"), anInstr.Expression));
                AlfaDataSetColInfo ci = GetColInfo(columnNames);
                if (ci == null || ci.Columns.Count > 0)
                    throw new AlfaCoreException(String.Format(Tr.Translate("Cannot create edit link assignment for column {0} in {1}.") + "\r\n" + 
                        Tr.Translate("Column information does not exist or has children."), columnNames, anInstr.Expression));

                string sLink = anInstr.Args[1];
                AlfaViewType linkType = AlfaObjectDef.ParseViewLink(ref sLink);
                string text = "";
                string args = "";

                //edit link instruction can have the legend text and the POSTed string also as optional parameters
                (text, args) = GetEditLinkOptionalParams(anInstr.Args);


                if (linkType == AlfaViewType.EditProperties || linkType == AlfaViewType.PropertiesUserDisplay)
                {
                    AlfaDsFilter filter = new AlfaDsFilter("LINKASSIGNMENT_EDIT");
                    filter.Arg = sLink;
                    filter.LinkType = linkType;
                    filter.ColumnName = columnNames;
                    filter.Data = args;
                    filter.LegendText = Tr.TranslateMM(text);
                    ci.Filters.Add(filter);
                    ApplyFilter(ci, filter);
                }
                else
                    throw new AlfaCoreException(String.Format(Tr.Translate("Invalid edit link type in: {0}."), anInstr.Expression));
            }
        }
    }

}
