using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.AlfaDataSetImplementation.DataTableObjects;
using Newtonsoft.Json;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Returns the refs of the given rows whose indicators match every filter. A filter with a
        /// value requires an indicator named "evaluation type/indicator type" whose semantic value
        /// equals the filter value or ends in " - " plus that value. A filter with an empty value
        /// instead requires that no such indicator exists. All filters are combined with AND, so an
        /// object must pass every one. If no filter applies, the result is empty.
        /// </summary>
        private IEnumerable<AlfaReference> RowRefsByIndicatorFilters(string filterToReplaceTag, IEnumerable<KeyValuePair<string, string>> indFiltersToApply, IEnumerable<AlfaDataSetRow> rows)
        {
            string strSQL = " SELECT A.REFSTR\r\n" +
                                     "FROM " + GetClass().TechName + " A\r\n" +
                                     " WHERE " + filterToReplaceTag + " \r\n";
            string innerWhere = "";
            AlfaStrArray strArrFilterItems = new AlfaStrArray();
            foreach (KeyValuePair<string, string> obj1 in indFiltersToApply)
            {
                // Empty values are skipped here and handled by the NOT EXISTS loop below, so one
                // filter never ends up in both parts.
                if (string.IsNullOrEmpty(obj1.Value)) continue;
                if (!string.IsNullOrEmpty(innerWhere))
                    innerWhere = innerWhere + " AND ";

                innerWhere = innerWhere + " EXISTS (SELECT 1 FROM INDICATOR I, INDICATORTYPE IT, EVALUATIONTYPE ET \r\n";
                innerWhere = innerWhere + "    WHERE A.REFSTR = I.OBJECT AND I.INDICATORTYPE = IT.REFSTR AND I.EVALUATIONTYPE = ET.REFSTR  \r\n";
                // Indicators are matched by the joined name "ET.NAME/IT.NAME", so a filter key
                // must use that same form. Single quotes are doubled so the key stays inside the
                // SQL string literal.
                innerWhere = innerWhere + " AND CONCAT(CONCAT(ET.NAME,'/'),IT.NAME) = '" + obj1.Key.Replace("'","''") + "' ";
                // The LIKE branch also matches values stored with a prefix. For example, the
                // filter "High" matches both "High" and "2 - High".
                innerWhere = innerWhere + $" AND ( I.SEMANTICVALUE = '{obj1.Value.Replace("'", "''")}' OR I.SEMANTICVALUE LIKE '% - {obj1.Value.Replace("'", "''")}') ";
                innerWhere += " ) ";
            }
            if (!string.IsNullOrEmpty(innerWhere))
            {
                // Wrapping the ANDed EXISTS clauses in parentheses keeps them as one condition
                // when they replace the placeholder tag.
                innerWhere = " (" + innerWhere + ") ";
                strSQL = strSQL.Replace(filterToReplaceTag, innerWhere);
            }
            else
            {
                // With no valued filters, the base query is dropped, so the first NOT EXISTS query
                // below starts the statement instead of being INTERSECTed with an unfilled
                // placeholder.
                strSQL = "";
            }

            foreach (KeyValuePair<string, string> obj1 in indFiltersToApply)
            {
                if (!string.IsNullOrEmpty(obj1.Value)) continue;
                string strSQLNotExistsIndicator = $" SELECT A.REFSTR\r\n" +
                                                  $"FROM {GetClass().TechName} A \r\n" +
                                               $"WHERE NOT EXISTS (SELECT 1 FROM INDICATOR I, INDICATORTYPE IT, EVALUATIONTYPE ET WHERE I.OBJECT = A.REFSTR AND I.INDICATORTYPE = IT.REFSTR AND I.EVALUATIONTYPE = ET.REFSTR AND CONCAT(CONCAT(ET.NAME,'/'),IT.NAME) = '{obj1.Key.Replace("'", "''")}') \r\n";
                // INTERSECT keeps only objects that pass every filter, which is the same as AND
                // across the separate SELECTs.
                if (!string.IsNullOrEmpty(strSQL)) strSQL = strSQL + " INTERSECT \r\n";
                strSQL = strSQL + strSQLNotExistsIndicator;
            }

            // Filters by row refs to keep the number of filtered rows as low as possible
            if (!string.IsNullOrEmpty(strSQL))
            {
                strSQL = " SELECT TMP.REFSTR FROM ( " + strSQL + ") TMP ";
                // Each row adds one "TMP.REFSTR = ref" term joined by OR, so the query text grows
                // with the number of rows. If there are no rows, no WHERE is added and every
                // matching object of the class is returned.
                string innerWhereForRefs = string.Join(" OR ", rows.Select(row => $"TMP.REFSTR = {row.Reference.ToSqlString()}\r\n"));

                if (!string.IsNullOrEmpty(innerWhereForRefs))
                {
                    innerWhereForRefs = " (" + innerWhereForRefs + ") ";
                    strSQL = strSQL + " WHERE " + innerWhereForRefs + " \r\n";
                }
                var dtbl = MS.GetDataSetSql(strSQL);
                // Column 0 holds REFSTR, the only column selected by the outer query.
                return dtbl.Rows.Select(row => row.GetReference(0));
            }

            return Enumerable.Empty<AlfaReference>();
        }

        /// <summary>
        /// Works like the indicator filter, but on generic attributes. The translated "not apply"
        /// text marks a filter that requires the attribute to be absent. Any other value, including
        /// null (treated as an empty string), must equal G.A_VALUE exactly. Only attributes with a
        /// non-null BASE are considered, both when matching and when checking for absence.
        /// </summary>
        private IEnumerable<AlfaReference> RowRefsByGAFilters(string filterToReplaceTag, IEnumerable<KeyValuePair<string, string>> gaFiltersToApply, IEnumerable<AlfaDataSetRow> rows)
        {
            string strSQL = " SELECT A.REFSTR\r\n" +
                                     "FROM " + GetClass().TechName + " A \r\n" +
                                     "WHERE " + filterToReplaceTag + "\r\n";
            string innerWhere = "";
            AlfaStrArray strArrFilterItems = new AlfaStrArray();
            foreach (KeyValuePair<string, string> obj1 in gaFiltersToApply)
            {
                // This test compares against the translated text, so the filter values must come
                // in the current UI language or they will be treated as literal values.
                if (obj1.Value != Tr.Translate(AlfaUIControlTexts.NotApply_446))
                {
                    if (!string.IsNullOrEmpty(innerWhere))
                        innerWhere = innerWhere + " AND ";
                    innerWhere = innerWhere + " EXISTS (SELECT 1 FROM GENERICATTRIBUTE G WHERE A.REFSTR = G.OWNER \r\n";
                    innerWhere = innerWhere + " AND G.NAME = '" + obj1.Key.Replace("'", "''") + "' ";
                    innerWhere = innerWhere + " AND G.A_VALUE = '" + (obj1.Value ?? "").Replace("'", "''") + "' ";
                    innerWhere += " AND G.BASE IS NOT NULL ";
                    innerWhere += " ) ";
                }
            }

            if (!string.IsNullOrEmpty(innerWhere))
            {
                innerWhere = " (" + innerWhere + ") ";

                strSQL = strSQL.Replace(filterToReplaceTag, innerWhere);
            }
            else
            {
                strSQL = "";
            }

            foreach (KeyValuePair<string, string> obj1 in gaFiltersToApply)
            {
                if (obj1.Value == Tr.Translate(AlfaUIControlTexts.NotApply_446))
                {
                    string strSQLNotExistsGA = $" SELECT A.REFSTR\r\n" +
                                               $"FROM {GetClass().TechName} A \r\n" +
                                               $"WHERE NOT EXISTS (SELECT 1 FROM GENERICATTRIBUTE G WHERE G.OWNER = A.REFSTR AND G.BASE IS NOT NULL AND G.NAME = '{obj1.Key.Replace("'", "''")}') \r\n";
                    if (!string.IsNullOrEmpty(strSQL)) strSQL = strSQL + " INTERSECT \r\n";
                    strSQL = strSQL + strSQLNotExistsGA;
                }
            }

            // Filters by row refs to keep the number of filtered rows as low as possible
            if (!string.IsNullOrEmpty(strSQL))
            {
                strSQL = " SELECT TMP.REFSTR FROM ( " + strSQL + ") TMP ";
                string innerWhereForRefs = string.Join(" OR ", rows.Select(row => $"TMP.REFSTR = {row.Reference.ToSqlString()}\r\n"));

                if (!string.IsNullOrEmpty(innerWhereForRefs))
                {
                    innerWhereForRefs = " (" + innerWhereForRefs + ") ";
                    strSQL = strSQL + " WHERE " + innerWhereForRefs + " \r\n";
                }
                var dtbl = MS.GetDataSetSql(strSQL);
                return dtbl.Rows.Select(row => row.GetReference(0));
            }

            return Enumerable.Empty<AlfaReference>();
        }

        /// <summary>
        /// Works like the indicator filter, but on roles. A value must match the responsible party,
        /// either as an org unit name or as a person's "NAME FIRSTNAME". The translated
        /// "Unassigned" text requires that the object has no role of that role type at all.
        /// </summary>
        private IEnumerable<AlfaReference> RowRefsByRoleFilters(string filterToReplaceTag, IEnumerable<KeyValuePair<string, string>> roleFiltersToApply, IEnumerable<AlfaDataSetRow> rows)
        {
            string strSQL = " SELECT A.REFSTR\r\n" +
                                     "FROM " + GetClass().TechName + " A \r\n" +
                                     "WHERE " + filterToReplaceTag + "\r\n";
            string innerWhere = "";
            AlfaStrArray strArrFilterItems = new AlfaStrArray();
            foreach (KeyValuePair<string, string> obj1 in roleFiltersToApply)
            {
                if (obj1.Value != Tr.Translate("Unassigned"))
                {
                    if (!string.IsNullOrEmpty(innerWhere))
                        innerWhere = innerWhere + " AND ";
                    innerWhere = innerWhere + " EXISTS ( SELECT 1 FROM ROLE R, ROLETYPE RT WHERE R.OBJECT = A.REFSTR AND RT.REFSTR = R.ROLETYPE ";
                    innerWhere = innerWhere + " AND RT.NAME = '" + obj1.Key.Replace("'", "''") + "' ";
                    innerWhere += " AND ( ";
                    innerWhere = innerWhere + "  EXISTS (SELECT 1 FROM ORGAUNIT O WHERE O.NAME = '" + obj1.Value.Replace("'", "''") + "' AND O.REFSTR = R.RESPONSIBLE) ";
                    innerWhere += "  OR ";
                    // A person is matched on surname, then one space, then first name. The filter
                    // text must use exactly that order and spacing.
                    innerWhere = innerWhere + "  EXISTS (SELECT 1 FROM PERSON P WHERE CONCAT(CONCAT(P.NAME,' '), P.FIRSTNAME) = '" + obj1.Value.Replace("'", "''") + "' AND P.REFSTR = R.RESPONSIBLE) ";
                    innerWhere += "  ) ";
                    innerWhere += " ) ";
                }
            }

            if (!string.IsNullOrEmpty(innerWhere))
            {
                innerWhere = " (" + innerWhere + ") ";

                strSQL = strSQL.Replace(filterToReplaceTag, innerWhere);
            }
            else
            {
                strSQL = "";
            }

            foreach (KeyValuePair<string, string> obj1 in roleFiltersToApply)
            {
                if (obj1.Value == Tr.Translate("Unassigned"))
                {
                    string strSQLNotExistsRole = $" SELECT A.REFSTR\r\n" +
                                               $"FROM {GetClass().TechName} A \r\n" +
                                               $"WHERE NOT EXISTS (SELECT 1 FROM ROLE R, ROLETYPE RT WHERE R.OBJECT = A.REFSTR AND RT.REFSTR = R.ROLETYPE AND RT.NAME = '{obj1.Key.Replace("'", "''")}') \r\n";
                    if (!string.IsNullOrEmpty(strSQL)) strSQL = strSQL + " INTERSECT \r\n";
                    strSQL = strSQL + strSQLNotExistsRole;
                }
            }

            // Filters by row refs to keep the number of filtered rows as low as possible
            if (!string.IsNullOrEmpty(strSQL))
            {
                strSQL = " SELECT TMP.REFSTR FROM ( " + strSQL + ") TMP ";
                string innerWhereForRefs = string.Join(" OR ", rows.Select(row => $"TMP.REFSTR = {row.Reference.ToSqlString()}\r\n"));
                
                if (!string.IsNullOrEmpty(innerWhereForRefs))
                {
                    innerWhereForRefs = " (" + innerWhereForRefs + ") ";
                    strSQL = strSQL + " WHERE " + innerWhereForRefs + " \r\n";
                }
                var dtbl = MS.GetDataSetSql(strSQL);
                return dtbl.Rows.Select(row => row.GetReference(0));
            }

            return Enumerable.Empty<AlfaReference>();
        }

        // Returns a dataset with all the items belonging to the data workbench. The first column is the reference
        // and the rest of the columns are its visible properties
        //
        // Si aClassName (y por lo tanto aStereotype) son vacíos, el query de la misma DWB ya considerará la clase root (o de
        // que dependa la DWB y su estereotipo). Esto es así porque el primer call en el flujo normal va con parámetros vacíos
        // SIN CONSIDERAR si se está en modo multilevels o no. Lo he hecho así para mantener compatibilidad con el comportamiento anterior
        // que solo consideraba DWB "simples", i.e. de referencia a un objeto concreto. Ahora la cosa cambia conceptualmente.
        // Ya que ahora en una DWB multilevel, solo la entrada en root con este parámetro vacío tiene que usar la def de DWB root.
        private AlfaDataSet GetSecondaryDataSet(AlfaRefArray refs, string aClassName = "", string aStereotype = "", AlfaReference parentRef = null)
        {
            // The empty last argument is passed on unchanged to the semantic handler.
            return _semanticHandler.GetSecondaryDataSet(refs, aClassName, aStereotype, parentRef, "");
        }

        /// <summary>
        /// Builds the table dataset on a fresh workbench using the Dataworkbench perspective. If
        /// refsToLoad is non-empty, those refs are reused and the main query is not run. On any
        /// exception, the error is logged, MainRefs on this instance is cleared, and an empty
        /// dataset is returned. The main table refs are always deleted in the finally block.
        /// </summary>
        public AlfaDataSet GetTableVisualizationDataSet(AlfaPresentationObject po, AlfaRefArray refsToLoad = null, bool bIncludeObjectNavigationColumnID = true)
        {
            try
            {
                // The workbench counts as hosted by the display manager whenever the view's
                // hosting item type is anything other than None.
                bool bFromDataWorkbenchDispMgr = po.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                AlfaDataWorkbench table = new AlfaDataWorkbench(MS, Def, bFromDataWorkbenchDispMgr,"", FromCard);
                var dbCurrentPersp = table.GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
                // The perspective is both set through the method and assigned to the property.
                table.SetCurrentPerspective(dbCurrentPersp);
                table.CurrentPerspective = dbCurrentPersp;

                AlfaRefArray refs = null;
                
                // If there already is a set of refs (coming back from a save request by the user), we use them.
                // If not, we get them from the main dataset
                if (refsToLoad != null && refsToLoad.Count > 0)
                {
                    refs = refsToLoad;
                    table.MainRefs = refsToLoad;
                }
                else
                {
                    table.GetMainDataset(po);
                    refs = new AlfaRefArray(table.MainRefs);
                }
                
                string clName = table.GetClass()?.Name;
                string stereotype = table.GetStereotype();
                AlfaDataSet data = table.GetSecondaryDataSet(refs, clName, stereotype);

                table.GetClass();

                var editionManager = new DataWorkbenchEditionManager(MS.Context, table);
                // The edition manager receives the key "class" or "class:stereotype". The colon is
                // added only when a stereotype exists.
                string clNameAndStereo = string.IsNullOrEmpty(stereotype) ? clName : clName + ":" + stereotype;
                editionManager.CreateCellInfo(data,true, clNameAndStereo);

                // If mustSave, we need the object refs in the result, in a column called c_object.
                // This is a hack to resolve some deleting operations of a field based search in the table screen
                if (bIncludeObjectNavigationColumnID)
                {
                    // c_object is added after the cell info is created, so CreateCellInfo does not
                    // cover it. Its column info is created separately on the next line.
                    data.AddColumn("c_object", AlfaValueType.Reference);
                    data.Info.CreateColInfo("c_object", data.GetColIndex("c_object"));
                }
                return data;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Data, ex.Message, ex);
                MainRefs = new AlfaRefArray();
                return new AlfaDataSet();
            }
            finally
            {
                // The set of loaded DB refs (not the ones loaded from other refs copying refs)
                // are saved to allow returning them to the dwb screen if the user saves
                DeleteMainTableRefs();
            }
        }

        /// <summary>
        ///     we build hash tables with the query props of the columns to avoid going trough the whole header
        ///     array in every row shown
        /// </summary>
        public Hashtable GetFinalColumnCaptions(AlfaQueryPropArray propArray)
        {
            Hashtable allCaptionsHash = new Hashtable();
            // Indicators, roles and generic attributes are each keyed by ClassName + ClassAlias +
            // Name. The same key must be built when looking a property up in
            // GetTranslatedQueryPropTexts.
            AlfaQueryPropArray allIndicators = GetIndicators(true, "");
            Hashtable allIndicatorsHash = new Hashtable();
            for (int i = 0; i < allIndicators.Count; i++)
            {
                AlfaQueryProperty prop = allIndicators[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allIndicatorsHash[queryPropID] = prop;
            }

            AlfaQueryPropArray allRoles = GetRoles(true, "");
            Hashtable allRolesHash = new Hashtable();
            for (int i = 0; i < allRoles.Count; i++)
            {
                AlfaQueryProperty prop = allRoles[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allRolesHash[queryPropID] = prop;
            }

            Hashtable allGAHash = new Hashtable();
            AlfaQueryPropArray allGAs = GetGenericAttributes("");
            for (int i = 0; i < allGAs.Count; i++)
            {
                AlfaQueryProperty prop = allGAs[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allGAHash[queryPropID] = prop;
            }
            
            // For every property to show, we find it into the indicator and role lists to read from there
            // the translated name and unit of indicators and the translated name of the roles. Properties
            // and GA's have a name from the config which is always translated (multimessage is used there in current models)
            for (int i = 0; i < propArray.Count; i++)
            {
                AlfaQueryProperty queryProp = propArray[i];
                var propTexts = GetTranslatedQueryPropTexts(allIndicatorsHash, allRolesHash, allGAHash, queryProp);
                string showName = propTexts.Item1;
                string hint = propTexts.Item2;
                string columnFieldName = propTexts.Item3;

                // Properties that GetTranslatedQueryPropTexts could not resolve return all nulls,
                // so they add no caption entry.
                if (showName != null || hint != null || !string.IsNullOrEmpty(columnFieldName))
                {
                    DataWorkbenchColumnTexts dwg = new DataWorkbenchColumnTexts();
                    dwg.ShowName = showName;
                    dwg.Hint = hint;
                    // Keys are column field names such as "Class.Name", or "Alias.Name" for
                    // generic attributes. A later property with the same field name overwrites the
                    // earlier entry.
                    allCaptionsHash[columnFieldName] = dwg;
                }
            }
            return allCaptionsHash;
        }

        /// <summary>
        ///  builds a map from the incoming indicators/roles/properties (the ones that make the dataset) to the
        ///  translated ShowName. This translated name is useful for the labels in the column headers
        /// </summary>
        public Hashtable GetTranslatedShowNames(AlfaQueryPropArray props)
        {
            Hashtable translatedHash = new Hashtable();
            AlfaQueryPropArray allIndicators = GetIndicators(true, "");
            Hashtable allIndicatorsHash = new Hashtable();
            for (int i = 0; i < allIndicators.Count; i++)
            {
                AlfaQueryProperty prop = allIndicators[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allIndicatorsHash[queryPropID] = prop;
            }

            AlfaQueryPropArray allRoles = GetRoles(true, "");
            Hashtable allRolesHash = new Hashtable();
            for (int i = 0; i < allRoles.Count; i++)
            {
                AlfaQueryProperty prop = allRoles[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allRolesHash[queryPropID] = prop;
            }

            Hashtable allGAHash = new Hashtable();
            AlfaQueryPropArray allGAs = GetGenericAttributes("");
            for (int i = 0; i < allGAs.Count; i++)
            {
                AlfaQueryProperty prop = allGAs[i];
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                allGAHash[queryPropID] = prop;
            }
            
            // For every property to show, we find it into the indicator and role lists to read from there
            // the translated name and unit of indicators and the translated name of the roles. Properties
            // and GA's have a name from the config which is always translated (multimessage is used there in current models)
            for (int i = 0; i < props.Count; i++)
            {
                var aux2 = GetTranslatedQueryPropTexts(allIndicatorsHash, allRolesHash, allGAHash, props[i]);
                string showName = aux2.Item1;

                // The key is the query property object itself. When a property cannot be resolved,
                // it is still stored, with a null value.
                translatedHash[props[i]] = showName;
            }
            return translatedHash;
        }

        
        /// <summary>
        /// Returns (show name, hint, column field name). It returns (null, null, null) when a
        /// generic attribute, role or indicator is missing from its lookup table.
        /// </summary>
        private (string, string, string) GetTranslatedQueryPropTexts(Hashtable allIndicatorsHash, Hashtable allRolesHash, Hashtable allGAHash, AlfaQueryProperty aProp)
        {
            var prop = aProp;

            // Default values (no translation needed, propertyShowNames are already translated)
            // In this case, the columnFieldName will be the internal "table name" in lowercase,
            // used in html, and in the .NET visualziation that is represented as a GridColumn and GridBand
            string columnFieldName = prop.ClassName + "." + prop.Name;
            if (prop.Type == "GenericAttribute")
            {
                // Generic attribute columns are keyed by class alias rather than class name.
                columnFieldName = prop.ClassAlias + "." + prop.Name;
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;

                // Un generic attribute puede existir realmente en base de datos pero puede haberse cambiado el nombre en la definición de la DWB.
                // Entonces lo que nos viene del promise es el nombre antiguo y no le encontramos el queryprop y contamos el necessitando buscarlo por el DB ref.
                AlfaDataWorkbencConfigProperty queryProp = (AlfaDataWorkbencConfigProperty)allGAHash[queryPropID];
                if (queryProp == null)
                    return (null, null, null);
                // The name is resolved from the stored attribute name, so a renamed attribute
                // shows its current name.
                var gaName = GetCurrentGenericAttributeName(queryProp.GenericAttributeName);
                DataWorkbenchColumnTexts dwg = new DataWorkbenchColumnTexts();
                dwg.ShowName = gaName;
                dwg.Hint = gaName;
                return (dwg.ShowName, dwg.Hint, columnFieldName);
            }
            if (prop.Type == "RoleType")
            {
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                AlfaQueryProperty queryProp = (AlfaQueryProperty)allRolesHash[queryPropID];
                if (queryProp == null)
                    return (null,null,null);
                DataWorkbenchColumnTexts dwg = new DataWorkbenchColumnTexts();
                dwg.ShowName = queryProp.ShowName;
                dwg.Hint = queryProp.ShowName;
                return (dwg.ShowName, dwg.Hint, columnFieldName);
            }
            if (prop.Type == "Indicator")
            {
                string queryPropID = prop.ClassName + prop.ClassAlias + prop.Name;
                AlfaQueryProperty queryProp = (AlfaQueryProperty)allIndicatorsHash[queryPropID];
                if (queryProp == null)
                    return (null, null, null);
                DataWorkbenchColumnTexts dwg = new DataWorkbenchColumnTexts();
                var measureStr = queryProp.MeasurmentUnitDisplay;
                dwg.Hint = queryProp.ShowName + measureStr;

                // Indicators' showname will only be the name of the indicator. E.g: Level 1: "SIS_LEFT_A - measurement", Level 2: "A - measurement", The full hierarchical name can be seen in the hint (tooltip)
                var splittedShowName = queryProp.ShowName.Split("/");
                var showName = queryProp.ShowName;
                if (splittedShowName.Length > 1)
                    showName = splittedShowName[1];

                dwg.ShowName = showName + measureStr;

                return (dwg.ShowName, dwg.Hint, columnFieldName);
            }

            // Any other query property uses the translated showname of the query.
            // Text and hint hold the same translated value
            DataWorkbenchColumnTexts dwg2 = new DataWorkbenchColumnTexts();
            // Other property types are translated here, while roles and indicators use the
            // ShowName already held in their lookup tables.
            dwg2.ShowName = Tr.TranslateMM(prop.ShowName);
            dwg2.Hint = Tr.TranslateMM(prop.ShowName);
            return (dwg2.ShowName, dwg2.Hint, columnFieldName);
        }

        /// <summary>
        /// With all of the APPLY(GENERICATTRIBUTE) we have holes in the sampling data set, because the hidden columns (not belonging to the visibility of the perspective)
        /// are translated into a NULL indicator.
        /// It is detrimental for performance to have this columns in the DataWorkbench query since visibitility is performed on DevExpress portion.
        /// The solution is to eliminate from the joins/APPLY the columns not belonging to the visibility.
        /// </summary>
        /// <param name="shapingParams"></param>
        /// <param name="bUseFunctions"></param>
        /// <returns></returns>
        internal (int, AlfaRefArray, AlfaDataSet) GetDataSetFromDBObjects(DatasetDataDemandParameters shapingParams, bool bUseFunctions=true)
        {
            try
            {
                DataTableObjects tableObjects = new DataTableObjects(MS, bUseFunctions);

                AlfaPropertyArray props = new AlfaPropertyArray();
                List<string> roleNames = new List<string>();
                List<string> gaNames = new List<string>();
                List<string> indicatorNames = new List<string>();
                // Only columns visible in the current perspective become joins, so hidden columns
                // add no cost to the query.
                AlfaQueryPropArray visibleProps = GetVisibleColumnsByCurrentPerspective(null);
                foreach (var visibleProp in visibleProps)
                {
                    if (visibleProp.Type == "Property")
                    {
                        var objProperty = visibleProp.GetProperty(MS);
                        if (objProperty != null) props.Add(objProperty);
                    }
                    else if (visibleProp.Type == "RoleType")
                    {
                        roleNames.Add(visibleProp.Name);
                    }
                    else if (visibleProp.Type == "Indicator")
                    {
                        indicatorNames.Add(visibleProp.Name);
                    }
                    else if (visibleProp.Type == "GenericAttribute")
                    {
                        var ga = visibleProp as AlfaDataWorkbencConfigProperty;
                        // This cast assumes every generic attribute column is a
                        // TorlafenDataWorkbencConfigProperty.
                        gaNames.Add(ga.GenericAttributeName);
                    }
                }

                // Se pasan los visibleProps para que se filtren las columnas no visibles.
                var dataSet = tableObjects.GetDataSet(GetClass(), GetDataQuery(), props, shapingParams, roleNames, gaNames, indicatorNames, false, true, bUseFunctions, visibleProps);
                // A null dataset returns -1 as the count. An exception returns 0. Callers can tell
                // the two apart by this value.
                if (dataSet == null)
                    return (-1, null, null);

                // Get the refs
                AlfaRefArray refs = new AlfaRefArray(dataSet.GetString(0, "REFS"), ',');
              
                // Save data refs in MainRefs only once
                this.MainRefs = refs;

                int maxRefs = refs.Count;

                // Now the str (that was already unloaded) is preloaded into the cache dataset because of the explicit
                // reference to it, so there will be no additional query
                var resultSet = tableObjects.GetDataSet(GetClass(), GetDataQuery(), props, shapingParams, roleNames, gaNames, indicatorNames, false, false, bUseFunctions, visibleProps);
                return (maxRefs, refs, resultSet);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Data, ex.Message, ex);
                return (0, null, null);
            }
        }
          
        /// <summary>
        ///     this sql queries to see if a given row has at leas one child (like /country/city hierarchy) that will help
        ///     recognize this row as expandable
        /// </summary>
        /// <param name="anObject"></param>
        /// <returns></returns>
        private string GetHasChildrenSubQueryForHierarchicalDataWorkbench(AlfaPresentationDataSet anObject)
        {
            // Only hierarchical workbenches shown in the data set perspective get a children
            // subquery. Every other case returns an empty string.
            if (Def.IsHierarchical && CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
            {
                string hasChildrenQuery = ""; // no children apply by default

                if (anObject.View.ViewDef is MultilevelDataWorkbenchViewDef multiLevelDwb)
                {
                    // On the multilevel root the current level is 0, so its children are defined
                    // by level 1.
                    int parentIndex = 0;
                    DataWorkbenchDef leafDef = multiLevelDwb.GetDataworkbenchLevelDefinition(parentIndex + 1);

                    if (leafDef != null)
                    {
                        hasChildrenQuery = leafDef.Query;
                    }
                }
                else
                {
                    LevelDataWorkbench originalLevelDataSId = anObject.View.ViewDef.OwnerTag as LevelDataWorkbench;
                    if (originalLevelDataSId != null)
                    {
                        var rootDatasId = originalLevelDataSId.GetRootDataWorkbench();
                        if (rootDatasId._viewDef is MultilevelDataWorkbenchViewDef rootDataSIdDefinition)
                        {
                            // For a nested level, the children are at level parentIndex + 2, but
                            // only if level parentIndex + 1 has a child level.
                            int parentIndex = rootDataSIdDefinition.GetLevelFromDWBName(Def.Name);
                            if (rootDataSIdDefinition.DoesLevelHaveChildLevel(parentIndex + 1))
                            {
                                DataWorkbenchDef leafDef = rootDataSIdDefinition.GetDataworkbenchLevelDefinition(parentIndex + 2);
                                if (leafDef != null)
                                {
                                    hasChildrenQuery = leafDef.Query;
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(hasChildrenQuery))
                {
                    // Wraps the child level's query so it yields one BIT column,
                    // TMP_HDWB_SUBLEVELS, that is 1 when any child row exists.
                    hasChildrenQuery = $@"
SELECT CASE WHEN EXISTS 
 ({hasChildrenQuery}) 
 THEN CAST (1 AS BIT) 
 ELSE CAST (0 AS BIT) 
 END TMP_HDWB_SUBLEVELS";
                }

                return hasChildrenQuery;
            }

            return string.Empty;
        }
    }
}
