/*
 * Turns entities matched from a search text (classes, stereotypes, objects, enum values, boolean
 * properties, indicator types and ranges, role types, persons and org units) into query sets, and
 * turns those into stored ad hoc reports. GetValidQuerySets builds the candidate sets, and
 * RemoveQuerySetsWithNoRecords drops the empty ones and caches their row counts. GetReports then
 * returns one or more reports per set: it reuses stored reports whose caption starts with the
 * set's caption and whose query text is identical, and otherwise creates, saves and shares a new
 * report. ExtractFacets and GetQuerySetsFilteredByFacets derive facet values from the sets and
 * filter the sets by the user's selections. GetIndexData builds the vocabulary of entities and
 * captions from the model and the database. Every step goes through the one shared IAlfaContext,
 * and BuildQuery must produce the same text when storing a report as when looking it up, because
 * reuse depends on an exact text match.
 */
using Briritor.Extensions.Core;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using System.Text.Json;
using Briritor.Extensions.Core.ChatBot.Common;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    /// <summary>
    /// Represents a class for managing and searching for facet ad hoc reports in Briritor.
    /// </summary>
    public class AdHocReportManager
    {
        /// <summary>
        /// The single context behind every operation here: class and settings lookups, native SQL
        /// and AlfaSql execution, the current user profile and transactions. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        private IAlfaContext _cntx;

        /// <summary>
        /// Initializes a new instance of the AdHocReportManager class.
        /// </summary>
        /// <param name="cntx">The alfa context.</param>
        public AdHocReportManager(IAlfaContext cntx)
        {
            _cntx = cntx;
        }

        /// <summary>
        /// Remove indicators from the entities that are not allowed for the current user profile.
        /// </summary>
        private void RemoveIndicatorsNotAllowedForUserProfile(AdHocReportEntities entities)
        {
            // Returning here means no allowed-indicator lookup is made for searches that matched
            // no indicator type.
            if (entities.IndicatorTypeEntities.Count == 0)
                return;

            var allowedIndicators = Utilities.GetAllowedIndicatorsForUserProfile(_cntx.ModelSource, _cntx.ModelSource.User.CurrentProfile.Reference);
            // The loop runs over a snapshot array because entities are removed from the same
            // collection inside it, and changing a collection while a foreach enumerates it would
            // break the enumeration.
            foreach (var indicatorEntity in entities.IndicatorTypeEntities.ToArray())
            {
                // An indicator entity is kept only when its Name appears in the profile's allowed
                // set. The comparison is whatever Contains does on the returned collection.
                if (!allowedIndicators.Contains(indicatorEntity.Name))
                    entities.IndicatorTypeEntities.Remove(indicatorEntity);
            }
        }

        /// <summary>
        /// Filters the query sets based on the provided facets with selections.
        /// </summary>
        /// <param name="querySets">The list of query sets to filter.</param>
        /// <param name="facetsWithSelections">The list of facets with selections to filter by.</param>
        /// <returns>A list of query sets filtered based on the provided facets with selections.</returns>
        private List<QuerySet> GetQuerySetsFilteredByFacets(List<QuerySet> querySets, List<SearchFacet> facetsWithSelections)
        {
            // Only select query sets matching all selected facets
            List<QuerySet> filteredQuerySets = new List<QuerySet>();
            // When there are selections, a query set is appended once for every selected value it
            // matches, across all facets. A set can therefore appear several times in the result,
            // and matching a single selected value is enough to include it. A facet list that has
            // entries but no selected value yields an empty list.
            if (facetsWithSelections.Count > 0)
            {
                foreach (var querySet in querySets)
                {
                    foreach (var facet in facetsWithSelections)
                    {
                        // Facets with any other name are skipped without effect on the result.
                        if (facet.Name.Equals("Stereotypes") || facet.Name.Equals("Objects") ||
                            facet.Name.Equals("Enumerations") || facet.Name.Equals("Indicators") ||
                            facet.Name.Equals("Role Types") || facet.Name.Equals("Persons") ||
                            facet.Name.Equals("Organizations") || facet.Name.Equals("Base Class"))
                        {
                            foreach (var fv in facet.Values)
                            {
                                if (fv.IsSelected)
                                {
                                    if (facet.Name.Equals("Stereotypes"))
                                    {
                                        // A Stereotypes value matches in three ways: through a
                                        // class hit's captions, through a stereotype hit's
                                        // captions, or through the computed class-or-stereotype
                                        // caption of an object hit. These are the same three
                                        // sources GetStereotypeHits uses to build this facet's
                                        // values.
                                        if (querySet.ClassEntityHits.Any(x => x.Captions.Contains(fv.Caption)) 
                                         || querySet.StereotypeEntityHits.Any(x => x.Captions.Contains(fv.Caption))
                                         || querySet.ClassInstEntityHits.Any(x => Utilities.GetClassOrStereotypeCaption(_cntx.ModelSource, x.ClassName, x.StereotypeName).Equals(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Objects"))
                                    {
                                        if (querySet.ClassInstEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Enumerations"))
                                    {
                                        if (querySet.EnumEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Indicators"))
                                    {
                                        if (querySet.IndicatorEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Role Types"))
                                    {
                                        if (querySet.RoleTypeEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Persons"))
                                    {
                                        if (querySet.PersonEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Organizations"))
                                    {
                                        if (querySet.OrgaUnitEntityHits.Any(x => x.Captions.Contains(fv.Caption)))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                    else if (facet.Name.Equals("Base Class"))
                                    {
                                        // The Base Class value is compared with the caption
                                        // computed from the set's ClassName, with no stereotype.
                                        if (Utilities.GetClassOrStereotypeCaption(_cntx.ModelSource, querySet.ClassName, string.Empty).Equals(fv.Caption))
                                        {
                                            filteredQuerySets.Add(querySet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without selections the caller's own list object is returned rather than a copy,
                // so later removals from the result also change the input list.
                filteredQuerySets = querySets;
            }

            return filteredQuerySets;
        }

        /// <summary>
        /// Runs each set's full query through GetRecordCount. It removes sets with zero rows and
        /// stores the count in RecordCount on the others, so FindExistingReports and BuildReport
        /// can reuse the count. A snapshot array is enumerated because removal happens on the live
        /// list.
        /// </summary>
        private void RemoveQuerySetsWithNoRecords(List<QuerySet> querySets)
        {
            foreach (var querySet in querySets.ToArray())
            {
                var recordCount = GetRecordCount(querySet);
                if (recordCount == 0)
                {
                    querySets.Remove(querySet);
                }
                else
                {
                    querySet.RecordCount = recordCount;
                }
            }
        }

        /// <summary>
        /// The count is the number of rows fetched, so the whole result set is read just to count
        /// it. DB-view sets run as native SQL against the view. All other sets are built as AlfaSql
        /// and run through the context.
        /// </summary>
        private int GetRecordCount(QuerySet querySet)
        {
            string query;
            if (querySet.IsDBView)
            {
                query = GetNativeSql(querySet);
                return _cntx.ModelSource.GetDataSetSql(query).Rows.Count;
            }
            else
            {
                // GetAlfaSql can qualify the set's condition columns in place. A later BuildQuery
                // call on the same set finds them already qualified and leaves them as they are.
                var alfaSql = GetAlfaSql(querySet);
                return _cntx.GetDataSet(alfaSql).Rows.Count;
            }
        }

        /// <summary>
        /// Retrieves a list of reports based on the provided query and query sets.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="querySets">The list of query sets.</param>
        /// <returns>A list of reports.</returns>
        private List<Report> GetReports(string query, List<QuerySet> querySets)
        {
            // Create reports from query sets
            List<Report> reports = new List<Report>();
            if (querySets.Count == 0)
                return reports;
            // Each query set adds either all matching stored reports (possibly several) or exactly
            // one new report. The result can therefore be longer than querySets, and it follows
            // their order.
            foreach (var querySet in querySets)
            {
                // Base report caption
                var baseReportCaption = ConstructReportCaption(querySet);

                // Check if report with same search term already exists on current user profile.
                var existingReports = FindExistingReports(query, querySet, baseReportCaption);
                if (existingReports.Count > 0)
                {
                    reports.AddRange(existingReports);
                }
                else
                {
                    // Create new report    
                    var report = BuildReport(query, baseReportCaption, querySet);
                    reports.Add(report);
                }
            }
            return reports;
        }

        /// <summary>
        /// Retrieves the valid query sets based on the provided ad-hoc report entities.
        /// </summary>
        /// <param name="allEntities">The ad-hoc report entities.</param>
        /// <returns>The valid query sets.</returns>
        private List<QuerySet> GetValidQuerySets(AdHocReportEntities allEntities)
        {
            // DB-view sets are tried only when class, object and stereotype entities together
            // exceed two. For example, 1 class + 1 object + 1 stereotype = 3 qualifies, while 1
            // class + 1 object = 2 does not. GetDBViewQuerySets additionally requires at least one
            // object.
            List<QuerySet> validQuerySets = new List<QuerySet>();

            // setup DBView querysets
            if (allEntities.ClassEntities.Count + allEntities.ClassInstanceEntities.Count + allEntities.StereotypeEntities.Count > 2)
            {
                var dbViewQuerySets = GetDBViewQuerySets(allEntities);
                validQuerySets.AddRange(dbViewQuerySets);
            }

            // Setup querysets for classes
            foreach (AdHocReportClassEntity classEntity in allEntities.ClassEntities)
            {
                List<QuerySet> querySets = new List<QuerySet>();
                // A class whose settings cannot be found contributes no query sets.
                var classSettings = AlfaClassUtils.GetClassSettings(_cntx.ModelSource, classEntity.Name, string.Empty);
                if (classSettings == null)
                    continue;

                // Enum and boolean candidates can come back with no condition when the class lacks
                // a matching column. Role and indicator candidates always carry at least one
                // condition.
                var enumQuerySets = GetQuerySetsForEnumConditions(classSettings, classEntity.Name, classEntity.MatchedTerm, allEntities.EnumEntities);
                var boolQuerySets = GetQuerySetsForBooleanConditions(classSettings, classEntity.Name, classEntity.MatchedTerm, allEntities.ClassPropertyEntities);
                var roleQuerySets = GetQuerySetsForRoleConditions(allEntities, classEntity.Name);
                var indicatorQuerySets = GetQuerySetsForIndicatorConditions(allEntities, classEntity.Name);
                querySets.AddRange(enumQuerySets);
                querySets.AddRange(boolQuerySets);
                querySets.AddRange(roleQuerySets);
                querySets.AddRange(indicatorQuerySets);

                // Sets without conditions are dropped. Each kept set records this class entity as
                // a hit, which reports and the Stereotypes facet display later. A snapshot is
                // enumerated because sets are removed inside the loop.
                foreach (var querySet in querySets.ToArray()) // Make copy, as collection can change
                {
                    if (querySet.Conditions.Count > 0)
                    {
                        querySet.ClassEntityHits.Add(classEntity);
                    }
                    else
                    {
                        querySets.Remove(querySet);
                    }
                }

                validQuerySets.AddRange(querySets);
            }

            // Setup querysets for stereotypes of classes which are not hits
            foreach (var stereotypeEntity in allEntities.StereotypeEntities)
            {
                List<QuerySet> querySets = new List<QuerySet>();
                // A stereotype whose class was itself matched is skipped, because the class loop
                // above already built sets for that class. Settings are looked up for the class
                // plus the stereotype, so the stereotype's excluded properties apply.
                if (allEntities.ClassEntities.Find(x => x.Name.Equals(stereotypeEntity.ClassName)) == null)
                {
                    var stereotypeSettings = AlfaClassUtils.GetClassSettings(_cntx.ModelSource, stereotypeEntity.ClassName, stereotypeEntity.Name);
                    if (stereotypeSettings == null)
                        continue;

                    var enumQuerySets = GetQuerySetsForEnumConditions(stereotypeSettings, stereotypeEntity.ClassName, stereotypeEntity.MatchedTerm, allEntities.EnumEntities);
                    var boolQuerySets = GetQuerySetsForBooleanConditions(stereotypeSettings, stereotypeEntity.ClassName, stereotypeEntity.MatchedTerm, allEntities.ClassPropertyEntities);
                    var roleQuerySets = GetQuerySetsForRoleConditions(allEntities, stereotypeEntity.ClassName);
                    var indicatorQuerySets = GetQuerySetsForIndicatorConditions(allEntities, stereotypeEntity.ClassName);
                    querySets.AddRange(enumQuerySets);
                    querySets.AddRange(boolQuerySets);
                    querySets.AddRange(roleQuerySets);
                    querySets.AddRange(indicatorQuerySets);

                    foreach (var querySet in querySets.ToArray()) // Make copy, as collection can change
                    {
                        if (querySet.Conditions.Count > 0)
                        {
                            querySet.StereotypeEntityHits.Add(stereotypeEntity);
                            // The Stereotype condition is added only after the Count check, so a
                            // set survives only if it had a condition of its own. Setting
                            // Stereotype makes GetAlfaSql take its show properties from the
                            // stereotype's settings. It also makes BuildReport append
                            // ":stereotype" to the chart base class.
                            querySet.Conditions.Add(new QueryCondition("Stereotype", stereotypeEntity.Name, QueryCondOperator.Equals));
                            querySet.Stereotype = stereotypeEntity.Name;
                        }
                        else
                        {
                            querySets.Remove(querySet);
                        }
                    }

                    validQuerySets.AddRange(querySets);
                }

            }

            return validQuerySets;
        }

        /// <summary>
        /// Pairs every class entity, and every stereotype entity's class, with every object entity.
        /// Each AlfaBot-applicable view that FindDBViews reports for a pair becomes one
        /// AdHocReportDbView. For example, 2 classes and 3 objects lead to 6 view searches.
        /// CreateDBViewQuerySets then turns each pairing into at most one query set.
        /// </summary>
        private List<QuerySet> GetDBViewQuerySets(AdHocReportEntities allEntities)
        {
            var adHocViews = new List<AdHocReportDbView>();
            // With no object entity there is no name value to filter a view on, so no DB-view sets
            // are produced.
            if (allEntities.ClassInstanceEntities.Count == 0)
                return new List<QuerySet>();

            for (int i = 0; i < allEntities.ClassEntities.Count; i++)
            {
                for (int j = 0; j < allEntities.ClassInstanceEntities.Count; j++)
                {
                    // A view matching several pairs produces one AdHocReportDbView per pair.
                    foreach (var view in FindDBViews(allEntities.ClassEntities[i].Name, allEntities.ClassInstanceEntities[j].ClassName, allEntities.ClassInstanceEntities[j].StereotypeName))
                    {
                        var adHocView = new AdHocReportDbView(view, allEntities.ClassEntities[i], allEntities.ClassInstanceEntities[j]);
                        adHocViews.Add(adHocView);
                    }
                }
            }
            for (int i = 0; i < allEntities.StereotypeEntities.Count; i++)
            {
                for (int j = 0; j < allEntities.ClassInstanceEntities.Count; j++)
                {
                    foreach (var view in FindDBViews(allEntities.StereotypeEntities[i].ClassName, allEntities.ClassInstanceEntities[j].ClassName, allEntities.ClassInstanceEntities[j].StereotypeName))
                    {
                        var adHocView = new AdHocReportDbView(view, allEntities.StereotypeEntities[i], allEntities.ClassInstanceEntities[j]);
                        adHocViews.Add(adHocView);
                    }
                }
            }

            return CreateDBViewQuerySets(adHocViews, allEntities.ClassInstanceEntities);
        }

        /// <summary>
        /// Keeps views flagged ApplicableForAlfaBot whose semantic usage data uses class c1 and
        /// also uses the object's class. When the object has a stereotype different from its class
        /// name, the view's Stereotype usage on that class must also list the stereotype as a used
        /// value that is not marked UsedAsExceptOf.
        /// </summary>
        private List<AlfaDbView> FindDBViews(string c1, string classInstClassName, string classInstStereotypeName)
        {
            List<AlfaDbView> views = new List<AlfaDbView>();
            foreach (AlfaDbView view in _cntx.ModelSource.DbExtensionManager.Views)
            {
                if (view.ApplicableForAlfaBot)
                {
                    var c1UsageFound = false;
                    var c2UsageFound = false;
                    var classInstStereotypeFound = false;
                    // Each usage entry describes one class the view uses, together with the
                    // properties it reads from that class.
                    foreach (var semanticAnalysisItem in view.ClassPropertiesUsageInfo.UsageData)
                    {
                        var className = semanticAnalysisItem.Value.ClassName;
                        // The first entry whose class uses an excluded property ends the scan of
                        // this view. Flags already set by earlier entries still count in the final
                        // check.
                        if (HasExcludedProperty(semanticAnalysisItem))
                            break;

                        // Because c1 is tested first, an entry whose class equals both c1 and the
                        // object's class sets only the c1 flag.
                        if (c1.Equals(className))
                        {
                            c1UsageFound = true;
                        }
                        else if(classInstClassName.Equals(className))
                        {
                            c2UsageFound = true;
                            // An object without a stereotype, or whose stereotype name equals its
                            // class name, needs no stereotype check on the view.
                            if (string.IsNullOrEmpty(classInstStereotypeName) || classInstClassName == classInstStereotypeName)
                            {
                                classInstStereotypeFound = true;
                            }
                            else if (semanticAnalysisItem.Value.PropertiesInfo.ContainsKey("Stereotype"))
                            {
                                var stereotypeUsageInfo = semanticAnalysisItem.Value.PropertiesInfo["Stereotype"];
                                if (stereotypeUsageInfo.UsedPropertyValues != null &&
                                    stereotypeUsageInfo.UsedPropertyValues.Contains(classInstStereotypeName) && !stereotypeUsageInfo.UsedAsExceptOf)
                                {
                                    classInstStereotypeFound = true;
                                }
                            }
                        }
                    }
                    if (c1UsageFound && c2UsageFound && classInstStereotypeFound)
                    {
                        views.Add(view);
                    }
                }
            }
            return views;
        }

        /// <summary>
        /// Returns true when the usage entry reads any property listed as excluded in the settings
        /// of the entry's class, looked up with no stereotype.
        /// </summary>
        private bool HasExcludedProperty(KeyValuePair<string, AlfaCore.AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo> semanticAnalysisItem)
        {
            var excludedProperties = AlfaClassUtils.GetClassSettings(_cntx.ModelSource, semanticAnalysisItem.Value.ClassName, string.Empty).GetExcludedProperties();
            foreach (var excludedProp in excludedProperties)
            {
                if (semanticAnalysisItem.Value.PropertiesInfo.ContainsKey(excludedProp))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each pairing is built according to the view type: AQL views go through their parsed
        /// query, other views through their column-alias info. A set is dropped when it has no
        /// condition, meaning no usable Name column was found, or when its ClassName has no class
        /// settings.
        /// </summary>
        private List<QuerySet> CreateDBViewQuerySets(List<AdHocReportDbView> adHocViews, List<AdHocReportClassInstanceEntity> classInstEntities)
        {
            var querSets = new List<QuerySet>();
            foreach (var adHocView in adHocViews)
            {
                var querySet = new QuerySet();
                // Either branch replaces the QuerySet created on the line above.
                if (adHocView.AlfaView.Type == AlfaDbView.Types.AQL)
                {
                    querySet = CreateAqlDBViewQuerySet(adHocView);
                }
                else
                {
                    querySet = CreateNativeSqlDBViewQuerySet(adHocView);
                }
                if (querySet.Conditions.Count > 0 && AlfaClassUtils.GetClassSettings(_cntx.ModelSource, querySet.ClassName, string.Empty) != null)
                {
                    querSets.Add(querySet);
                }
            }
            return querSets;
        }

        private QuerySet CreateAqlDBViewQuerySet(AdHocReportDbView adHocView)
        {
            // The view's AQL text is parsed so the root class and the listed output columns can be
            // read from the query.
            var alfaQuery = AlfaSqlParser.GetParser(adHocView.AlfaView.AQLQuery, _cntx.ModelSource).CreateQuery(adHocView.AlfaView.AQLQuery);
            var columnName = GetDBViewColumnName(adHocView, alfaQuery, adHocView.ClassInstEntityHits[0].ClassName, "Name");
            if (!string.IsNullOrEmpty(columnName))
            {
                var querySet = new QuerySet();
                querySet.DBViewName = adHocView.AlfaView.Name;
                querySet.DBViewTechName = adHocView.AlfaView.TechName;
                // The AQL root class, not the matched class entity, becomes ClassName. ClassName
                // drives the report caption, the Base Class facet and the chart base class.
                querySet.ClassName = alfaQuery.SearchRoot.Name;
                querySet.IsDBView = true;
                querySet.ClassEntityHits = adHocView.ClassEntityHits;
                querySet.StereotypeEntityHits = adHocView.StereotypeEntityHits;
                querySet.ClassInstEntityHits = adHocView.ClassInstEntityHits;
                // The filter compares the object's Name column in the view with the first object
                // hit's name. A failed lookup returns an empty QuerySet, which
                // CreateDBViewQuerySets discards.
                querySet.AddCondition(columnName, adHocView.ClassInstEntityHits[0].Name, QueryCondOperator.Equals);
                return querySet;
            }
            return new QuerySet();
        }

        /// <summary>
        /// Retrieves the name of a database view column based on the DB view and AQL query.
        /// </summary>
        /// <param name="adHocView">The ad hoc view.</param>
        /// <param name="alfaQuery">The AQL query.</param>
        /// <param name="className">The name of the class.</param>
        /// <param name="columnName">The name of the property.</param>
        /// <returns>The name of the database view column.</returns>
        private string GetDBViewColumnName(AdHocReportDbView adHocView, AlfaSqlQuery alfaQuery, string className, string columnName)
        {
            // Column names are formed from the translated caption of the class. For example,
            // caption "Server" and column "Name" give "[Server Name]".
            var className2 = Tr.TranslateMM(_cntx.FindClassByName(className).Caption);
            // With no explicit show properties, the column is searched in the view's alias usage
            // info and always returned in bracketed form. With show properties, a non-empty
            // ShowName takes precedence. An empty string means the property is not output by the
            // view.
            if (alfaQuery.ShowProperties.Count == 0)
            {
                foreach (var columnInfo in adHocView.AlfaView.ClassPropertiesUsageInfo.PropertiesUsageInColumnAliases)
                {
                    foreach (var property in columnInfo.ContainedProperties)
                    {
                        if (property.ClassName == className && property.PropertyName == columnName)
                            return "[" + className2 + " " + columnName + "]";
                    }
                }
            }
            else
            {
                foreach (var prop in alfaQuery.ShowProperties)
                {
                    if (prop.ClassName == className && prop.Name == columnName)
                    {
                        if (!string.IsNullOrEmpty(prop.ShowName))
                            return prop.ShowName;
                        else
                            return "[" + className2 + " " + columnName + "]";
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans the view's column aliases for the first one that holds exactly one property, where
        /// that property is Name of the first object hit's class. The bracketed alias becomes the
        /// condition column, and the view's BaseClass becomes ClassName.
        /// </summary>
        private QuerySet CreateNativeSqlDBViewQuerySet(AdHocReportDbView adHocView)
        {
            foreach (var columnInfoItem in adHocView.AlfaView.ClassPropertiesUsageInfo.PropertiesUsageInColumnAliases)
            {
                // Aliases combining several properties are never used as the filter column.
                if (columnInfoItem.ContainedProperties.Count > 1)
                    continue;

                foreach (var propItem in columnInfoItem.ContainedProperties)
                {
                    if (propItem.ClassName == adHocView.ClassInstEntityHits[0].ClassName && propItem.PropertyName == "Name")
                    {
                        var querySet = new QuerySet();
                        querySet.DBViewName = adHocView.AlfaView.Name;
                        querySet.DBViewTechName = adHocView.AlfaView.TechName;
                        querySet.ClassName = adHocView.AlfaView.BaseClass;
                        querySet.IsDBView = true;
                        querySet.ClassEntityHits = adHocView.ClassEntityHits;
                        querySet.StereotypeEntityHits = adHocView.StereotypeEntityHits;
                        querySet.ClassInstEntityHits = adHocView.ClassInstEntityHits;
                        querySet.AddCondition("[" + columnInfoItem.ColumnAlias + "]", adHocView.ClassInstEntityHits[0].Name, QueryCondOperator.Equals);
                        return querySet;
                    }
                }
            }
            return new QuerySet();
        }

        /// <summary>
        /// The text returned here is stored as a new report's Query, and FindExistingReports
        /// compares it with stored A_QUERY values. Both paths call this method, so any change to
        /// its output stops earlier reports from being reused.
        /// </summary>
        private string BuildQuery(QuerySet querySet)
        {
            if (querySet.IsDBView)
            {
                return GetNativeSql(querySet);
            }
            else
            {
                var alfaSql = GetAlfaSql(querySet);
                return GetAlfaSqlAsText(alfaSql);
            }
        }

        /// <summary>
        /// DB-view sets carry exactly one condition, added by CreateAqlDBViewQuerySet or
        /// CreateNativeSqlDBViewQuerySet, so only Conditions[0] is read. For example, view V_X,
        /// column [Server Name] and value srv1 give SELECT * FROM V_X WHERE [Server Name]='srv1'.
        /// </summary>
        private string GetNativeSql(QuerySet querySet)
        {
            var nativeSql = "SELECT * FROM " + querySet.DBViewTechName + " ";
            nativeSql += $"WHERE {querySet.Conditions[0].Column}='{EscapeSqlLiteral(querySet.Conditions[0].Value)}'";
            return nativeSql;
        }

        /// <summary>
        /// Doubles single quotes for use inside a SQL string literal, so it's becomes it''s. A null
        /// value becomes an empty string, which makes the literal ''.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            if (value == null)
                return string.Empty;
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Generates an Alfa SQL query based on the provided query set.
        /// </summary>
        /// <param name="querySet">The query set.</param>
        /// <returns>An Alfa SQL query.</returns>
        private AlfaSql GetAlfaSql(QuerySet querySet)
        {
            // The query is built against the set's ClassName with an empty show list. The show
            // list is filled in at the end of the method.
            AlfaSql alfaSql = new AlfaSql(querySet.ClassName, "");
            alfaSql.SetVersion5();
            // The indicator and role joins tie the class's RefStr to the Object column of
            // Indicator or Role. The OrgaUnit and Person LEFTJOINs are added only inside the roles
            // branch, so HasOrgaUnits or HasPersons without HasRoles adds no join.
            if (querySet.HasIndicators)
            {
                alfaSql.Join = "INNERJOIN Indicator ON Indicator.Object = " + querySet.ClassName + ".RefStr ";
                alfaSql.Join += "INNERJOIN IndicatorType ON Indicator.IndicatorType = IndicatorType.RefStr ";
            }
            if (querySet.HasRoles)
            {
                alfaSql.Join += "INNERJOIN Role ON Role.Object = " + querySet.ClassName + ".RefStr ";
                alfaSql.Join += "INNERJOIN RoleType ON Role.RoleType = RoleType.RefStr";
                if (querySet.HasOrgaUnits)
                {
                    // The leading space is needed because the RoleType join clause ends without
                    // one.
                    alfaSql.Join += " LEFTJOIN OrgaUnit ON Role.Responsible = OrgaUnit.RefStr";
                }
                if (querySet.HasPersons)
                {
                    alfaSql.Join += " LEFTJOIN Person ON Role.Responsible = Person.RefStr";
                }
            }

            // When any join exists, unqualified condition columns get the class prefix, so Status
            // on Application becomes Application.Status. Columns that already contain a dot, such
            // as IndicatorType.Name, are left alone. This rewrites the QuerySet's own conditions,
            // and the dot check stops repeated calls from prefixing twice.
            if (!string.IsNullOrEmpty(alfaSql.Join))
            {
                // add table name to querySet.Conditions if there exists JOINs
                foreach (var condition in querySet.Conditions)
                {
                    if (!condition.Column.Contains("."))
                        condition.Column = querySet.ClassName + "." + condition.Column;
                }
            }

            // All conditions form one AND group. Like conditions wrap the value in % on both
            // sides, giving, for example, (AND Application.Status='Active' Indicator.SemanticValue
            // LIKE '%High%' ).
            alfaSql.Where = "(AND ";
            foreach (var condition in querySet.Conditions)
            {
                if (condition.Operator == QueryCondOperator.Like)
                    alfaSql.Where += condition.Column + " LIKE '%" + condition.Value + "%' ";
                else
                    alfaSql.Where += condition.Column + "='" + condition.Value + "' ";
            }
            alfaSql.Where += ")";

            // Display columns start with the image and preview properties from the class or
            // stereotype settings, restricted to enum, linear indicator, string, text and integer
            // types. They are qualified with the class name when joins exist.
            var alfaClass = _cntx.FindClassByName(querySet.ClassName);
            var showProps = GetShowProperties(querySet.ClassName, querySet.Stereotype);
            AlfaPropertyArray alfaProperties = alfaClass.GetPropertyArrayByNames(showProps);
            var columnsSql = new List<string>();
            foreach (AlfaProperty prop in alfaProperties)
            {
                if (prop.Type == AlfaValueType.Enum || prop.Type == AlfaValueType.LinearIndicator ||
                    prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Text || prop.Type == AlfaValueType.Integer)
                {
                    if (!string.IsNullOrEmpty(alfaSql.Join))
                    {
                        columnsSql.Add(querySet.ClassName + "." + prop.Name);
                    }
                    else
                    {
                        columnsSql.Add(prop.Name);
                    }
                }
            }

            // Each condition column not already listed is appended, so the filtered values appear
            // among the report's columns.
            foreach (var condition in querySet.Conditions)
            {
                if (!columnsSql.Contains(condition.Column))
                {
                    if (!string.IsNullOrEmpty(alfaSql.Join))
                    {
                        if (!condition.Column.Contains("."))
                        {
                            columnsSql.Add(querySet.ClassName + "." + condition.Column);
                        }
                        else
                        {
                            columnsSql.Add(condition.Column);
                        }
                    }
                    else
                    {
                        columnsSql.Add(condition.Column);
                    }
                }
            }

            // Indicator sets also display the semantic value, whether or not a range condition was
            // added. The final list is space-separated.
            if (querySet.HasIndicators && !columnsSql.Contains("Indicator.SemanticValue"))
            {
                columnsSql.Add("Indicator.SemanticValue");
            }

            alfaSql.Show = string.Join(" ", columnsSql);

            return alfaSql;
        }

        /// <summary>
        /// The AlfaSql text is parsed and rendered in the text form that reports store as their
        /// Query.
        /// </summary>
        private string GetAlfaSqlAsText(AlfaSql sql)
        {
            return AlfaSqlParser.GetParser(sql.GetQuery(), _cntx.ModelSource).CreateQuery(sql.GetQuery()).GetBriritorText();
        }

        /// <summary>
        /// Returns a comma-separated property list. If the preview string already contains the
        /// image string as a substring, only the preview string is returned. Otherwise the image
        /// properties come first, so image "Name" and preview "Status,Owner" give
        /// "Name,Status,Owner".
        /// </summary>
        private string GetShowProperties(string className, string stereotype)
        {
            var classSettings = AlfaClassUtils.GetClassSettings(_cntx.ModelSource, className, stereotype);
            if (classSettings.PreviewProperties.Contains(classSettings.ImageProperties))
                return classSettings.PreviewProperties;

            return classSettings.ImageProperties + "," + classSettings.PreviewProperties;
        }

        /// <summary>
        /// The caption becomes the new report's caption, and FindExistingReports uses it as a LIKE
        /// prefix. Changing its format therefore stops earlier reports from being found.
        /// </summary>
        private string ConstructReportCaption(QuerySet querySet)
        {
            string baseReportCaption;
            if (querySet.IsDBView)
            {
                // For DB views, the view name is followed by " - column - value" for each
                // condition, with brackets removed. For example, view "Apps by Server", column
                // "[Server Name]" and value "srv1" give "Apps by Server - Server Name - srv1".
                baseReportCaption = querySet.DBViewName;
                foreach (var condition in querySet.Conditions)
                {
                    baseReportCaption += " - " + condition.Column + " - " + condition.Value;
                    baseReportCaption = baseReportCaption.Replace("[", "").Replace("]", "");
                }
            }
            else
            {
                var alfaClass = _cntx.ModelSource.FindClassByName(querySet.ClassName);
                baseReportCaption = Utilities.GetClassOrStereotypeCaption(alfaClass, querySet.Stereotype);
                foreach (var condition in querySet.Conditions)
                {
                    var classPropertyName = string.Empty;
                    // Qualified columns such as RoleType.Name are split at the dot and captioned
                    // from that class, giving " - <translated class caption> <property caption> -
                    // value". Unqualified columns use the base class's property caption.
                    if (condition.Column.Contains("."))
                    {
                        var parts = condition.Column.Split('.');
                        var className = parts[0];
                        var propertyName = parts[1];
                        var aClass = _cntx.FindClassByName(className);
                        classPropertyName = " - " + Tr.TranslateMM(aClass.Caption) + " " + aClass.GetPropertyCaption(propertyName, true) + " - ";
                    }
                    else
                    {
                        classPropertyName = " - " + alfaClass.GetPropertyCaption(condition.Column, true) + " - ";
                    }
                    baseReportCaption += classPropertyName + condition.Value;
                }
            }

            return baseReportCaption;
        }

        /// <summary>
        /// Generates a list of QuerySets based on the enum conditions.
        /// </summary>
        /// <param name="classSettings">The class settings.</param>
        /// <param name="className">The name of the class.</param>
        /// <param name="enumEntities">The list of enum entities.</param>
        /// <returns>A list of QuerySets based on the enum conditions.</returns>
        private List<QuerySet> GetQuerySetsForEnumConditions(AlfaClassSettings classSettings, string className, string matchedTerm, List<AdHocReportEnumEntity> enumEntities)
        {
            // Create querySets from list of enums
            List<QuerySet> querySets = new List<QuerySet>();
            // Produces one candidate per enum entity. An entity is skipped when its Name is an
            // excluded property, or when it was matched by the same term as the class, so one
            // matched term cannot supply both the class and the value.
            foreach (var enumEntity in enumEntities)
            {
                QuerySet querySet = new QuerySet(className);
                if (!classSettings.ExcludedProperties.Contains(enumEntity.Name) && enumEntity.MatchedTerm != matchedTerm)
                {
                    // The column is the first property of the class whose EnumInfo equals the
                    // entity's EnumName. When there is none, the candidate is still added with no
                    // condition, and GetValidQuerySets removes it.
                    var classColumn = FindClassColumnForEnum(className, enumEntity.EnumName);
                    if (!string.IsNullOrEmpty(classColumn))
                    {
                        QueryCondition condition = new QueryCondition(classColumn, enumEntity.Name, QueryCondOperator.Equals);
                        querySet.Conditions.Add(condition);
                        querySet.EnumEntityHits.Add(enumEntity);
                    }
                    querySets.Add(querySet);
                }
            }
            return querySets;
        }

        /// <summary>
        /// Generates a list of query sets based on the given class settings, class name, class property entities.
        /// </summary>
        /// <param name="classSettings">The class settings.</param>
        /// <param name="className">The name of the class.</param>
        /// <param name="classPropEntities">The list of class property entities.</param>
        /// <returns>A list of query sets.</returns>
        private List<QuerySet> GetQuerySetsForBooleanConditions(AlfaClassSettings classSettings, string className, string matchedTerm, List<AdHocReportClassPropEntity> classPropEntities)
        {
            // Create querySets from list of booleans
            List<QuerySet> querySets = new List<QuerySet>();
            // Follows the same pattern as the enum builder. The kept candidate gets the condition
            // Name = 'true' only when the class has a property of exactly that name; otherwise it
            // stays empty and is later removed.
            foreach (var classPropEntity in classPropEntities)
            {
                QuerySet querySet = new QuerySet(className);
                if (!classSettings.ExcludedProperties.Contains(classPropEntity.Name) && classPropEntity.MatchedTerm != matchedTerm)
                {
                    if (ClassHasColumn(className, classPropEntity.Name))
                    {
                        QueryCondition condition = new QueryCondition(classPropEntity.Name, "true", QueryCondOperator.Equals);
                        querySet.Conditions.Add(condition);
                        querySet.ClassPropEntityHits.Add(classPropEntity);
                    }
                    querySets.Add(querySet);
                }
            }
            return querySets;
        }

        private List<QuerySet> GetQuerySetsForIndicatorConditions(AdHocReportEntities allEntities, string className)
        {
            List<QuerySet> querySets = new List<QuerySet>();
            // Indicator types the current profile may not use, as decided by IsIndicatorValid,
            // produce nothing. Each valid type gives one set joined to indicators with
            // IndicatorType.Name equal to the type. When ranges were matched, each range gives a
            // copy instead, so 2 types and 3 ranges give 6 sets and no set without a range.
            foreach (var indTypeEntity in allEntities.IndicatorTypeEntities)
            {
                if (IsIndicatorValid(indTypeEntity.Name))
                {
                    QuerySet querySet = new QuerySet(className);
                    querySet.HasIndicators = true;
                    querySet.IndicatorEntityHits.Add(indTypeEntity);
                    QueryCondition condition = new QueryCondition("IndicatorType.Name", indTypeEntity.Name, QueryCondOperator.Equals);
                    querySet.Conditions.Add(condition);
                    if (allEntities.IndicatorTypeRangeEntities.Count > 0)
                    {
                        foreach (var indRangeEntity in allEntities.IndicatorTypeRangeEntities)
                        {
                            // DeepClone gives each copy its own condition and hit lists. The range
                            // condition added to one copy therefore does not reach the other
                            // copies or the base set.
                            var indQuerySetWithRange = querySet.DeepClone<QuerySet>();
                            QueryCondition rangeCondition = new QueryCondition("Indicator.SemanticValue", indRangeEntity.Name, QueryCondOperator.Like);
                            indQuerySetWithRange.Conditions.Add(rangeCondition);
                            indQuerySetWithRange.IndTypeRangeEntityHits.Add(indRangeEntity);
                            querySets.Add(indQuerySetWithRange);
                        }
                    }
                    else
                    {
                        querySets.Add(querySet);
                    }
                }
            }
            return querySets;
        }

        /// <summary>
        /// Reads the profile references linked through the UserProfiles relation from the
        /// indicator's evaluation type. No linked row means the type is unrestricted and returns
        /// true. Otherwise the result is true only when a returned reference equals the current
        /// profile reference, compared as strings.
        /// </summary>
        private bool IsIndicatorValid(string indicatorName)
        {
            string query = "SELECT TOREF FROM RELATIONS R JOIN INDICATOR I ON I.EVALUATIONTYPE = R.FROMREF ";
            query += "WHERE I.NAME = '" + EscapeSqlLiteral(indicatorName) + "' AND PROPERTY = 'UserProfiles'";
            var dataSet = _cntx.ModelSource.GetDataSetSql(query);
            if (dataSet.Rows.Count == 0)
                return true;
            foreach (var row in dataSet.Rows)
            {
                var currentProfileRef = _cntx.ModelSource.User.CurrentProfile.Reference.ToString();
                if (row.Values[0].ToString().Equals(currentProfileRef))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each role type the profile may use gives one set with a RoleType.Name condition. When
        /// org units or persons were matched, the bare role set is replaced by one deep copy per
        /// org unit and one per person. Each copy adds a Name condition and the flag that enables
        /// its LEFTJOIN, so 1 role, 2 org units and 1 person give 3 sets.
        /// </summary>
        private List<QuerySet> GetQuerySetsForRoleConditions(AdHocReportEntities allEntities, string className)
        {
            List<QuerySet> querySets = new List<QuerySet>();
            foreach (var roleTypeEntity in allEntities.RoleTypeEntities)
            {
                if (IsRoleValid(roleTypeEntity.Name))
                {
                    QuerySet querySet = new QuerySet(className);
                    querySet.HasRoles = true;
                    querySet.RoleTypeEntityHits.Add(roleTypeEntity);
                    QueryCondition condition = new QueryCondition("RoleType.Name", roleTypeEntity.Name, QueryCondOperator.Equals);
                    querySet.Conditions.Add(condition);
                    if (allEntities.OrgaUnitEntities.Count == 0 && allEntities.PersonEntities.Count == 0)
                    {
                        querySets.Add(querySet);
                    }
                    else
                    {
                        if (allEntities.OrgaUnitEntities.Count > 0)
                        {
                            foreach (var orgaUnit in allEntities.OrgaUnitEntities)
                            {
                                var orgaRoleQuerySet = querySet.DeepClone<QuerySet>();
                                orgaRoleQuerySet.HasOrgaUnits = true;
                                condition = new QueryCondition("OrgaUnit.Name", orgaUnit.Name, QueryCondOperator.Equals);
                                orgaRoleQuerySet.Conditions.Add(condition);
                                orgaRoleQuerySet.OrgaUnitEntityHits.Add(orgaUnit);
                                querySets.Add(orgaRoleQuerySet);
                            }
                        }
                        if (allEntities.PersonEntities.Count > 0)
                        {
                            foreach (var person in allEntities.PersonEntities)
                            {
                                var personRoleQuerySet = querySet.DeepClone<QuerySet>();
                                personRoleQuerySet.HasPersons = true;
                                condition = new QueryCondition("Person.Name", person.Name, QueryCondOperator.Equals);
                                personRoleQuerySet.Conditions.Add(condition);
                                personRoleQuerySet.PersonEntityHits.Add(person);
                                querySets.Add(personRoleQuerySet);
                            }
                        }
                    }
                }
            }
            return querySets;
        }

        /// <summary>
        /// Applies the same profile rule as IsIndicatorValid, reaching the profiles through the
        /// role's role type.
        /// </summary>
        private bool IsRoleValid(string roleName)
        {
            string query = "SELECT TOREF FROM RELATIONS R JOIN ROLE RO ON RO.ROLETYPE = R.FROMREF ";
            query += "WHERE RO.NAME = '" + EscapeSqlLiteral(roleName) + "' AND PROPERTY = 'UserProfiles'";
            var dataSet = _cntx.ModelSource.GetDataSetSql(query);
            if (dataSet.Rows.Count == 0)
                return true;
            foreach (var row in dataSet.Rows)
            {
                var currentProfileRef = _cntx.ModelSource.User.CurrentProfile.Reference.ToString();
                if (row.Values[0].ToString().Equals(currentProfileRef))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds stored reports whose caption starts with the base caption and that have a usage
        /// row owned by the current profile. Only those whose stored query text equals BuildQuery
        /// of this set exactly are kept. A report is added once for each qualifying usage row it
        /// has.
        /// </summary>
        private List<Report> FindExistingReports(string query, QuerySet querySet, string baseReportCaption)
        {
            var reports = new List<Report>();
            string querySetQuery = BuildQuery(querySet);
            var currentUserProfileRef = _cntx.ModelSource.User.CurrentProfile.Reference;
            string rsql = "SELECT rep.REFSTR, usage.REFSTR, usage.A_TYPE, rep.A_QUERY ";
            rsql += "FROM ALFA_REPORT rep ";
            rsql += "JOIN ALFA_REPORTUSAGE usage on rep.REFSTR = usage.REPORT ";
            // The trailing % makes the prefix also match captions that continue past the base
            // caption. Candidates are then narrowed by the exact query text comparison below.
            rsql += "WHERE rep.CAPTION like '" + EscapeSqlLiteral(baseReportCaption) + "%' ";
            rsql += "AND usage.OWNER = " + currentUserProfileRef.ToSqlString() + " ";

            var dataSet = _cntx.ModelSource.GetDataSetSql(rsql);
            var reportManager = new AlfaReportManager(_cntx.ModelSource);
            foreach (var row in dataSet.Rows)
            {
                AlfaReference reportRef = new AlfaReference(row.Values[0].ToString());
                AlfaReference usageRef = new AlfaReference(row.Values[1].ToString());
                string usageType = row.Values[2].ToString();
                string reportQuery = row.Values[3].ToString();
                // A report that shares the caption prefix but has a different query is ignored.
                if (querySetQuery.Equals(reportQuery))
                {
                    // Report exists
                    if (usageType.Equals(AlfaReportUsage.Types.Excluded.ToString()))
                    {
                        // A usage row marked Excluded for this profile is switched to Included, so
                        // the reused report is listed for the profile from then on.
                        IncludeUserProfileInReportUsage(usageRef);
                    }

                    var alfaReport = reportManager.GetReport(reportRef);
                    // The search text is appended to the stored report's business comment unless
                    // it is already present.
                    UpdateReportBizComment(query, alfaReport);

                    Report report = new Report(alfaReport.Reference, alfaReport.Caption, alfaReport.Description);
                    // A RecordCount of 0 means the count was never cached on this set, so the
                    // query is run here to count.
                    if (querySet.RecordCount == 0)
                    {
                        report.RecordCount = GetRecordCount(querySet);
                    }
                    else
                    {
                        report.RecordCount = querySet.RecordCount;
                    }
                    report.AdHoc = true;
                    report.BaseClassCaption = Utilities.GetClassOrStereotypeCaption(_cntx.ModelSource, querySet.ClassName, "");
                    report.StereotypeHits = GetStereotypeHits(querySet.ClassEntityHits, querySet.StereotypeEntityHits, querySet.ClassInstEntityHits);
                    // The hit lists show the first caption of each entity. Every entity is assumed
                    // to carry at least one caption, which GetIndexData adds for each entity it
                    // creates.
                    report.ObjectHits = querySet.ClassInstEntityHits.Select(x => x.Captions[0]).ToList();
                    report.EnumHits = querySet.EnumEntityHits.Select(x => x.Captions[0]).ToList();
                    report.IndicatorHits = querySet.IndicatorEntityHits.Select(x => x.Captions[0]).ToList();
                    report.RoleTypeHits = querySet.RoleTypeEntityHits.Select(x => x.Captions[0]).ToList();
                    report.OrgaUnitHits = querySet.OrgaUnitEntityHits.Select(x => x.Captions[0]).ToList();
                    report.PersonHits = querySet.PersonEntityHits.Select(x => x.Captions[0]).ToList();
                    report.Score = querySet.GetScore();
                    reports.Add(report);
                }
            }
            return reports;
        }

        /// <summary>
        /// A transaction is started only when none is active, and only that one is ended here.
        /// Inside a caller's open transaction, the usage change becomes part of the caller's
        /// transaction.
        /// </summary>
        private void IncludeUserProfileInReportUsage(AlfaReference usageRef)
        {
            bool mustCommitTransaction = false;
            if (_cntx.ModelSource.GetActiveTransaction() == null)
            {
                _cntx.StartTransaction();
                mustCommitTransaction = true;
            }

            var usageInstance = _cntx.GetInstanceForUpdate(usageRef);
            // The usage row's TYPE is rewritten from Excluded to Included.
            usageInstance.PutValue("TYPE", AlfaReportUsage.Types.Included.ToString());

            if (mustCommitTransaction)
                _cntx.EndTransaction(mustCommitTransaction);
        }

        private void UpdateReportBizComment(string query, AlfaReport report)
        {
            // This is a substring check, so text already present, even inside a longer entry, is
            // not appended again. Otherwise the text is added on a new line and the report is
            // saved at once.
            if (report.BusinessComment.Contains(query))
                return;

            report.BusinessComment = report.BusinessComment + Environment.NewLine + query;
            report.Changed = true;
            AlfaReportManager.SaveIntoDatabase(_cntx, report, true);
        }

        /// <summary>
        /// Creates an active ad hoc query report under the folder named "Analysis Intent Ad-Hoc
        /// Reports", with the search text as its business comment. The report is hidden from the UI
        /// and analysis mode is never. It is activated, saved, and given usage rows for every
        /// profile.
        /// </summary>
        private Report BuildReport(string query, string reportCaption, QuerySet querySet)
        {
            AlfaReportManager manager = new AlfaReportManager(_cntx.ModelSource);
            AlfaReportFolder folder = manager.ReportFolders.Find("Analysis Intent Ad-Hoc Reports");

            // add new report
            string reportName = reportCaption.Replace(" ", "").Replace("-", "");
            // The name is the caption with spaces and hyphens removed, plus a random suffix. For
            // example, "Application - Status - Active" becomes "ApplicationStatusActive_" followed
            // by six digits.
            AlfaReport report = new AlfaReport(AddUniqueNumberToReportName(reportName));
            report.AdHoc = true;
            report.CaptionRealValue = reportCaption;
            report.BusinessComment = query;
            report.State = AlfaReport.States.Active;
            if (querySet.IsDBView)
                report.Type = AlfaReport.Types.Query;
            else
                report.Type = AlfaReport.Types.Query;

            // With a class, the chart view is Custom and its base class is the class name, or
            // "Class:Stereotype" when a stereotype is set. Without a class, the chart view stays
            // Standard.
            if (string.IsNullOrEmpty(querySet.ClassName))
            {
                report.ChartViewMode = AlfaReport.ChartViewModeType.Standard;
            }
            else
            {
                report.ChartViewMode = AlfaReport.ChartViewModeType.Custom;
                report.CustomChartViewBaseClass = querySet.ClassName;
                if (!string.IsNullOrEmpty(querySet.Stereotype))
                {
                    report.CustomChartViewBaseClass += ":" + querySet.Stereotype;
                }
            }
            report.AnalysisMode = AlfaReport.AnalysisModes.Never;
            report.AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
            report.ParentName = folder.Name;
            report.Parent = folder.Reference;
            // The query comes from BuildQuery, so FindExistingReports can recognise this report
            // later by exact text.
            report.Query = BuildQuery(querySet);
            var viewDef = report.CreateSqlReportView(_cntx.ModelSource);
            report.ViewDef = viewDef;
            AlfaReportManager.ActivateReport(_cntx.ModelSource, report);
            AlfaReportManager.SaveIntoDatabase(_cntx, report, true);
            // Usage rows are written after the save and refer to report.Reference.
            AddReportUsageInfo(report);
            return new Report(report.Reference, report.Caption)
            {
                AdHoc = true,
                ApplyToClass = "",
                BaseClassCaption = Utilities.GetClassOrStereotypeCaption(_cntx.ModelSource, querySet.ClassName, string.Empty),
                RecordCount = querySet.RecordCount,
                StereotypeHits = GetStereotypeHits(querySet.ClassEntityHits, querySet.StereotypeEntityHits, querySet.ClassInstEntityHits),
                ObjectHits = querySet.ClassInstEntityHits.Select(x => x.Captions[0]).ToList(),
                EnumHits = querySet.EnumEntityHits.Select(x => x.Captions[0]).ToList(),
                IndicatorHits = querySet.IndicatorEntityHits.Select(x => x.Captions[0]).ToList(),
                RoleTypeHits = querySet.RoleTypeEntityHits.Select(x => x.Captions[0]).ToList(),
                OrgaUnitHits = querySet.OrgaUnitEntityHits.Select(x => x.Captions[0]).ToList(),
                PersonHits = querySet.PersonEntityHits.Select(x => x.Captions[0]).ToList(),
                Score = querySet.GetScore(),
            };
        }

        /// <summary>
        /// The name is cut to 57 characters and then gets "_" and a number from 100000 to 999999,
        /// because Next's upper bound is exclusive. The result is at most 57 + 1 + 6 = 64
        /// characters. The suffix is random and is not checked against existing names.
        /// </summary>
        private string AddUniqueNumberToReportName(string reportName)
        {
            if (reportName.Length >= 57)
                reportName = reportName.Substring(0, 57); // Maximum length of report name is commonly limited to 64
            var rnd = new Random();
            var randomNumber = rnd.Next(100000, 1000000); // ensure 6 digit number
            return reportName + "_" + randomNumber;
        }

        private List<string> GetStereotypeHits(List<AdHocReportClassEntity> classEntitites, List<AdHocReportStereotypeEntity> stereotypeEntities, List<AdHocReportClassInstanceEntity> classInstEntities)
        {
            // Collects the first caption of each class hit and each stereotype hit, then the
            // class-or-stereotype caption of each object hit. Duplicates are kept here;
            // ExtractFacets removes them.
            var hits = classEntitites.Select(x => x.Captions[0]).ToList();
            hits.AddRange(stereotypeEntities.Select(x => x.Captions[0]).ToList());
            foreach (var classInstEntity in classInstEntities)
            {
                var stereotypeCaption = Utilities.GetClassOrStereotypeCaption(_cntx.FindClassByName(classInstEntity.ClassName), classInstEntity.StereotypeName);
                hits.Add(stereotypeCaption);
            }
            return hits;
        }

        private string FindClassColumnForEnum(string className, string enumName)
        {
            // Returns the first property whose EnumInfo equals the enum name, or an empty string
            // when the class has none.
            var prop = _cntx.FindClassByName(className).Properties.FirstOrDefault(x => x.EnumInfo == enumName);
            if (prop != null)
            {
                return prop.Name;
            }
            return string.Empty;
        }

        private bool ClassHasColumn(string className, string propName)
        {
            var prop = _cntx.FindClassByName(className).Properties.FirstOrDefault(x => x.Name == propName);
            if (prop != null)
            {
                return true;
            }
            return false;
        }

        private void AddReportUsageInfo(AlfaReport report)
        {
            // Profiles are read from the database when none are loaded, so a usage row is written
            // for every existing profile.
            if (_cntx.ModelSource.UserManager.Profiles.Count == 0)
                _cntx.ModelSource.UserManager.ReadFromDatabase();

            List<AlfaInstance> instances = new List<AlfaInstance>();
            var startTrans = false;
            if (_cntx.ModelSource.GetActiveTransaction() == null)
            {
                _cntx.StartTransaction();
                startTrans = true;
            }

            // Writes one ALFA_REPORTUSAGE row per profile. The row is Included for the current
            // profile, matched by name, and Excluded for all others. FindExistingReports later
            // switches a profile's row to Included when that profile's search leads to the same
            // report.
            foreach (AlfaUserProfile profile in _cntx.ModelSource.UserManager.Profiles)
            {
                var instance = _cntx.CreateInstance("ALFA_REPORTUSAGE");
                _cntx.PutValue(instance.Reference, "OWNER", profile.Reference);
                _cntx.PutValue(instance.Reference, "REPORT", report.Reference);
                if (profile.Name == _cntx.ModelSource.User.CurrentProfile.Name)
                {
                    _cntx.PutValue(instance.Reference, "TYPE", AlfaReportUsage.Types.Included.ToString());
                }
                else
                {
                    _cntx.PutValue(instance.Reference, "TYPE", AlfaReportUsage.Types.Excluded.ToString());
                }
                instances.Add(instance);
            }

            if (startTrans)
                _cntx.EndTransaction(startTrans);
        }

        /// <summary>
        /// Builds eight facets in a fixed order from the surviving sets. Values within each facet
        /// are distinct, sorted with the default string comparer, and carry a count of 0. Base
        /// Class values are the sets' ClassName values, and the others are captions. The facet
        /// names must match those tested in GetQuerySetsFilteredByFacets for a selection to have
        /// any effect.
        /// </summary>
        private List<SearchFacet> ExtractFacets(List<QuerySet> querySets)
        {
            List<string> stereotypes = new List<string>();
            List<string> baseClasses = new List<string>();
            foreach (var querySet in querySets)
            {
                var stereotypesHits = GetStereotypeHits(querySet.ClassEntityHits, querySet.StereotypeEntityHits, querySet.ClassInstEntityHits);
                stereotypes.AddRange(stereotypesHits);

                if (!string.IsNullOrEmpty(querySet.ClassName))
                    baseClasses.Add(querySet.ClassName);
            }

            var baseClassesFacet = new SearchFacet("Base Class", "Base Class");
            // Distinct is applied after OrderBy and keeps the sorted order.
            foreach (var baseClass in baseClasses.OrderBy(x => x).Distinct())
            {
                baseClassesFacet.Values.Add(new FacetValue(baseClass, 0));
            }

            var stereotypesFacet = new SearchFacet("Stereotypes", "Stereotypes");
            foreach (var stereotype in stereotypes.OrderBy(x => x).Distinct())
            {
                stereotypesFacet.Values.Add(new FacetValue(stereotype, 0));
            }

            // Each of the following facets takes the first caption of every hit of its kind across
            // all sets.
            var objects = querySets.SelectMany(x => x.ClassInstEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            var objectsFacet = new SearchFacet("Objects", "Objects");
            foreach (var obj in objects)
            {
                objectsFacet.Values.Add(new FacetValue(obj, 0));
            }

            var enums = querySets.SelectMany(x => x.EnumEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            var enumsFacet = new SearchFacet("Enumerations", "Enumerations");
            foreach (var enm in enums)
            {
                enumsFacet.Values.Add(new FacetValue(enm, 0));
            }

            var indicatorsFacet = new SearchFacet("Indicators", "Indicators");
            var indicators = querySets.SelectMany(x => x.IndicatorEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            foreach (var ind in indicators)
            {
                indicatorsFacet.Values.Add(new FacetValue(ind, 0));
            }

            var roleTypesFacet = new SearchFacet("Role Types", "Role Types");
            var roleTypes = querySets.SelectMany(x => x.RoleTypeEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            foreach (var rt in roleTypes)
            {
                roleTypesFacet.Values.Add(new FacetValue(rt, 0));
            }

            var personsFacet = new SearchFacet("Persons", "Persons");
            var persons = querySets.SelectMany(x => x.PersonEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            foreach (var ps in persons)
            {
                personsFacet.Values.Add(new FacetValue(ps, 0));
            }

            var orgaUnitsFacet = new SearchFacet("Organizations", "Organizations");
            var orgaUnits = querySets.SelectMany(x => x.OrgaUnitEntityHits.Select(y => y.Captions[0])).OrderBy(x => x).Distinct();
            foreach (var ou in orgaUnits)
            {
                orgaUnitsFacet.Values.Add(new FacetValue(ou, 0));
            }

            return new List<SearchFacet> { baseClassesFacet, stereotypesFacet, objectsFacet, enumsFacet,
                    indicatorsFacet, roleTypesFacet, personsFacet, orgaUnitsFacet };
        }

        public void CreateIndex()
        {
        }

        /// <summary>
        /// Retrieves the index data for AdHocReport entities.
        /// </summary>
        /// <returns>A list of AdHocReportEntity objects representing the index data.</returns>
        private List<AdHocReportEntity> GetIndexData()
        {
            // Builds the searchable vocabulary as entities with captions to match against. It
            // covers each Artifact subclass with full analysis intent and its own table, together
            // with that class's stereotypes, enum and property-set properties, and named
            // instances. It then adds all enum items, indicator types and ranges, role types, org
            // units and persons.
            List<AdHocReportEntity> data = new List<AdHocReportEntity>();

            AlfaSql alfaSql;

            // Add only classes with analysis intent and populated table and not abstract base classes
            foreach (string className in _cntx.ModelSource.GetAllSubClassesNames("Artifact"))
            {
                var alfaClass = _cntx.ModelSource.FindClassByName(className);
                if (alfaClass.AnalysisIntentMode == AnalysisIntentMode.Full && alfaClass.HasTable)
                {
                    var captionSingular = Tr.TranslateMM(alfaClass.Caption);
                    var captionPlural = Tr.TranslateMM(alfaClass.CaptionPlural);

                    var classEntity = new AdHocReportClassEntity(alfaClass.Name, alfaClass.DBTableName);
                    classEntity.Captions.Add(captionSingular);
                    classEntity.Captions.Add(captionPlural);
                    // A class is matched by its translated singular caption, its translated plural
                    // caption, and each trimmed, translated alias.
                    var aliases = alfaClass.Alias.Split(',');
                    foreach (var alias in aliases)
                    {
                        var alias2 = Tr.TranslateMM(alias.Trim());
                        classEntity.Captions.Add(alias2);
                    }
                    data.Add(classEntity);

                    foreach (AlfaStereotype stereotype in alfaClass.Stereotypes)
                    {
                        // A stereotype with the same caption as its class is not indexed
                        // separately, so it does not duplicate the class entry.
                        if (!stereotype.Caption.Equals(alfaClass.Caption))
                        {
                            var captionSingular2 = Tr.TranslateMM(stereotype.Caption);
                            var captionPlural2 = Tr.TranslateMM(stereotype.CaptionPlural);

                            var stereotypeEntity = new AdHocReportStereotypeEntity(stereotype.Name, alfaClass.Name, alfaClass.DBTableName);
                            stereotypeEntity.Captions.Add(captionSingular2);
                            stereotypeEntity.Captions.Add(captionPlural2);
                            data.Add(stereotypeEntity);
                        }
                    }

                    // Only property-set properties and enum properties that name an enum are
                    // indexed, each with its translated caption and non-empty aliases.
                    foreach (var prop in alfaClass.Properties)
                    {
                        // Only enums and characteristics (booleans)
                        if (prop.Type == AlfaValueType.PropertySet || (prop.Type == AlfaValueType.Enum
                            && !string.IsNullOrEmpty(prop.EnumInfo)))
                        {
                            var propCaption = Tr.TranslateMM(prop.Caption);

                            var classPropEntity = new AdHocReportClassPropEntity(prop.Name, prop.Type);
                            classPropEntity.Captions.Add(propCaption);
                            var propAliases = prop.Alias.Split(',');
                            foreach (var alias in propAliases)
                            {
                                var alias2 = Tr.TranslateMM(alias.Trim());
                                if (!string.IsNullOrEmpty(alias2))
                                    classPropEntity.Captions.Add(alias2);
                            }
                            data.Add(classPropEntity);
                        }
                    }

                    // Instances are indexed right after their class, using the same class name and
                    // table name.
                    AddInstanceData(data, className, alfaClass.DBTableName);
                }
            }

            // Add all enums
            foreach (var enm in _cntx.ModelSource.EnumManager.Enums)
            {
                foreach (AlfaEnumItem enmItem in enm.Items)
                {
                    // Every item of every enum is indexed with its translated value as the
                    // caption, whatever class uses it.
                    var enmEntity = new AdHocReportEnumEntity(enmItem.NativeValue, enm.Name);
                    enmEntity.Captions.Add(enmItem.TranslatedValue);
                    data.Add(enmEntity);
                }
            }

            // Add all active indicator types
            alfaSql = new AlfaSql("INDICATORTYPE", "Name,Range");
            // Indicator types are read with their Range text. The case-insensitive sets give one
            // entity per distinct name and one per distinct range text, regardless of case.
            var indTypeRows = _cntx.ModelSource.GetDataSet(alfaSql).Rows;
            HashSet<string> indHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> indRangeHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in indTypeRows)
            {
                var curName = row.Values[0].ToString();
                if (!indHashSet.Contains(curName))
                    indHashSet.Add(curName);
                var curRange = row.Values[1].ToString();
                if (!string.IsNullOrEmpty(curRange))
                {
                    // The range text is split into lines at CRLF. Each line keeps the trimmed text
                    // after its first hyphen, so "1 - Low" gives "Low". A line without a hyphen is
                    // kept whole, because IndexOf returns -1 and the start becomes 0.
                    foreach (var range in curRange.Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        int ind = range.IndexOf('-') + 1;
                        int length = range.Length - ind;
                        string curRangeText = range.Substring(ind, length).Trim();
                        if (!indRangeHashSet.Contains(curRangeText))
                            indRangeHashSet.Add(curRangeText);
                    }
                }
            }
            foreach (var curName in indHashSet)
            {
                var indEntity = new AdHocReportIndicatorTypeEntity(curName);
                indEntity.Captions.Add(curName);
                data.Add(indEntity);
            }
            foreach (var curName in indRangeHashSet)
            {
                var indRangeEntity = new AdHocReportIndicatorTypeRangeEntity(curName);
                indRangeEntity.Captions.Add(curName);
                data.Add(indRangeEntity);
            }

            // Add all role types
            alfaSql = new AlfaSql("ROLETYPE", "Name");
            // Role types and org units are indexed once per row, without removing duplicate names.
            var roleTypeRows = _cntx.ModelSource.GetDataSet(alfaSql).Rows;
            foreach (var row in roleTypeRows)
            {
                var curName = row.Values[0].ToString();
                var roleTypeEntity = new AdHocReportRoleTypeEntity(curName);
                roleTypeEntity.Captions.Add(curName);
                data.Add(roleTypeEntity);
            }

            // Add all org. units
            alfaSql = new AlfaSql("OrgaUnit", "Name");
            var orgaUnitRows = _cntx.ModelSource.GetDataSet(alfaSql).Rows;
            foreach (var row in orgaUnitRows)
            {
                var curName = row.Values[0].ToString();
                var orgaUnitEntity = new AdHocReportOrgaUnitEntity(curName);
                orgaUnitEntity.Captions.Add(curName);
                data.Add(orgaUnitEntity);
            }

            // Add all persons
            alfaSql = new AlfaSql("Person", "Name");
            // Persons are deduplicated by Name, so two persons with the same name give a single
            // entity.
            var personRows = _cntx.ModelSource.GetDataSet(alfaSql).RemoveDuplications("Name").Rows;
            foreach (var row in personRows)
            {
                var curName = row.Values[0].ToString();
                var personEntity = new AdHocReportPersonEntity(curName);
                personEntity.Captions.Add(curName);
                data.Add(personEntity);
            }

            return data;
        }

        /// <summary>
        /// Adds instance data to the given list of AdHocReportEntity objects.
        /// </summary>
        /// <param name="data">The list of AdHocReportEntity objects to add instance data to.</param>
        /// <param name="className">The name of the class.</param>
        /// <param name="dbTableName">The database table name.</param>
        private void AddInstanceData(List<AdHocReportEntity> data, string className, string dbTableName)
        {
            // Only add instances of classes which are at maximal instantiable level
            if (className.Equals("OrgaUnit"))
                return;

            AlfaSql alfaSql;
            // Classes with stereotypes also fetch the Stereotype column, so each object entity
            // knows its stereotype for the DB-view checks in FindDBViews.
            if (_cntx.FindClassByName(className).HasStereotypes)
                alfaSql = new AlfaSql(className, "Name,Stereotype");
            else
                alfaSql = new AlfaSql(className, "Name");
            alfaSql.Where = "(AND Name IS NOT NULL)";
            // Rows with a null Name are excluded, and duplicate names collapse to one row. That
            // row's stereotype is the one kept.
            var rows = _cntx.ModelSource.GetDataSet(alfaSql).RemoveDuplications("Name").Rows;
            foreach (var row in rows)
            {
                var curName = row.Values[0].ToString();
                var curStereotype = string.Empty;
                // A second value exists only when the Stereotype column was requested. Otherwise
                // the stereotype stays empty, which FindDBViews treats as needing no stereotype
                // check.
                if (row.Values.Count == 2)
                    curStereotype = row.Values[1].ToString();
                var classInstEntity = new AdHocReportClassInstanceEntity(curName, className, curStereotype, dbTableName);
                classInstEntity.Captions.Add(curName);
                data.Add(classInstEntity);
            }
        }

        private string GetHitMember(string aHit, string aKey)
        {
            // Returns the text between aKey and the next double quote, with ~, & and % removed.
            // For example, the hit caption="Serv~er" with key caption=" gives "Server". An empty
            // string is returned when the key or the closing quote is missing.
            int startIndex = aHit.IndexOf(aKey);
            if (startIndex != -1)
            {
                startIndex = startIndex + aKey.Length;
                aHit = aHit.Substring(startIndex);
                startIndex = aHit.IndexOf("\"");
                if (startIndex != -1)
                {
                    aHit = aHit.Substring(0, startIndex);
                    return aHit.Replace("~", "").Replace("&", "").Replace("%", "");
                }
            }

            return "";
        }

        /// <summary>
        /// Calculates the cosine similarity score between a query and a list of captions.
        /// </summary>
        /// <param name="query">The query string.</param>
        /// <param name="captions">The list of captions to compare against.</param>
        /// <returns>The cosine similarity score between the query and the captions.</returns>
        private double GetCaptionScore(string query, List<string> captions, string matchedTerm)
        {
            // Captions are scored in order, and empty ones are skipped. The loop stops at the
            // first caption scoring 1 or at least 0.6. Otherwise the score of the last non-empty
            // caption is returned, not the highest, so scores 0.5 then 0.3 return 0.3. No usable
            // caption returns 0.
            double cosineSim = 0;
            foreach (var caption in captions)
            {
                if (string.IsNullOrEmpty(caption))
                    continue;

                // Single-word captions are compared with the matched term. The caption is
                // lowercased but matchedTerm is not, so an exact match is found only when
                // matchedTerm is already lower case.
                if (!caption.Contains(" "))
                {
                    if (caption.ToLower() == matchedTerm)
                    {
                        cosineSim = 1;
                        break;
                    }
                    cosineSim = CosineSimilarity.Calc(matchedTerm, caption, 2);
                    if (cosineSim >= 0.6)
                        break;
                }
                else
                {
                    // A multi-word caption scores 1 when it appears, ignoring case, anywhere in
                    // the full query text. Otherwise it is scored by cosine similarity against the
                    // whole query rather than the matched term.
                    if (query.ToLower().Contains(caption.ToLower()))
                    {
                        cosineSim = 1;
                        break;
                    }
                    cosineSim = CosineSimilarity.Calc(query, caption, 2);
                    if (cosineSim >= 0.6)
                        break;
                }
            }
            return cosineSim;
        }
    }
}
