/*
 * Builds the query text behind the workbench's chart views (portfolio report, Gantt and Kanban)
 * for the workbench's main class. GetQueryForPortfolioReport assembles raw SQL. It takes the
 * property aliases that the semantic handler's query contains and emits one numeric column per
 * chart property, turning enum values into 1-based ordinals. It joins generic attribute rows,
 * limits rows to MainRefs and wraps the result with fixed transparency and image columns. Gantt
 * delegates to Kanban, which delegates to GetQuery over MainRefs. The private helpers add AQL
 * joins, ShowProperty XML and post-processing instructions to arrays that the caller passes in.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using System.Data;

using AlfaCore.DataWorkbench;

using System.Web;


namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        #region Portfolio Report

        /// <summary>
        /// Returns a tuple whose second element is always an empty string. The result columns are
        /// REF_COL_0, ALFA_TOOLTIP_COL, one column per chart property found in the semantic query,
        /// ALFA_TRANSPARENCY_COL and ALFA_IMAGE_COL. The query stays empty when there is no
        /// semantic handler or when anything inside the try block throws.
        /// </summary>
        public (string adaptedQueryForPortfolioReport, string adaptedRefStrList) GetQueryForPortfolioReport(bool bAllColumns = true, string sortType = "")
        {
            // This check sits outside the try block, so an invalid definition reaches the caller
            // as an exception instead of being logged.
            if (!Def.IsValid())
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }
            string adaptedQueryForPortfolioReport = "";

            try
            {
                if (_semanticHandler is not null)
                {

                    // Only Item1 of the result is used. It serves as a text catalogue of the
                    // properties the semantic layer selected, and later loops test it for alias
                    // patterns.
                    var query = _semanticHandler.GetQueryPartsForPortfolioReport(bAllColumns, true);

                    var stereotype = "";
                    // The stereotype comes back through the ref parameter. It is later used for
                    // indicator subqueries, status lookups and the inner key of the generic
                    // attribute lookup.
                    var className = AlfaClass.ParseClassName(Def.ClassName, ref stereotype);

                    AlfaClass aClass = GetClass();
                    var cs = MS.Context.GetClassSettings(Def.ClassName);

                    string sTooltipColumn = String.Empty;
                    // The tooltip is built from the class settings' image properties. When there
                    // are no settings or the list is empty, the NULL fallback below is used.
                    if (cs != null && !string.IsNullOrEmpty(cs.ImageProperties))
                    {
                        foreach (var sPropName in new AlfaStrArray(cs.ImageProperties))
                        {
                            var p = aClass.GlobalProperties.Find(sPropName);
                            // Only persistent properties that have a technical name add to the
                            // tooltip. Any other listed name is skipped without error.
                            if (p != null && !string.IsNullOrEmpty(p.TechName) && p.IsPersistent)
                            {
                                var pName = "";
                                if (p.Type == AlfaValueType.Enum || p.Type == AlfaValueType.Text)
                                {
                                    // Translatable text and enum properties get an expression that
                                    // keeps a culture marker comment right after the column name.
                                    // ISNULL falls back to the plain column when the first operand
                                    // yields NULL.
                                    if (p.IsTranslatable && aClass.EnableInstanceTranslation)
                                    {
                                        pName = $"ISNULL({aClass.TechName}.{p.TechName}/*CULTURE_CODE*/, {aClass.TechName}.{p.TechName})";
                                    }
                                    else
                                    {
                                        pName = aClass.TechName + "." + p.TechName; 
                                    }
                                }
                                else
                                {
                                    pName = aClass.TechName + "." + p.TechName;
                                }
                                // With image properties A and B on table T, the first pass gives
                                // "T.A". The second gives "CONCAT(T.A,CONCAT(' ',T.B))", so the
                                // values are joined with single spaces.
                                if (string.IsNullOrEmpty(sTooltipColumn))
                                {
                                    sTooltipColumn = pName ?? "";
                                }
                                else
                                {
                                    sTooltipColumn = $"CONCAT({sTooltipColumn},CONCAT(' ',{pName}))";
                                }
                            }
                        }
                    }
                    // The tooltip column is always emitted, even when it is NULL, so the result
                    // keeps the same column layout for the chart.
                    if (string.IsNullOrEmpty(sTooltipColumn))
                    {
                        sTooltipColumn = "NULL";
                    }
                    sTooltipColumn += " AS ALFA_TOOLTIP_COL";


                    string genericAttributesHandledQuery = query.Item1;


                    // REFSTR is selected as REF_COL_0 to key each row to its object. The trailing
                    // comma expects at least one more column to follow.
                    string newQuery = $"SELECT {aClass.DBTableName}.REFSTR AS REF_COL_0, {sTooltipColumn}, ";
                    // With an empty semantic query, DUMMY_COL fills the slot after the comma. The
                    // empty catalogue then fails every Contains test below, so no property column
                    // is added.
                    if (string.IsNullOrEmpty(genericAttributesHandledQuery))
                    {
                        newQuery += $" NULL AS DUMMY_COL";
                        genericAttributesHandledQuery = "";
                    }


                    int nCols = 0;

                    // The order of availableProperties decides the column order. The
                    // calculated-property views are fetched once and passed to every calculated
                    // subquery below.
                    var availableProperties = GetDataWorkbenchVisiblePropsForChartVisualizations(MS, this);

                    var availableGenericAttributes = GetAvailableGenericAttributes(string.Empty);
                    var viewNames = GetViewNamesForCalculatedProps(MS, availableProperties);
                    var calculatedPropsDbViews = MS.DB.GetValidCalculatedPropertyDbViews(viewNames);

                    for (var i = 0; i < availableProperties.Count; i++)
                    {
                        var prop = availableProperties[i];
                        var propName = prop.Name;

                        // A property becomes a column only if the semantic query names it in one
                        // of three forms: "Name" AS, AS "Name", or "Alias.Name" AS "ShowName".
                        if (genericAttributesHandledQuery.Contains("\"" + propName + "\" AS ") == false && 
                            genericAttributesHandledQuery.Contains(" AS \"" + prop.Name + "\"") == false &&
                            genericAttributesHandledQuery.Contains($"\"{prop.ClassAlias}.{prop.Name}\" AS \"{prop.ShowName}\"") == false)
                        {
                            continue;
                        }
                        // A separating comma goes before every column except the first emitted
                        // one.
                        if (nCols > 0)
                        {
                            newQuery += ",";
                        }

                       
                        // Indicators are emitted as scalar subqueries aliased by property name.
                        if (prop.Type == "Indicator")
                        {
                            newQuery += "(" + GetIndicatorSubQuery(className, stereotype, prop.Name, aClass.DBTableName, false) + ") " + "AS \"" + propName + "\" ";
                            nCols++;
                        }
                        else if (prop.Type == "Property")
                        {
                            // Within the Property branch, only Integer, Real and Enum properties
                            // produce a column. A name that the class cannot resolve produces
                            // none.
                            AlfaProperty p = aClass.GetProperty(prop.Name);
                            if (p != null)
                            {
                                // Stored numeric properties are read straight from the main table.
                                // Calculated ones are replaced by a subquery built from the shared
                                // list of views.
                                if (p.Type == AlfaValueType.Integer ||
                                    p.Type == AlfaValueType.Real)
                                {
                                    if (!p.IsCalculated)
                                    {
                                        newQuery = newQuery + aClass.DBTableName + "." + p.TechName + " AS \"" + propName + "\" ";
                                    }
                                    else
                                    {
                                        // property + table + calculated property db views
                                        var subSelect = aClass.GetCalculatedPropertyQuery(MS, p, null, false, null, calculatedPropsDbViews);
                                        newQuery += $"({subSelect}) AS  \"{propName}\" ";
                                    }
                                    nCols++;
                                }
                                else if (p.Type == AlfaValueType.Enum)
                                {
                                    // Enum values come from one source, in this order: the items
                                    // of the enum named in EnumInfo, then the object state names
                                    // for ObjectState, then the release statuses for Status.
                                    var enumValues = new AlfaStrArray();
                                    if (!string.IsNullOrEmpty(p.EnumInfo))
                                    {
                                        var alfaEnum = MS.EnumManager.FindEnum(p.EnumInfo);
                                        if (alfaEnum is not null)
                                        {
                                            foreach (AlfaEnumItem aenemItem in alfaEnum.Items)
                                            {
                                                enumValues.Add(aenemItem.NativeValue);
                                            }
                                        }
                                    }
                                    else if (p.Name == "ObjectState")
                                    {
                                        enumValues = ObjectStateManager.GetStateNames(MS.Context);
                                    }
                                    else if (p.Name == "Status")
                                    {
                                        var sm = new AlfaReleaseStatusManager();
                                        sm.Init(MS);
                                        // The stereotype is appended directly to the class name.
                                        // If that finds no statuses, the lookup is retried with
                                        // the bare class name.
                                        enumValues = sm.GetObjectAllStatuses(className + (string.IsNullOrEmpty(stereotype) ? "" : stereotype));
                                        if (enumValues.Count == 0 && !string.IsNullOrEmpty(stereotype))
                                        {
                                            enumValues = sm.GetObjectAllStatuses(className);
                                        }
                                    }

                                    // Each value maps to its 1-based position in the list. For
                                    // example, with values Open and Closed, 'Open' gives 1,
                                    // 'Closed' gives 2, and anything else, including NULL, gives
                                    // 0. Single quotes are doubled so the values stay valid SQL
                                    // literals.
                                    if (enumValues.Count > 0)
                                    {
                                        if (!p.IsCalculated)
                                        {
                                            newQuery += " CASE ";
                                            int count = 1;
                                            foreach (var v in enumValues)
                                            {
                                                newQuery += $" WHEN {aClass.DBTableName + "." + p.TechName} = '{v.Replace("'", "''")}' THEN {count} \r\n";
                                                count++;
                                            }
                                            newQuery += " ELSE 0 \r\n ";
                                            newQuery = newQuery + " END  AS \"" + propName + "\" \r\n";
                                        }
                                        else
                                        {
                                            // property + table + calculated property db views
                                            var subSelect = aClass.GetCalculatedPropertyQuery(MS, p, null, false, enumValues, calculatedPropsDbViews);
                                            newQuery += $"({subSelect}) AS  \"{propName}\" ";
                                        }
                                        nCols++;
                                    }
                                    else
                                    {
                                        // With no known values, a stored enum becomes a constant 0
                                        // column so the chart still receives the property. A
                                        // calculated one still uses its subquery.
                                        if (!p.IsCalculated)
                                        {
                                            newQuery = newQuery + " 0 AS \"" + propName + "\" \r\n";
                                        }
                                        else
                                        {
                                            // property + table + calculated property db views
                                            var subSelect = aClass.GetCalculatedPropertyQuery(MS, p, null, false, null, calculatedPropsDbViews);
                                            newQuery += $"({subSelect}) AS  \"{propName}\" \r\n ";
                                        }
                                        nCols++;
                                    }
                                }
                            }
                        }
                        else if (prop.Type == "GenericAttribute")
                        {
                            var enumValues = new AlfaStrArray();
                            // This cast requires every GenericAttribute entry to be a config
                            // property. Any other type throws, and the outer catch then makes the
                            // whole method return an empty query.
                            var aConfigProp = (AlfaDataWorkbencConfigProperty)prop;

                            // The attribute is looked up by its generic attribute name and then by
                            // the parsed stereotype, which may be empty. When either lookup
                            // misses, enumValues stays empty and the column becomes 0.
                            if (availableGenericAttributes != null &&
                                availableGenericAttributes.TryGetValue(aConfigProp.GenericAttributeName, out var ga) &&
                                ga != null && ga.TryGetValue(stereotype, out var gen))
                            {
                                if (gen.Type == AttributeType.StringEnum)
                                {
                                    var rawType = gen.RawType;
                                    // The enum name is the segment after the first colon of the
                                    // raw type. For example, "X:Priority" looks up the enum
                                    // "Priority". A raw type without a colon yields no values.
                                    if (rawType.Contains(":"))
                                    {
                                        var typeInfo = rawType.Split(':')[1];
                                        var posibleTypeInfo = MS.EnumManager.FindEnum(typeInfo);
                                        if (posibleTypeInfo != null)
                                        {
                                            foreach (AlfaEnumItem item in posibleTypeInfo.Items)
                                            {
                                                enumValues.Add(item.NativeValue);
                                            }
                                        }
                                    }
                                }
                                // List-type attributes take their values from Range, one value per
                                // line, in order.
                                if (gen.Type == AttributeType.SingleValueList)
                                {
                                    var rawRange = gen.Range;
                                    var rangeSplitter = "\n";
                                    // The separator is CRLF when Range contains one and LF
                                    // otherwise, so Windows and Unix line breaks both split
                                    // cleanly.
                                    if (rawRange.Contains("\r\n"))
                                    {
                                        rangeSplitter = "\r\n";
                                    }
                                    foreach (var item in new AlfaStrArray(rawRange, rangeSplitter))
                                    {
                                        enumValues.Add(item);
                                    }
                                }
                            }

                            // Generic attribute values are mapped to ordinals the same way, but
                            // against A_VALUE of the joined alias. The column is named by
                            // ShowName, not Name.
                            if (enumValues.Count > 0)
                            {
                                var tableAlias = prop.ClassAlias;
                                newQuery += " CASE ";
                                int count = 1;
                                foreach (var v in enumValues)
                                {
                                    newQuery += $" WHEN {tableAlias}.A_VALUE = '{v.Replace("'", "''")}' THEN {count} \r\n";
                                    count++;
                                }
                                newQuery += " ELSE 0 \r\n ";
                                newQuery = newQuery + " END AS \"" + aConfigProp.ShowName + "\" ";
                                nCols++;
                            }
                            else
                            {
                                newQuery = newQuery + " 0 AS \"" + aConfigProp.ShowName + "\" ";
                                nCols++;
                            }
                        }
                    }
                    // Only the main table appears in FROM. Generic attribute tables are joined
                    // onto it in the next loop.
                    newQuery = newQuery + " FROM " + aClass.DBTableName + " \r\n";

                    
                    string extraWhere = "";
                    for (var i = 0; i < availableProperties.Count; i++)
                    {
                        var prop = availableProperties[i];
                        var propName = prop.Name;
                        // The selection test is repeated here, using the two alias forms checked
                        // in this loop, to decide which generic attribute columns get a join.
                        if (genericAttributesHandledQuery.Contains("\"" + propName + "\" AS ") == false && 
                            genericAttributesHandledQuery.Contains($"\"{prop.ClassAlias}.{prop.Name}\" AS \"{prop.ShowName}\"") == false)
                        {
                            continue;
                        }
                        if (prop.Type == "GenericAttribute")
                        {
                            var tableAlias = prop.ClassAlias;
                            // Generic attributes are FULL JOINed per alias on owner and attribute
                            // name, so the query yields one row per owner; the NAME filter in
                            // extraWhere keeps only rows for this attribute or rows with no attribute at all.
                            newQuery += " FULL JOIN GENERICATTRIBUTE AS " + tableAlias + " ";
                            newQuery += $" ON {aClass.DBTableName}.REFSTR = {tableAlias}.OWNER AND {tableAlias}.BASE IS NOT NULL AND {tableAlias}.NAME = '{prop.ShowName.Replace("'", "''")}' \r\n";
                            extraWhere += $" AND ( {tableAlias}.NAME IS NULL OR {tableAlias}.NAME = '{prop.ShowName.Replace("'", "''")}') \r\n";
                        }
                    }

                    // When MainRefs exceeds the database's IN-list limit and a RefsKey exists, a
                    // parameter placeholder stands in for the list. Otherwise the first size-aware
                    // IN expression is inlined, and an empty list becomes IN ('') so no row
                    // matches.
                    if (MainRefs.Count > MS.DB.MaxNumberElementsInInExpression && !string.IsNullOrEmpty(RefsKey))
                    {
                        newQuery += $" WHERE {aClass.DBTableName}.REFSTR IN ({DataWorkbenchDef.PARAM_IN_DWB_REFS}) {extraWhere}"; // IN subquery
                    }
                    else
                    {
                        newQuery += $" WHERE {aClass.DBTableName}.REFSTR IN ({MS.DB.GetSizeAwareInExpressions(MainRefs).FirstOrDefault() ?? "''"}) {extraWhere}";
                    }
                    // FULL JOIN can produce rows for attribute records with no matching owner.
                    // Requiring a non-null REFSTR drops those rows.
                    newQuery += " AND " + aClass.DBTableName + ".REFSTR IS NOT NULL ";


                    // The wrapper is used only when the semantic query was non-empty and at least
                    // one property column was emitted. Otherwise a single row of NULL chart
                    // columns is returned, which on Oracle needs FROM DUAL to be valid.
                    if (!string.IsNullOrEmpty(query.Item1) && nCols > 0)
                    {
                        // Every row gets a fixed transparency of 50 and a NULL image column, added
                        // outside the inner query.
                        adaptedQueryForPortfolioReport = "SELECT TMP.*, 50 AS ALFA_TRANSPARENCY_COL, NULL ALFA_IMAGE_COL \r\n";
                        adaptedQueryForPortfolioReport += " FROM ( \r\n";
                        adaptedQueryForPortfolioReport = adaptedQueryForPortfolioReport + newQuery + " \r\n";
                        adaptedQueryForPortfolioReport += " ) TMP \r\n";
                    }
                    else
                    {
                        adaptedQueryForPortfolioReport = "SELECT NULL AS REF_COL_0, NULL ALFA_TRANSPARENCY_COL, NULL ALFA_IMAGE_COL, NULL ALFA_TOOLTIP_COL, NULL ALFA_XVALUE_COL, NULL ALFA_YVALUE_COL, NULL ALFA_PVALUE_COL ";
                        if (MS.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                        {
                            adaptedQueryForPortfolioReport += "FROM DUAL";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged, and the caller receives an empty query string instead of an
                // exception.
                LogHelper.WriteError(LogSubjects.Application, exc.Message, exc);
            }
            return (adaptedQueryForPortfolioReport, "");
        }


        #endregion

        #region Gantt methods
        /// <summary>
        /// Besides the definition check, Gantt also throws when the workbench class cannot be
        /// resolved. After that it reuses the Kanban query.
        /// </summary>
        public string GetQueryForGantt(AlfaQueryPropArray selectedProperties = null)
        {
            if (!Def.IsValid())
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }
            if (GetClass() is null)
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }
            return GetQueryForKanban(true, true, selectedProperties);
        }

        /// <summary>
        /// Returns an empty array when the definition is invalid or there is no semantic handler,
        /// rather than throwing.
        /// </summary>
        public AlfaQueryPropArray GetPropertiesForPortfolioChart()
        {
            AlfaQueryPropArray props = new AlfaQueryPropArray();

            if (!Def.IsValid())
            {
                return props;
            }
            if (_semanticHandler is not null)
            {
                props = _semanticHandler.GetPropertiesForPortfolioChart(false);
            }
            return props;
        }

        /// <summary>
        /// Follows the same fallback as the portfolio chart properties. bForImage is passed through
        /// to the semantic handler.
        /// </summary>
        public AlfaQueryPropArray GetPropertiesForKanban(bool bForImage = false)
        {
            AlfaQueryPropArray props = new AlfaQueryPropArray();
            if (!Def.IsValid())
            {
                return props;
            }
            if (_semanticHandler is not null)
            {
                props = _semanticHandler.GetPropertiesForKanban(bForImage);
            }
            return props;
        }

        /// <summary>
        /// Builds the query from MainRefs, with true given as GetQuery's third argument. When bAQL
        /// is false the result is an empty string. bAllColumns does not affect the result.
        /// </summary>
        public string GetQueryForKanban(bool bAllColumns = true, bool bAQL = true, AlfaQueryPropArray selectedProps = null)
        {
            if (!Def.IsValid())
            {
                throw new AlfaCoreException(Tr.Translate("The data workbench definition is not valid. Please, review its configuration in Expand."));
            }
            if (bAQL)
            {
                return GetQuery(MainRefs, selectedProps, true);
            }
            return "";
        }

        /// <summary>
        /// Collects "alias.name" for each visible enum column in the DataSet perspective that has
        /// an EnumInfo or is ObjectState or Status. It then appends one TranslateEnums instruction
        /// listing them, comma-separated. The alias is ClassAlias when set and ClassName otherwise.
        /// </summary>
        private void HandleEnumTranslations(AlfaClass aWBClass, AlfaQueryPropArray selectedProps, ref AlfaStrArray instructionsToAdd, string fullClassName = "")
        {
            AlfaStrArray enumList = new AlfaStrArray();
            if (string.IsNullOrEmpty(fullClassName))
            {
                fullClassName = Def.ClassName;
            }
            DataWorkbenchPerspectiveDef perspective = GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
            AlfaQueryPropArray visibleColumns = GetVisibleColumnsByPerspective(perspective, fullClassName);
            // When visibleColumns is null, the lifted comparison is false and the loop does not
            // run.
            for (int i = 0; i < visibleColumns?.Count; i++)
            {
                AlfaQueryProperty col = visibleColumns[i];
                // A null selectedProps means every visible column is considered. Otherwise only
                // columns whose name is in the selection count.
                if (selectedProps == null || selectedProps.FindByName(col.Name) != null)
                {
                    if (col.Type == "Property")
                    {
                        AlfaProperty p = aWBClass.GetProperty(col.Name);
                        if (p != null)
                        {
                            if (p.Type == AlfaValueType.Enum)
                            {
                                var tableAlias = col.ClassName;
                                if (!string.IsNullOrEmpty(col.ClassAlias))
                                {
                                    tableAlias = col.ClassAlias;
                                }
                                var propName = EscapeTextXml(col.Name);
                                if (!string.IsNullOrEmpty(p.EnumInfo))
                                {
                                    enumList.Add(tableAlias + "." + propName);
                                }
                                else if (p.Name == "ObjectState" || p.Name == "Status")
                                {
                                    enumList.Add(tableAlias + "." + propName);
                                }
                            }
                        }
                    }
                }
            }
            // No instruction is added when there are no enum columns, so instructionsToAdd is left
            // unchanged.
            if (enumList.Count > 0)
            {
                instructionsToAdd.Add("TranslateEnums(\"" + enumList.ToString(",") + "\");");
            }
        }

        /// <summary>
        /// Each visible, stored, non-shadow reference property with TypeInfo gets one LeftJoin per
        /// target class key, aliased TmpN. Each image property of a target also gets a ShowProperty
        /// element. The helper columns are then listed in CreateRefImage and RemoveColumns
        /// instructions. The three out arrays always start empty.
        /// </summary>
        private void HandleRefPropertiesWithTypeInfoAQL(AlfaClass aWBClass, AlfaQueryPropArray selectedProps,
            out AlfaStrArray instructionsToAdd, out AlfaStrArray showPropertiesToAdd, out AlfaStrArray joinsToAdd, string aClassStereotypeName = "")
        {
            instructionsToAdd = new AlfaStrArray();
            showPropertiesToAdd = new AlfaStrArray();
            joinsToAdd = new AlfaStrArray();

            if (aWBClass is null)
            {
                return;
            }
            try
            {
                // The counter is shared by all properties, which keeps the Tmp aliases unique
                // across the whole query.
                int count = 0;
                var visibleProperties = GetVisibleColumnsByCurrentPerspective(aClassStereotypeName);
                for (int i = 0; i < visibleProperties?.Count; i++)
                {
                    AlfaQueryProperty col = visibleProperties[i];
                    if (selectedProps == null || selectedProps.FindByName(col.Name) != null)
                    {
                        if (col.Type == "Property")
                        {
                            AlfaProperty p = aWBClass.GetProperty(col.Name);
                            if (p != null)
                            {
                                if (p.IsCalculated == false)
                                {
                                    if (p.Type == AlfaValueType.Reference && !p.IsShadow)
                                    {
                                        if (p.TypeInfo?.Count > 0)
                                        {
                                            // The hash is created per property and keyed by
                                            // "Class.Prop", so it holds at most one entry. That
                                            // entry gathers helper columns across all target
                                            // classes. For example, two targets with image
                                            // property Name give "Tmp0.Name,Tmp1.Name".
                                            var dClassHash = new Hashtable();

                                            for (int j = 0; j < p.TypeInfo.Count; j++)
                                            {
                                                var iKey = p.TypeInfo[j];

                                                var aliasValue = $"Tmp{count}";
                                                // A target with no class settings gets no join or
                                                // columns. The counter still advances, so alias
                                                // numbers can skip.
                                                var cs = EditManager.GetClassSettingsFromHash(iKey);

                                                var imageProperties = new AlfaStrArray();
                                                if (cs != null)
                                                {
                                                    imageProperties = new AlfaStrArray(cs.ImageProperties, ",");

                                                    joinsToAdd.Add($"LeftJoin {iKey} AS {aliasValue} ON {aliasValue}.REFSTR = {aWBClass.Name}.{p.Name}");
                                                    var allOfThemStr = "";
                                                    for (int k = 0; k < imageProperties.Count; k++)
                                                    {
                                                        var aPName = imageProperties[k];
                                                        showPropertiesToAdd.Add($"<ShowProperty Type=\"Property\" ClassName=\"{iKey}\" ClassAlias=\"{aliasValue}\" Name =\"{aPName}\" />");

                                                        if (!(string.IsNullOrEmpty(allOfThemStr)))
                                                        {
                                                            allOfThemStr += ",";
                                                        }
                                                        allOfThemStr = allOfThemStr + aliasValue + "." + aPName;
                                                    }
                                                    if (!string.IsNullOrEmpty(allOfThemStr))
                                                    {
                                                        var ctValue = (string)dClassHash[(object)(aWBClass.Name + "." + p.Name)];
                                                        var newCtValue = ctValue;
                                                        if (string.IsNullOrEmpty(newCtValue))
                                                        {
                                                            newCtValue = allOfThemStr;
                                                        }
                                                        else
                                                        {
                                                            newCtValue = newCtValue + "," + allOfThemStr;
                                                        }
                                                        dClassHash[(object)(aWBClass.Name + "." + p.Name)] = (object)newCtValue;
                                                    }
                                                }
                                                count += 1;
                                            }
                                            // For each collected property, a CreateRefImage
                                            // instruction naming the helper columns and the
                                            // reference column is added, followed by a
                                            // RemoveColumns instruction for those same helper
                                            // columns.
                                            foreach (DictionaryEntry de in dClassHash)
                                            {
                                                instructionsToAdd.Add($"CreateRefImage(\"{de.Value}\",\"{de.Key}\", \" \");");
                                                instructionsToAdd.Add("RemoveColumns(\"" + de.Value + "\");");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged only at debug level. The out arrays keep whatever was added
                // before the exception.
                LogHelper.WriteDebug(LogSubjects.Application, exc.Message);
            }
        }

        /// <summary>
        /// Adds one LeftJoin for each visible generic attribute column. A column qualifies when
        /// there is no selection or when the selection holds a matching attribute column for the
        /// current stereotype. The join filters on owner, attribute name and a Base value prefixed
        /// with the GENERICATTRIBUTE class id.
        /// </summary>
        private void HandleGenericAttributesAQL(AlfaClass aWBClass, AlfaQueryPropArray selectedProps, ref AlfaStrArray joinsToAdd, string fullClassName = "")
        {
            if (aWBClass is null)
            {
                return;
            }
            if (string.IsNullOrEmpty(fullClassName))
            {
                fullClassName = Def.ClassName;
            }
            var gaClass = MS.FindClassByName("GENERICATTRIBUTE");
            AlfaQueryPropArray visibleColumns = GetVisibleColumnsByCurrentPerspective(fullClassName);
            for (int i = 0; i < visibleColumns?.Count; i++)
            {
                AlfaQueryProperty col = visibleColumns[i];
                // Only config property entries are considered. Other visible columns are skipped
                // whatever their type.
                if (col is AlfaDataWorkbencConfigProperty config)
                {
                    if (col.Type != "GenericAttribute")
                    {
                        continue;
                    }
                    if (selectedProps == null ||
                        GetFirstGenericAttributeColumn(selectedProps,
                            config.GenericAttributeName, GetStereotype()) is not null)
                    {
                        var printName = config.GenericAttributeName;
                        joinsToAdd.Add($"LeftJoin {col.ClassName} AS {col.ClassAlias} ON ( AND {col.ClassAlias}.Owner = {aWBClass.Name}.REFSTR {col.ClassAlias}.Name = '{printName}' {col.ClassAlias}.Base LIKE '{gaClass.Id}-%' ) ");
                    }
                }
            }
        }

        /// <summary>
        /// The result is keyed first by generic attribute name and then by stereotype, which is how
        /// the portfolio query reads it.
        /// </summary>
        public Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> GetAvailableGenericAttributes(string aClassStName = "")
        {
            return _configurationHelper.GetAvailableGenericAttributes(aClassStName);
        }

        /// <summary>
        /// The name is resolved entirely by the configuration helper.
        /// </summary>
        public string GetCurrentGenericAttributeName(string aName)
        {
            return _configurationHelper.GetGenericAttributeName(aName);
        }

        /// <summary>
        /// Returns false when the definition is invalid, or when the helper returns null or an
        /// empty dictionary.
        /// </summary>
        public bool GenericAttributesVisible()
        {
            if (!Def.IsValid())
            {
                return false;
            }
            return GetAvailableGenericAttributes()?.Count > 0;
        }

        /// <summary>
        /// Builds the query text with GetQuery, then parses it with the parser chosen for that text
        /// to produce an executable query object.
        /// </summary>
        public AlfaSqlQuery PrepareAQLForDataSet(AlfaRefArray refs, AlfaQueryPropArray selectedProps = null, bool bForKanban = false, string aClassName = "", string aStereotype = "", string hasSublevelsSubSelect = "")
        {
            var sSql = GetQuery(refs, selectedProps, bForKanban, aClassName, aStereotype, hasSublevelsSubSelect);
            AlfaSqlParser aSQLParser = AlfaSqlParser.GetParser(sSql, MS);
            return aSQLParser.CreateQuery(sSql);
        }

        #endregion
    }
}
