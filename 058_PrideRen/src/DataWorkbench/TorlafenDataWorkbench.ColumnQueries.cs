/*
 * Column-level queries and state checks for the data workbench. GetRefArrayProps fills
 * reference-array columns of a dataset with related references, gathered by one UNION SQL query.
 * GetColsForGroupingCard lists the columns that card grouping may use. GetNumericColumnValues and
 * GetRecordCount build SQL through GetQueryForCardGroupingOperation and run it through
 * GetDataSetFromDataWorkbenchQuery. Those last two share one condition: MainRefs.Count above the
 * IN-expression limit with a non-empty RefsKey. When it holds, the query text gets a placeholder
 * and the executor gets a temporary table to fill it, so the two checks must stay identical. Other
 * members add a caption and picture column, detect configuration changes by JSON and client-state
 * comparison, and rescan a chart or the filtered reference set. Most catch exceptions, log them
 * through LogHelper.WriteDebug and return a fallback.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataWorkbench;
using PrideRen.PresentationDataSet;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Security.Principal;
using System.Text;
using yWorks.Layout.Hierarchic;
using AlfaDataSetImplementation = AlfaCore.AlfaDataSetImplementation;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// fullClassName: obligatory for Compare mode & Data visualizations perspective (can not obtain info from GetClass() as it is converted to AllEntities class)
        ///                useless for the rest
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="fullClassName"></param>
        public void GetRefArrayProps(AlfaDataSet ds, string fullClassName = "")
        {
            // With no name, the workbench class is used. Otherwise only the text before the first
            // ':' is looked up, so "Device:Server" looks up "Device".
            AlfaClass cls = null;
            if (string.IsNullOrEmpty(fullClassName))
                cls = GetClass();
            else
                cls = MS.FindClassByName(fullClassName.Split(':')[0]);


            // With no class there is no "Class.Prop" key prefix, so the dataset is left untouched.
            if (cls == null)
                return;

            // Maps class name to forward relation property names, which are read directly from
            // RELATIONS. Every entry is keyed by cls.Name, so this table holds at most one key.
            Hashtable sqlCollectionsProps = new Hashtable();
            // Maps class name to back-reference names of shadow properties, which are queried with
            // FROMREF and TOREF swapped or from the back class's own table.
            Hashtable sqlCollectionsGATypes = new Hashtable();
            // Maps a back-reference name to its shadow property name, so result rows carry the
            // column's own property name in PROPERTY and match the keys built at the end.
            Hashtable propNamesByDisplayColumnName = new Hashtable();
            // Column keys whose cells get filled. They are read pairwise, by position, with the
            // index list on the next line.
            AlfaStrArray propertyWithCollectionRelation = new AlfaStrArray();
            AlfaIntArray propertyWithCollectionRelationColIndex = new AlfaIntArray();

            // Only columns visible in the current perspective are inspected; fullClassName is
            // passed on to pick that perspective's columns.
            AlfaQueryPropArray visibleColumns = GetVisibleColumnsByCurrentPerspective(fullClassName);

            for (int k = 0; k < visibleColumns.Count; k++)
            {
                // Indicators, generic attributes and other column types are skipped; only model
                // properties can be reference arrays.
                if (visibleColumns[k].Type != "Property")
                    continue;

                AlfaProperty p = visibleColumns[k].GetProperty(MS);

                if (p != null && p.Type == AlfaValueType.ReferenceArray)
                {
                    // Column key in the form "Class.Prop", for example "Device.Ports". The final
                    // loop splits on '.' to get the property part back.
                    string colKey = cls.Name + "." + p.Name;

                    // An existing column only changes its subtype. A missing column is created
                    // only in the DataSet perspective; in others the property is skipped,
                    // including its SQL gathering.
                    if (ds.Columns.Contains(colKey))
                        ds.SetColRefImageArraySubType(colKey, true);
                    else
                    {
                        if (CurrentPerspective.PerspectiveType != DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                            continue;

                        ds.AddColumn(colKey, AlfaValueType.RefImageArray);
                    }

                    // Reference arrays that are not SQL relations keep the column but get no
                    // values from this method.
                    if (p.IsSqlRelation)
                    {
                        if (p.IsShadow)
                        {
                            // A shadow property with no back reference contributes nothing to the
                            // query.
                            if (!string.IsNullOrEmpty(p.BackReference))
                            {
                                AlfaStrArray SqlProps = (AlfaStrArray)sqlCollectionsGATypes[cls.Name];
                                if (SqlProps == null) SqlProps = new AlfaStrArray();
                                SqlProps.Add(p.BackReference);
                                sqlCollectionsGATypes[cls.Name] = SqlProps;
                                propNamesByDisplayColumnName[(string)p.BackReference] = p.Name;
                                propertyWithCollectionRelationColIndex.Add(ds.GetColIndex(colKey));

                                // The column key is registered for filling only when a back
                                // property can be resolved; its column index was already added
                                // above.
                                if (MS.ClassModelManager.GetBackProperty(p) != null && p.Type == AlfaValueType.ReferenceArray) //GA TYPES ARE TYPE OF FORWARD
                                    propertyWithCollectionRelation.Add(colKey);
                            }
                        }
                        else
                        {
                            // A forward relation is queried by its own property name, so RELATIONS
                            // rows match it directly.
                            AlfaStrArray SqlProps = (AlfaStrArray)sqlCollectionsProps[cls.Name];
                            if (SqlProps == null) SqlProps = new AlfaStrArray();
                            SqlProps.Add(p.Name);
                            sqlCollectionsProps[cls.Name] = SqlProps;

                            propertyWithCollectionRelation.Add(colKey);
                            propertyWithCollectionRelationColIndex.Add(ds.GetColIndex(colKey));
                        }
                    }
                }
            }

            // Any exception in building, running or distributing the query is caught below, so
            // cells already set stay set and the rest keep their values.
            try
            {
                // With no SQL relation found there is nothing to query.
                if (sqlCollectionsProps.Count > 0 || sqlCollectionsGATypes.Count > 0)
                {
                    // No rows means no references for the IN list, so no query is built.
                    AlfaRefArray refs = ds.GetRowsReferences();
                    if (refs.Count > 0)
                    {
                        // Each SELECT appended here yields the same three columns, FROMREF, TOREF
                        // and PROPERTY, so they can be joined with UNION. FROMREF is always the
                        // dataset row's reference.
                        string sqlAux = "";

                        foreach (DictionaryEntry pair in sqlCollectionsProps)
                        {
                            string currCls = (string)pair.Key;
                            AlfaStrArray SqlProps = (AlfaStrArray)pair.Value;

                            for (int i = 0; i < SqlProps.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(sqlAux))
                                {
                                    sqlAux += "\r\n UNION \r\n";
                                }

                                // The first IN expression from GetSizeAwareInExpressions filters
                                // FROMREF. Single quotes in the property name are doubled so it
                                // stays one SQL literal.
                                sqlAux += @$" SELECT FROMREF, TOREF, PROPERTY FROM RELATIONS WHERE FROMREF IN ({MS.DB.GetSizeAwareInExpressions(refs).First()}) 
                                             AND PROPERTY = '{SqlProps[i].Replace("'", "''")}' ";
                            }
                        }

                        //GA types array: name of generic attribute and name of class collection
                        foreach (DictionaryEntry pair in sqlCollectionsGATypes)
                        {

                            string currCls = (string)pair.Key;
                            AlfaStrArray genAttrsNames = (AlfaStrArray)pair.Value;

                            // The class is looked up again by its stored name; if it is unknown,
                            // its back references are skipped.
                            AlfaClass backPropCls = MS.FindClassByName(currCls);

                            if (backPropCls == null)
                                continue;

                            for (int i = 0; i < genAttrsNames.Count; i++)
                            {
                                // The back-reference name is turned back into the shadow property
                                // name, which is then found among the class's global properties.
                                string displayColumnName = (string)propNamesByDisplayColumnName[genAttrsNames[i]];

                                if (string.IsNullOrEmpty(displayColumnName))
                                    continue;

                                AlfaProperty forward = backPropCls.GlobalProperties.Find(displayColumnName);

                                if (forward == null)
                                    continue;

                                // The kind of the opposite side decides where the link is stored
                                // and so which query is emitted.
                                AlfaProperty otherSide = MS.ClassModelManager.GetBackProperty(forward);

                                // A single Reference on the back side is stored as a column in
                                // each back class's table. That query returns that column as
                                // FROMREF, the row's REFSTR as TOREF, and the shadow property name
                                // as PROPERTY.
                                if (otherSide != null && otherSide.Type == AlfaValueType.Reference) //collection types are inverted if define back reference:
                                                                                                       //the case of Dep.Devices and Device.Departments
                                {
                                    // One SELECT per class returned for the back property, each
                                    // reading that class's table by TechName.
                                    AlfaClassArray classes = MS.ClassModelManager.GetBackPropertyClasses(forward);
                                    foreach (AlfaClass backPropClass in classes)
                                    {
                                        if (!string.IsNullOrEmpty(sqlAux))
                                        {
                                            sqlAux += "\r\n UNION \r\n";
                                        }

                                        if (otherSide != null && otherSide.Type == AlfaValueType.Reference)
                                        {
                                            sqlAux += @$" SELECT {otherSide.TechName} AS FROMREF, REFSTR AS TOREF, '{displayColumnName.Replace("'", "''")}' AS PROPERTY FROM {backPropClass.TechName} 
                                                      WHERE {otherSide.TechName} IN ({MS.DB.GetSizeAwareInExpressions(refs).First()}) ";
                                        }
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(sqlAux))
                                    {
                                        sqlAux += "\r\n UNION \r\n";
                                    }
                                    // Otherwise the link is a RELATIONS row pointing at the
                                    // dataset rows. FROMREF and TOREF are swapped and PROPERTY is
                                    // relabelled, so the row matches the forward-style keys used
                                    // below.
                                    sqlAux += @$" SELECT TOREF AS FROMREF, FROMREF AS TOREF, '{displayColumnName.Replace("'", "''")}' AS PROPERTY FROM RELATIONS WHERE TOREF IN ({MS.DB.GetSizeAwareInExpressions(refs).First()})
                                                AND PROPERTY = '{genAttrsNames[i].Replace("'", "''")}' ";
                                }
                            }
                        }

                        // All branches run as a single round trip.
                        AlfaDataSet dsAux = MS.GetDataSetSql(sqlAux);

                        // Groups targets by "<ref>__sep__<property>". For example, result rows
                        // (R1, A, Ports) and (R1, B, Ports) give the key "R1__sep__Ports" with [A,
                        // B].
                        Hashtable auxHash = new Hashtable();
                        for (int i = 0; i < dsAux.Count; i++)
                        {
                            AlfaReference refE = dsAux.GetReference(i, "FROMREF");
                            AlfaReference refstr = dsAux.GetReference(i, "TOREF");
                            string property = dsAux.GetString(i, "PROPERTY");
                            string auxKey = refE.ToString() + "__sep__" + property;

                            AlfaRefArray refArr = (AlfaRefArray)auxHash[auxKey];
                            if (refArr == null)
                                refArr = new AlfaRefArray();

                            refArr.Add(refstr);
                            auxHash[auxKey] = refArr;
                        }

                        // Every row is visited for every registered column, with one hashtable
                        // lookup per cell.
                        for (int i = 0; i < ds.Rows.Count; i++)
                        {
                            for (int j = 0; j < propertyWithCollectionRelation.Count; j++)
                            {
                                // The column key has the form "Class.Prop", so the part after the
                                // first dot is the property name used in the key. Rows with no
                                // match get an empty TorlafenRefCValue, so the cell is reset
                                // rather than left with its previous value.
                                AlfaRefArray refArr = (AlfaRefArray)auxHash[ds[i].Reference.ToString() + "__sep__" + propertyWithCollectionRelation[j].Split('.')[1]];
                                AlfaRefCValue valRef = new AlfaRefCValue();
                                if (refArr != null)
                                    valRef.Set(refArr);

                                // The cell at the column's stored index gets a new value object,
                                // replacing whatever it held.
                                ds[i].Values[propertyWithCollectionRelationColIndex[j]] = valRef;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the caller gets no signal, and the dataset may be
                // partly filled.
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }

            return;
        }

        /// <summary>
        /// a method that will filter the appropiate types of columns to be used in the card grouping dialog
        /// more exactly only properties that are either strings or integers and also indicators of the type sum/ value
        /// </summary>
        /// <returns>A dictionary of the column value used in various places and an translated value</returns>
        public Dictionary<string, string> GetColsForGroupingCard(bool includeEnumColumns)
        {
            // Keys are column identifiers: the query name for properties and indicators, the
            // attribute name for generic attributes. Values are display texts.
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                AlfaQueryPropArray visibleColumns = GetVisibleColumnsByCurrentPerspective();

                Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> genericAttrsDict =
                    GetAvailableGenericAttributes();

                string currClsName = "";
                // The parsed class name is the key used to pick the generic attribute definition
                // for this class.
                AlfaClass.ParseClassName(Def.ClassName, ref currClsName);

                AlfaClass cls = GetClass();

                foreach (AlfaQueryProperty query in visibleColumns)
                {
                    if (query.Type == "Property")
                    {
                        // A property qualifies when it is a string or an integer. Any other
                        // property with enum info qualifies only when includeEnumColumns is true.
                        AlfaProperty property = cls.GetProperty(query.Name);
                        if (property != null && (property.Type == AlfaValueType.String || property.Type == AlfaValueType.Integer))
                        {
                            // Dictionary.Add throws on a duplicate key; the catch below then ends
                            // the scan and returns the entries added so far.
                            result.Add(query.Name, Tr.TranslateMM(cls.GetPropertyCaption(property)));
                        }
                        else if (includeEnumColumns && property != null && !string.IsNullOrEmpty(property.EnumInfo))
                        {
                            result.Add(query.Name, Tr.TranslateMM(cls.GetPropertyCaption(property)));
                        }
                    }
                    else if (query.Type == "Indicator")
                    {
                        // An indicator qualifies only when its Range is empty. Its display text is
                        // "EvaluationType/Indicator", for example "Quality/Score".
                        var indicatorType = evaluationManager.GetIndicatorType(query.Reference);
                        if (string.IsNullOrEmpty(indicatorType.Range) //the checkbox in indicator area must not be ticked
                            )
                        {
                            var combinedIndicatorName = string.Format("{0}/{1}", indicatorType.EvaluationType.Name, indicatorType.Name);
                            result.Add(query.Name, combinedIndicatorName);
                        }
                    }
                    else if (query.Type == "GenericAttribute")
                    {
                        // The cast assumes generic-attribute columns are config properties; a
                        // failed cast is caught below like any other error.
                        AlfaDataWorkbencConfigProperty config = (AlfaDataWorkbencConfigProperty)query;

                        // The attribute dictionary is keyed by attribute name, then by class name.
                        // The attribute must exist for the current class and be of integer or
                        // string type.
                        if (genericAttrsDict != null && genericAttrsDict.TryGetValue(config.GenericAttributeName,
                                                                                out Dictionary<string, GenericAttributeDataWorkbench> attrsByClass) &&
                            attrsByClass != null)
                        {
                            if (attrsByClass.TryGetValue(currClsName, out GenericAttributeDataWorkbench foundAttr) &&
                                (((GenericAttribute)foundAttr).Type == AttributeType.Integer || ((GenericAttribute)foundAttr).Type == AttributeType.String))
                            {
                                // The display name defaults to the attribute name. A defined
                                // translation for the current culture's LCID replaces it.
                                string attrDisplayName = ((GenericAttribute)foundAttr).Name;
                                AlfaTrValueArray translationArray = ((GenericAttribute)foundAttr).NameTranslations;
                                if (translationArray != null)
                                {
                                    AlfaTrValue selectedTranslation = translationArray.FindByCulture(MS.CurrentCulture.LCID);
                                    if (selectedTranslation != null && selectedTranslation.Defined())
                                        attrDisplayName = selectedTranslation.Datum;
                                }

                                // Here the key is the attribute name, not query.Name as for the
                                // other column types.
                                result.Add(((GenericAttribute)foundAttr).Name, attrDisplayName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }
            
            // On an exception the entries gathered before it are still returned.
            return result;
        }

        /// <summary>
        /// Return the TorlafenProperty of the given name
        /// </summary>
        /// <returns></returns>
        public AlfaProperty GetProperty(string propertyName)
        {
            // The class is resolved again through GetClass on every call, and the name is looked
            // up on it.
            return GetClass().GetProperty(propertyName);
        }

        /// <summary>
        /// Builds a SELECT of REFSTR and A_VALUE, one or more rows per main reference, from the
        /// class table aliased W. values, when given, further restricts the filter column.
        /// </summary>
        private string GetQueryForCardGroupingOperation(string propName, string propType, AlfaStrArray values = null)
        {
            AlfaClass currCls = GetClass();
            string selectColumn = "";
            string filterColumn = "";

            if (propType == "Property")
            {
                // A plain property is read from its technical column, which is also the column
                // filtered by values.
                AlfaProperty prop = currCls.GlobalProperties.Find(propName);
                selectColumn = "W." + prop.TechName + " AS A_VALUE";
                filterColumn = "W." + prop.TechName;
            }
            else if (propType == "GenericAttribute")
            {
                // Non-numeric attribute text becomes NULL so the selected value is always a number
                // or NULL. The filter still compares the raw text in GA.A_VALUE.
                selectColumn = "CASE WHEN ISNUMERIC(GA.A_VALUE)=1 THEN CAST (GA.A_VALUE AS FLOAT) ELSE NULL END" + " AS A_VALUE";
                filterColumn = "GA.A_VALUE";
            }
            else if (propType == "Indicator")
            {
                selectColumn = "I.VALUE AS A_VALUE";
                filterColumn = "I.VALUE";
            }

            string query = " SELECT W.REFSTR, " + selectColumn + " \r\n";
            query = query + " FROM " + currCls.DBTableName + " W \r\n";

            // propName is expected as "Evaluation/Indicator". "Quality/Score" gives evaluation
            // "Quality" and indicator "Score". Any other count of parts leaves both as "-".
            if (propType == "Indicator")
            {
                //obtain EValuation type name and indicator name from the given one which is together using "/"
                AlfaStrArray splittedIndicatorName = new AlfaStrArray(propName, "/");
                string evaluationTypeName = "-";
                string indicatorTypeName = "-";
                if (splittedIndicatorName.Count == 2)
                {
                    evaluationTypeName = splittedIndicatorName[0];
                    indicatorTypeName = splittedIndicatorName[1];
                }

                // A LEFT JOIN keeps objects without a matching indicator, with A_VALUE NULL. The
                // indicator type must match the name and belong to the evaluation type, and the
                // indicator's own evaluation type must match as well.
                query += " LEFT JOIN INDICATOR I ON I.OBJECT = W.REFSTR \r\n";
                query += " AND I.INDICATORTYPE IN ( \r\n";
                query += "    SELECT REFSTR FROM INDICATORTYPE IT \r\n";
                query += "    WHERE NAME = '" + indicatorTypeName.Replace("'", "''") + "' ";
                query += "      AND IT.EVALUATIONTYPE IN (\r\n ";
                query += "         SELECT REFSTR FROM EVALUATIONTYPE \r\n ";
                query += "         WHERE NAME = '" + evaluationTypeName.Replace("'", "''") + "' \r\n";
                query += @"		  ) 
	                        ) 
                    AND I.EVALUATIONTYPE IN (
        				    SELECT REFSTR FROM EVALUATIONTYPE 
        				    WHERE NAME = '" + evaluationTypeName.Replace("'", "''") + @"' 
                    ) 
                ";
            }
            else if (propType == "GenericAttribute")
            {
                // A LEFT JOIN on the attribute with the same owner and name and a non-null BASE.
                // Objects without one keep a NULL value.
                query += " LEFT JOIN GENERICATTRIBUTE GA ON GA.OWNER = W.REFSTR AND GA.NAME = '" + propName.Replace("'", "''") + @"' AND GA.BASE IS NOT NULL 
				";
            }

            // This condition must match the one in GetDataSetFromDataWorkbenchQuery; only there is
            // the placeholder backed by a temporary table. Otherwise the references are written
            // inline, falling back to '' so the IN list is never empty.
            if (MainRefs.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
                query += " WHERE W.REFSTR IN (" + DataWorkbenchDef.PARAM_IN_DWB_REFS + ") ";
            else
                query += " WHERE W.REFSTR IN (" + (MS.DB.GetSizeAwareInExpressions(MainRefs).FirstOrDefault() ?? "''") + @")";

            // A null or empty values list, or an unknown column type, adds no filter, so every
            // workbench row is returned.
            if (values != null && values.Count > 0 && !string.IsNullOrEmpty(filterColumn))//not empty means not all values
            {
                query = query + " and " + filterColumn + " in " + values.ToString_NativeSql();
            }
            return query;
        }

        /// <summary>
        /// executes the given query for the rows in the filtered data workbench
        /// when there are too many references for an IN expression they are taken from a temporary table
        /// </summary>
        /// <param name="executor">the executor that runs the query</param>
        /// <param name="sqlText">the query to run</param>
        /// <param name="instructions">the instructions passed to the executor</param>
        /// <returns>the resulting dataset</returns>
        public AlfaDataSet GetDataSetFromDataWorkbenchQuery(CustomReportExecutor executor, string sqlText, string instructions)
        {
            // This is the same threshold test used when the query text was built, so the
            // placeholder and the temporary table appear together.
            int maxNumberElements = MS.DB.MaxNumberElementsInInExpression;
            if (MainRefs.Count > maxNumberElements && !string.IsNullOrEmpty(RefsKey))
            {
                //add temp table and take references from there
                NameValueCollection tmpTables = new NameValueCollection();

                // The temporary table's content is every reference stored under RefsKey, with the
                // key's quotes doubled.
                string allRefsFromRefKey = $"SELECT REFSTR FROM {DataWorkbenchDef.MAIN_TABLE_REFS} WHERE A_KEY = '{RefsKey.Replace("'", "''")}'";

                // The table is registered under the placeholder name itself, which ties it to the
                // IN clause in the query text.
                tmpTables.Add(DataWorkbenchDef.PARAM_IN_DWB_REFS, allRefsFromRefKey);

                return executor.ExecuteQuery(sqlText, instructions, AlfaReference.Empty, AlfaReference.Empty, tmpTables);
            }

            // Below the limit, the query already holds an inline IN list and needs no temporary
            // tables.
            return executor.ExecuteQuery(sqlText, instructions, AlfaReference.Empty, AlfaReference.Empty);
        }

        /// <summary>
        /// allows the retrieval of the list of the numeric values of the chosen property for all the rows in filtered data workbench
        /// it is also assumed that the executute token has already been acquired and will be released at then end by the caller
        /// </summary>
        /// <param name="propName">the name of the property of the column</param>
        /// <param name="propType">the type of the column (var on of indicator, generic attribute, what else?)</param>
        /// <returns>the list of numeric values from the chosen column for all the rows</returns>
        public IEnumerable<double?> GetNumericColumnValues(string propName, string propType)
        {
            // This is an iterator, so the executor and query run only once enumeration starts, and
            // again on each new enumeration.
            CustomReportExecutor executor = new CustomReportExecutor(MS, AlfaDbRestrictedUserType.Report);
            string query = GetQueryForCardGroupingOperation(propName, propType);
            AlfaDataSet dataset = GetDataSetFromDataWorkbenchQuery(executor, query, string.Empty);

            for (int i = 0; i < dataset.Count; i++)
            {
                string valueStr = dataset.GetString(i, "A_VALUE");
                // Each row yields one value. Empty or non-decimal text yields null, so "abc" gives
                // null and "12.5" gives 12.5 under the current culture's number format.
                if (string.IsNullOrEmpty(valueStr) || !decimal.TryParse(valueStr, out decimal value))
                {
                    yield return null;
                }
                else
                {
                    yield return (double)value;
                }
                
            }
        }

        /// <summary>
        /// retrieves the number of records from the filtered data workbench set that match a set of possible values for a given column
        /// gets the query from the request toahe appropiate method and then tries to get the result from the database
        /// </summary>
        /// <param name="propName">the name of the column for restricting the filtered data workbench set</param>
        /// <param name="propTpye">the type the the column is</param>
        /// <param name="values">the array of values for the column used to filter additionally the retrieved results</param>
        /// <returns></returns>
        public int GetRecordCount(string propName, string propTpye, AlfaStrArray values)
        {
            // The count is the number of rows the grouping query returns for the given values;
            // null or empty values mean no extra filter.
            string sqlAux = GetQueryForCardGroupingOperation(propName, propTpye, values);

            CustomReportExecutor executor = new CustomReportExecutor(MS, AlfaDbRestrictedUserType.Report);

            AlfaDataSet ds = GetDataSetFromDataWorkbenchQuery(executor, sqlAux, string.Empty);

            return ds.Count;
        }

        /// <summary>
        /// Since the dataset can hold multiple reference columns, we need to dinamically
        /// place this additional column, as the second of the dataset
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public AlfaDataSet AddInternalColumnToDataSet(AlfaDataSet ds, AlfaModelSource ms)
        {
            try
            {
                // The caption comes from GetObjectColumnCaption, falling back to a translated
                // generic caption text.
                string internalColumnName = GetObjectColumnCaption(null, false, true);

                if (string.IsNullOrEmpty(internalColumnName))
                {
                    internalColumnName = AlfaCore.Tr.Translate(AlfaUIControlTexts.strCaption.GetDescription());
                }

                // Only the DataSet perspective gets the extra column; a null dataset or any other
                // perspective returns the input unchanged.
                if (ds == null || CurrentPerspective?.PerspectiveType != DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                    return ds;

                // Instances are preloaded before copying so the per-row lookups below run on
                // loaded data.
                ds.PreloadInstances();
                AlfaDataSet newDs = new AlfaDataSet();
                newDs.CopyFrom(ds);
                newDs.AddColumn(internalColumnName, AlfaValueType.String);
                // Column info is cleared and rebuilt: first for the added column, then, at the
                // end, copied from each source column, so the new column's info comes first.
                newDs.Info.Columns.Clear();

                // The header label is the class caption plus ":" and the stereotype caption, or
                // its translated name when the caption is empty, for example "Device:Server".
                string additionalLabel = "";
                AlfaClass cls = GetClass();
                if (cls != null)
                {
                    additionalLabel = ms.Context.GetClassCaption(cls.Name);

                    var stereotypeRef = GetStereotype();
                    if (!string.IsNullOrEmpty(stereotypeRef))
                    {
                        AlfaStereotype foundStereotype = cls.Stereotypes.Find(stereotypeRef);
                        if (foundStereotype != null)
                            additionalLabel = additionalLabel + ":" + (string.IsNullOrEmpty(foundStereotype.Caption)
                               ? Tr.TranslateMM(foundStereotype.Name)
                               : Tr.TranslateMM(foundStereotype.Caption));
                    }
                }

                int addedColumnIndex = newDs.GetColIndex(internalColumnName);
                newDs.Info.CreateColInfo(additionalLabel, addedColumnIndex);


                // Every row's reference is collected, empty ones too, so refImageArray[i] lines up
                // with row i below.
                AlfaRefArray rowReferences = new AlfaRefArray();

                for (int i = 0; i < newDs.Count; i++)
                {
                    AlfaDataSetRow row = ds[i];
                    rowReferences.Add(row.Reference);

                    // Rows with an empty reference get no cell info but still receive an image
                    // value in the next loop.
                    if (AlfaReference.IsNullOrEmpty(ds[i].Reference)) //nothing to calculate on the interface for now
                        continue;

                    // recalculate the way the reference is displayed
                    AlfaDataSetRow newRow = newDs[i];
                    // Per-row class settings decide the cell's display. When settings exist, the
                    // cell becomes a picture carrying the optional picture data, a link to a
                    // dataset view and the row reference.
                    EditManager.GetClassSettingsFromHash(newRow, ds[i].Reference, cls,
                        out var settings, out var table, out var column);

                    if (settings != null)
                    {
                        AlfaDataSetCellInfo cInfo = newRow.GetCellInfo(addedColumnIndex);

                        if (cInfo == null)
                            cInfo = (AlfaDataSetCellInfo)newRow.CreateCellInfo(addedColumnIndex);

                        cInfo.SubType = AlfaDataSetColSubType.Picture;
                        if (!string.IsNullOrEmpty(settings.Picture))
                            cInfo.Data = settings.Picture;

                        cInfo.LinkFilter = new AlfaDsFilter("link");
                        cInfo.LinkFilter.LinkType = AlfaViewType.avtDataSet;

                        cInfo.Reference = newRow.Reference;
                    }
                }

                // Images for all rows are fetched in one call and assigned by position.
                AlfaRefImageArray refImageArray = ms.GetRefImages(rowReferences, " ");
                for (int i = 0; i < newDs.Count; i++)
                {
                    newDs.Rows[i].Values[addedColumnIndex].Set(refImageArray[i]);
                }

                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    string colKey = ds.Columns[i];
                    AlfaDataSetColInfo sourceInfo = ds.GetColInfo(colKey);

                    if (sourceInfo != null)
                    {
                        newDs.Info.CreateColInfo(sourceInfo);
                    }
                }

                return newDs;
            }
            catch (Exception ex)
            {
                // Any failure returns the original dataset, so callers always get a usable dataset
                // back.
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }

            return ds;
        }

        /// <summary>
        /// True if the any settings of data worbench configuration was changed
        /// </summary>
        /// <returns></returns>
        public bool ConfigurationChanged(AlfaDataSetImplementation.DatasetClientSideStateInternal dsClientStateInternal)
        {
            bool result = false;

            try
            {
                // The stored settings are read by config name; if there are none, the result stays
                // false.
                ContRepoViewEntry aViewEntry = MS.RuntimeDataWorkbenchManager.GetContentPageItemSettings(Def.ConfigName);
                if (aViewEntry != null)
                {
                    string newConfigStr = aViewEntry.PresObjConfig;
                    DataWorkbenchConfig newConfiguration = new DataWorkbenchConfig();
                    // The stored XML is deserialized, then given the flag and reference of the
                    // current configuration so those two fields cannot show up as differences.
                    XmlSerializableUtils.ReadXml(newConfiguration, newConfigStr);
                    newConfiguration.IsUserContentRepositoryDwbInstance = true;
                    newConfiguration.Reference = Cnfg.Reference;

                    // First check: whole-configuration JSON. Any difference returns true at once.
                    string a = Newtonsoft.Json.JsonConvert.SerializeObject(Cnfg);
                    string b = Newtonsoft.Json.JsonConvert.SerializeObject(newConfiguration);

                    result = a != b;
                    if (result)
                        return true;

                    // Check the lazy loaded state columns of the data grid
                    for (int perspectiveIndex = 0; perspectiveIndex < Cnfg.Perspectives.Count; perspectiveIndex++)
                    {
                        var perspective = Cnfg.Perspectives[perspectiveIndex];
                        if (perspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet ||
                            perspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.FixedList)
                        {
                            var newConfigPersp = newConfiguration.Perspectives[perspectiveIndex];
                            if (newConfigPersp.PerspectiveType == perspective.PerspectiveType)
                            {
                                AlfaDataSetImplementation.DatasetClientSideStateInternal currentClientSideState = Cnfg.GetClientSideStateForPerspective(perspective, MS.DataCulture);

                                // For the current perspective the live state passed in by the
                                // caller replaces the stored one.
                                if (dsClientStateInternal != null && perspective == CurrentPerspective)
                                    currentClientSideState = dsClientStateInternal;

                                if (newConfigPersp.PerspectiveType == perspective.PerspectiveType)
                                {
                                    AlfaDataSetImplementation.DatasetClientSideStateInternal newClientSideState = newConfiguration.GetClientSideStateForPerspective(newConfigPersp, MS.DataCulture);

                                    // Both states null counts as equal; exactly one null counts as
                                    // a change.
                                    if (currentClientSideState is not null || newClientSideState is not null)
                                    {
                                        if (currentClientSideState is null && newClientSideState is not null)
                                        {
                                            return true;
                                        }
                                        else if (currentClientSideState is not null && newClientSideState is null)
                                        {
                                            return true;
                                        }

                                        // From here the fields are compared in order and the first
                                        // difference returns true. Collections are compared by
                                        // their ToString text.
                                        if (newClientSideState.AllowedPageSizes.ToString() != currentClientSideState.AllowedPageSizes.ToString())
                                            return true;

                                        if (newClientSideState.FilterPanel?.FilterEnabled != currentClientSideState.FilterPanel?.FilterEnabled)
                                            return true;

                                        if (newClientSideState.ExpandedRowKeys?.ToString() != currentClientSideState.ExpandedRowKeys?.ToString())
                                            return true;

                                        if (newClientSideState.IsFilterApplied != currentClientSideState.IsFilterApplied)
                                            return true;

                                        // Filter values are compared by JSON only when both states
                                        // have a filter applied and the value references differ.
                                        if (newClientSideState.FilterValue != currentClientSideState.FilterValue && newClientSideState.IsFilterApplied && currentClientSideState.IsFilterApplied)
                                        {
                                            string newStateFilterValueSerialized = Newtonsoft.Json.JsonConvert.
                                                SerializeObject(newClientSideState.FilterValue);
                                            string currStateFilterValueSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(currentClientSideState.FilterValue);

                                            if (newStateFilterValueSerialized != currStateFilterValueSerialized)
                                                return true;
                                        }

                                        if (newClientSideState.FilteredRefs != null && currentClientSideState.FilteredRefs == null)
                                        {
                                            return true;
                                        }
                                        else if (newClientSideState.FilteredRefs == null && currentClientSideState.FilteredRefs != null)
                                        {
                                            return true;
                                        }
                                        else if (newClientSideState.FilteredRefs != null && currentClientSideState.FilteredRefs != null)
                                        {
                                            if (newClientSideState.FilteredRefs.ToString() != currentClientSideState.FilteredRefs.ToString())
                                                return true;
                                        }

                                        if (newClientSideState.Level != currentClientSideState.Level)
                                            return true;

                                        if (newClientSideState.PageIndex != currentClientSideState.PageIndex)
                                            return true;

                                        if (newClientSideState.PageSize != currentClientSideState.PageSize)
                                            return true;

                                        if (newClientSideState.SearchText != currentClientSideState.SearchText)
                                            return true;

                                        // A different column count is a change. After this,
                                        // columns are compared by position i in both states.
                                        if (newClientSideState.Columns.Length != currentClientSideState.Columns.Length)
                                            return true;

                                        if (perspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.FixedList ||
                                            perspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                                        {
                                            AlfaQueryPropArray visibleColumnsCurr= null;
                                            AlfaQueryPropArray visibleColumnsNew = null;
                                            for (int i = 0; i < currentClientSideState.Columns.Length; i++)
                                            {
                                                AlfaDataSetImplementation.DatasetColumnClientSideStateInternal currentClientSideStateCol = currentClientSideState.Columns[i];
                                                // Only "c_" columns are compared. In the DataSet
                                                // perspective each one except "c_object" also
                                                // compares ShowName with the visible column at the
                                                // same index; visible columns are fetched at most
                                                // once.
                                                if (currentClientSideStateCol.Name.StartsWith("c_"))
                                                {
                                                    if (perspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                                                    {

                                                        if (visibleColumnsCurr == null)
                                                            visibleColumnsCurr = GetVisibleColumnsByPerspective(perspective);

                                                        if (visibleColumnsNew == null)
                                                            visibleColumnsNew = newConfiguration.VisibleColumns;

                                                        if (currentClientSideStateCol.Name != "c_object")
                                                        {
                                                            AlfaQueryProperty currVisibleColumn = visibleColumnsCurr[i];
                                                            AlfaQueryProperty newVisibleColumn = visibleColumnsNew[i];
                                                            if (currVisibleColumn.ShowName != newVisibleColumn.ShowName)
                                                                return true;
                                                        }
                                                    }

                                                    AlfaDataSetImplementation.DatasetColumnClientSideStateInternal newClientSideStateCol = newClientSideState.Columns[i];
                                                    // Sort order is compared for every "c_" column in
                                                    // both perspective types.
                                                    if (currentClientSideStateCol.SortOrder != newClientSideStateCol.SortOrder)
                                                        return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
                // An error while comparing is treated as a change.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rescans only the first business-graphics object of the view. A null view or a view
        /// without one does nothing.
        /// </summary>
        public void RescanDataQualityBusinessChart(AlfaView aView)
        {
            if (aView != null)
            {
                AlfaPresentationBusinessGraphics aGraphObj = aView.GetFirstBusinessGraphicsPresentationObject();
                if (aGraphObj != null)
                {
                    aGraphObj.RescanObject();
                }

            }
        }

        public void RescanMainDataSetWithFilters(AlfaView aView)
        {
            // Refiltering applies only while another perspective is shown; the DataSet perspective
            // keeps its own filter state.
            if (CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                return;

            DataWorkbenchPerspectiveDef dwbPersp = GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
            if (dwbPersp == null)
                return;

            AlfaDataSetImplementation.DatasetClientSideStateInternal persp = Cnfg.GetClientSideStateForPerspective(dwbPersp, MS.DataCulture);
            // A missing state, no applied filter or an empty filter value means the stored
            // references stay as they are.
            if (persp == null || !persp.IsFilterApplied || persp.FilterValue.Count == 0)
                return; //no filter: no refilter needed

            var presObj = aView.GetFirstPresentationObject();
            if (presObj == null)
                return;

            // The table dataset is built from the view's first presentation object, and its
            // filtered columns are adapted before the filter is evaluated.
            AlfaDataSet ds = GetTableVisualizationDataSet(presObj);

            AlfaPresentationDataSet pds = new AlfaPresentationDataSet();
            pds.ModelSource = MS;
            pds.DataSet = ds;
            pds.ClientSideSettingsManager = new DatasetClientSideSettingsManagerForDataWorkbench(this, false);
            CheckAndAdaptFilteredColumns(persp, ds);

            var filteredDataRowReferences = MS.ServiceProvider.GetRequiredService<DataShapingHelper>()
                 ?.GetFilteredDataRowReferences(persp.FilterValue, ds, MS);

            // A null result from the helper becomes an empty set, which clears the filtered
            // references.
            HashSet<AlfaReference> refs = filteredDataRowReferences != null ? filteredDataRowReferences.ToHashSet() : new HashSet<AlfaReference>();

            // Sets are compared through their JSON text. Only on a difference are the new
            // references stored in the perspective state and usage updated, with persistence
            // controlled by PersistChanges.
            if (JsonUtils.SerializeObject(refs) != JsonUtils.SerializeObject(persp.FilteredRefs))
            {
                persp.FilteredRefs = refs;
                Cnfg.SetClientSideStateForPerspective(persp, dwbPersp);
                MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, PersistChanges);
            }
        }
    }
}
