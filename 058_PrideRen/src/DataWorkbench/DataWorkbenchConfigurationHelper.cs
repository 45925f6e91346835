/*
 * Builds the lists of columns that can be picked on a DataWorkbench configuration page for one
 * class, and rewrites a table's client-side state after the picked columns change. The class is
 * given at construction as a class name, optionally followed by a colon and a type alias.
 * Properties, indicators, roles and generic attributes are read from the model source; role and
 * indicator entries come from one lazily built dictionary, and role type descriptions come from a
 * lazily loaded RoleType query. CreateClientSideStateForTheCustomizedColumnsList builds a dataset
 * structure for the chosen columns, then AdjustClientSideStateToTheCustomizedDataSet carries
 * column states, sort order and filters over onto the new column runtime ids.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataWorkbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Провадає допоміжну роботу для конфігурування атрибутів класу чи вимірювання, які відображаються на сторінці конфігурування DataWorkbench.
    /// </summary>
    internal class DataWorkbenchConfigurationHelper
    {
        /// <summary>
        /// Model source used for every class, property, dataset and solution lookup in this helper.
        /// </summary>
        private readonly AlfaModelSource _ms;
        /// <summary>
        /// Qualified class name such as "Class" or "Class:Alias"; AlfaClass.ParseClassName splits
        /// it, and it is the default whenever an aClassStName argument is empty.
        /// </summary>
        private readonly string _classNameByDefinition;
        /// <summary>
        /// Created on first use with LazyThreadSafetyMode.None, so concurrent first access is not
        /// synchronized, unlike the two dictionaries below.
        /// </summary>
        private readonly Lazy<EvaluationManager> _evaluationManagerLazyWrapper;
        private readonly DataWorkbenchEditionManager _dataWorkbenchEditionManager;
        /// <summary>
        /// Holds a single entry keyed by _classNameByDefinition, so a lookup under any other class
        /// name finds nothing.
        /// </summary>
        private readonly Lazy<Dictionary<string, AlfaQueryPropArray>> _rolesAndIndicatorsEntries;
        /// <summary>
        /// Role type Name to Description, filled once from the RoleType table on first use by
        /// GetRoleTypeDescription.
        /// </summary>
        private readonly Lazy<Dictionary<string, string>> _roleTypesDescriptionsHash;



        /// <summary>
        /// Only stores arguments and sets up the lazy values; no query runs until one of them is
        /// first read.
        /// </summary>
        internal DataWorkbenchConfigurationHelper(AlfaModelSource ms, string classNameByDefinition)
        {
            this._ms = ms;
            _classNameByDefinition = classNameByDefinition;
            _evaluationManagerLazyWrapper = new Lazy<EvaluationManager>(() => new EvaluationManager(ms.Context), LazyThreadSafetyMode.None);
            _rolesAndIndicatorsEntries = new Lazy<Dictionary<string, AlfaQueryPropArray>>(() => {
                Dictionary<string, AlfaQueryPropArray> d = new Dictionary<string, AlfaQueryPropArray>();
                // The alias part is passed on so the extra entries match the aliased type.
                var (stClassName, stTypeAlias) = AlfaClass.ParseClassName(_classNameByDefinition);
                AlfaClass c = ms.FindClassByName(stClassName);
                var shPropsFilter = new AlfaQueryShowPropsFilterEx();
                // One call returns both role and indicator entries; GetRolesImpl and
                // GetIndicatorsImpl later pick them apart by Type.
                AlfaQueryPropArray entr = shPropsFilter.GetAdditionalEntries(ms, c, string.Empty, stTypeAlias);
                // Keyed by the full qualified name, not by the bare class name parsed above.
                d[_classNameByDefinition] = entr;
                return d;
            }, LazyThreadSafetyMode.ExecutionAndPublication);
            _roleTypesDescriptionsHash = new Lazy<Dictionary<string, string>>(() => {
                AlfaSql sqlRoleTypes = new AlfaSql("RoleType", "Name,Description");
                AlfaDataSet dsRoleTypes = ms.GetDataSet(sqlRoleTypes);
                int keyColIndex = dsRoleTypes.GetColIndex("Name");
                int valColIndex = dsRoleTypes.GetColIndex("Description");
                // ToDictionary throws if two RoleType rows share the same Name.
                return dsRoleTypes.Rows.ToDictionary(row => row.GetString(keyColIndex), row => row.GetString(valColIndex));
            }, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        private EvaluationManager _evaluationManager => _evaluationManagerLazyWrapper.Value ;



        /// <summary>
        /// Resolves the class part of the definition name; the type alias is parsed but not used.
        /// </summary>
        internal AlfaClass GetClass()
        {
            var (stClassName, stTypeAlias) = AlfaClass.ParseClassName(_classNameByDefinition);
            AlfaClass c = _ms.FindClassByName(stClassName);
            return c;
        }


        /// <summary>
        /// Wrapping the lazy iterator in an array makes the whole enumeration run here rather than
        /// later.
        /// </summary>
        internal AlfaQueryPropArray GetProperties(bool bOnlyDefault, Func<string, AlfaClassSettings> getClassSettingsByQualifiedClassName, bool bTranslate = true, string aClassStName = null)
        {
            return new AlfaQueryPropArray(GetPropertiesImpl(bOnlyDefault, getClassSettingsByQualifiedClassName, bTranslate, aClassStName));
        }


        /// <summary>
        /// Indicator columns for the definition class, or for aClassStName when it is given.
        /// </summary>
        internal AlfaQueryPropArray GetIndicators(bool bTranslateInstances, string aClassStName = "")
        {
            return new AlfaQueryPropArray(GetIndicatorsImpl(bTranslateInstances, aClassStName));
        }


        /// <summary>
        /// Picks the tooltip source from the entry's Type; an unknown Type or a failed lookup
        /// leaves the empty string.
        /// </summary>
        internal string GetQueryPropertyHint(AlfaQueryProperty aProp)
        {
            string hint = "";

            if (aProp.Type == "Property")
            {
                AlfaProperty aProperty = aProp.GetProperty(_ms);
                if (aProperty != null)
                {
                    string fullClassName = _classNameByDefinition;
                    string stClassName = "";
                    // Example: definition "Order:Sale" with a property from "Order" uses
                    // "Order:Sale", so the hint is looked up for the aliased type; a property from
                    // another class uses that class name.
                    if (fullClassName == aProp.ClassName || fullClassName.StartsWith(aProp.ClassName + ":"))
                        stClassName = fullClassName;
                    else
                        stClassName = aProp.ClassName;
                    hint = _ms.Solution.GetClassPropertyHint(stClassName, aProperty.Name);
                }
            }
            else if (aProp.Type == "RoleType")
            {
                // Empty description leaves the hint empty.
                string roleTypeDesc = GetRoleTypeDescription(aProp.Name);
                if (!string.IsNullOrEmpty(roleTypeDesc))
                    hint = roleTypeDesc;
            }
            else if (aProp.Type == "Indicator")
            {

                // Indicator hints come from the Comments of the indicator type found by the
                // entry's reference.
                IndicatorType indType = _evaluationManager.GetIndicatorType(aProp.Reference);
                if (indType != null && !string.IsNullOrEmpty(indType.Comments))
                    hint = indType.Comments;
            }

            return hint;
        }


        /// <summary>
        /// Role columns for the definition class, or for aClassStName when it is given.
        /// </summary>
        internal AlfaQueryPropArray GetRoles(bool bTranslateInstances, string aClassStName = "")
        {
            return new AlfaQueryPropArray(GetRolesImpl(bTranslateInstances, aClassStName));
        }

        // повертає перекладену назву головного атрибута із сімейства з цим іменем, або саме ім'я
        internal string GetGenericAttributeName(string aName)
        {

            // Uses the definition class, because no class name is passed.
            if (GetAvailableGenericAttributes().TryGetValue(aName, out var attrFromDict))
            {
                // The first stereotype entry of the family stands for the whole family.
                GenericAttribute headAttr = GetFirstGenericAttributeFromStereotypeDictionary(attrFromDict);
                // A known family with no attributes yields an empty string, not aName.
                if (headAttr is null) { return ""; }
                if (headAttr.NameTranslations != null)
                {
                   // Only a translation for the current culture's LCID that is defined replaces
                   // the name.
                   var tr = headAttr.NameTranslations.FindByCulture(_ms.CurrentCulture.LCID);
                    if(tr != null && tr.Defined() )
                        aName = tr.Datum;
                  
                }
            }

            return aName;
        }
      



       

        /// <summary>
        /// With no stereotype the first key in enumeration order is used; an empty dictionary or an
        /// unknown stereotype gives null.
        /// </summary>
        internal GenericAttributeDataWorkbench GetFirstGenericAttributeFromStereotypeDictionary(Dictionary<string, GenericAttributeDataWorkbench> dict, string stereotype = null)
        {
            string? key = stereotype ?? dict.Keys.FirstOrDefault();
            if (key == null)
                return null;

            if (dict.TryGetValue(key, out var value))
                return value;

            return null;
        }

        /// <summary>
        /// Order of the result is properties (all of them, translated), then indicators, roles and
        /// generic attributes, each resolved for the same class name.
        /// </summary>
        internal AlfaQueryPropArray AllAvailableColumns(bool bTranslateInstances, Func<string, AlfaClassSettings> getClassSettingsByQualifiedClassName, string aClassStName = "")
        {
            return new AlfaQueryPropArray(GetPropertiesImpl(false, getClassSettingsByQualifiedClassName, true, aClassStName: aClassStName)
                .Concat(GetIndicatorsImpl(bTranslateInstances, aClassStName))
                .Concat(GetRolesImpl(bTranslateInstances, aClassStName))
                .Concat(GetGenericAttributesImpl(aClassStName)));
        }


        /// <summary>
        /// Отримати перелік Generic атрибутів класу/вимірювання.
        /// </summary>
        /// <returns>Перелік атрибутів у вигляді масиву об'єктів TorlafenQueryProperty.</returns>
        internal AlfaQueryPropArray GetGenericAttributes(string aClassStName = "")
        {
            // Same entries as the generic attribute part of AllAvailableColumns.
            return new AlfaQueryPropArray(GetGenericAttributesImpl(aClassStName));
        }



        /// <summary>
        /// Returns attribute family name mapped to stereotype mapped to attribute; stays an empty
        /// dictionary when the class cannot be resolved.
        /// </summary>
        internal Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> GetAvailableGenericAttributes(string aClassStName = "")
        {
            Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> dict = new();
            AlfaClass aClass = null;
            string? aTypeName = ""; ;
            if (string.IsNullOrEmpty(aClassStName))
            {
                aClass = this.GetClass();
                // Item2 is the type alias part of the definition name.
                aTypeName = AlfaClass.ParseClassName(_classNameByDefinition).Item2;
            }
            else
            {
                var (stClassName, stTypeAlias) = AlfaClass.ParseClassName(aClassStName);
                aTypeName = stTypeAlias;
                aClass = _ms.FindClassByName(stClassName);
            }

            if (aClass != null)
            {
                // An empty alias is passed on as null.
                if (string.IsNullOrEmpty(aTypeName))
                    aTypeName = null;

                dict = GenericAttributeClassConfigurationManager.ReadClassConfiguration(_ms, aClass, aTypeName);
            }

            return dict;
        }


        /// <summary>
        /// Формує структуру набору даних для запиту DataWorkbench по переданих колонках, разом з описом колонок.
        /// </summary>
        internal AlfaDataSet CreateDataWorkbenchDataSetStructure(IEnumerable<AlfaQueryProperty> columnsList)
        {
            // A throwaway workbench definition is built only to reuse its query preparation for
            // the chosen columns.
            var dwDef = new DataWorkbenchDef()
            {
                ClassName = _classNameByDefinition,
            };
            AlfaDataWorkbench dw = new AlfaDataWorkbench(_ms, dwDef, false, "", false);
            // The chosen columns become the visible columns, which drives what
            // PrepareAQLForDataSet selects.
            dw.Cnfg.VisibleColumns = new(columnsList);

            var (stClassName, stTypeAlias) = AlfaClass.ParseClassName(_classNameByDefinition);
            // An array holding only the empty reference is passed, so the prepared query describes
            // the columns rather than specific objects.
            AlfaSqlQuery sql = dw.PrepareAQLForDataSet(new AlfaRefArray(QuanoLix.AlfaReference.Empty), null, false, stClassName, stTypeAlias, "");
            sql.ForWorkBench = true;
            // Only the structure (columns) is built; no rows are loaded.
            AlfaDataSet ds = _ms.CreateDataSetStructureForExtendedQuery(sql);
            // Info is created only when there are columns;
            // AdjustClientSideStateToTheCustomizedDataSet needs it and throws when it is null.
            if (ds.Columns.Count != 0)
                ds.Info = _ms.CreateDefaultDataSetInfo(sql, ds);

            return ds;
        }

        /// <summary>
        /// Перетворить поточний стан клієнта (для відображення якоїсь таблиці DataWorkbench) за результатом зміни зазначених для показу колонок DataWorkbench.
        /// </summary>
        /// <param name="state">Вихідний стан.</param>
        /// <param name="customizedColumnsList">Обрані колонки.</param>
        /// <param name="ds">Попередній результат запиту для заповнення таблички.</param>
        /// <returns>Новий стан клієнта для обраних колонок.</returns>
        internal DatasetClientSideStateInternal CreateClientSideStateForTheCustomizedColumnsList(DatasetClientSideStateInternal state, IEnumerable<AlfaQueryProperty> customizedColumnsList, AlfaDataSet ds)
        {
            // The copy made via serialization is what gets changed and returned; the incoming
            // state object is left as it was.
            DatasetClientSideStateInternal newState = JsonUtils.CopyViaSerialization(state);

            // With no column state at all there is nothing to map, so columns and filters are
            // reset.
            if (state.Columns == null)
            {
                // колонки не задані, очищаємо колонки і фільтри
                ClearResultColumnsAndFilters(newState);
                return newState;
            }

            // The empty-column check below must run before adjusting, since Info is null for an
            // empty structure.
            AlfaDataSet customizedDs = CreateDataWorkbenchDataSetStructure(customizedColumnsList);

            if (customizedDs.Columns.Count == 0)
            {
                // колонок не зазначено, очищаємо колонки і фільтри
                ClearResultColumnsAndFilters(newState);
                return newState;
            }


            // Here newState is only the input; the method returns its own fresh copy.
            return AdjustClientSideStateToTheCustomizedDataSet(newState, customizedDs, ds);
        }

        /// <summary>
        /// Оновити поточний стан (для відображення якоїсь таблиці DataWorkbench) за результатом зміни зазначених для показу колонок DataWorkbench,
        /// враховуючи порядок видимості, назви, сортування і фільтри.
        /// </summary>
        /// <param name="sourceState">Поточний стан.</param>
        /// <param name="customizedDs">Структура набору даних для обраних колонок.</param>
        /// <param name="sourceDs">Попередній результат запиту для заповнення.</param>
        /// <returns>Новий стан клієнта</returns>
        internal DatasetClientSideStateInternal AdjustClientSideStateToTheCustomizedDataSet(DatasetClientSideStateInternal sourceState, AlfaDataSet customizedDs, AlfaDataSet sourceDs)
        {
            // Each required input throws ArgumentNullException up front instead of failing midway.
            ArgumentNullException.ThrowIfNull(sourceState, nameof(sourceState));
            DatasetColumnClientSideStateInternal[] columns = sourceState.Columns ?? throw new ArgumentNullException("columns");

            AlfaDataSetInfo srcInfo = sourceDs.Info ?? throw new ArgumentNullException("sourceDsInfo");
            AlfaDataSetInfo customizedInfo = customizedDs.Info ?? throw new ArgumentNullException("customizedDsInfo");

            // індекс для продовження нумерації колонок, які мають йти в кінці переліку
            AlfaStrArray customizedColumns = customizedDs.Columns;
            // Start of visible numbering for the chosen columns: the smallest non-negative
            // VisibleIndex among columns for which ano is true, else columns.Length. Example: such
            // columns at visible indexes 3 and 5 give 3, so the chosen columns get 3, 4, 5 and so
            // on.
            int pureVisIndex = columns.Where(cl => ano(cl.Name)).Select(cl => cl.VisibleIndex ?? -1).Where(idx => idx >= 0).DefaultIfEmpty(columns.Length).Min();

            AlfaStrArray srcColumns = sourceDs.Columns;
            // Maps each source dataset column name to that column's runtime id; Add throws on a
            // repeated column name.
            Dictionary<string, string> rtIdsFromLabelColsToDataCols = new Dictionary<string, string>();
            for (int index = 0; index < srcColumns.Count; index++)
            {
                string srcColName = srcColumns[index];
                AlfaDataSetColInfo srcColInfo = srcInfo.GetColInfo(index);
                if (srcColInfo != null)
                {
                    rtIdsFromLabelColsToDataCols.Add(srcColName, srcColInfo.RunTimeId);
                }
            }

            // Existing column states by Name, which holds the runtime id; ToDictionary throws on a
            // repeated name.
            var fieldsByColnames = columns.ToDictionary(cl => cl.Name);
            Dictionary<string, string> colNameChangeMap = new Dictionary<string, string>();


            // Columns for which ano is false are kept as they are and appended after the chosen
            // columns.
            DatasetColumnClientSideStateInternal[] pureColumns = columns.Where(cl => !ano(cl.Name)).ToArray();
            // Capacity covers every chosen column plus the kept ones.
            List<DatasetColumnClientSideStateInternal> outputColumns = new List<DatasetColumnClientSideStateInternal>(customizedColumns.Count + pureColumns.Length);
            for (int index = 0; index < customizedColumns.Count; index++)
            {
                string colName = customizedColumns[index];
                // Runtime id of the same column in the new structure, matched by position.
                string stRunTimeId = customizedInfo.GetColInfo(index).RunTimeId;


                DatasetColumnClientSideStateInternal newColInfo;
                // The chosen column's name is matched against source column names, and the hit
                // gives the old runtime id.
                if (!rtIdsFromLabelColsToDataCols.TryGetValue(colName, out string stSrcRuntimeId))
                {
                    // нова колонка, якої не було у вихідному наборі даних
                    newColInfo = new DatasetColumnClientSideStateInternal { Name = stRunTimeId };
                    if (pureVisIndex >= 0)
                        newColInfo.VisibleIndex = pureVisIndex++;
                }
                else
                {
                    // A source column that had no saved state gets a fresh one under its old
                    // runtime id.
                    if (!fieldsByColnames.TryGetValue(stSrcRuntimeId, out DatasetColumnClientSideStateInternal clientSideState))
                    {
                        clientSideState = new DatasetColumnClientSideStateInternal { Name = stSrcRuntimeId };
                    }

                    // Copied so the returned state does not share column objects with the source
                    // state.
                    newColInfo = JsonUtils.CopyViaSerialization<DatasetColumnClientSideStateInternal>(clientSideState);
                    // Kept columns are renumbered in the order of the new structure, continuing
                    // the same counter as new columns.
                    newColInfo.VisibleIndex = pureVisIndex < 0 ? null : pureVisIndex++;

                    // The runtime id can differ between the two datasets; recording the rename
                    // lets the filters below follow the column.
                    if (stRunTimeId != stSrcRuntimeId)
                    {
                        newColInfo.Name = stRunTimeId;
                        colNameChangeMap.Add(stSrcRuntimeId, stRunTimeId);
                    }
                }
                outputColumns.Add(newColInfo);
            }
            // Kept columns keep their own VisibleIndex values.
            outputColumns.AddRange(pureColumns);

            // перенумерувати індекси сортування без пропусків
            int newSortIndex = 0;
            // Example: sort indexes 2, 5, 7 become 0, 1, 2 in the same order; columns without a
            // sort index stay unsorted.
            foreach (DatasetColumnClientSideStateInternal col in outputColumns.Where(cl => cl.SortIndex.HasValue).OrderBy(cl => cl.SortIndex.Value).ToArray())
            {
                col.SortIndex = newSortIndex++;
            }

            // Source columns whose names are not among the chosen columns count as removed.
            HashSet<string> addedCols = customizedColumns.ToHashSet();
            HashSet<string> removedColumnsRtIds = new HashSet<string>();
            for (int index = 0; index < srcColumns.Count; index++)
            {
                string srcColName = srcColumns[index];
                AlfaDataSetColInfo srcColInfo = srcInfo.GetColInfo(index);
                // A source column with no column info has no runtime id and is not tracked.
                if (srcColInfo == null)
                    continue;

                if (!addedCols.Contains(srcColName))
                {
                    removedColumnsRtIds.Add(srcColInfo.RunTimeId);
                }
            }


            // A second copy of the source state; only Columns and FilterValue are replaced, all
            // other settings carry over.
            DatasetClientSideStateInternal newState = JsonUtils.CopyViaSerialization(sourceState);
            newState.Columns = outputColumns.ToArray();

            // перебрати filters, прибрати колонки, які зараз не показуються, перейменувати колонки у фільтрах
            IList origFilterExpressions = sourceState.FilterValue;
            if (origFilterExpressions != null)
            {
                DataLoadingOptionsProcessor dlop = new DataLoadingOptionsProcessor();
                // Binary operation descriptors pass through unchanged; only column names are
                // rewritten.
                Func<DataLoadingOptionsProcessor.BinaryFilterOperationDescriptor, object> visitBinary = (bfd) => bfd;
                IList newFilterValue = dlop.VisitAllFilterExpressions(origFilterExpressions,
                    colName =>
                    {
                        // Returning null drops the filter expression on a removed column.
                        if (removedColumnsRtIds.Contains(colName))
                        {
                            // колонку прибрано, вираз фільтра по ній відкидається
                            return null;
                        }
                        else
                        {
                            // A renamed column keeps its filter under the new runtime id.
                            if (colNameChangeMap.TryGetValue(colName, out string newColName))
                            {
                                // ім'я колонки змінилося
                                return newColName;
                            }
                            else
                            {
                                // без змін
                                return colName;
                            }
                        }
                    },
                    visitBinary);
                // Set only when the source had filters; otherwise FilterValue stays as copied.
                newState.FilterValue = newFilterValue;
            }



            return newState;
        }



        /// <summary>
        /// Changes the given state in place; FilterPanel itself is kept but its filtering is
        /// switched off.
        /// </summary>
        internal void ClearResultColumnsAndFilters(DatasetClientSideStateInternal state)
        {
            state.Columns = null;
            state.FilteredRefs = null;
            if (state.FilterPanel != null)
            {
                state.FilterPanel.FilterEnabled = false;
            }
            state.FilterValue = null;
        }



        /// <summary>
        /// Null or empty names and unknown role types both give an empty string.
        /// </summary>
        private string GetRoleTypeDescription(string roleName)
        {
            if (string.IsNullOrEmpty(roleName))
                return string.Empty;

            if (_roleTypesDescriptionsHash.Value.TryGetValue(roleName, out string value))
                return value;

            return string.Empty;
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumerated. A role whose reference was already yielded
        /// is skipped; roles with an empty reference are all yielded.
        /// </summary>
        private IEnumerable<AlfaQueryProperty> GetRolesImpl(bool bTranslateInstances, string aClassStName)
        {
            var added = new List<AlfaReference>();
            if (string.IsNullOrEmpty(aClassStName))
                aClassStName = _classNameByDefinition;

            if (!_rolesAndIndicatorsEntries.Value.TryGetValue(aClassStName, out var src))
                yield break;

            // Iterates the result of GetCopy rather than the cached array itself, since ShowName
            // is changed below.
            AlfaQueryPropArray tmp = src.GetCopy();
            for (int i = 0; i < tmp.Count; i++)
            {
                AlfaQueryProperty qp = tmp[i];
                if (qp.Type == "RoleType")
                {
                    if (AlfaReference.IsNullOrEmpty(qp.Reference) || !added.Contains(qp.Reference))
                    {
                        // Without translation the shown name is the raw name.
                        if (!bTranslateInstances)
                            qp.ShowName = qp.Name;

                        yield return qp;
                        if (!AlfaReference.IsNullOrEmpty(qp.Reference))
                            added.Add(qp.Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Two passes: the first finds each indicator's type and collects the evaluation type
        /// references, one GetInstances call loads them together, and the second yields indicators
        /// whose evaluation type is accessible.
        /// </summary>
        private IEnumerable<AlfaQueryProperty> GetIndicatorsImpl(bool bTranslateInstances, string aClassStName)
        {
            AlfaInstRefArray evTypesRefs = new AlfaInstRefArray();
            if (string.IsNullOrEmpty(aClassStName))
                aClassStName = _classNameByDefinition;

            if (!_rolesAndIndicatorsEntries.Value.TryGetValue(aClassStName, out var src))
                yield break;

            AlfaQueryPropArray tmp = src.GetCopy();
            Dictionary<int, IndicatorType> dictIndTypes = new Dictionary<int, IndicatorType>();
            for (int i = 0; i < tmp.Count; i++)
            {
                AlfaQueryProperty qp = tmp[i];
                IndicatorType indType = null;
                if (qp.Type == "Indicator")
                {
                    if (!bTranslateInstances)
                        qp.ShowName = qp.Name;
                    // Indicators with no visualization or no indicator type are never added to
                    // dictIndTypes, so they are not yielded.
                    var viz = _ms.Solution.GetIndicatorVisualization(qp.Name);
                    if (viz != null)
                    {
                        indType = _evaluationManager.GetIndicatorType(viz.IndTypeRef);
                        if (indType != null)
                        {
                            evTypesRefs.Add(indType.EvTypeReference);
                            // Keyed by position in tmp so the second pass can find the same entry.
                            dictIndTypes.Add(i, indType);
                        }
                    }
                }
            }

            // The GetInstances call is skipped when no evaluation types were found.
            if (evTypesRefs.Count > 0)
                _ms.GetInstances(evTypesRefs);

            foreach (var dictEntry in dictIndTypes)
            {
                int index = dictEntry.Key;
                var qp = tmp[index];
                if (!bTranslateInstances)
                    qp.ShowName = qp.Name;
                if (qp.Type == "Indicator")
                {
                    IndicatorType indType = dictEntry.Value;
                    // Access is checked per evaluation type reference through the evaluation
                    // manager.
                    if (indType == null || !_evaluationManager.HasAccessToEvaluationType(indType.EvTypeReference))
                        continue;
                }
                yield return qp;
            }


        }

        /// <summary>
        /// The class is resolved from the part before the colon, while access rights, captions,
        /// workspaces and class settings use the full qualified name.
        /// </summary>
        private IEnumerable<AlfaQueryProperty> GetPropertiesImpl(bool bOnlyDefault, Func<string, AlfaClassSettings> getClassSettingsByQualifiedClassName, bool bTranslate, string aClassStName)
        {
            AlfaClass aClass;
            if (string.IsNullOrEmpty(aClassStName))
            {
                aClassStName = _classNameByDefinition;
                aClass = GetClass();
            }
            else
            {
                aClass = _ms.FindClassByName(aClassStName.Split(':')[0]); ;
            }
            if (aClass == null)
                yield break;


            AlfaPropertyArray props = new AlfaPropertyArray();
            // Property order is REFSTR, then MANDATEMASK when the class has mandates, then the
            // class's global properties.
            props.Add(aClass.GetProperty("REFSTR"));
            if (aClass.HasMandates)
                props.Add(aClass.GetProperty("MANDATEMASK"));
            props.AddRange(aClass.GlobalProperties);

            var filter = new AlfaQueryShowPropsFilterEx();

            string aClassAlias = string.Empty;

            // The settings callback may return null, which means no preview or excluded
            // properties.
            AlfaClassSettings classSettings = getClassSettingsByQualifiedClassName(aClassStName);

            // Both lists are comma-separated property names from the class settings.
            AlfaStrArray lstPreviewProps = classSettings is null ? new AlfaStrArray() : new AlfaStrArray(classSettings.PreviewProperties, ",");
            AlfaStrArray lstExcludedProps = classSettings is null ? new AlfaStrArray() : new AlfaStrArray(classSettings.ExcludedProperties, ",");


            // With bOnlyDefault, order follows the preview list and unknown names are dropped;
            // otherwise the declared order is used.
            AlfaPropertyArray workArray = bOnlyDefault ?
                new AlfaPropertyArray(lstPreviewProps.Select(pn => props.Find(pn)).Where(prp => prp != null))
                : props; // не sort!!!
            foreach (var prp in workArray)
            {
                // Properties the user cannot access, or that do not match the workspaces, are
                // skipped.
                if (_ms.Solution.GetClassPropertyAccessRight(aClassStName, prp.Name) != PropAccessRight.NoAccess && _ms.Solution.IsMatchWorkspaces(prp, aClassStName))
                {
                    AlfaQueryProperty qpr = new AlfaQueryProperty(aClass.Name, prp.Name);
                    qpr.ClassAlias = aClassAlias;
                    AlfaClassSettings refClassSettings;

                    // The first type info entry names the referenced class, whose image properties
                    // are copied onto the column.
                    if (prp.TypeInfo.Count > 0)
                    {
                        refClassSettings = getClassSettingsByQualifiedClassName(prp.TypeInfo[0]);
                        if (!string.IsNullOrEmpty(refClassSettings?.ImageProperties))
                            qpr.ImageProps1 = refClassSettings.ImageProperties;
                    }

                    // mandates skip via filter
                    if (filter.CanShow(_ms, qpr) || prp.Type == AlfaValueType.Bindata)
                    {
                        // With bOnlyDefault, a property must also be in the preview list.
                        if (bOnlyDefault)
                            if (!lstPreviewProps.Contains(qpr.Name))
                                continue;

                        // Excluded properties are dropped in both modes.
                        if (lstExcludedProps.Contains(qpr.Name))
                            continue;

                        // The solution caption takes priority; the class caption is the fallback,
                        // then translation is applied when bTranslate is set.
                        string s = _ms.Solution.GetClassPropertyCaption(aClassStName, prp.Name);
                        if (!string.IsNullOrEmpty(s))
                            qpr.ShowName = s;
                        else
                            qpr.ShowName = aClass.GetPropertyCaption(prp.Name);

                        if (bTranslate)
                            qpr.ShowName = Tr.TranslateMM(qpr.ShowName);

                        yield return qpr;
                    }
                }
            }
        }

        /// <summary>
        /// Yields one column per attribute family, named after the family's first attribute, with
        /// aliases TmpGA0, TmpGA1 and so on in family order.
        /// </summary>
        private IEnumerable<AlfaQueryProperty> GetGenericAttributesImpl(string aClassStName)
        {

            var availableAttributes = this.GetAvailableGenericAttributes(aClassStName);


            int attrIndex = 0;
            foreach (var kvp in availableAttributes)
            {
                AlfaDataWorkbencConfigProperty qp = null;

                foreach (var entry in kvp.Value)
                {
                    var attr = entry.Value;
                    if (qp == null)
                    {
                        qp = new AlfaDataWorkbencConfigProperty();
                        qp.ClassName = "GenericAttribute";
                        qp.Name = "Value";
                        qp.GenericAttributeName = attr.Name;
                        qp.ShowName = attr.Name;
                        // The counter advances only when a column is created, so aliases stay
                        // consecutive.
                        qp.ClassAlias = $"TmpGA{attrIndex++}";
                        qp.Type = "GenericAttribute";
                    }

                }




                // A family with no attributes yields no column.
                if (qp is not null)
                    yield return qp;
            }


        }

        /// <summary>
        /// True for names starting with "c_" other than "c_object"; for example "c_price" gives
        /// true, while "c_object" and "price" give false.
        /// </summary>
        internal static bool ano(string colName)
        {
            return colName.StartsWith("c_") && colName != "c_object";
        }
    }


}
