/*
 * Turns dataset instructions into per-cell decorations: navigate-to-resolution links for data
 * quality findings, enumeration colors and icons, and dynamic view links. The navigation
 * instruction works in three phases: it gathers finding references from every row, loads the
 * findings and their rules in bulk, and builds a lookup of class and stereotype names for the
 * finding objects. It then hands those lookups to the per-row method, together with a cache that
 * lives for the whole call. The enumeration and dynamic-link instructions first validate their
 * arguments once. They then run a per-row method that reads the cell value and applies a filter or
 * style to the row only when that value resolves to something usable.
 */
#define  TRACE
using System;
using System.Linq;
using System.Collections.Specialized;

using QuanoLix; //import classes from the assembly QuanoLix
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;

namespace AlfaCore
{
    /// <summary>
    /// Class TorlafenDataSet
    /// </summary>
    public partial class AlfaDataSet : IDisposable
    {
        #region public 

		/// <summary>
		/// Argument 0 is the target column that receives the link. Argument 1 is the column holding
		/// the finding reference, argument 2 an optional legend-text column, and argument 3 an
		/// optional use-base-object column, matching how the per-row method reads them.
		/// </summary>
		protected void ExecuteNavigateToResolutionInstruction(AlfaDataSetInstruction anInstr)
		{
			DateTime startTime = DateTime.Now;

			// At least the target column and the finding reference column are required; the legend
			// and base-object arguments may be left out entirely.
			if (anInstr.Args.Count < 2)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));
			}

			// Every argument must name an existing column, except that arguments 2 and 3 may be
			// blank strings, meaning the optional value is not supplied.
			for (int i = 0; i < anInstr.Args.Count; i++)
			{
				string arg = anInstr.Args[i];
				if (i == 2 && string.IsNullOrEmpty(arg.Trim()))
					continue;
				if (i == 3 && string.IsNullOrEmpty(arg.Trim()))
					continue;

				if (GetColIndex(arg) == -1)
					throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid column name: {0}"), anInstr.Expression));

			}
			// The link is applied to a single cell by column index, so the target must exist and
			// must be a leaf column without child columns.
			AlfaDataSetColInfo colInfo = GetColInfo(anInstr.Args[0]);
			if (colInfo == null || colInfo.Columns.Count > 0)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot create navigate to resolution for column {0} in {1}.") + "\r\n" + Tr.Translate("Column information does not exist or has children."), anInstr.Args[0], anInstr.Expression));

			// References are collected from all rows before any query runs, so finding data is
			// fetched in a few bulk queries instead of one query per row.
			AlfaRefArray allFindingRefs = new();
			for (int i = 0; i < rows.Count; i++)
				GetFindingRefsForAllRows(i, colInfo, anInstr, ref allFindingRefs);

            AlfaDataSet? dsFindingsData = null;
            // More than 1000 references go through the table-valued parameter path. Exactly 1000
            // or fewer go through the chunked IN path below, so 1500 references use the temp table
            // and 1000 do not.
            int nRefThreshold = 1000;
            string tmpTablePar = "@TmpTableName";
            string tmpType = "dbo.TempTableRefsType";

            if (allFindingRefs != null && allFindingRefs.Count > nRefThreshold)
            {
                // A single REFSTR column with one row per finding reference; the query joins this
                // table as T on T.REFSTR.
                DataTable dtRefs = new();
                dtRefs.Columns.Add(new DataColumn("REFSTR"));
                for (int i = 0; i < allFindingRefs.Count; i++)
                {
                    dtRefs.Rows.Add(new object[] { allFindingRefs[i] });
                }

                StringBuilder sb = new();
                // The column aliases match the names used by the TorlafenSql path below, so later
                // lookups work whichever path filled dsFindingsData.
                sb.AppendLine("SELECT F.REFSTR \"ObjectDataQualityFinding.RefStr\"");
                sb.AppendLine(", F.OBJECT \"ObjectDataQualityFinding.Object\"");
                sb.AppendLine(", R.TARGETPROPERTIES \"DataQualityRule.TargetProperties\"");
                sb.AppendLine(", R.TARGETCLASSES \"DataQualityRule.TargetClasses\"");
                sb.AppendLine(", R.RESOLUTIONVIEW \"DataQualityRule.ResolutionView\"");
                sb.AppendLine(", F.DATAQUALITYRULE \"ObjectDataQualityFinding.DataQualityRule\"");
                // Old-style comma joins; the WHERE clause pairs each finding with its rule and
                // keeps only findings whose reference is in the passed table.
                sb.Append("FROM OBJECTDATAQUALITYFINDING F, DATAQUALITYRULE R, ");
                sb.Append(tmpTablePar);
                sb.AppendLine(" T");
                sb.AppendLine("WHERE R.REFSTR = F.DATAQUALITYRULE AND T.REFSTR = F.REFSTR");
                dsFindingsData = ms.Run_SelectWithDataTableInput(sb.ToString(), tmpTablePar, tmpType, dtRefs);
            }

            // Reached when there were 1000 or fewer references, or when the table-valued query
            // returned null.
            if (dsFindingsData == null)
            {
                // Selects the same six fields that the later lookups read by name, joining each
                // finding to its data quality rule.
                AlfaSql sql = new AlfaSql("ObjectDataQualityFinding", "ObjectDataQualityFinding.Object,DataQualityRule.TargetProperties,DataQualityRule.TargetClasses,DataQualityRule.ResolutionView,ObjectDataQualityFinding.RefStr,ObjectDataQualityFinding.DataQualityRule");
                sql.Join = " INNERJOIN DataQualityRule ON DataQualityRule.RefStr = ObjectDataQualityFinding.DataQualityRule ";
                // With no references a query still runs, with a condition meant to match no
                // finding, so dsFindingsData is set for the column lookups that follow.
                if (allFindingRefs.Count == 0)
                {
                    sql.Where = " ObjectDataQualityFinding.RefStr IN ('') ";
                    dsFindingsData = ms.GetDataSet(sql);
                }
                else
                {
                    // The IN list is a named placeholder, so the query text is built once and each
                    // chunk only supplies a new parameter value.
                    string tmpSql = " ObjectDataQualityFinding.REFSTR IN (" + ExtendedDataSetHelper.NonConvertableInExpressionVariableName + ") ";
                    sql.Where = tmpSql;
                    string queryStr = sql.GetQuery();

                    // The references are split into chunks sized for the database's IN-expression
                    // limits; each chunk is queried separately and the results are combined.
                    foreach (var chunk in ms.DB.GetSizeAwareSequenceChunksForInExpression(allFindingRefs))
                    {
                        AlfaRefArray chunkArray = new AlfaRefArray(chunk);
                        // A fresh query object is parsed for each chunk because parameters and
                        // split settings are set on the query instance.
                        AlfaSqlQuery query = AlfaSqlParser.GetParser(queryStr, ms).CreateQuery(queryStr);
                        // Row order is irrelevant here, because rows are later found through
                        // findingRefIndexes rather than by position.
                        query.SortByDefault = false;
                        string strFindingRefs = ExtendedDataSetHelper.GetInExpressionAsSplitString(chunkArray);
                        NameValueCollection nvpars = new();
                        ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(nvpars, strFindingRefs);
                        query.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;
                        query.SetParameters(nvpars, false);
                        AlfaDataSet tmp = ms.GetDataSet(query);
                        // The first chunk's result becomes the collection, and every later chunk
                        // is merged into it.
                        if (dsFindingsData == null)
                            dsFindingsData = tmp;
                        else
                            dsFindingsData.MergeDataSet(tmp, true);
                    }
                }
            }
            // Maps each finding reference to its row in dsFindingsData; if a reference occurs in
            // more than one row, the last row wins.
            Dictionary<AlfaReference, int> findingRefIndexes = new Dictionary<AlfaReference, int>();

            // The object references are deduplicated by round-tripping through a comma string, for
            // example "A,A,B" becomes "A,B", before they are sent as the temp-table input below.
            var objectRefColIdx = dsFindingsData.GetColumnRefArray("ObjectDataQualityFinding.Object");
            var distinctObjectRefArray = objectRefColIdx.ToCommaString().Split(new char[] { ',' }).ToList();

            distinctObjectRefArray = distinctObjectRefArray.Distinct().ToList();
            objectRefColIdx = new AlfaRefArray(
                string.Join(
                    ",",
                    distinctObjectRefArray.Select(
                        el => el.ToString()
                    )
                ),
                ','
            );
            // Records only the classes of objects whose rule has no resolution view, since only
            // those rows need class settings; the flag says whether to read a STEREOTYPE column.
            // Objects whose class id is unknown are skipped.
            var objectClassIds = new Dictionary<AlfaClass, bool>();
            for (int i = 0; i < dsFindingsData.Count; i++)
            {
                AlfaReference findingRef = dsFindingsData.GetReference(i, "ObjectDataQualityFinding.RefStr");
                findingRefIndexes[findingRef] = i;
                AlfaReference objectRef = dsFindingsData.GetReference(i, "ObjectDataQualityFinding.Object");
                string resolutionView = dsFindingsData.GetString(i, "DataQualityRule.ResolutionView");

                if (!AlfaReference.IsNullOrEmpty(objectRef) && string.IsNullOrEmpty(resolutionView))
                {
                    AlfaClass objectClass = ms.FindClassById(objectRef.ClassId);
                    if (objectClass == null)
                        continue;

                    if (!objectClassIds.ContainsKey(objectClass))
                    {
                        objectClassIds[objectClass] = objectClass.HasStereotypes;
                    }
                }
            }

            var objectClassAndStereotype = new Dictionary<AlfaReference, string>();
            AlfaDataSet? dsObjectClassAndStereotype = null;

            // One SELECT per recorded class is combined with UNION. Each reads the rows of that
            // class's table whose reference appears in the temp table. The LIKE filter keeps only
            // references that start with the class id and a dash.
            if (objectRefColIdx != null && objectRefColIdx.Count > 0)
            {

                DataTable dtRefs = new();

                dtRefs.Columns.Add(new DataColumn("REFSTR"));
                for (int i = 0; i < objectRefColIdx.Count; i++)
                {
                    dtRefs.Rows.Add(new object[] { objectRefColIdx[i] });
                }
                int strCount = 0;
                StringBuilder str = new();
                // SELECTs accumulate until more than 100 are pending, then run as one batch. For
                // example, 250 classes run as batches of 101, 101 and a final 48.
                int threshold = 100;
                foreach (var item in objectClassIds)
                {
                    var objectClass = item.Key;
                    bool hasStereotypes = item.Value;
                    if (str.Length > 0)
                    {
                        str.AppendLine("UNION");
                    }
                    // The casts give every UNION branch identical column types. Classes without
                    // stereotypes yield NULL in that column, and the class name is embedded as a
                    // literal.
                    str.Append("SELECT CAST(C.REFSTR AS VARCHAR(20)) REFSTR, CAST('");
                    str.Append(objectClass.Name);
                    str.Append("' AS NVARCHAR(65)) CLASSNAME, CAST(");
                    if (hasStereotypes)
                    {
                        str.Append("C.STEREOTYPE");
                    }
                    else
                    {
                        str.Append("NULL");
                    }
                    str.AppendLine(" AS NVARCHAR(129)) STEREOTYPE ");
                    str.Append("FROM ");
                    str.Append(objectClass.DBTableName);
                    str.Append(" C, ");
                    str.Append(tmpTablePar);
                    str.AppendLine(" T ");
                    str.Append("WHERE C.REFSTR = T.REFSTR AND T.REFSTR LIKE '");
                    str.Append(objectClass.Id);
                    str.AppendLine("-%'");

                    strCount++;
                    if (strCount > threshold)
                    {
                        var dsTmp = ms.Run_SelectWithDataTableInput(str.ToString(), tmpTablePar, tmpType, dtRefs);
                        if (dsObjectClassAndStereotype == null)
                            dsObjectClassAndStereotype = dsTmp;
                        else
                            dsObjectClassAndStereotype.MergeDataSet(dsTmp, true);

                        strCount = 0;
                        str.Clear();
                    }
                }
                // Runs whatever SELECTs remain after the last full batch.
                if (strCount > 0)
                {
                    var dsTmp = ms.Run_SelectWithDataTableInput(str.ToString(), tmpTablePar, tmpType, dtRefs);
                    if (dsObjectClassAndStereotype == null)
                        dsObjectClassAndStereotype = dsTmp;
                    else
                        dsObjectClassAndStereotype.MergeDataSet(dsTmp, true);
                }
            }
            // Builds "ClassName" or "ClassName:Stereotype" for each object reference, which is the
            // name form that class settings are looked up by.
            if (dsObjectClassAndStereotype != null && dsObjectClassAndStereotype.Count > 0)
            {
                for (int i = 0; i < dsObjectClassAndStereotype.Count; i++)
                {
                    AlfaReference objectRef = dsObjectClassAndStereotype.GetReference(i, "REFSTR");
                    string className = dsObjectClassAndStereotype.GetString(i, "CLASSNAME");
                    string stereotype = dsObjectClassAndStereotype.GetString(i, "STEREOTYPE");
                    string names = className;
                    if (!string.IsNullOrEmpty(stereotype))
                    {
                        names += ":" + stereotype;
                    }

                    objectClassAndStereotype[objectRef] = names;
                }
            }

            // Shared across all rows of this call, so resolution views are resolved once per cache
            // key rather than once per row.
            Dictionary<string, FindResolutionViewData> tmpData = new Dictionary<string, FindResolutionViewData>();

            for (int i = 0; i < rows.Count; i++)
                ExecuteNavigateToResolutionInstructionForRow(i, colInfo, anInstr, dsFindingsData, findingRefIndexes, tmpData, objectClassAndStereotype);

            double timeMS = (DateTime.Now - startTime).TotalSeconds;
		}


		/// <summary>
		/// ExecuteEnumerationChartColorInstruction
		/// </summary>
		/// <param name="anInstr"></param>
		protected void ExecuteEnumerationChartColorInstruction(AlfaDataSetInstruction anInstr)
		{
			// Exactly two arguments are required: the column whose values are matched and the
			// enumeration name.
			if (anInstr.Args.Count != 2)
				throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));

			if (GetColIndex(anInstr.Args[0]) == -1)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid column name: {0}"), anInstr.Args[0]));

			string enumName = anInstr.Args[1];

			AlfaEnum anEnum = ms.EnumManager.FindEnum(enumName);

			if (anEnum == null)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid enumeration name: {0}"), anInstr.Args[1]));



			// Colors are applied to a single cell, so the column must exist and must be a leaf
			// column.
			AlfaDataSetColInfo colInfo = GetColInfo(anInstr.Args[0]);
			if (colInfo == null || colInfo.Columns.Count > 0)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot show enumerarion for column {0} in {1}.") + "\r\n" + Tr.Translate("Column information does not exist or has children."), anInstr.Args[0], anInstr.Expression));

			for (int i = 0; i < rows.Count; i++)
				ExecuteEnumerationChartColorInstructionForRow(i, colInfo, anInstr.Args[0], anEnum);
		}


		/// <summary>
		/// Only defined string values are matched, using the enumeration item's native value.
		/// Undefined values, non-string values and values with no matching item leave the row
		/// unchanged.
		/// </summary>
		protected void ExecuteEnumerationChartColorInstructionForRow(int iRow, AlfaDataSetColInfo aColInfo, string colName, AlfaEnum enumObject)
		{
			AlfaValue value = GetValue(iRow, colName);
			if (value == null || !value.Defined())
			{
				return;
			}

			if (!(value is AlfaStrValue))
			{
				return;
			}

			if (enumObject == null || enumObject.Items == null)
			{
				return;
			}

			AlfaEnumItem enumItem = enumObject.Items.FindByNative(((AlfaStrValue)value).Datum);
			if (enumItem == null)
			{
				return;
			}
			int iCol = GetColIndex(colName);

			this[iRow].ApplyEnumerationChartColor(iCol, enumItem, ms);
		}


		/// <summary>
		/// Executes the show enumeration instruction
		/// </summary>
		protected void ExecuteShowEnumerationInstruction(AlfaDataSetInstruction anInstr)
		{
			// Four arguments are required: the column, the enumeration name, then the color flag
			// and the icon flag as text.
			if (anInstr.Args.Count != 4)
				throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));

			if (GetColIndex(anInstr.Args[0]) == -1)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid column name: {0}"), anInstr.Args[0]));


			string enumName = anInstr.Args[1];

			AlfaEnum anEnum = ms.EnumManager.FindEnum(enumName);

			if (anEnum == null)
				throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid enumeration name: {0}"), anInstr.Args[1]));


			bool bApplyColor = false;

			// bool.TryParse leaves the flag false for any text other than "true" or "false",
			// ignoring case, so "1" or "yes" counts as false.
			bool.TryParse(anInstr.Args[2], out bApplyColor);

			bool bApplyIcon = false;

			bool.TryParse(anInstr.Args[3], out bApplyIcon);



			// Here the column check runs only when dsInfo is set, and a missing column description
			// is accepted; only a column with children is rejected.
			if (dsInfo != null)
			{
				AlfaDataSetColInfo colInfo = GetColInfo(anInstr.Args[0]);
				if (null != colInfo && colInfo.Columns.Count > 0)
					throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot show enumerarion for column {0} in {1}.") + "\r\n" + Tr.Translate("Column information does not exist or has children."), anInstr.Args[0], anInstr.Expression));
			}

			for (int i = 0; i < rows.Count; i++)
				ExecuteShowEnumerationInstructionForRow(i, anInstr.Args[0], anEnum, bApplyColor, bApplyIcon);
		}

		/// <summary>
		/// Looks up the enumeration item for the cell's string value and hands the requested icon
		/// and color options to the row.
		/// </summary>
		protected void ExecuteShowEnumerationInstructionForRow(int iRow, string colName, AlfaEnum enumObject, bool bApplyIcon, bool bApplyColor)
		{
			AlfaValue value = GetValue(iRow, colName);
			if (value == null || !value.Defined())
				return;


			if (!(value is AlfaStrValue))
				return;

			if (enumObject == null || enumObject.Items == null)
				return;


			AlfaEnumItem enumItem = enumObject.Items.FindByNative(((AlfaStrValue)value).Datum);

			if (enumItem == null)
			{
				return;
			}

			

			// An icon request is dropped when the matched item has no icon; if neither option
			// remains, the row is left untouched.
			if (bApplyIcon && string.IsNullOrEmpty(enumItem.Icon))
			{
				bApplyIcon = false;
			}

			if (!(bApplyIcon || bApplyColor))
				return;

			int iCol = GetColIndex(colName);

			this[iRow].ApplyShowEnumeration(iCol, bApplyColor, bApplyIcon, enumItem, ms);
		}


        /// <summary>
        /// Reads the finding reference from the column named by argument 1 and appends it to
        /// allFindingRefs, returning the same array. A GetValue failure counts as no value. A
        /// non-empty value that does not parse as a reference throws with the instruction text.
        /// </summary>
        protected AlfaRefArray GetFindingRefsForAllRows(int iRow, AlfaDataSetColInfo aColInfo, AlfaDataSetInstruction anInstr, ref AlfaRefArray allFindingRefs)
        {
            AlfaReference findingRef = AlfaReference.Empty;

            if (anInstr.Args.Count < 2)
                return allFindingRefs;

            string s = anInstr.Args[1];
            if (!string.IsNullOrEmpty(s))
            {
                AlfaValue value = null;
                try
                {
                    value = GetValue(iRow, s);
                }
                catch
                {
                }

                if (value != null && value.Defined())
                {
                    string findingRefStr = value.ToString();
                    if (!string.IsNullOrEmpty(findingRefStr))
                    {
                        if (findingRefStr != "")
                        {
                            try
                            {
                                findingRef = new AlfaReference(findingRefStr);
                                allFindingRefs.Add(findingRef);
                            }
                            catch (Exception)
                            {
                                throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid reference in: {0}."), anInstr.Expression));
                            }
                        }
                    }
                }
            }
            return allFindingRefs;
        }

        /// <summary>
        /// Reads the finding reference, legend text and base-object flag from the row's cells, then
        /// looks up the finding's row in dsFindingsData. Rows with no reference, or whose reference
        /// was not loaded, are skipped.
        /// </summary>
        protected void ExecuteNavigateToResolutionInstructionForRow(int iRow, AlfaDataSetColInfo aColInfo, AlfaDataSetInstruction anInstr, AlfaDataSet dsFindingsData, Dictionary<AlfaReference, int> findingRefIndexes, Dictionary<string, FindResolutionViewData> tmpData, Dictionary<AlfaReference, string> objectClassAndStereotype)
        {
            AlfaReference findingRef = AlfaReference.Empty;
            string legendText = "";
            bool bUseBaseObject = true;

            // Argument 0 is the target column itself, so reading starts at index 1. Blank
            // arguments and undefined or empty cells keep the defaults: no legend and
            // use-base-object true.
            for (int i = 1; i < anInstr.Args.Count; i++)
            {
                string s = anInstr.Args[i];
                if (!string.IsNullOrEmpty(s))
                {
                    AlfaValue value = null;
                    try
                    {
                        value = GetValue(iRow, s);
                    }
                    catch
                    {
                    }

                    if (value != null && value.Defined())
                    {
                        string valueStr = value.ToString();
                        if (!string.IsNullOrEmpty(valueStr))
                        {
                            if (valueStr != "")
                            {
                                if (i == 1)
                                {
                                    try
                                    {
                                        findingRef = new AlfaReference(valueStr);
                                    }
                                    catch (Exception)
                                    {
                                        throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid reference in: {0}."), anInstr.Expression));
                                    }
                                }
                                else if (i == 2)
                                {
                                    legendText = valueStr;
                                }
                                else if (i == 3)
                                {
                                    // "0" gives false and "1" gives true; other text goes through
                                    // bool.TryParse, so "True" gives true and "yes" gives false.
                                    if (valueStr == "0")
                                        bUseBaseObject = false;
                                    else if (valueStr == "1")
                                        bUseBaseObject = true;
                                    else
                                        bool.TryParse(valueStr, out bUseBaseObject);
                                }
                            }
                        }
                    }
                }
            }

            if (AlfaReference.IsNullOrEmpty(findingRef))
            {
                return;
            }


            string resolutionView = "";
            string resolutionViewName = "";
            AlfaViewType resolutionViewType = 0;
            AlfaStrArray targetProperties = new AlfaStrArray();
            AlfaStrArray targetClasses = new AlfaStrArray();

            if (findingRefIndexes == null || !findingRefIndexes.TryGetValue(findingRef, out int index))
            {
                return;
            }
            // index is the row recorded for this finding in findingRefIndexes.
            AlfaDataSetRow? anSourceRow = dsFindingsData[index];

            if (anSourceRow != null)
            {

                resolutionView = anSourceRow.GetString(dsFindingsData.GetColIndex("DataQualityRule.ResolutionView"), true);
                AlfaReference objectRef = anSourceRow.GetReference(dsFindingsData.GetColIndex("ObjectDataQualityFinding.Object"));

                // The rule's own resolution view takes precedence. ParseViewLink strips the link
                // prefix from resolutionViewName and returns its type, and the filter keeps the
                // full link string as its argument.
                if (!string.IsNullOrEmpty(resolutionView))
                {
                    resolutionViewName = resolutionView;
                    resolutionViewType = AlfaObjectDef.ParseViewLink(ref resolutionViewName);

                    if (resolutionViewType != 0 && !string.IsNullOrEmpty(resolutionViewName))
                    {
                        AlfaDsFilter filter = new AlfaDsFilter("NAVIGATETORESOLUTION");

                        filter.Arg = resolutionView;
                        filter.LinkType = resolutionViewType;
                        filter.ColumnName = aColInfo.ShowName;
                        if (!string.IsNullOrEmpty(legendText))
                        {
                            filter.LegendText = Tr.TranslateMM(legendText);
                        }
                        this[iRow].ApplyNavigateToResolution(filter, aColInfo.ColIndex, objectRef);

                        if (bUseBaseObject)
                        {
                            filter.Data = "UseBaseObject:true";
                        }
                        return;
                    }
                }


                // Without a usable rule view, the view is derived from the object's class settings
                // and the rule's target properties and classes.
                targetProperties = anSourceRow.GetStrArray(dsFindingsData.GetColIndex("DataQualityRule.TargetProperties"));
                targetClasses = anSourceRow.GetStrArray(dsFindingsData.GetColIndex("DataQualityRule.TargetClasses"));
                AlfaReference dqRuleRef = anSourceRow.GetReference(dsFindingsData.GetColIndex("ObjectDataQualityFinding.DataQualityRule"));
                string tmpDataStr = "";
                bool bDataAvailable = false;
                // The key combines the object's class id, the rule reference and, when class
                // settings are found, their name. Objects of class 12 under rule R with settings S
                // share the key "12__R__S".
                string tmpKey = objectRef.ClassId.ToString() + "__" + dqRuleRef.ToString() + "__";

                string classAndStereotype = "";
                if (!AlfaReference.IsNullOrEmpty(objectRef))
                {
                    // The class settings name is added to the key, so objects are cached under a
                    // key that also carries their stereotype's settings.
                    if (!objectClassAndStereotype.TryGetValue(objectRef, out classAndStereotype))
                    {
                        classAndStereotype = ms.GetClassAndStereotypeName(objectRef);
                    }
                    var classSettings = ms.Solution.GetClassSettings(classAndStereotype, false);
                    if (classSettings != null)
                        tmpKey += classSettings.Name;
                }

                FindResolutionViewData data;
                // Only successful lookups are cached, so a key whose view cannot be found is
                // looked up again for every row that produces it.
                if (!tmpData.TryGetValue(tmpKey, out data))
                {

                    if (FindResolutionView(objectRef, targetProperties, targetClasses, false, out resolutionViewType, out resolutionViewName, out tmpDataStr, classAndStereotype))
                    {
                        FindResolutionViewData data1 = new FindResolutionViewData();

                        data1.ViewType = resolutionViewType;
                        data1.ViewName = resolutionViewName;
                        data1.FilterData = tmpDataStr;

                        tmpData[tmpKey] = data1;
                        bDataAvailable = true;
                    }
                }
                else
                {
                    resolutionViewType = data.ViewType;
                    resolutionViewName = data.ViewName;
                    tmpDataStr = data.FilterData;
                    bDataAvailable = true;
                }
                // A filter is applied only when a view was found now or taken from the cache.
                if (bDataAvailable)
                {
                    AlfaDsFilter filter = new AlfaDsFilter("NAVIGATETORESOLUTION");

                    filter.Arg = resolutionViewName;
                    filter.LinkType = resolutionViewType;
                    filter.ColumnName = aColInfo.ShowName;
                    filter.Data = tmpDataStr;
                    if (!string.IsNullOrEmpty(legendText))
                    {
                        filter.LegendText = Tr.TranslateMM(legendText);
                    }

                    this[iRow].ApplyNavigateToResolution(filter, aColInfo.ColIndex, objectRef);
                }
            }
        }

		/// <summary>
		/// Returns false for an empty reference, for a class without settings, when neither a
		/// navigation view nor a graphic view is configured, or when any exception occurs, which is
		/// swallowed. A navigation view wins over the graphic view.
		/// </summary>
		public bool FindResolutionView(AlfaReference anObject, AlfaStrArray targetProperties, AlfaStrArray targetClasses, bool bFromADIF, out AlfaViewType aViewType, out string aViewName, out string filterData, string classAndStereotype = "")
		{
			aViewType = 0;
			aViewName = "";
			filterData = "";
			try 
            {
				
				if (AlfaReference.IsNullOrEmpty(anObject))
				{
					return false;
				}

                // A non-empty class-and-stereotype name from the caller avoids a per-object
                // lookup.
                string classAndStereotypeName = classAndStereotype;
                if (string.IsNullOrEmpty(classAndStereotypeName))
                {
                    // Retrieve class and stereotype from reference
                    classAndStereotypeName = ms.GetClassAndStereotypeName(anObject);
                }

                AlfaClassSettings classSettings = ms.Solution.GetClassSettings(classAndStereotypeName, false);

                // Find the object's class and get it's settings
                if (classSettings != null)
				{
					// Get the navigation view of the object
					var (Type, View) = ms.Solution.GetClassNavigationView(classAndStereotypeName);

					aViewType = Type;
					string anView = View;


					if (!string.IsNullOrEmpty(anView))
					{
						// Whatever type GetClassNavigationView reported is replaced with
						// TableView, so the target-property search below runs for every navigation
						// view.
						aViewType = AlfaViewType.TableView;
						aViewName = anView;
						string tmp = AlfaObjectDef.CreateViewLink(aViewType, aViewName);
						if (aViewType == AlfaViewType.TableView || aViewType == AlfaViewType.NestedTableView)
						{
							// Without target properties the view is returned with empty filter
							// data.
							if (targetProperties?.Count > 0)
							{								
								var anObjectView = ms.ViewManager.ObjectViews.FindByName(aViewName);
								if (null != anObjectView)
								{
									int i = 0;
									foreach (var aObjEntry in anObjectView.Entries)
									{
										foreach (var aTableEntry in aObjEntry.SubEntries)
										{
											if (aTableEntry.Type == AlfaViewEntry.Types.Table)
											{
												// For a table sub-entry, each target property that
												// is among the entry's added group properties
												// becomes "Class.Property". For example, with the
												// class name "Pump:Electric" and the property
												// "Flow", the result is "Pump.Flow"; the stereotype
												// is cut off by the split on the colon.
												var names = new AlfaStrArray();
												foreach (string targetProperty in targetProperties)
												{
													if (aTableEntry.AddedGrpProperties.Contains(targetProperty))
													{
														if (!string.IsNullOrEmpty(classAndStereotypeName))
														{
															string clsName = classAndStereotypeName.Split(":")[0];
															names.Add(clsName + "." + targetProperty);
														}
														else
														{
															foreach (string targetClass in targetClasses)
															{
																names.Add(targetClass + "." + targetProperty);
															}
														}
													}
												}
												
												// The first table sub-entry that yields any names
												// sets filterData to the selected-button key with
												// the entry name, plus the target-properties key
												// with the comma-joined names. It then leaves the
												// inner loop, and the check below leaves the outer
												// one.
												if (names.Count > 0) {
													filterData = $"{ContextArgsSelectedButtonKey}:{aObjEntry.Name}" + $"|{ContextArgsTargetPropertiesKey}:{names.ToString(",")}";
													break;
												}
											}
										}
										if (!string.IsNullOrEmpty(filterData))
											break;
										++i;
									}
								}
							}
						}
						// Returns true even when no filter data was produced, because navigating
						// to the view still works without a preselection.
						return true;
					}
					else
					if (!string.IsNullOrEmpty(classSettings.GraphicView))
					{
						// The graphic view fallback carries no filter data.
						aViewType = AlfaViewType.GraphicView;
						aViewName = classSettings.GraphicView;
						string tmp = AlfaObjectDef.CreateViewLink(aViewType, aViewName);
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{ }
			return false;
		}
		
        
		/// <summary>
		/// Argument 0 decodes to one or more comma-separated target columns, and argument 1 is the
		/// column holding the link value. Argument 2 is literal filter data, and the rest are
		/// columns read per row.
		/// </summary>
		protected void ExecuteDynamicLinkInstruction(AlfaDataSetInstruction anInstr)
		{
			if (anInstr.Args.Count < 2)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("Invalid number of arguments in instruction {0}"), anInstr.Expression));
			}

			string colNames = DecodeColumnNames(anInstr.Args[0]);

			AlfaStrArray names = new AlfaStrArray(colNames, ',');
			 
			for (int i = 1; i < anInstr.Args.Count; i++)
			{
                string arg = anInstr.Args[i];
				// Index 2 is skipped because it is used as literal text rather than as a column;
				// every other non-empty argument must be an existing leaf column.
				if (arg != "" && i != 2)
				{
					AlfaDataSetColInfo colInfo = GetColInfo(arg);
					if (colInfo == null || colInfo.Columns.Count > 0)
                        throw new AlfaSolutionException(String.Format(Tr.Translate("Column {0} in {1} either does not exist or has children."), arg, anInstr.Expression));
				}
			}


            // Each listed target column is validated and then processed across all rows
            // independently.
            for (int j = 0; j < names.Count; j++)
            {
                colNames = names[j];

                if (GetColIndex(colNames) == -1)
                    throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid link column name in: {0}"), anInstr.Expression));


                AlfaDataSetColInfo colInfo = GetColInfo(colNames);
                if (colInfo == null || colInfo.Columns.Count > 0)
                    throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot create dynamic link assignment for column {0} in {1}.") + "\r\n" + Tr.Translate("Column information does not exist or has children."), colNames, anInstr.Expression));

                for (int i = 0; i < rows.Count; i++)
                        ExecuteDynamicEditLinkInstructionForRow(i, colInfo, anInstr);
            }




		}



		/// <summary>
		/// Executes the dynamic edit link instruction for a specific row
		/// </summary>
		protected void ExecuteDynamicEditLinkInstructionForRow(int iRow, AlfaDataSetColInfo aColInfo, AlfaDataSetInstruction anInstr)
		{
			// Builds an array of the column show name followed by one entry per argument from
			// index 1, with blank or unreadable arguments contributing "".
			// GetEditLinkOptionalParams later reads legend text and filter data from this array.
			AlfaStrArray tmpArray = new AlfaStrArray();

			tmpArray.Add(aColInfo.ShowName);

			string linkValue = "";
			string actualLinkValue = "";
			AlfaViewType linkType = 0;
			
			for (int i = 1; i < anInstr.Args.Count; i++)
			{
				string arg = anInstr.Args[i];
				string valueStr = "";
				if (arg != "")
				{
					AlfaValue value = null;
					// Once argument 1 has yielded a dynamic, graphic or table view type, argument
					// 2 is taken as literal text instead of being read as a column.
					if (i == 2 && (linkType == AlfaViewType.DynamicView || linkType == AlfaViewType.GraphicView || linkType == AlfaViewType.TableView))
					{
						value = new AlfaStrValue(arg);
					}
					else
					{
						try
						{
							value = GetValue(iRow, arg);
						}
						catch
						{
						}
					}


					if (value != null)
					{
						string tmpValue = value.ToString();
						if (!string.IsNullOrEmpty(tmpValue))
						{
							valueStr = tmpValue;

							// Argument 1 is the link value; ParseViewLink strips its prefix into
							// actualLinkValue and returns the view type.
							if (i == 1)
							{
								linkValue = tmpValue;
								actualLinkValue = linkValue;
								linkType = AlfaObjectDef.ParseViewLink(ref actualLinkValue);
							}
						}
					}

					// Without a recognizable view type, the loop ends after argument 1. A
					// non-empty link value then reaches the default branch below and throws.
					if (i == 1 && linkType == AlfaViewType.None)
						break;

				}
				tmpArray.Add(valueStr);
			}
			// Nothing is applied when the row's link value is empty.
			if (tmpArray.Count >= 2 && !string.IsNullOrEmpty(linkValue))
			{
				switch (linkType)
				{
					// Grid and QBE links use the stripped view name, with legend text and filter
					// data taken from the gathered row values; the legend is always translated.
					case AlfaViewType.GridView:
					case AlfaViewType.QBE:
						(string legendText, string filterData) = GetEditLinkOptionalParams(tmpArray);
						AlfaDsFilter filter = new AlfaDsFilter("LINKASSIGNMENT_EDIT");

						filter.Arg = actualLinkValue;
						filter.LinkType = linkType;
						filter.ColumnName = aColInfo.ShowName;
						filter.Data = filterData;
						filter.LegendText = Tr.TranslateMM(legendText);

						this[iRow].ApplyEditLinkFilter(filter, aColInfo.ColIndex);
						break;
					case AlfaViewType.GraphicView:
					case AlfaViewType.TableView:
					case AlfaViewType.DynamicView:
						// View links keep the full link string. Their filter data is the decoded
						// literal argument 2, and a legend is set only when more than four
						// arguments are given.
						AlfaDsFilter dynamicLinkFilter = new AlfaDsFilter("LINKASSIGNMENT");

						dynamicLinkFilter.Arg = linkValue;
						dynamicLinkFilter.LinkType = linkType;
						dynamicLinkFilter.ColumnName = aColInfo.ShowName;
						if (anInstr.Args.Count > 2)
						{
							string tmpFilterData = anInstr.Args[2];
							if (!string.IsNullOrEmpty(tmpFilterData))
							{

								dynamicLinkFilter.Data = DecodeColumnNames(tmpFilterData);
							}
						}

						(string strLegendText, _) = GetEditLinkOptionalParams(tmpArray);
						if (anInstr.Args.Count > 4)
						{
							dynamicLinkFilter.LegendText = Tr.TranslateMM(strLegendText);
						}
						this[iRow].ApplyEditLinkFilter(dynamicLinkFilter, aColInfo.ColIndex);
						break;
					default:
						throw new AlfaSolutionException(String.Format(Tr.Translate("Invalid or missing dynamic link target view type in: {0}."), anInstr.Expression));
				}
			}
		}

		/// <summary>
		/// Splits a full view link into its stripped name and view type, using ParseViewLink.
		/// </summary>
		private static (string actualLinkValue, AlfaViewType linkType) ParseViewName(string aFullViewName)
		{
			var actualLinkValue = aFullViewName;
			var linkType = AlfaObjectDef.ParseViewLink(ref actualLinkValue);
			return (actualLinkValue, linkType);
		}

		#endregion public 
	}
}
