/*
 * Builds SQL text and small client script snippets for data workbench charts. GetQueryForChart
 * writes an inner SELECT over the workbench class table with one column for each selected property
 * that the semantic handler's column list names. It picks how to render each column from the
 * property's kind, and for references and reference arrays it calls the subquery builders above
 * it. It then wraps that SELECT in a COUNT query that is grouped and ordered by the handler's
 * other query parts. GetQueryForDataQualityChart counts instances per maximum data quality
 * severity in the same way. Both restrict rows to the workbench references, either through a
 * parameter placeholder or an inline IN list, and return the SQL together with script calls for
 * enum translation.
 */
using QuanoLix;
using ObdaLix;
using MibeNor;
using AlfaCore;
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Linq;
using static AlfaCore.DataWorkbench.DataWorkbenchManager;


namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Adds to the sql string a subquery for the passed AlfaProperty and the AlfaClass
        /// The subquery returns a sting concatenating the ShowNamesInReferences property of each reference
        /// Only applies to single and multi references
        /// </summary>
        /// <param name="aProp"></param>
        /// <param name="aMainClass"></param>
        /// <param name="sql"></param>
        /// <param name="bNoResults"></param>
        /// <returns></returns>
        private bool GetReferenceAsStringSubQuery(AlfaProperty aProp, AlfaClass aMainClass, out string sql, bool bNoResults = false)
        {
            string sTranslation = Tr.Translate(AlfaUIControlTexts.EmptyValue);
            // sql starts empty, so each early return hands back an empty string together with
            // false.
            sql = "";
            bool bUpdatedQuery = false;

            try
            {
                // A missing property or class means no subquery can be built, so the method
                // reports false and sql stays empty.
                if ((null == aProp) || (null == aMainClass))
                {
                    return bUpdatedQuery;
                }

                if (aProp.Type != AlfaValueType.Reference)
                {
                    return bUpdatedQuery;
                }

                // Only a reference restricted to exactly one class passes. A null TypeInfo also
                // passes, because ?. yields null and both comparisons are false; the loop below
                // then throws, and the catch logs the exception and returns false.
                if ((aProp.TypeInfo?.Count == 0) || (aProp.TypeInfo?.Count > 1))
                {
                    return bUpdatedQuery;
                }

                AlfaStrArray arrSelectConcat = new AlfaStrArray();
                AlfaStrArray arrFromTables = new AlfaStrArray();
                // After the guard this loop runs at most once, so arrFromTables.Count - 1 is 0 and
                // every column in the select list is prefixed with T0.
                for (int i = 0; i < aProp.TypeInfo.Count; i++)
                {
                    string sRefClass = aProp.TypeInfo[i];
                    // An unknown class adds no table and no columns, so arrSelectConcat stays
                    // empty and the method returns false.
                    AlfaClass refClass = MS.FindClassByName(sRefClass);
                    if (null == refClass)
                    {
                        continue;
                    }

                    // The table is added before its properties are read, so that Count - 1 already
                    // points at this table's T alias when the column expressions are built.
                    arrFromTables.Add(refClass.DBTableName);
                    // The referenced class's ImageProperties setting lists the properties that
                    // make up the displayed text. Without settings, or with an empty list, nothing
                    // is selected and the method returns false.
                    AlfaClassSettings classSettings = EditManager.GetClassSettingsFromHash(sRefClass);
                    AlfaStrArray props = new AlfaStrArray();
                    if (null != classSettings)
                    {
                        props = new AlfaStrArray(classSettings.ImageProperties);
                        if (props.Count > 0)
                        {
                            for (int j = 0; j < props.Count; j++)
                            {
                                string sProperty = props[j];
                                // Names in ImageProperties that the class does not define are
                                // skipped without error.
                                AlfaProperty prop = refClass.GlobalProperties.Find(sProperty);
                                if (prop != null)
                                {
                                    if ((prop.Type == AlfaValueType.Enum) || (prop.Type == AlfaValueType.Boolean))
                                    {
                                        if (prop.IsTranslatable)
                                        {
                                            if (refClass.EnableInstanceTranslation)
                                            {
                                                // Notice the subtraction of one since we have at the end 'FROM', 'T1';
                                                // without subtraction we reference the current T1 table instead of the current T0 table
                                                arrSelectConcat.Add($"(CASE WHEN T{arrFromTables.Count - 1}.{prop.TechName}/*CULTURE_CODE*/ IS NOT NULL THEN T{arrFromTables.Count - 1}.{prop.TechName}/*CULTURE_CODE*/ ELSE T{arrFromTables.Count - 1}.{prop.TechName} END)");
                                                // continue prevents the plain column from also being
                                                // added for the same property.
                                                continue;
                                            }
                                        }
                                    }

                                    // Notice the subtraction of one since we have at the end 'FROM', 'T1';
                                    // without subtraction we reference the current T1 table instead of the current T0 table
                                    arrSelectConcat.Add($"T{arrFromTables.Count - 1}.{prop.TechName}");
                                }
                            }
                        }
                    }
                }

                // No usable display property means no subquery; sql stays empty and false is
                // returned.
                if (arrSelectConcat.Count > 0)
                {
                    sql = " SELECT ";

                    // The columns are folded into nested two-argument CONCAT calls with a space
                    // between them. With A, B and C the result is CONCAT(CONCAT(CONCAT(CONCAT(A,'
                    // '),B),' '),C).
                    string allConcatenatedNames = "";
                    for (int i = 0; i < arrSelectConcat.Count; i++)
                    {
                        // An empty accumulator marks the first column, which is taken as it is and
                        // not wrapped.
                        if (string.IsNullOrEmpty(allConcatenatedNames))
                        {
                            allConcatenatedNames = arrSelectConcat[i];
                        }
                        else
                        {
                            allConcatenatedNames = $"CONCAT(CONCAT({allConcatenatedNames},' '),{arrSelectConcat[i]})";
                        }
                    }

                    sql += allConcatenatedNames + "\r\n";
                    sql += " FROM ";

                    for (int i = 0; i < arrFromTables.Count; i++)
                    {
                        if (i > 0)
                        {
                            sql += ", ";
                        }
                        // Each table is aliased T{i} by its position, which matches the T{Count -
                        // 1} prefixes used while the select list was built.
                        sql += $"{arrFromTables[i]} AS T{i}  \r\n";
                    }

                    sql += " WHERE ";
                    for (int i = 0; i < arrFromTables.Count; i++)
                    {
                        if (i > 0)
                        {
                            sql += " AND ";
                        }
                        // The condition correlates the subquery with the outer row. The referenced
                        // row's REFSTR must equal the main table's reference column, so the
                        // subquery yields the display text for that row's reference.
                        sql += $"T{i}.REFSTR = {aMainClass.DBTableName}.{aProp.TechName} \r\n";
                    }

                    // bNoResults adds 1 = 0, so the subquery keeps its columns but matches no
                    // rows. The AND is always needed here, because a non-empty select list implies
                    // at least one table and so at least one WHERE condition.
                    if (bNoResults)
                    {
                        if (arrFromTables.Count > 0)
                        {
                            sql += " AND ";
                        }

                        sql += " 1 = 0 \r\n ";
                    }

                    // true is set only as the last step, after the whole statement is built.
                    bUpdatedQuery = true;

                }
            }
            catch (Exception e) 
            {
                // Exceptions are logged at debug level and false is returned. sql may still hold
                // partly built text at that point, so callers go by the return value, as
                // GetQueryForChart does.
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
            }

            return bUpdatedQuery;
        }

        /// <summary>
        /// Adds to the sql string a subquery for the passed AlfaProperty and the AlfaClass
        /// The subquery returns a sting concatenating the ShowNamesInReferences property of each reference
        /// Only applies to single and multi references
        /// </summary>
        /// <param name="aProp"></param>
        /// <param name="aMainClass"></param>
        /// <param name="sql"></param>
        /// <param name="bNoResults"></param>
        /// <returns></returns>
        private bool GetReferenceAsStringSubQueryForCalcProp(AlfaProperty aProp, AlfaClass aMainClass, string subQuery, out string sql, bool bNoResults = false)
        {
            // Works like GetReferenceAsStringSubQuery, with the same guards and the same select
            // list. The difference is that the referenced REFSTR comes from the calculated
            // property's query, passed as subQuery, and not from a column of the main table.
            string sTranslation = Tr.Translate(AlfaUIControlTexts.EmptyValue);
            sql = "";
            bool bUpdatedQuery = false;

            try
            {
                if ((null == aProp) || (null == aMainClass))
                {
                    return bUpdatedQuery;
                }

                if (aProp.Type != AlfaValueType.Reference)
                {
                    return bUpdatedQuery;
                }

                if ((aProp.TypeInfo?.Count == 0) || (aProp.TypeInfo?.Count > 1))
                {
                    return bUpdatedQuery;
                }

                AlfaStrArray arrSelectConcat = new AlfaStrArray();
                AlfaStrArray arrFromTables = new AlfaStrArray();
                for (int i = 0; i < aProp.TypeInfo.Count; i++)
                {
                    string sRefClass = aProp.TypeInfo[i];
                    AlfaClass refClass = MS.FindClassByName(sRefClass);
                    if (null == refClass)
                    {
                        continue;
                    }

                    arrFromTables.Add(refClass.DBTableName);
                    AlfaClassSettings classSettings = EditManager.GetClassSettingsFromHash(sRefClass);
                    AlfaStrArray props = new AlfaStrArray();
                    if (null != classSettings)
                    {
                        props = new AlfaStrArray(classSettings.ImageProperties);
                        if (props.Count > 0)
                        {
                            for (int j = 0; j < props.Count; j++)
                            {
                                string sProperty = props[j];
                                AlfaProperty prop = refClass.GlobalProperties.Find(sProperty);
                                if (prop != null)
                                {
                                    if ((prop.Type == AlfaValueType.Enum) || (prop.Type == AlfaValueType.Boolean))
                                    {
                                        if (prop.IsTranslatable)
                                        {
                                            if (refClass.EnableInstanceTranslation)
                                            {
                                                // Notice the subtraction of one since we have at the end 'FROM', 'T1';
                                                // without subtraction we reference the current T1 table instead of the current T0 table
                                                arrSelectConcat.Add($"(CASE WHEN T{arrFromTables.Count - 1}.{prop.TechName}/*CULTURE_CODE*/ IS NOT NULL THEN T{arrFromTables.Count - 1}.{prop.TechName}/*CULTURE_CODE*/ ELSE T{arrFromTables.Count - 1}.{prop.TechName} END)");
                                                continue;
                                            }
                                        }
                                    }

                                    // Notice the subtraction of one since we have at the end 'FROM', 'T1';
                                    // without subtraction we reference the current T1 table instead of the current T0 table
                                    arrSelectConcat.Add($"T{arrFromTables.Count - 1}.{prop.TechName}");
                                }
                            }
                        }
                    }
                }

                if (arrSelectConcat.Count > 0)
                {
                    sql = " SELECT ";

                    string allConcatenatedNames = "";
                    for (int i = 0; i < arrSelectConcat.Count; i++)
                    {
                        if (string.IsNullOrEmpty(allConcatenatedNames))
                        {
                            allConcatenatedNames = arrSelectConcat[i];
                        }
                        else
                        {
                            allConcatenatedNames = $"CONCAT(CONCAT({allConcatenatedNames},' '),{arrSelectConcat[i]})";
                        }
                    }

                    sql += allConcatenatedNames + "\r\n";
                    sql += " FROM ";

                    // Adds the tables of the references
                    for (int i = 0; i < arrFromTables.Count; i++)
                    {
                        if (i > 0)
                        {
                            sql += ", ";
                        }
                        sql += $"{arrFromTables[i]} AS T{i}  \r\n";
                    }

                    // Adds the query that produces the reference
                    sql += $", ({subQuery}) TMP_CALC ";

                    // The comma before TMP_CALC cross joins the calculated query with the
                    // referenced tables, and the WHERE clause below then filters that product to
                    // matching references.
                    sql += " WHERE ";
                    for (int i = 0; i < arrFromTables.Count; i++)
                    {
                        if (i > 0)
                        {
                            sql += " AND ";
                        }
                        // The calculated query must expose a double-quoted column named
                        // "<ClassName>.<PropName>". For a class Order and a property Owner, the
                        // condition reads T0.REFSTR = TMP_CALC."Order.Owner".
                        sql += $" T{i}.REFSTR = TMP_CALC.\"{aMainClass.Name}.{aProp.Name}\" \r\n";
                    }

                    // 1 = 0 keeps the subquery's shape while matching nothing; the AND is always
                    // present, because the WHERE already holds at least one condition.
                    if (bNoResults)
                    {
                        if (arrFromTables.Count > 0)
                        {
                            sql += " AND ";
                        }

                        sql += " 1 = 0 \r\n ";
                    }

                    bUpdatedQuery = true;

                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level and return false; sql can be partly built in
                // that case.
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
            }

            return bUpdatedQuery;
        }

        /// <summary>
        /// Returns a query that counts workbench instances per maximum data quality severity, with
        /// the highest severity first, plus a ShowEnumeration script call for the severity column.
        /// An invalid definition or a missing class throws before any SQL is built; later failures
        /// are logged and leave both strings empty.
        /// </summary>
        public (string ,string) GetQueryForDataQualityChart()
        {
            // Data Quality Severity (bar/column or pies)

            if (!Def.IsValid())
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }

            AlfaClass dwbClass = GetClass();
            if (dwbClass == null)
            {   
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }

            // The severity comes from the DataQualityMaxSeverity property. When that property is
            // missing or not persistent, the column is the literal NULL and all instances fall
            // into a single NULL group.
            AlfaProperty dataQualityMaxSeverity = dwbClass.GlobalProperties.Find("DataQualityMaxSeverity");

            string maxSeverity = "NULL";
            if (dataQualityMaxSeverity != null && dataQualityMaxSeverity.IsPersistent)
            {
                maxSeverity = dataQualityMaxSeverity.TechName;
            }

            string sql = "";
            string sEnumProps = "";
            try
            {
                // Each instance row carries a NULL dummy column, a blank caption and the constant
                // 1, so counting the value column in the outer query gives the number of instances
                // per severity.
                string subSql = $" SELECT NULL AS DUMMY_COL, ' ' AS {DQ_BarCaption_ColName}, {maxSeverity} AS {DQ_DataQualitySeverity_ColName}, 1 AS {DQ_Value_ColName} \r\n";
                subSql += " FROM " + dwbClass.DBTableName + " \r\n";

                AlfaRefArray instances = null;
                // SecondaryRefs take precedence over MainRefs when set. If both are null, the
                // Count access below throws and the catch logs it, returning empty strings.
                if (SecondaryRefs != null)
                {
                    instances = SecondaryRefs;
                } else
                {
                    instances = MainRefs;
                }

                // When the references exceed the database's IN-list limit and a RefsKey exists,
                // the PARAM_IN_DWB_REFS placeholder stands for the list. Otherwise only the first
                // expression from GetSizeAwareInExpressions is inlined, with the literal '' used
                // when there is none.
                if (instances.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
                {
                    subSql += $" WHERE {dwbClass.DBTableName}.REFSTR IN ({DataWorkbenchDef.PARAM_IN_DWB_REFS}) ";
                }
                else
                {
                    subSql += $" WHERE {dwbClass.DBTableName}.REFSTR IN ({MS.DB.GetSizeAwareInExpressions(instances).FirstOrDefault() ?? "''"}) ";
                }

                // The inner rows are wrapped twice, as TMP and TMP1, and grouped by the dummy
                // column, the severity and the caption, so each distinct severity yields one row
                // with its count.
                sql = $" SELECT TMP1.DUMMY_COL, TMP1.{DQ_DataQualitySeverity_ColName}, TMP1.{DQ_BarCaption_ColName}, COUNT(TMP1.{DQ_Value_ColName}) AS {DQ_Value_ColName} \r\n";
                sql += " FROM ( \r\n";
                sql += $"SELECT DUMMY_COL, {DQ_DataQualitySeverity_ColName}, {DQ_BarCaption_ColName}, {DQ_Value_ColName} \r\n";
                sql += " FROM (\r\n";
                sql += subSql +   " \r\n";
                sql += ") TMP \r\n";
                sql += ") TMP1 \r\n";
                sql += $" GROUP BY TMP1.DUMMY_COL, TMP1.{DQ_DataQualitySeverity_ColName}, TMP1.{DQ_BarCaption_ColName} \r\n";
                // Descending order puts the highest severity value first.
                sql += " ORDER BY TMP1." + DQ_DataQualitySeverity_ColName + " DESC \r\n";

                // The script names the severity column and the DataQualityRuleSeverity enumeration
                // so the client can show severity values through that enumeration.
                sEnumProps = "ShowEnumeration(\"" + DQ_DataQualitySeverity_ColName + "\",\"DataQualityRuleSeverity\",\"true\",\"true\");\r\n";
            }
            catch (Exception e)
            {
                // Unlike the reference subquery helpers, this method logs failures as errors.
                LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
            }

            return (sql, sEnumProps);
        }

        /// <summary>
        /// Adds to the sql string a subquery for the passed AlfaProperty of type array with ref support and the aClass
        /// The subquery returns a sting concatenating the ShowNamesInReferences property of each reference
        /// Only applies to properties of type array with ref support
        /// </summary>
        /// <param name="aClass"></param>
        /// <param name="aProp"></param>
        /// <param name="tagColName"></param>
        /// <param name="bNoResults"></param>
        private string GetSubQueryForRefArrayProperties(AlfaClass aClass, AlfaProperty aProp, string tagColName, bool bNoResults = false)
        {
            // Builds one branch per class listed in the property's TypeInfo and joins the branches
            // with UNION. Each branch selects from the owner table, aliased A, and uses CROSS
            // APPLY with FOR XML PATH('') to turn the related rows into a single string. Each
            // branch is correlated with the outer statement's row, so the result works as a
            // correlated subquery. An empty string comes back when no branch is produced; on an
            // exception, the text built so far is returned.
            string subQuery = "";
            try
            {
                // A null aProp or TypeInfo throws here; the exception is logged and an empty
                // string is returned.
                AlfaStrArray refArProps = aProp.TypeInfo;

                for (int i = 0; i < refArProps.Count; i++)
                {
                    string propName = aProp.Name;
                    // In RELATIONS, a normal property stores the owner in FROMREF and the
                    // referenced object in TOREF under the property's own name. A shadow property
                    // reads the same rows from the other side, with the ends swapped and its
                    // BackReference used as the property name.
                    string objectName = "A.REFSTR";
                    string fromName = "TREFARRAY0.REFSTR";
                    if (aProp.IsShadow)
                    {
                        propName = aProp.BackReference;
                        fromName = "A.REFSTR";
                        objectName = "TREFARRAY0.REFSTR";
                    }

                    string refArClassName = refArProps[i];
                    AlfaClass refArClass = MS.FindClassByName(refArClassName);
                    if (refArClass != null)
                    {
                        // A shadow property only yields a branch for a class that defines the back
                        // reference; the other classes are skipped without adding a UNION
                        // separator.
                        if ((aProp.IsShadow == false) || (refArClass.GlobalProperties.Find(aProp.BackReference) != null))
                        {
                            // UNION is inserted only between branches. A branch for an undefined
                            // class, further below, adds the same separator.
                            if (!string.IsNullOrEmpty(subQuery))
                            {
                                subQuery += "UNION \r\n";
                            }

                            // ALFA_INTERNAL_CONCATVALUES is the column declared by the D(...)
                            // alias of the CROSS APPLY below.
                            subQuery += " SELECT ALFA_INTERNAL_CONCATVALUES \r\n ";

                            subQuery += " FROM " + aClass.DBTableName + " A \r\n ";

                            string concatProps = "";
                            // The referenced class's ImageProperties choose the columns joined
                            // into each referenced row's text. Properties that are unknown or have
                            // no TechName are skipped.
                            AlfaClassSettings classSettings = EditManager.GetClassSettingsFromHash(refArClassName);
                            if (null != classSettings)
                            {
                                concatProps = classSettings.ImageProperties;
                                AlfaStrArray props = new AlfaStrArray(concatProps);

                                concatProps = "";
                                for (int j = 0; j < props.Count; j++)
                                {
                                    AlfaProperty prop = refArClass.GlobalProperties.Find(props[j]);
                                    if (prop != null && !string.IsNullOrEmpty(prop.TechName))
                                    {
                                        if (string.IsNullOrEmpty(concatProps))
                                        {
                                            concatProps = "TREFARRAY0." + prop.TechName;
                                        }
                                        else
                                        {
                                            // Values are joined by a comma through nested CONCAT.
                                            // With NAME and CODE the expression is
                                            // CONCAT(CONCAT(TREFARRAY0.NAME,','),TREFARRAY0.CODE).
                                            concatProps = $"CONCAT(CONCAT({concatProps},','),TREFARRAY0.{prop.TechName})";
                                        }
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(concatProps))
                            {
                                // Without settings or usable properties, each referenced row is
                                // shown by its raw REFSTR.
                                concatProps = "TREFARRAY0.REFSTR";
                            }
                            // The column alias tagColName makes FOR XML PATH('') wrap each row's
                            // value in elements of that name and concatenate them. The caller
                            // strips those tags afterwards, which is why it passes the same column
                            // name to this method.
                            subQuery += $" CROSS APPLY(SELECT {concatProps} + ' ' AS {tagColName} \r\n ";
                            subQuery += " FROM RELATIONS R \r\n";
                            subQuery += " , " + refArClass.DBTableName + " TREFARRAY0 \r\n";
                            subQuery += " WHERE R.FROMREF = " + objectName + " \r\n";
                            subQuery += " AND R.TOREF = " + fromName + " \r\n";
                            // Doubling single quotes keeps the property name a valid SQL string
                            // literal.
                            subQuery += " AND R.PROPERTY = '" + propName?.Replace("'", "''") + "' \r\n";

                            // With bNoResults the applied query selects no relation rows.
                            if (bNoResults)
                            {
                                subQuery += " AND 1 = 0 \r\n";
                            }

                            // The concatenated values follow the order of the ID column.
                            subQuery += " ORDER BY ID \r\n";
                            subQuery += " FOR XML PATH(''))  D(ALFA_INTERNAL_CONCATVALUES) \r\n";

                            // This correlates branch rows with the current row of the owner table
                            // in the enclosing statement.
                            subQuery += " WHERE A.REFSTR = " + aClass.DBTableName + ".REFSTR  \r\n";
                        }
                    }
                    else
                    {
                        // The referenced class is not defined: list the raw references
                        if (!string.IsNullOrEmpty(subQuery))
                        {
                            // This branch works from RELATIONS alone and does not join a class
                            // table, so each value is a TOREF followed by a comma.
                            subQuery += "UNION \r\n";
                        }
                        subQuery += " SELECT ALFA_INTERNAL_CONCATVALUES \r\n ";
                        subQuery += " FROM " + aClass.DBTableName + " A \r\n ";
                        subQuery += " CROSS APPLY(SELECT R.TOREF + ',' AS " + tagColName + " \r\n ";
                        subQuery += " FROM RELATIONS R \r\n";
                        subQuery += " WHERE R.FROMREF = " + objectName + " \r\n";
                        subQuery += " AND R.PROPERTY = '" + propName?.Replace("'", "''") + "' \r\n";

                        if (bNoResults)
                        {
                            subQuery += " AND 1 = 0 \r\n";
                        }

                        subQuery += " ORDER BY ID \r\n";
                        subQuery += " FOR XML PATH(''))  D(ALFA_INTERNAL_CONCATVALUES) \r\n";

                        subQuery += " WHERE A.REFSTR = " + aClass.DBTableName + ".REFSTR  \r\n";
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level and the text built so far is returned.
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }

            return subQuery;
        }

        /// <summary>
        /// Gets the SQL string for the argument Data Workbench Def
        /// </summary> 
        /// <returns></returns>
        public (string,string) GetQueryForChart(bool bAllColumns = true, string sortType = "", bool bNoResults = false)
        {
            // Returns the chart SQL and a script of TranslateEnums and ProcessIntegerEnums calls.
            // The SQL is built only when _semanticHandler exists; otherwise it is empty, and the
            // enum script is empty as well because nothing was collected. An invalid definition
            // throws before anything is built.
            if (!Def.IsValid())
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }

            // The localized empty-value text, with its quotes escaped, is the ISNULL fallback for
            // reference array columns.
            string sLocalized = Tr.Translate(AlfaUIControlTexts.EmptyValue)?.Replace("'", "''");
            string sql = "";
            // arrEnumProps collects integer properties that carry EnumInfo; these are sent to
            // ProcessIntegerEnums at the end.
            AlfaStrArray arrEnumProps = new AlfaStrArray();

            // Field names of the columns whose enumerates are translated by the "TranslateEnums()" function.
            AlfaStrArray arrEnums = new AlfaStrArray();

            try
            {
                if (_semanticHandler != null)
                {
                    (string, string, string) queryParams = _semanticHandler.GetQueryPartsForChart(bAllColumns, true, sortType);

                    // ParseClassName returns the class name and fills sTargetClassName by ref.
                    // Both are passed to the indicator and role subqueries, and the target name
                    // also selects generic attribute settings.
                    string sTargetClassName = "";
                    string sClassName = AlfaClass.ParseClassName(this.Def.ClassName, ref sTargetClassName);
                    AlfaClass dwClass = GetClass();

                    // Item1 is the outer column list, Item2 the GROUP BY list and Item3 the ORDER
                    // BY list, as their use further down shows.
                    string sCols = queryParams.Item1;

                    string subSql = "SELECT ";
                    // With an empty column list every Contains test below fails, so no property
                    // columns are written and the inner select is just NULL AS DUMMY_COL.
                    if (string.IsNullOrEmpty(sCols))
                    {
                        subSql += " NULL AS DUMMY_COL";
                        sCols = "";
                    }
                    // iPos counts the columns written so far, so that a comma goes only between
                    // columns.
                    int iPos = 0;

                    AlfaQueryPropArray selectedProps = GetDataWorkbenchVisiblePropsForChartVisualizations(MS, this);

                    // Generic attributes are keyed first by attribute name and then by class name.
                    Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> genericAttributes = GetAvailableGenericAttributes("");
                    AlfaStrArray props = GetViewNamesForCalculatedProps(MS, selectedProps);
                    // The calculated property views are checked against the database once, here,
                    // and then passed to every calculated property query.
                    AlfaStrArray calculatedPropertyDbViews = MS.DB.GetValidCalculatedPropertyDbViews(props);

                    for (int i = 0; i < selectedProps.Count; i++)
                    {
                        var prop = selectedProps[i];
                        string sPropName = prop.Name;
                        // A property is used only when Item1 refers to it, either as "<Name>" AS
                        // or as "<ClassAlias>.<Name>" AS "<ShowName>". This keeps the inner select
                        // to the columns the outer select reads.
                        if (!sCols.Contains("\"" + sPropName + "\" AS "))
                        {
                            if (!sCols.Contains($"\"{prop.ClassAlias}.{prop.Name}\" AS \"{prop.ShowName}\""))
                            {
                                continue;
                            }
                        }

                        if (iPos > 0)
                        {
                            subSql += ",";
                        }

                        // Indicator columns come from GetIndicatorSubQuery, and their name is
                        // recorded in quotes for TranslateEnums.
                        if (prop.Type == "Indicator")
                        {
                            arrEnums.Add("\"" + sPropName + "\"");
                            subSql += "(" + GetIndicatorSubQuery(sClassName, sTargetClassName, prop.Name, dwClass.DBTableName, true, bNoResults) + ") AS \"" + sPropName + "\" ";
                        }
                        else if (prop.Type == "RoleType")
                        {
                            // Role columns read RESPONSIBLE_NAME from the TMP_<name> join added in
                            // the second loop, with spaces turned into underscores to match that
                            // alias. A NULL becomes the translated "Unassigned".
                            string sNoRoleTranslated = Tr.Translate("Unassigned")?.Replace("'", "''");
                            subSql += " CASE WHEN TMP_" + prop.Name.Replace(" ", "_") + ".RESPONSIBLE_NAME IS NULL THEN '" + sNoRoleTranslated + "' \r\n";
                            subSql += " ELSE TMP_" + prop.Name.Replace(" ", "_") + ".RESPONSIBLE_NAME \r\n";
                            subSql += " END AS \"" + sPropName + "\" ";
                        }
                        else if (prop.Type == "Property")
                        {
                            AlfaProperty dwProp = dwClass.GetProperty(prop.Name);
                            if (dwProp != null)
                            {
                                // A calculated property uses the class's own query, or NULL when
                                // that query is empty. Calculated enums with EnumInfo, or named
                                // ObjectState or Status, are marked for translation. Calculated
                                // references are wrapped so they show the referenced display text,
                                // and if wrapping fails the raw query is kept.
                                if (dwProp.IsCalculated)
                                {
                                    string sQuery = dwClass.GetCalculatedPropertyQuery(MS, dwProp, null, bNoResults, null, calculatedPropertyDbViews);
                                    if (string.IsNullOrEmpty(sQuery))
                                    {
                                        sQuery = "NULL";
                                    }
                                    else if (dwProp.Type == AlfaValueType.Enum)
                                    {
                                        if (!string.IsNullOrEmpty(dwProp.EnumInfo))
                                        {
                                            arrEnums.Add(dwProp.Name);
                                        }
                                        else if (dwProp.Name == "ObjectState" || dwProp.Name == "Status")
                                        {
                                            arrEnums.Add(dwProp.Name);
                                        }
                                    }
                                    else if (dwProp.Type == AlfaValueType.Reference)
                                    {
                                        string sRefQuery = "";
                                        if (GetReferenceAsStringSubQueryForCalcProp(dwProp, dwClass, sQuery, out sRefQuery, bNoResults))
                                        {
                                            sQuery = sRefQuery;
                                        }
                                    }

                                    subSql += " (" + sQuery + ") AS \"" + sPropName + "\" ";
                                    // Branches that count their column themselves continue here,
                                    // skipping the shared iPos++ at the end of the loop.
                                    iPos++;
                                    continue;
                                }

                                // A reference array with ref support becomes the UNION from
                                // GetSubQueryForRefArrayProperties wrapped in STRING_AGG. Two
                                // names from one class, Alpha and Beta, arrive as
                                // <__RefArrayCol_Image__>Alpha
                                // </__RefArrayCol_Image__><__RefArrayCol_Image__>Beta
                                // </__RefArrayCol_Image__> and become "Alpha Beta ".
                                if (dwProp.Type == AlfaValueType.ReferenceArray && dwProp.HasRefSupport)
                                {
                                    string sColName = "__RefArrayCol_Image__";
                                    string sQuery = GetSubQueryForRefArrayProperties(dwClass, dwProp, sColName, bNoResults);
                                    if (string.IsNullOrEmpty(sQuery))
                                    {
                                        sQuery = "NULL";
                                    }
                                    else
                                    {
                                        string sTagStart = "<" + sColName + ">";
                                        string sTagEnd = "</" + sColName + ">";
                                        // Joins the per-class UNION rows with commas. It removes
                                        // the XML tags that FOR XML added and turns &amp; back
                                        // into &.
                                        string subSql2 = $@"SELECT STRING_AGG( CAST(REPLACE(REPLACE(REPLACE(T.ALFA_INTERNAL_CONCATVALUES,'&amp;','&'),'{sTagStart}',''),'{sTagEnd}','') as nvarchar(MAX)),',') AS ""{sPropName}"" ";
                                        subSql2 += " FROM ";
                                        sQuery = $" {subSql2} ({sQuery}) T \r\n";
                                    }

                                    // ISNULL shows the localized empty-value text when no
                                    // referenced values exist.
                                    subSql += " ISNULL((" + sQuery + "),'" + sLocalized + "') AS \"" + sPropName + "\" ";

                                    iPos++;
                                    continue;
                                }

                                // A plain enum is marked for TranslateEnums when it has EnumInfo
                                // or is ObjectState or Status, the same rule used for calculated
                                // enums above.
                                if (dwProp.Type == AlfaValueType.Enum)
                                {
                                    if (!string.IsNullOrEmpty(dwProp.EnumInfo))
                                    {
                                        arrEnums.Add(dwProp.Name);
                                    }
                                    else if (dwProp.Name == "ObjectState" || dwProp.Name == "Status")
                                    {
                                        arrEnums.Add(dwProp.Name);
                                    }
                                }

                                // Integers with EnumInfo are handled by ProcessIntegerEnums, which
                                // receives their EnumInfo as well as their names.
                                if (dwProp.Type == AlfaValueType.Integer && !string.IsNullOrEmpty(dwProp.EnumInfo))
                                {
                                    arrEnumProps.Add(dwProp.Name);
                                }

                                string sQuery1 = "";
                                // The reference subquery is tried first. For any property that is
                                // not a single-class reference it returns false, and the column
                                // falls through to the direct column or the translation CASE.
                                if (GetReferenceAsStringSubQuery(dwProp, dwClass, out sQuery1, bNoResults))
                                {
                                    subSql += " (" + sQuery1 + ") AS \"" + sPropName + "\" ";
                                }
                                else
                                {
                                    // Fix Bug #18680 in order to translate drop-down enums and booleans in data workbench
                                    if ((dwProp.Type == AlfaValueType.Enum) || (dwProp.Type == AlfaValueType.Boolean))
                                    {
                                        if (dwProp.IsTranslatable)
                                        {
                                            if (dwClass.EnableInstanceTranslation)
                                            {
                                                // Same culture-column fallback as in the reference
                                                // subqueries, applied directly to the workbench
                                                // table.
                                                subSql += $" (CASE WHEN {dwClass.DBTableName}.{dwProp.TechName}/*CULTURE_CODE*/ IS NOT NULL THEN {dwClass.DBTableName}.{dwProp.TechName}/*CULTURE_CODE*/ ELSE {dwClass.DBTableName}.{dwProp.TechName} END) AS \"{sPropName}\" ";
                                                iPos++;
                                                continue;
                                            }
                                        }
                                    }

                                    subSql += dwClass.DBTableName + "." + dwProp.TechName + " AS \"" + sPropName + "\" ";
                                }
                            }
                        }
                        else if (prop.Type == "GenericAttribute")
                        {
                            // The attribute value comes from the GENERICATTRIBUTE row joined under
                            // prop.ClassAlias. The column alias "<ClassAlias>.<Name>" matches the
                            // form that Item1 is tested against, and a NULL shows the empty-value
                            // text.
                            AlfaDataWorkbencConfigProperty dataWorkbenchProp = (AlfaDataWorkbencConfigProperty)prop;

                            // Checks whether the generic attribute is an enum generic attribute
                            if (genericAttributes != null && genericAttributes.TryGetValue(dataWorkbenchProp.GenericAttributeName, out Dictionary<string, GenericAttributeDataWorkbench> genAttsByClass) &&
                                    genAttsByClass != null && genAttsByClass.TryGetValue(sTargetClassName, out GenericAttributeDataWorkbench genAttribute) &&
                                    genAttribute.Type == AttributeType.StringEnum)
                            {
                                // Only string-enum generic attributes defined for the target class
                                // are added, by show name, to the TranslateEnums list.
                                arrEnums.Add(prop.ShowName);
                            }

                            string classAlias = prop.ClassAlias;
                            string untranslated = Tr.Translate(AlfaUIControlTexts.EmptyValue)?.Replace("'", "''");
                            subSql += " CASE WHEN " + classAlias + ".A_VALUE IS NULL THEN '" + untranslated + "' \r\n";
                            subSql += " ELSE " + classAlias + ".A_VALUE \r\n";
                            subSql += " END AS \"" + prop.ClassAlias + "." + prop.Name + "\" ";
                        }
                        else
                        {
                            continue;
                        }

                        iPos++;
                    }

                    // The joins are added in a second pass that uses the same inclusion test, so
                    // each role or generic attribute column selected above has exactly one
                    // matching join.
                    subSql += " FROM " + dwClass.DBTableName + " \r\n";

                    string genericAttributeConditions = "";
                    for (int i = 0; i < selectedProps.Count; i++)
                    {
                        var prop = selectedProps[i];
                        string sPropName = prop.Name;

                        if (!sCols.Contains("\"" + sPropName + "\" AS "))
                        {
                            if (!sCols.Contains($"\"{prop.ClassAlias}.{prop.Name}\" AS \"{prop.ShowName}\""))
                            {
                                continue;
                            }
                        }

                        if (prop.Type == "RoleType")
                        {
                            string subQueryAlias = "TMP_" + prop.Name.Replace(" ", "_");

                            // bNoResults uses an INNER JOIN; otherwise a FULL JOIN keeps instances
                            // that have no role entry, which then show as "Unassigned".
                            if (bNoResults)
                            {
                                subSql += $" INNER JOIN ({GetRoleSubQuery(sClassName, sTargetClassName, prop.Name, dwClass.DBTableName, bNoResults)}) AS {subQueryAlias} ";
                            }
                            else
                            {
                                subSql += $" FULL JOIN ({GetRoleSubQuery(sClassName, sTargetClassName, prop.Name, dwClass.DBTableName, bNoResults)}) AS {subQueryAlias} ";
                            }

                            subSql += $" ON {dwClass.DBTableName}.REFSTR = {subQueryAlias}.OBJECT \r\n";
                        }
                        else if (prop.Type == "GenericAttribute")
                        {
                            string classAlias = prop.ClassAlias;
                            if (bNoResults)
                            {
                                subSql += " INNER JOIN GENERICATTRIBUTE AS " + classAlias + " ";
                            }
                            else
                            {
                                subSql += " FULL JOIN GENERICATTRIBUTE AS " + classAlias + " ";
                            }

                            // Each attribute is joined on its owner REFSTR and its name, and only
                            // rows with a non-NULL BASE are accepted.
                            subSql += $" ON {dwClass.DBTableName}.REFSTR = {classAlias}.OWNER AND {classAlias}.BASE IS NOT NULL AND {classAlias}.NAME = '{prop.ShowName.Replace("'", "''")}' \r\n";

                            // The OR is parenthesised, so it stays within the IN condition once
                            // appended after it. Each attribute adds another AND condition.
                            genericAttributeConditions += $" AND ({classAlias}.NAME IS NULL OR {classAlias}.NAME = '{prop.ShowName.Replace("'", "''")}') \r\n";
                        }
                    }

                    // Only MainRefs restrict this query. The placeholder and the inline IN list
                    // follow the same rule as in the data quality chart.
                    if (MainRefs.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
                    {
                        subSql += $" WHERE {dwClass.DBTableName}.REFSTR IN ({DataWorkbenchDef.PARAM_IN_DWB_REFS}) {genericAttributeConditions}";
                    }
                    else
                    {
                        subSql += $" WHERE {dwClass.DBTableName}.REFSTR IN ({MS.DB.GetSizeAwareInExpressions(MainRefs).FirstOrDefault() ?? "''"}) {genericAttributeConditions}";
                    }

                    if (bNoResults)
                    {
                        subSql += " AND 1 = 0 ";
                    }

                    // Rows whose REFSTR is NULL are excluded from the count.
                    subSql += " AND " + dwClass.DBTableName + ".REFSTR IS NOT NULL ";

                    // Without a column list the outer query returns a single row with the total
                    // count; otherwise it counts per combination of the Item2 grouping columns.
                    if (string.IsNullOrEmpty(queryParams.Item1))
                    {
                        sql = "SELECT NULL AS REF_COL_0 \r\n";
                        sql += ", COUNT(1) AS \"" + CHART_COUNT_COLUMN_NAME + "\" FROM (\r\n";
                        sql += $"{subSql} \r\n";
                        sql += ") TMP ";
                    }
                    else
                    {
                        sql = "SELECT NULL AS REF_COL_0, " + queryParams.Item1 + "\r\n";
                        sql += ", COUNT(1) AS \"" + CHART_COUNT_COLUMN_NAME + "\" FROM (\r\n";
                        sql += $"{subSql} \r\n";
                        sql += ") TMP GROUP BY " + queryParams.Item2;
                    }

                    if (!string.IsNullOrEmpty(queryParams.Item3))
                    {
                        sql += " ORDER BY " + queryParams.Item3 + " ";
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and sql stays as it was; if nothing had been
                // assigned yet it is empty. The enum script is still built from whatever was
                // collected.
                LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
            }

            string sEnumsPropsString = "";
            if (arrEnums.Count > 0)
            {
                // The collected names are joined with commas into a single TranslateEnums call.
                sEnumsPropsString += "TranslateEnums(\"" + arrEnums.ToString(",") + "\");\r\n";
            }

            if (arrEnumProps.Count > 0)
            {
                AlfaStrArray arrPropEnumInfo = new AlfaStrArray();
                foreach (string enumVal in arrEnumProps)
                {
                    // Each entry is "<Name>,<EnumInfo>", with EnumInfo looked up again on the
                    // class. A missing class or property leaves only "<Name>,".
                    arrPropEnumInfo.Add(enumVal + "," + GetClass()?.GetProperty(enumVal)?.EnumInfo);
                }
                // The entries are joined with "|" into one ProcessIntegerEnums call.
                sEnumsPropsString += "ProcessIntegerEnums(\"" + arrPropEnumInfo.ToString("|") + "\");\r\n";
            }

            return (sql, sEnumsPropsString);
        }
    }
}
