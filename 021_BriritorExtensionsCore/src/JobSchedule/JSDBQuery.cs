/*
 * Builds the datasets and objects that the job scheduler screens show: lists of ADIF import
 * schemes and their parameters, report lists, and views of job schedules with their run history.
 * Run history is a two-level chain in ALFA_EVENT_BUS. WAKEUP events point to a job schedule
 * through BASE_OBJECT, and further events point to one of those wakeup events. The view builders
 * read schedules, fetch wakeup events and then their child events through the GetEventsBy helpers,
 * and prune both with the Apply filters, which delete rows in place. Only then are rows or
 * JobScheduleInfo objects shaped. No state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.DCT;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Holds no fields and every member is static, so the methods can be called in any order and
    /// share only what the IAlfaContext and the database return.
    /// </summary>
    public class JSDBQuery
    {
        /// <summary>
        /// Returns a tree for the scheme import view: one top row per visible scheme and, under it,
        /// a "Parameters" row whose children list each parameter. Scheme rows come from the
        /// ALFA_ADIF_SCHEME table and are matched by NAME against the scheme objects read by
        /// ADIF_SchemeManager, so a table row without a matching object is dropped.
        /// </summary>
        public static AlfaDataSet GetImportADIFSchemesDataSet(IAlfaContext aCntx)
        {
            // The presentation dataset fixes the column layout; column 0 receives the scheme name,
            // and columns 1 and 2 receive parameter name and type.
            var ds = JSDataSetManager.CreateADIFImportPresentationDataSet(aCntx);

            // All schemes come from ReadFromDatabase here, while GetADIFSchemes and GetJSDataSet
            // use ReadLicensedSchemes instead.
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME", "");

            AlfaDataSet schemeDs = (AlfaDataSet)aCntx.GetDataSet(sql);

            for (int i = 0; i < schemeDs.Count; i++)
            {
                ADIF_Scheme scheme = schemes.FindByName(schemeDs.GetString(i, "NAME"));
                // Any one of three conditions drops the row: no scheme object with that name, a
                // hidden scheme, or a UI behaviour of NotVisible.
                if (scheme == null ||
                    scheme.Visibility == QuanoLix.Visibility.Hidden ||
                    scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.NotVisible)
                {
                    schemeDs.Rows.RemoveAt(i);
                    // Removing the row and stepping i back makes the loop test the row that slid
                    // into slot i. With rows A, B, C and B hidden: at i = 1 B is removed, i drops
                    // to 0, the loop raises it to 1, and slot 1 now holds C.
                    i--;
                    continue;
                }
                AlfaDataSetRow row = ds.AddEmptyRow();
                // Copies the NAME text (column 0, the only selected column) and the row reference,
                // so a row picked in the view leads back to its ALFA_ADIF_SCHEME record.
                row.Values[0].Set(schemeDs[i].GetString(0, true));
                row.Reference = schemeDs[i].Reference;
                // A scheme with a null or empty parameter list gets no sub-rows and shows as a
                // leaf.
                if (scheme.Parameters != null && scheme.Parameters.Count > 0)
                {
                    AlfaDataSetRow paramRow = row.CreateSubRow();
                    paramRow.Values[0].Set("Parameters");
                    foreach (AlfaParameterDef parameter in scheme.Parameters)
                    {
                        // Parameter rows leave column 0 empty; their name and type sit in columns
                        // 1 and 2, below the "Parameters" caption held in column 0 of the parent
                        // row.
                        AlfaDataSetRow paramDataSetRow = paramRow.CreateSubRow();
                        paramDataSetRow.Values[1].Set(parameter.Name);
                        paramDataSetRow.Values[2].Set(parameter.Type.ToString());
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns the ALFA_ADIF_SCHEME rows a job scheduler picker may offer for one tag. A scheme
        /// must be licensed, visible, in a category registered for the JobScheduler use case and
        /// ADIF scope, and have an OBJXMLTAG equal to tag. The result keeps only the NAME column,
        /// whose cells carry a display caption beside the raw name.
        /// </summary>
        public static AlfaDataSet GetADIFSchemes(IAlfaContext aCntx, string tag)
        {
            // These are the categories allowed for ADIF schemes in the job scheduler; a scheme
            // whose Category is absent from this list is dropped in the loop.
            AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, MMUseCaseManager.UseCases.JobScheduler,
                MMUseCaseManager.Scopes.ADIF);

            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadLicensedSchemes(aCntx);
            schemes.Sort();

            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME,CAPTION", "");

            // Rows arrive ordered by NAME ascending, and removing rows in place keeps that order
            // for the rows that remain.
            sql.Sort = "NAME";
            sql.SortOrder = SqlSortOrder.Ascending;

            AlfaDataSet schemeDs = (AlfaDataSet)aCntx.GetDataSet(sql);

            for (int i = 0; i < schemeDs.Count; i++)
            {
                string schemeName = schemeDs.GetString(i, "NAME");
                ADIF_Scheme scheme = schemes.FindByName(schemeName);
                if (scheme == null ||
                    scheme.Visibility == QuanoLix.Visibility.Hidden ||
                    scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.NotVisible ||
                    !categories.Contains(scheme.Category))
                {
                    schemeDs.Rows.RemoveAt(i);
                    i--;
                    continue;
                }

                // The tag test runs only on schemes that passed the visibility and category
                // checks, and it removes the row and re-tests the slot in the same way.
                if (!scheme.OBJXMLTAG.Equals(tag))
                {
                    schemeDs.Rows.RemoveAt(i);
                    i--;
                    continue;
                }

                string translatedCaption = schemeDs.GetString(i, "CAPTION");

                // An empty or null CAPTION falls back to the scheme name, so for NAME "Orders"
                // with no caption the text handed to Tr.TranslateMM is "Orders".
                if (string.IsNullOrEmpty(translatedCaption))
                {
                    translatedCaption = schemeName;
                }

                translatedCaption = Tr.TranslateMM(translatedCaption);

                // The display text goes into TranslatedDatum on the NAME cell instead of replacing
                // its value, so the cell value stays the raw scheme name.
                schemeDs[i].Values[schemeDs.GetColIndex("NAME")].TranslatedDatum = translatedCaption;
            }

            // CAPTION is dropped only after the loop, because every iteration reads it.
            schemeDs.RemoveColumn("CAPTION");

            return schemeDs;
        }

        /// <summary>
        /// Returns every visible scheme name regardless of license, category or tag, with an extra
        /// row inserted at index 0 ahead of them.
        /// </summary>
        public static AlfaDataSet GetAllADIFSchemes(IAlfaContext aCntx)
        {
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);

            AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME", "");

            AlfaDataSet schemeDs = (AlfaDataSet)aCntx.GetDataSet(sql);

            for (int i = 0; i < schemeDs.Count; i++)
            {
                ADIF_Scheme scheme = schemes.FindByName(schemeDs.GetString(i, "NAME"));
                // No continue is needed here because nothing follows the removal in the loop body.
                if(scheme == null ||
                    scheme.Visibility == QuanoLix.Visibility.Hidden ||
                    scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.NotVisible)
                {
                    schemeDs.Rows.RemoveAt(i);
                    i--;
                }
            }

            // The insertion happens after filtering, so the visibility loop never sees this row
            // and the scheme rows begin at index 1.
            schemeDs.InsertRow(0);

            return schemeDs;
        }

        /// <summary>
        /// Builds the report list for the job scheduler. Reports are fetched for the JobScheduler
        /// report categories, and one is kept only when its own Category is in that list, its State
        /// is Active and its Type is Custom.
        /// </summary>
        public static AlfaDataSet GetJobScheduleReports(IAlfaContext aCntx)
        {
            AlfaStrArray jobScheduleCategories = MMUseCaseManager.GetCategories(aCntx.ModelSource,
                MMUseCaseManager.UseCases.JobScheduler, MMUseCaseManager.Scopes.Report);

            ExReportArray reports = AlfaReportExtensions.GetReports(aCntx, jobScheduleCategories, null);
            ExReportArray jobScheduleReports = new ExReportArray();
            for (int i = 0; i < reports.Count; i++)
            {
                ExReport exReport = reports[i];
                // Each returned report's category is tested again against the same list, so a
                // report outside those categories is skipped even when GetReports returned it.
                if (!jobScheduleCategories.Contains(exReport.Category))
                {
                    continue;
                }
                if (exReport.State != AlfaReport.States.Active)
                {
                    continue;
                }
                // Only reports whose Type equals Custom get past this test.
                if (exReport.Type != AlfaReport.Types.Custom &&
                    exReport.Type != AlfaReport.Types.Custom)
                {
                    continue;
                }

                jobScheduleReports.Add(exReport);
            }
            return jobScheduleReports.GetReportDataSet(true);
        }

        /// <summary>
        /// Returns the scheme list for a selection grid, one row per distinct NAME. It is filtered
        /// like GetADIFSchemes but starts from all schemes in the database rather than only
        /// licensed ones. Names listed in prevSelectedSchemes are pre-selected, and rows are
        /// ordered by their display caption. prevSelectedSchemes must be non-null.
        /// </summary>
        public static AlfaDataSet GetSchemes(IAlfaContext aCntx, string tag, AlfaStrArray prevSelectedSchemes)
        {
            try
            {
                AlfaStrArray categories = MMUseCaseManager.GetCategories(aCntx.ModelSource, MMUseCaseManager.UseCases.JobScheduler,
                    MMUseCaseManager.Scopes.ADIF);

                ADIF_SchemeArray dctschemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);

                AlfaSql sql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME,TYPE,CAPTION", "NAME");
                // Distinct applies to the three selected columns together, so two rows that share
                // a NAME but differ in TYPE or CAPTION both come back; RemoveDuplications on NAME
                // then keeps one of them.
                sql.Distinct = true;

                AlfaDataSet schemeDs = (AlfaDataSet)aCntx.GetDataSet(sql);
                schemeDs = schemeDs.RemoveDuplications("NAME");

                // NEW_CAPTION holds the caption each row will display, so that the rows can be
                // sorted by it before it is removed.
                schemeDs.AddColumn("NEW_CAPTION", AlfaValueType.String, true);

                int i = 0;
                // A while loop is used because i only advances when a row is kept; after RemoveRow
                // the next row occupies slot i and is tested on the next pass.
                while (i < schemeDs.Count)
                {
                    string schemeName = schemeDs.GetString(i, "NAME");
                    ADIF_Scheme scheme = dctschemes.FindByName(schemeName);
                    if (scheme == null ||
                        scheme.Visibility == QuanoLix.Visibility.Hidden ||
                        scheme.AlfaUIBehaviour == AlfaUIBehaviourTypes.NotVisible ||
                        !categories.Contains(scheme.Category))
                    {
                        // The row is removed by its reference rather than by its index.
                        schemeDs.RemoveRow(schemeDs[i].Reference);
                        continue;
                    }
                    if (!scheme.OBJXMLTAG.Equals(tag))
                    {
                        schemeDs.RemoveRow(schemeDs[i].Reference);
                        continue;
                    }
                    string translatedCaption = schemeDs.GetString(i, "CAPTION");

                    if (string.IsNullOrEmpty(translatedCaption))
                    {
                        translatedCaption = schemeName;
                    }

                    translatedCaption = Tr.TranslateMM(translatedCaption);
                    // The same caption is written to NEW_CAPTION for sorting and to the NAME
                    // cell's TranslatedDatum for display.
                    schemeDs.PutValue(i, "NEW_CAPTION", translatedCaption);

                    schemeDs[i].Values[schemeDs.GetColIndex("NAME")].TranslatedDatum = translatedCaption;

                    // Selection is decided by the raw scheme name, so a previously chosen scheme
                    // stays selected even when its caption changes.
                    if (prevSelectedSchemes.Contains(schemeName))
                    {
                        schemeDs[i].IsSelected = true;
                    }
                    i++;
                }

                // CAPTION and TYPE are no longer needed once the loop ends. The sort on
                // NEW_CAPTION must run before NEW_CAPTION is removed, which leaves NAME as the
                // only column, in caption order.
                schemeDs.RemoveColumn("CAPTION");
                schemeDs.RemoveColumn("TYPE");
                schemeDs.SortByColumn("NEW_CAPTION");
                schemeDs.RemoveColumn("NEW_CAPTION");
                return schemeDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Lists the parameters of the scheme whose reference has the same text as scheme. Column 0
        /// gets the name, column 1 the type, column 3 the default value text, and column 4 a cell
        /// definition chosen by type. Column 2 is left unset here, while the overload taking a
        /// scheme name fills it with Mandatory. An unknown reference, or a scheme without
        /// parameters, yields the empty presentation dataset.
        /// </summary>
        public static AlfaDataSet GetADIFSchemeParameters(IAlfaContext aCntx, AlfaReference scheme)
        {
            AlfaDataSet ds = JSDataSetManager.CreateADIFImportSchemeParameterPresentationDataSet(aCntx);

            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            // With no schemes there is nothing to match, so the empty presentation dataset is
            // returned unchanged.
            if (schemes.Count == 0)
            {
                return ds;
            }
            // References are compared by their ToString text, so two separate reference objects
            // with equal text match; FirstOrDefault yields null when none does.
            ADIF_Scheme selectedScheme  = schemes.Cast<ADIF_Scheme>().FirstOrDefault(s => s.Reference.ToString().Equals(scheme.ToString()));
            
            if (selectedScheme != null && selectedScheme.Parameters != null && selectedScheme.Parameters.Count > 0)
            {
                foreach (AlfaParameterDef p in selectedScheme.Parameters)
                {
                    var row = ds.AddEmptyRow();
                    row.Values[0].Set(p.Name);
                    row.Values[1].Set(p.Type.ToString());
                    row.Values[3].Set(p.DefaultValueString);
                    // Boolean parameters get a choice list on column 4. String, Integer, Real,
                    // ShortDate and Text get a cell info without one. Any other type falls to
                    // default, and column 4 gets no cell info.
                    switch (p.Type)
                    {
                        case AlfaValueType.Boolean:
                            // The choice list has two entries, "True" and "False", in that order.
                            AlfaStrArray AlfaStrArrayOfBoolValues = new AlfaStrArray();
                            AlfaStrArrayOfBoolValues.Add("True");
                            AlfaStrArrayOfBoolValues.Add("False");
                            AlfaDataSet customDataSetOfBoolValues = aCntx.CreateStringDataSet(AlfaStrArrayOfBoolValues, false, false, false);
                            // ReadOnly is set to false on the cell info that CreateCellInfo
                            // returns for column 4.
                            row.CreateCellInfo(4, customDataSetOfBoolValues).ReadOnly = false;
                            break;
                        case AlfaValueType.String:
                            row.CreateCellInfo(4, false);
                            break;
                        case AlfaValueType.Integer:
                            row.CreateCellInfo(4, false);
                            break;
                        case AlfaValueType.Real:
                            row.CreateCellInfo(4, false);
                            break;
                        case AlfaValueType.ShortDate:
                            row.CreateCellInfo(4, false);
                            break;
                        case AlfaValueType.Text:
                            row.CreateCellInfo(4, false);
                            break;
                        default:
                            break;
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Uses the same layout as the reference overload, but finds the scheme by name with
        /// FindByName and also writes the parameter's Mandatory flag into column 2.
        /// </summary>
        public static AlfaDataSet GetADIFSchemeParameters(IAlfaContext aCntx, string schemeName)
        {
            AlfaDataSet ds = JSDataSetManager.CreateADIFImportSchemeParameterPresentationDataSet(aCntx);

            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            if (schemes.Count == 0)
            {
                return ds;
            }
            ADIF_Scheme selectedScheme = schemes.FindByName(schemeName);

            if (selectedScheme != null && selectedScheme.Parameters != null && selectedScheme.Parameters.Count > 0)
            {
                foreach (AlfaParameterDef p in selectedScheme.Parameters)
                {
                    var row = ds.AddEmptyRow();
                    row.Values[0].Set(p.Name);
                    row.Values[1].Set(p.Type.ToString());
                    row.Values[2].Set(p.Mandatory);
                    row.Values[3].Set(p.DefaultValueString);
                    switch (p.Type)
                    {
                        case QuanoLix.AlfaValueType.Boolean:
                            AlfaStrArray AlfaStrArrayOfBoolValues = new AlfaStrArray();
                            AlfaStrArrayOfBoolValues.Add("True");
                            AlfaStrArrayOfBoolValues.Add("False");
                            AlfaDataSet customDataSetOfBoolValues = aCntx.CreateStringDataSet(AlfaStrArrayOfBoolValues, false, false, false);
                            row.CreateCellInfo(4, customDataSetOfBoolValues).ReadOnly = false;
                            break;
                        case QuanoLix.AlfaValueType.String:
                            row.CreateCellInfo(4, false);
                            break;
                        case QuanoLix.AlfaValueType.Integer:
                            row.CreateCellInfo(4, false);
                            break;
                        case QuanoLix.AlfaValueType.Real:
                            row.CreateCellInfo(4, false);
                            break;
                        case QuanoLix.AlfaValueType.ShortDate:
                            row.CreateCellInfo(4, false);
                            break;
                        case QuanoLix.AlfaValueType.Text:
                            row.CreateCellInfo(4, false);
                            break;
                        default:
                            break;
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the scheme whose reference text equals that of scheme, or null when none
        /// matches; the schemes are read from the database on each call.
        /// </summary>
        public static ADIF_Scheme GetADIFScheme(IAlfaContext aCntx, AlfaReference scheme)
        {
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            return schemes.Cast<ADIF_Scheme>().FirstOrDefault(s => s.Reference.ToString().Equals(scheme.ToString()));
        }

        /// <summary>
        /// Looks the scheme up by name; the methods in this class treat a null result from
        /// FindByName as "no such scheme".
        /// </summary>
        public static ADIF_Scheme GetADIFScheme(IAlfaContext aCntx, string schemeName)
        {
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(aCntx);
            return schemes.FindByName(schemeName);
        }

        /// <summary>
        /// Retrieves all the job schedules from database which falls under category job schedules
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns>All job schedules</returns>
        public static AlfaDataSet GetAllJobSchedules(IAlfaContext aCntx)
        {
            // No WHERE clause is set, so every ALFA_JOB_SCHEDULE row comes back with these five
            // columns, ExecutingUser and ExecutingUserProfile included.
            AlfaSql jobQuery = new AlfaSql("ALFA_JOB_SCHEDULE", "Name,Stereotype,NextRunTime,ExecutingUser,ExecutingUserProfile", "");
            AlfaDataSet ds = aCntx.GetDataSet(jobQuery);
            return ds;
        }

        /// <summary>
        /// Retrieves all the job schedules of the given stereotype from database
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns>All job schedules of the stereotype</returns>
        public static AlfaDataSet GetAllJobSchedules(IAlfaContext aCntx, string stereotype)
        {
            AlfaSql jobQuery = new AlfaSql("ALFA_JOB_SCHEDULE", "Name,Stereotype,NextRunTime", "");
            // The condition uses the "(AND ...)" prefix form found throughout this class. Single
            // quotes are doubled, so a stereotype written as Manager's becomes 'Manager''s' inside
            // the literal.
            jobQuery.Where = $"(AND Stereotype='{stereotype?.Replace("'", "''")}')";
            AlfaDataSet ds = aCntx.GetDataSet(jobQuery);
            return ds;
        }

        /// <summary>
        /// Retrieves the reference of the job schedule with the given name
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns>The job schedule reference or an empty reference</returns>
        public static AlfaReference GetJobScheduleReference(IAlfaContext aCntx, string jobScheduleName)
        {
            AlfaSql jobQuery = new AlfaSql("ALFA_JOB_SCHEDULE", 
                "Name,Stereotype,NextRunTime,ADIF_SCHEME,ADIF_SCHEME_NAME", "");
            // The name is matched exactly, with quotes doubled as in the stereotype query. Only
            // the first row's reference is used, so when two schedules share a name, row order
            // decides which one is returned.
            jobQuery.Where = $"(AND Name='{jobScheduleName?.Replace("'", "''")}')";
            AlfaDataSet ds = aCntx.GetDataSet(jobQuery);
            if (ds.Count > 0)
            {
                return ds[0].Reference;
            }
            // AlfaReference.Empty tells the caller that no schedule has that name.
            return AlfaReference.Empty;
        }

        /// <summary>
        /// Gets the JobScheduleDataSet by filtering criteria
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static AlfaDataSet GetJSDataSet(IAlfaContext aCntx, ViewFilters filters)
        {
            // Builds the tree view of job schedules, level by level: stereotype rows, schedule
            // rows, an "Event" caption row, one row per wakeup event, a status caption row, and
            // one row per child event. filters.FilterLevel sets how hard empty branches are
            // pruned. Above 0, event filters apply. Above 2, schedules left without events are
            // removed, and so are stereotype rows left empty. The scheme list read here hides
            // schedules bound to a scheme it does not contain.
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadLicensedSchemes(aCntx);
            AlfaDataSet ds = JSDataSetManager.CreateJSPresentationDataSet(aCntx);
            // Extra columns for filters.Properties are added to the presentation dataset; values
            // are copied into them later by column name.
            JSDataSetManager.ShowAdditionalProperties(aCntx, ds, filters.Properties);

            AlfaClass jobClasss = aCntx.FindClassByName("ALFA_JOB_SCHEDULE");
            AlfaDataSet jobScheduleEntityDS = null;
            // With JobRefs given, only those schedules are read; otherwise all of them are. Every
            // global property is selected either way, so any display property can be copied.
            if (filters.JobRefs.Count > 0)
            {
                AlfaSelectSql sql = new AlfaSelectSql("ALFA_JOB_SCHEDULE", filters.JobRefs, jobClasss.GetGlobalPropertiesNames().ToCommaString(), "");
                jobScheduleEntityDS = (AlfaDataSet)aCntx.GetDataSet(sql);
            }
            else
            {
                AlfaSql sql = new AlfaSql("ALFA_JOB_SCHEDULE",
                jobClasss.GetGlobalPropertiesNames().ToCommaString(), "");
                jobScheduleEntityDS = (AlfaDataSet)aCntx.GetDataSet(sql);
            }
            // No schedules means the empty presentation dataset is returned before any event query
            // runs.
            if (jobScheduleEntityDS.Count == 0)
            {
                return ds;
            }
            // The stereotype and name filters remove schedule rows before TranslateStereotype is
            // called and before stereotypes are grouped, so groups are built only from the
            // remaining rows.
            ApplyFiltersOnJob(jobScheduleEntityDS, filters);

            PrideRen.CommonUtil.TranslateStereotype(aCntx, jobScheduleEntityDS);

            //Select all the job schedule types
            IEnumerable<string> stereoTypes = jobScheduleEntityDS.GetColumnStrArray("Stereotype", false).Distinct();


            //Select events
            AlfaDataSet eventDS,wpEventDS;
            // Events are fetched in two set queries instead of one query per schedule. The first
            // gets WAKEUP events for all schedules. The second gets events whose base object is
            // one of those wakeup events. When MaxCount is positive, each query keeps the newest
            // MaxCount rows per base object by OCCURRENCE_TIME.
            List<AlfaReference> jobScheduleRecs = jobScheduleEntityDS.GetRowReferences().ToList();
            eventDS = GetTopEventsByBaseObject(aCntx, jobScheduleRecs, EventTypes.WAKEUP.ToString(), filters.MaxCount);
            List<AlfaReference> eventRecs = eventDS.GetRowReferences().ToList();
            // No event type is passed here, so every event under a wakeup event is included,
            // whatever its type.
            wpEventDS = GetTopEventsByBaseObject(aCntx, eventRecs, null, filters.MaxCount);
            
            // The database clock is read once and used for every time comparison in the loop.
            DateTime dbtime = aCntx.GetDBTime();

            foreach (string stereoType in stereoTypes)
            {
                AlfaDataSetRow stereoTypeRow = ds.AddEmptyRow();

                // add stereotype row 
                AlfaDataSetRowArray jobScheduleEntityRows = jobScheduleEntityDS.FindRowsByValue("Stereotype", stereoType);
                // The group caption is taken from the first schedule with that stereotype; that
                // row list cannot be empty, because the stereotypes were collected from the same
                // dataset.
                stereoTypeRow.Values[0].Set(jobScheduleEntityRows[0].GetString(jobScheduleEntityDS.GetColIndex("Stereotype"), true));

                // Schedules marked for removal are collected here and taken out of the group only
                // after all its schedules are built.
                AlfaDataSetRowArray jobScheduleRowsToRemove = new AlfaDataSetRowArray();
                foreach (AlfaDataSetRow jobScheduleEntityRow in jobScheduleEntityRows)
                {
                    // skip job schedules whose scheme is not licensed
                    string installedSchemeName = jobScheduleEntityRow.GetString(jobScheduleEntityDS.GetColIndex("ADIF_SCHEME_NAME"), true);
                    // A schedule with a blank scheme name is kept. A schedule whose scheme name is
                    // set but not found in the list from ReadLicensedSchemes is left out of the
                    // tree entirely.
                    if (!string.IsNullOrWhiteSpace(installedSchemeName) && schemes.FindByName(installedSchemeName) == null)
                    {
                        continue;
                    }

                    AlfaDataSetRow jobScheduleRow = stereoTypeRow.CreateSubRow();
                    jobScheduleRow.Reference = jobScheduleEntityRow.Reference;
                    jobScheduleRow.Values[1].Set(jobScheduleEntityRow.GetString(jobScheduleEntityDS.GetColIndex("Name"), true));
                    jobScheduleRow.Values[2].Set(jobScheduleEntityRow.GetString(jobScheduleEntityDS.GetColIndex("Stereotype"), true));

                    // Each display property is copied from the schedule's column of the same name;
                    // a property with no column in the presentation dataset is skipped.
                    if (filters.Properties != null)
                    {
                        foreach (DisplayProperty property in filters.Properties)
                        {
                            int index = ds.GetColIndex(property.Name);
                            if (index < 0)
                            {
                                continue;
                            }
                            jobScheduleRow.Values[index].Set(jobScheduleEntityRow.Values[jobScheduleEntityDS.GetColIndex(property.Name)]);
                        }
                    }
                    // Column 3 gets the scheme name, which may be empty.
                    jobScheduleRow.Values[3].Set(installedSchemeName);

                    AlfaDataSet eventSerialDS = null;

                    // Get events
                    if (filters.MaxCount > 0)
                    {
                        // With a positive MaxCount, the wakeup events come from the prefetched
                        // set, matched by the schedule's reference text in BASE_OBJECT.
                        eventSerialDS = eventDS.CreateEmptyCopy(true);
                        AlfaDataSetRowArray rows = eventDS.FindRowsByValue("BASE_OBJECT", jobScheduleEntityRow.Reference.ToString());
                        eventSerialDS.Rows.AddRange(rows);
                    }
                    else
                    {
                        // Without a cap, every WAKEUP event of this one schedule is read with a
                        // separate query.
                        eventSerialDS = GetEventsByBaseObject(aCntx, jobScheduleEntityRow.Reference, EventTypes.WAKEUP.ToString());
                    }

                    // A schedule without events is marked only when FilterLevel is above 2.
                    // Otherwise it stays as a childless row, since continue skips the empty-branch
                    // cleanup at the end of the loop body.
                    if (eventSerialDS.Count == 0)
                    {
                        if (filters.FilterLevel > 2)
                        {
                            jobScheduleRowsToRemove.Add(jobScheduleRow);
                        }
                        continue;
                    }
                    // Subevents
                    AlfaDataSet eventEntitySerialDS = wpEventDS.CreateEmptyCopy(true);
                    // Child events are collected for every wakeup event before any filter runs.
                    // Children of wakeup events that are removed later stay in this set but are
                    // never rendered, because rendering walks eventSerialDS.
                    foreach (AlfaReference referance in eventSerialDS.GetRowsReferences())
                    {
                        AlfaDataSetRowArray rowArray = wpEventDS.FindRowsByValue("BASE_OBJECT", referance.ToString());
                        eventEntitySerialDS.Rows.AddRange(rowArray);
                    }

                    if(filters.FilterLevel > 0)
                    {
                       // Execution time bounds apply first; a bound left at DateTime.MinValue is
                       // ignored.
                       ApplyFilters(eventSerialDS, filters);

                       if (filters.EventStates.Count > 0)
                       {
                           // Wakeup events are pruned before their children, so an unwanted wakeup
                           // event survives when it has any child row at all, even one the next
                           // call removes. For example, with filter {ERROR}, a FINISHED wakeup
                           // event with one ERROR child and one FINISHED child stays and shows
                           // only the ERROR child.
                           ApplyStateFiltersOnWakeUpEvents(eventSerialDS, eventEntitySerialDS, filters.EventStates);
                           ApplyStateFilters(eventEntitySerialDS, filters.EventStates);
                       }

                       // Marking after filtering also catches schedules whose events were all
                       // filtered out.
                       if (filters.FilterLevel > 2 && eventSerialDS.Count == 0)
                       {
                           jobScheduleRowsToRemove.Add(jobScheduleRow);
                       }
                    }

                    //add render text 
                    AlfaDataSetRow renderTextRow = jobScheduleRow.CreateSubRow();
                    renderTextRow.Values[0].Set(JSConstantsTr.ColValueEvent.Tr());

                    for (int i = 0; i < eventSerialDS.Count; i++)
                    {
                        // Add event level rows
                        AlfaDataSetRow eventSerialRow = renderTextRow.CreateSubRow();
                        eventSerialRow.Reference = eventSerialDS.Rows[i].Reference;

                        DateTime startTime = eventSerialDS.GetDate(i, "START_TIME");
                        string curState = eventSerialDS.GetString(i, "STATE");

                        // Pending wakeup rows get their state string as the row Category.
                        if (EventStates.PENDING.ToString().Equals(curState))
                        {
                            eventSerialRow.Category = curState;
                        }
                        else if (EventStates.PENDING.ToString().Equals(curState) && startTime > dbtime)
                        {
                            eventSerialRow.Category = curState;
                        }

                        // Columns 4 to 8 hold start time, state, occurrence time, execution time
                        // and completion time.
                        eventSerialRow.Values[4].Set(startTime);
                        eventSerialRow.Values[5].Set(curState);
                        eventSerialRow.Values[6].Set(eventSerialDS.GetDate(i, "OCCURRENCE_TIME"));
                        eventSerialRow.Values[7].Set(eventSerialDS.GetDate(i, "EXECUTION_TIME"));
                        eventSerialRow.Values[8].Set(eventSerialDS.GetDate(i, "COMPLETION_TIME"));

                        // Children are matched by the wakeup event's reference text in
                        // BASE_OBJECT.
                        AlfaDataSetRowArray rows = eventEntitySerialDS.FindRowsByValue("BASE_OBJECT", eventSerialRow.Reference.ToString());
                        AlfaDataSet childEventDS = eventEntitySerialDS.CreateEmptyCopy(true);
                        childEventDS.Rows.AddRange(rows);

                        // A wakeup event without children stays as a leaf unless a state filter is
                        // set. With a filter, it is removed when its state is not in the filter,
                        // and also when it is FINISHED even though the filter lists FINISHED. With
                        // filter {FINISHED, ERROR}, a childless ERROR event stays and a childless
                        // FINISHED event goes.
                        if (childEventDS.Count == 0)
                        {
                            if (filters.EventStates.Count > 0)
                            {
                                if (!filters.EventStates.Contains(curState))
                                {
                                    ArrayExtensions.RemoveObject(renderTextRow.Rows, eventSerialRow);
                                }
                                else
                                {
                                    if (curState.ToEnum<EventStates>().Equals(EventStates.FINISHED))
                                    {
                                        ArrayExtensions.RemoveObject(renderTextRow.Rows, eventSerialRow);
                                    }
                                }
                            }
                            continue;
                        }

                        // Add sub events
                        AlfaDataSetRow eventEntityRow = eventSerialRow.CreateSubRow();
                        eventEntityRow.Values[0].Set(JSConstantsTr.ColValueStatus.Tr());

                        for (int j = 0; j < childEventDS.Count; j++)
                        {
                            AlfaDataSetRow eventEntityChildRow = eventEntityRow.CreateSubRow();
                            eventEntityChildRow.Reference = childEventDS[j].Reference;

                            curState = childEventDS.GetString(j, "STATE");

                            // Child rows mark PENDING in Category the same way, and their columns
                            // 4 to 8 mirror the wakeup row's.
                            if (EventStates.PENDING.ToString().Equals(curState))
                            {
                                eventEntityChildRow.Category = curState;
                            }

                            eventEntityChildRow.Values[4].Set(childEventDS.GetDate(j, "START_TIME"));
                            eventEntityChildRow.Values[5].Set(childEventDS.GetString(j, "STATE"));
                            eventEntityChildRow.Values[6].Set(childEventDS.GetDate(j, "OCCURRENCE_TIME"));
                            eventEntityChildRow.Values[7].Set(childEventDS.GetDate(j, "EXECUTION_TIME"));
                            eventEntityChildRow.Values[8].Set(childEventDS.GetDate(j, "COMPLETION_TIME"));
                        }

                    }

                    // If every event row was removed, the "Event" caption row goes, and a schedule
                    // row left with no rows at all goes with it.
                    if (renderTextRow.Rows == null || renderTextRow.Rows.Count == 0)
                    {
                        ArrayExtensions.RemoveObject(jobScheduleRow.Rows, renderTextRow);
                    }

                    if (jobScheduleRow.Rows.Count == 0)
                    {
                        ArrayExtensions.RemoveObject(stereoTypeRow.Rows, jobScheduleRow);
                    }

                }

                // Marked schedules are removed here. Marking happens only when FilterLevel is
                // above 2, so at levels 1 and 2 the list is empty.
                if (filters.FilterLevel > 1)
                {
                    foreach (AlfaDataSetRow row in jobScheduleRowsToRemove)
                        stereoTypeRow.Rows.Remove(row);
                }

                // At level 3 and above, a stereotype row whose schedules were all removed is
                // dropped as well.
                if (filters.FilterLevel > 2 && stereoTypeRow.Rows.Count == 0)
                {
                    ds.Rows.Remove(stereoTypeRow);
                }
            }
            return ds;
        }

        /// <summary>
        /// Gets the AdministratorJobScheduleDataSet by filtering criteria
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static AlfaDataSet GetAdministratorJSDataSet(IAlfaContext aCntx, ViewFilters filters)
        {
            // Builds a flat grid for administrators from the schedules that match the stereotype
            // and name filters. It has one row per child event, plus one row for each wakeup event
            // that has no child events. Column 0 holds the schedule name, column 1 the stereotype,
            // column 2 the execution time, column 3 the state, column 4 the end time, and column 5
            // the wakeup start time for rows without children.
            AlfaDataSet ds = JSDataSetManager.CreateAdminJSPresentationDataSet(aCntx);

            //Get all job schedule records
            AlfaSql sql = new AlfaSql("ALFA_JOB_SCHEDULE",
                "Name,Stereotype,NextRunTime," +
                "ADIF_SCHEME,ADIF_SCHEME_NAME,ExpectedExecutionTime,ExecutingUser", "");

            string where = string.Empty;

            // Blank stereotypes are removed from the caller's own filter list, so the list stays
            // cleaned after this call.
            filters.Stereotype.RemoveAll(s => string.IsNullOrWhiteSpace(s));

            if (filters.Stereotype.Count > 0)
            {
                // Each stereotype is quoted with inner quotes doubled: Import and Manager's become
                // 'Import','Manager''s', giving Stereotype IN('Import','Manager''s').
                string stereotypes = $"'{string.Join("','", filters.Stereotype.Select(s => s.Replace("'", "''")))}'";
                where = $" Stereotype IN({stereotypes}) ";
            }

            // The name test is appended as a second space-separated condition; with both set, the
            // clause reads (AND  Stereotype IN('Import')  Name LIKE '%night%' ) and both must
            // hold.
            if (!string.IsNullOrWhiteSpace(filters.Name))
            {
                where = where + $" Name LIKE '%{filters.Name.Replace("'", "''")}%' ";
            }

            if (!AlfaReference.IsNullOrEmpty(filters.ExecutingUser))
            {
               sql.Where = $" ExecutingUser='{filters.ExecutingUser}' ";
            }


            if (!string.IsNullOrWhiteSpace(where))
            {
                sql.Where = $"(AND {where})";
            }

            AlfaDataSet jsDataSet = aCntx.GetDataSet(sql);

            List<JobScheduleInfo> jobSchedules = new List<JobScheduleInfo>();

            foreach (AlfaDataSetRow dataset in jsDataSet.Rows)
            {
                JobScheduleInfo jobScheduleInfo = new JobScheduleInfo();
                jobScheduleInfo.JSReference = dataset.Reference;
                // A negative ExpectedExecutionTime is clamped to 0, so -5 becomes 0.
                jobScheduleInfo.ExpectedExecutionTime = dataset.GetInt(jsDataSet.GetColIndex("ExpectedExecutionTime"));

                if (jobScheduleInfo.ExpectedExecutionTime < 0)
                {
                    jobScheduleInfo.ExpectedExecutionTime = 0;
                }

                // All WAKEUP events of the schedule are read; a schedule with none is skipped and
                // never appears in the result.
                AlfaDataSet wePendingEvents = GetEventsByBaseObject(aCntx, dataset.Reference, EventTypes.WAKEUP.ToString());
                if (wePendingEvents.Count == 0)
                {
                    continue;
                }

                // The date bounds compare EXECUTION_TIME, or START_TIME for events not yet
                // executed.
                ApplyDateRangeFilter(wePendingEvents, filters.ExecutionStartTime, filters.ExecutionEndTime);

                if (!string.IsNullOrWhiteSpace(filters.TimeFilter))
                {
                    // The relative window from TimeFilter is applied on top of the date bounds,
                    // using START_TIME.
                    ApplyStartTimeFilters(aCntx, wePendingEvents, filters);
                }

                // Children are fetched only for the wakeup events still present after the time
                // filters; with none left, the helper returns an empty dataset without a query.
                AlfaDataSet events = GetEventsByBaseObject(aCntx, wePendingEvents.GetRowsReferences());


                //Apply filters
                ApplyStateFiltersOnWakeUpEvents(wePendingEvents, events, filters.EventStates);
                // Children are filtered by state after the wakeup events were pruned, so a wakeup
                // event kept because of its children may end up showing none of them.
                ApplyStateFilters(events, filters.EventStates);


                // iterate through the job schedules
                for (int i = 0; i < wePendingEvents.Count; i++)
                {
                    JSWakeUpEventInfo wakeupEventInfo = new JSWakeUpEventInfo();
                    wakeupEventInfo.Reference = wePendingEvents[i].Reference;
                    wakeupEventInfo.JSReference = dataset.Reference;
                    wakeupEventInfo.START_TIME = wePendingEvents.GetDate(i, "START_TIME");
                    wakeupEventInfo.COMPLETION_TIME = wePendingEvents.GetDate(i, "COMPLETION_TIME");
                    wakeupEventInfo.CALLBACK_TIME = wePendingEvents.GetDate(i, "CALLBACK_TIME");
                    wakeupEventInfo.EXECUTION_TIME = wePendingEvents.GetDate(i, "EXECUTION_TIME");
                    wakeupEventInfo.BASE_OBJECT = wePendingEvents.GetReference(i, "BASE_OBJECT");
                    string strState = wePendingEvents.GetString(i, "STATE", false);

                    wakeupEventInfo.STATE = strState.ToEnum<EventStates>();

                    // An error wakeup event counts once as Failed. Any other non-FINISHED one is
                    // listed, but counts as NoRun only if its START_TIME is already before the
                    // database clock, so a future pending run adds nothing to the counts. A
                    // FINISHED wakeup event is neither counted nor listed at this point.
                    if (JSUtility.IsErrorState(wakeupEventInfo.STATE))
                    {
                        jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                    else if (!EventStates.FINISHED.ToString().Equals(strState))
                    {
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;

                        DateTime now = aCntx.GetDBTime();
                        if (wakeupEventInfo.START_TIME < now)
                        {
                            jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                        }
                    }

                    // get the events of the wakeup event
                    AlfaDataSetRowArray eventRefs = events.FindRowsByValue("BASE_OBJECT",
                                                                           wePendingEvents[i].Reference);
                    // Each child event of this wakeup event becomes a JSEventInfo, with its run
                    // time worked out below.
                    foreach (AlfaDataSetRow eventRow in eventRefs)
                    {
                        JSEventInfo eventInfo = new JSEventInfo();
                        eventInfo.JSReference = dataset.Reference;
                        eventInfo.Reference = eventRow.Reference;
                        eventInfo.WEReference = wakeupEventInfo.Reference;
                        eventInfo.START_TIME = eventRow.GetDate(events.GetColIndex("START_TIME"));
                        eventInfo.COMPLETION_TIME = eventRow.GetDate(events.GetColIndex("COMPLETION_TIME"));
                        eventInfo.CALLBACK_TIME = eventRow.GetDate(events.GetColIndex("CALLBACK_TIME"));
                        eventInfo.EXECUTION_TIME = eventRow.GetDate(events.GetColIndex("EXECUTION_TIME"));
                        eventInfo.BASE_OBJECT = eventRow.GetReference(events.GetColIndex("BASE_OBJECT"));
                        string childState = eventRow.GetString(events.GetColIndex("STATE"), false);
                        eventInfo.STATE = childState.ToEnum<EventStates>();

                        //Calculate execution time
                        eventInfo.EndTime = eventInfo.COMPLETION_TIME;
                        // Run time is the end time minus EXECUTION_TIME. The end time is
                        // COMPLETION_TIME or, when that is unset, CALLBACK_TIME, and EndTime
                        // records the same choice for display. Execution at 10:00:00 with
                        // completion at 10:03:30 gives 3.5 minutes.
                        DateTime et = eventInfo.EXECUTION_TIME;
                        var ie = eventInfo.COMPLETION_TIME;
                        if (ie == default(DateTime))
                        {
                            ie = eventInfo.CALLBACK_TIME;
                            eventInfo.EndTime = eventInfo.CALLBACK_TIME;
                        }
                        TimeSpan span = ie - et;

                        double time = span.TotalMinutes;
                        // Spans under one second, negative ones included, are reported as 0.02
                        // minutes, while ExTime keeps the raw span. With both end times unset, the
                        // default DateTime minus the execution time is hugely negative, yet
                        // ExTimeInMins still reads 0.02.
                        if (span.TotalSeconds < 1)
                        {
                            time = 0.02;
                        }

                        eventInfo.ExTime = span;
                        eventInfo.ExTimeInMins = time;

                        wakeupEventInfo.Events.Add(eventInfo);

                        // A child in an error state adds to Failed; otherwise it adds to Success
                        // when strState is FINISHED, and to NoRun in every other case.
                        if (JSUtility.IsErrorState(eventInfo.STATE))
                        {
                            jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        }
                        else if (EventStates.FINISHED.ToString().Equals(strState))
                        {
                            jobScheduleInfo.Success = jobScheduleInfo.Success + 1;
                        }
                        else
                        {
                            jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                        }
                        // A FINISHED wakeup event, not listed earlier, joins WkEvents with its
                        // first child. The Contains check keeps later children from adding it
                        // again, and any child includes the schedule.
                        if (!jobScheduleInfo.WkEvents.Contains(wakeupEventInfo)) jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                }

                // Schedules that gathered no wakeup events or children are dropped.
                if (jobScheduleInfo.Include)
                {
                    jobSchedules.Add(jobScheduleInfo);
                }
            }

            foreach (JobScheduleInfo jobschedule in jobSchedules)
            {
                foreach (JSWakeUpEventInfo weReference in jobschedule.WkEvents)
                {
                    // A wakeup event without children gives one row with its state and start time;
                    // otherwise each child gives a row with its state, execution time and end
                    // time. Name and stereotype are read from the database again for every row.
                    if (weReference.Events.Count == 0)
                    {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        // The row reference is the wakeup event in this branch and the child event
                        // in the other, so each row points to the event it shows.
                        row.Reference = weReference.Reference;
                        row.Values[0].Set(aCntx.GetStrValue(jobschedule.JSReference, "Name"));
                        row.Values[1].Set(aCntx.GetStrValue(jobschedule.JSReference, "Stereotype"));
                        row.Values[3].Set(weReference.STATE);
                        row.Values[5].Set(weReference.START_TIME);
                    }
                    else
                    {
                        foreach (JSEventInfo eventInfo in weReference.Events)
                        {
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.Reference = eventInfo.Reference;
                            row.Values[0].Set(aCntx.GetStrValue(jobschedule.JSReference, "Name"));
                            row.Values[1].Set(aCntx.GetStrValue(jobschedule.JSReference, "Stereotype"));
                            row.Values[3].Set(eventInfo.STATE);
                            row.Values[2].Set(eventInfo.EXECUTION_TIME);
                            row.Values[4].Set(eventInfo.EndTime);
                        }
                    }


                }
            }

            // TranslateStereotype runs once, after all rows exist, and the rows are then sorted by
            // schedule name.
            PrideRen.CommonUtil.TranslateStereotype(aCntx, ds);

            ds.SortByColumn("Name");

            return ds;
        }

        /// <summary>
        /// Gets the Job schedule report with success/ failed information
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static AlfaDataSet GetJSReportDataSet(IAlfaContext aCntx, ViewFilters filters)
        {
            // Summarises each matching schedule in one row. Columns 2 to 4 hold the counts of
            // successful, failed and not-run events, and column 5 holds the mean run time in
            // minutes. Cell colours flag failures, successes, missed runs and slow averages. Event
            // selection and counting follow GetAdministratorJSDataSet step by step, and the
            // per-schedule details are attached to the result's Tag.
            AlfaDataSet ds = JSDataSetManager.CreateJSReportPresentationDataSet(aCntx);

            //Get all job schedule records
            AlfaSql sql = new AlfaSql("ALFA_JOB_SCHEDULE",
                "Name,Stereotype,NextRunTime," +
                "ADIF_SCHEME,ADIF_SCHEME_NAME,ExpectedExecutionTime,ExecutingUser", "");


            string where = string.Empty;

            // As in the administrator view, blank stereotypes are stripped from the caller's list
            // itself.
            filters.Stereotype.RemoveAll(s => string.IsNullOrWhiteSpace(s));

            if (filters.Stereotype.Count > 0)
            {
                string stereotypes = $"'{string.Join("','", filters.Stereotype.Select(s => s.Replace("'", "''")))}'";
                where = $" Stereotype IN({stereotypes}) ";
            }

            if (!string.IsNullOrWhiteSpace(filters.Name))
            {
                where = where + $" Name LIKE '%{filters.Name.Replace("'", "''")}%' ";
            }

            if (!AlfaReference.IsNullOrEmpty(filters.ExecutingUser))
            {
                sql.Where = $" ExecutingUser='{filters.ExecutingUser}' ";
            }


            if (!string.IsNullOrWhiteSpace(where))
            {
                sql.Where = $"(AND {where})";
            }

            AlfaDataSet jsDataSet = aCntx.GetDataSet(sql);

            List<JobScheduleInfo> jobSchedules = new List<JobScheduleInfo>();

            foreach (AlfaDataSetRow dataset in jsDataSet.Rows)
            {
                JobScheduleInfo jobScheduleInfo = new JobScheduleInfo();
                jobScheduleInfo.JSReference = dataset.Reference;
                jobScheduleInfo.ExpectedExecutionTime = dataset.GetInt(jsDataSet.GetColIndex("ExpectedExecutionTime"));

                if (jobScheduleInfo.ExpectedExecutionTime < 0)
                {
                    jobScheduleInfo.ExpectedExecutionTime = 0;
                }

                AlfaDataSet wePendingEvents = GetEventsByBaseObject(aCntx, dataset.Reference, EventTypes.WAKEUP.ToString());
                if (wePendingEvents.Count == 0)
                {
                    continue;
                }

                ApplyDateRangeFilter(wePendingEvents, filters.ExecutionStartTime, filters.ExecutionEndTime);

                if (!string.IsNullOrWhiteSpace(filters.TimeFilter))
                {
                    ApplyStartTimeFilters(aCntx, wePendingEvents, filters);
                }

                AlfaDataSet events = GetEventsByBaseObject(aCntx, wePendingEvents.GetRowsReferences());

                //Apply filters
                ApplyStateFiltersOnWakeUpEvents(wePendingEvents, events, filters.EventStates);
                ApplyStateFilters(events, filters.EventStates);

                for (int i = 0; i < wePendingEvents.Count; i++)
                {
                    JSWakeUpEventInfo wakeupEventInfo = new JSWakeUpEventInfo();
                    wakeupEventInfo.Reference = wePendingEvents[i].Reference;
                    wakeupEventInfo.JSReference = dataset.Reference;
                    wakeupEventInfo.START_TIME = wePendingEvents.GetDate(i, "START_TIME");
                    wakeupEventInfo.COMPLETION_TIME = wePendingEvents.GetDate(i, "COMPLETION_TIME");
                    wakeupEventInfo.CALLBACK_TIME = wePendingEvents.GetDate(i, "CALLBACK_TIME");
                    wakeupEventInfo.EXECUTION_TIME = wePendingEvents.GetDate(i, "EXECUTION_TIME");
                    wakeupEventInfo.BASE_OBJECT = wePendingEvents.GetReference(i, "BASE_OBJECT");
                    string strState = wePendingEvents.GetString(i, "STATE", false);

                    wakeupEventInfo.STATE = strState.ToEnum<EventStates>();

                    // The counting rules match the administrator view: an error wakeup event is
                    // Failed, a non-FINISHED one whose start is past counts as NoRun, and FINISHED
                    // ones count only through their children.
                    if (JSUtility.IsErrorState(wakeupEventInfo.STATE))
                    {
                        jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                    else if (!EventStates.FINISHED.ToString().Equals(strState))
                    {
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;

                        DateTime now = aCntx.GetDBTime();
                        if (wakeupEventInfo.START_TIME < now)
                        {
                            jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                        }
                    }

                    // get the events of the wakeup event
                    AlfaDataSetRowArray eventRefs = events.FindRowsByValue("BASE_OBJECT",
                                                                           wePendingEvents[i].Reference);
                    foreach (AlfaDataSetRow eventRow in eventRefs)
                    {
                        JSEventInfo eventInfo = new JSEventInfo();
                        eventInfo.JSReference = dataset.Reference;
                        eventInfo.Reference = eventRow.Reference;
                        eventInfo.WEReference = wakeupEventInfo.Reference;
                        eventInfo.START_TIME = eventRow.GetDate(events.GetColIndex("START_TIME"));
                        eventInfo.COMPLETION_TIME = eventRow.GetDate(events.GetColIndex("COMPLETION_TIME"));
                        eventInfo.CALLBACK_TIME = eventRow.GetDate(events.GetColIndex("CALLBACK_TIME"));
                        eventInfo.EXECUTION_TIME = eventRow.GetDate(events.GetColIndex("EXECUTION_TIME"));
                        eventInfo.BASE_OBJECT = eventRow.GetReference(events.GetColIndex("BASE_OBJECT"));
                        string childState = eventRow.GetString(events.GetColIndex("STATE"), false);
                        eventInfo.STATE = childState.ToEnum<EventStates>();

                        //Calculate execution time
                        DateTime et = eventInfo.EXECUTION_TIME;
                        var ie = eventInfo.COMPLETION_TIME;
                        if (ie == default(DateTime))
                        {
                            ie = eventInfo.CALLBACK_TIME;
                        }
                        // With execution at 08:15:00, no completion, and a callback half a second
                        // later, the span is 0.5 seconds and the minutes are reported as 0.02.
                        TimeSpan span = ie - et;

                        double time = span.TotalMinutes;
                        if (span.TotalSeconds < 1)
                        {
                            time = 0.02;
                        }

                        eventInfo.ExTime = span;
                        eventInfo.ExTimeInMins = time;
                        wakeupEventInfo.Events.Add(eventInfo);

                        if (JSUtility.IsErrorState(eventInfo.STATE))
                        {
                            jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        }
                        else if (EventStates.FINISHED.ToString().Equals(strState))
                        {
                            jobScheduleInfo.Success = jobScheduleInfo.Success + 1;
                        }
                        else
                        {
                            jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                        }
                        if (!jobScheduleInfo.WkEvents.Contains(wakeupEventInfo)) jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                }

                if (jobScheduleInfo.Include)
                {
                    jobSchedules.Add(jobScheduleInfo);
                }

            }

            foreach (JobScheduleInfo jobschedule in jobSchedules)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Reference = jobschedule.JSReference;
                row.Values[0].Set(aCntx.GetStrValue(jobschedule.JSReference, "Name"));
                row.Values[1].Set(aCntx.GetStrValue(jobschedule.JSReference, "Stereotype"));
                // Columns 2, 3 and 4 receive Success, Failed and NoRun.
                row.Values[2].Set(jobschedule.Success);
                row.Values[3].Set(jobschedule.Failed);
                row.Values[4].Set(jobschedule.NoRun);

                // Each count cell is centred; the red, green and grey backgrounds appear only when
                // the matching count is above zero.
                AlfaDataSetCellInfo failedCell = row.CreateCellInfo(3);
                failedCell.Alignment = QuanoLix.HorizontalAlignment.Center;
                if (jobschedule.Failed > 0)
                {
                    failedCell.BgColor = Color.Red;
                }

                AlfaDataSetCellInfo successCell = row.CreateCellInfo(2);
                successCell.Alignment = QuanoLix.HorizontalAlignment.Center;
                if (jobschedule.Success > 0)
                {
                    successCell.BgColor = Color.Green;
                }

                AlfaDataSetCellInfo noRunCell = row.CreateCellInfo(4);
                noRunCell.Alignment = QuanoLix.HorizontalAlignment.Center;
                if (jobschedule.NoRun > 0)
                {
                    noRunCell.BgColor = Color.Gray;
                }

                double avg = 0;

                // The average covers every child event across all wakeup events of the schedule.
                // Run times of 3.5, 0.02 and 6.48 minutes average to about 3.33; a schedule with
                // no child events averages 0.
                List<double> avgList = new List<double>();
                foreach (JSWakeUpEventInfo ji in jobschedule.WkEvents)
                    foreach (EventInfo ei in ji.Events)
                    {
                        avgList.Add(ei.ExTimeInMins);
                    }

                avg = avgList.Count > 0 ? avgList.Average() : 0;
                jobschedule.AvgExpectedExecutionTime = avg;

                row.Values[5].Set(jobschedule.AvgExpectedExecutionTime);

                AlfaDataSetCellInfo avgExTime = row.CreateCellInfo(5);
                avgExTime.Alignment = QuanoLix.HorizontalAlignment.Center;
                // greater than expected time
                if (jobschedule.ExpectedExecutionTime > 0 &&
                    jobschedule.AvgExpectedExecutionTime > jobschedule.ExpectedExecutionTime)
                {
                    avgExTime.BgColor = Color.Orange;
                }
            }

            PrideRen.CommonUtil.TranslateStereotype(aCntx, ds);

            ds.SortByColumn("Name");
            // Tag carries the JobScheduleInfo list, with its wakeup and child event details, so
            // callers can reach them from the dataset without querying again.
            ds.Tag = jobSchedules;
            return ds;
        }

        /// <summary>
        /// Gets the job schedules information for runs.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="jobSchedules"></param>
        /// <param name="maxRecCount"></param>
        /// <returns></returns>
        public static List<JobScheduleInfo> GetJobScheduleInfo(IAlfaContext aCntx, AlfaRefArray jobSchedules, int maxRecCount = -1)
        {
            // Builds JobScheduleInfo objects for the given schedules without any filters. Each
            // schedule can optionally be limited to its latest maxRecCount wakeup events by
            // START_TIME. Schedules with no wakeup events, or with nothing included, are left out
            // of the list.
            List<JobScheduleInfo> jobschedules = new List<JobScheduleInfo>();
            foreach (AlfaReference reference in jobSchedules)
            {
                JobScheduleInfo jobScheduleInfo = new JobScheduleInfo();
                jobScheduleInfo.JSReference = reference;

                jobScheduleInfo.ExpectedExecutionTime = aCntx.GetIntValue(reference, "ExpectedExecutionTime");

                if (jobScheduleInfo.ExpectedExecutionTime < 0)
                {
                    jobScheduleInfo.ExpectedExecutionTime = 0;
                }

                AlfaDataSet wePendingEvents = null;
                // The default of -1 reads all wakeup events; 0 or more goes to the overload that
                // sets MaxRecCount and sorts by START_TIME descending.
                if (maxRecCount > -1)
                {
                    wePendingEvents = GetEventsByBaseObject(aCntx, reference, EventTypes.WAKEUP.ToString(), maxRecCount);
                }
                else
                {
                    wePendingEvents = GetEventsByBaseObject(aCntx, reference, EventTypes.WAKEUP.ToString());
                }
                if (wePendingEvents.Count == 0)
                {
                    continue;
                }

                AlfaDataSet events = GetEventsByBaseObject(aCntx, wePendingEvents.GetRowsReferences());

                // iterate through the job schedules
                for (int i = 0; i < wePendingEvents.Count; i++)
                {
                    JSWakeUpEventInfo wakeupEventInfo = new JSWakeUpEventInfo();
                    wakeupEventInfo.Reference = wePendingEvents[i].Reference;
                    wakeupEventInfo.JSReference = reference;
                    wakeupEventInfo.START_TIME = wePendingEvents.GetDate(i, "START_TIME");
                    wakeupEventInfo.COMPLETION_TIME = wePendingEvents.GetDate(i, "COMPLETION_TIME");
                    wakeupEventInfo.CALLBACK_TIME = wePendingEvents.GetDate(i, "CALLBACK_TIME");
                    wakeupEventInfo.EXECUTION_TIME = wePendingEvents.GetDate(i, "EXECUTION_TIME");
                    wakeupEventInfo.BASE_OBJECT = wePendingEvents.GetReference(i, "BASE_OBJECT");
                    string strState = wePendingEvents.GetString(i, "STATE", false);

                    // Here only the exact ERROR state counts as failed. Every other non-FINISHED
                    // wakeup event counts as NoRun at once, without the start-time test the
                    // dataset builders use.
                    if (EventStates.ERROR.ToString().Equals(strState))
                    {
                        jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                    else if (!EventStates.FINISHED.ToString().Equals(strState))
                    {
                        jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                        jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                    }
                    // STATE is parsed after counting; the counting above works on the raw string.
                    wakeupEventInfo.STATE = strState.ToEnum<EventStates>();

                    // get the events of the wakeup event
                    AlfaDataSetRowArray eventRefs = events.FindRowsByValue("BASE_OBJECT",
                                                                           wePendingEvents[i].Reference);
                    foreach (AlfaDataSetRow eventRow in eventRefs)
                    {
                        JSEventInfo eventInfo = new JSEventInfo();
                        eventInfo.JSReference = reference;
                        eventInfo.Reference = eventRow.Reference;
                        eventInfo.WEReference = wakeupEventInfo.Reference;
                        eventInfo.START_TIME = eventRow.GetDate(events.GetColIndex("START_TIME"));
                        eventInfo.COMPLETION_TIME = eventRow.GetDate(events.GetColIndex("COMPLETION_TIME"));
                        eventInfo.CALLBACK_TIME = eventRow.GetDate(events.GetColIndex("CALLBACK_TIME"));
                        eventInfo.EXECUTION_TIME = eventRow.GetDate(events.GetColIndex("EXECUTION_TIME"));
                        eventInfo.BASE_OBJECT = eventRow.GetReference(events.GetColIndex("BASE_OBJECT"));
                        string childState = eventRow.GetString(events.GetColIndex("STATE"), false);
                        eventInfo.STATE = childState.ToEnum<EventStates>();

                        // Calculate execution time
                        DateTime et = eventInfo.EXECUTION_TIME;
                        var ie = eventInfo.COMPLETION_TIME;
                        if (ie == default(DateTime))
                        {
                            ie = eventInfo.CALLBACK_TIME;
                        }

                        TimeSpan span = ie - et;

                        double time = span.TotalMinutes;
                        if (span.TotalSeconds < 1)
                        {
                            time = 0.02;
                        }

                        eventInfo.ExTime = span;
                        eventInfo.ExTimeInMins = time;
                        wakeupEventInfo.Events.Add(eventInfo);

                        // IsErrorState is given the child's raw state string here.
                        if (JSUtility.IsErrorState(childState))
                        {
                            jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                        }
                        else if (EventStates.FINISHED.ToString().Equals(strState))
                        {
                            jobScheduleInfo.Success = jobScheduleInfo.Success + 1;
                        }
                        else
                        {
                            jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                        }

                        if (!jobScheduleInfo.WkEvents.Contains(wakeupEventInfo)) jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                        jobScheduleInfo.Include = true;
                    }
                }

                if (jobScheduleInfo.Include)
                {
                    jobschedules.Add(jobScheduleInfo);
                }
            }

            return jobschedules;
        }

        /// <summary>
        /// Describes one run. eventRef is an event whose BASE_OBJECT is a wakeup event; that wakeup
        /// event is read by reference as the parent, and eventRef itself as the child candidate.
        /// Returns null when nothing was included, for example when the parent reference finds no
        /// row.
        /// </summary>
        public static JobScheduleInfo GetJobScheduleInfo(IAlfaContext aCntx, AlfaReference jobRef, AlfaReference eventRef)
        {
            JobScheduleInfo jobScheduleInfo = new JobScheduleInfo();
            jobScheduleInfo.JSReference = jobRef;

            jobScheduleInfo.ExpectedExecutionTime = aCntx.GetIntValue(jobRef, "ExpectedExecutionTime");

            if (jobScheduleInfo.ExpectedExecutionTime < 0)
            {
                jobScheduleInfo.ExpectedExecutionTime = 0;
            }

            // The event's BASE_OBJECT leads to its wakeup event.
            AlfaReference baseObject = aCntx.GetRefValue(eventRef, "BASE_OBJECT");

            AlfaDataSet eventParentDS = GetEventsByRef(aCntx, baseObject);
            AlfaDataSet eventChildDS = GetEventsByRef(aCntx, eventRef);

            for (int i = 0; i < eventParentDS.Count; i++)
            {
                JSWakeUpEventInfo wakeupEventInfo = new JSWakeUpEventInfo();
                wakeupEventInfo.Reference = eventParentDS[i].Reference;
                wakeupEventInfo.JSReference = jobRef;
                wakeupEventInfo.START_TIME = eventParentDS.GetDate(i, "START_TIME");
                wakeupEventInfo.COMPLETION_TIME = eventParentDS.GetDate(i, "COMPLETION_TIME");
                wakeupEventInfo.CALLBACK_TIME = eventParentDS.GetDate(i, "CALLBACK_TIME");
                wakeupEventInfo.EXECUTION_TIME = eventParentDS.GetDate(i, "EXECUTION_TIME");
                wakeupEventInfo.BASE_OBJECT = eventParentDS.GetReference(i, "BASE_OBJECT");
                string strState = eventParentDS.GetString(i, "STATE", false);

                if (EventStates.ERROR.ToString().Equals(strState))
                {
                    jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                    jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                    jobScheduleInfo.Include = true;
                }
                else if (!EventStates.FINISHED.ToString().Equals(strState))
                {
                    jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                    jobScheduleInfo.Include = true;
                    jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                }
                wakeupEventInfo.STATE = strState.ToEnum<EventStates>();

                // get the events of the wakeup event
                AlfaDataSetRowArray eventRefs = eventChildDS.FindRowsByValue("BASE_OBJECT",
                                                                       eventParentDS[i].Reference);
                // The child dataset holds only the rows read for eventRef, so the given event is
                // matched when its BASE_OBJECT equals the parent's reference.
                foreach (AlfaDataSetRow eventRow in eventRefs)
                {
                    JSEventInfo eventInfo = new JSEventInfo();
                    eventInfo.JSReference = jobRef;
                    eventInfo.Reference = eventRow.Reference;
                    eventInfo.WEReference = wakeupEventInfo.Reference;
                    eventInfo.START_TIME = eventRow.GetDate(eventChildDS.GetColIndex("START_TIME"));
                    eventInfo.COMPLETION_TIME = eventRow.GetDate(eventChildDS.GetColIndex("COMPLETION_TIME"));
                    eventInfo.CALLBACK_TIME = eventRow.GetDate(eventChildDS.GetColIndex("CALLBACK_TIME"));
                    eventInfo.EXECUTION_TIME = eventRow.GetDate(eventChildDS.GetColIndex("EXECUTION_TIME"));
                    eventInfo.BASE_OBJECT = eventRow.GetReference(eventChildDS.GetColIndex("BASE_OBJECT"));
                    string childState = eventRow.GetString(eventChildDS.GetColIndex("STATE"), false);
                    eventInfo.STATE = childState.ToEnum<EventStates>();

                    //Calculate execution time
                    DateTime et = eventInfo.EXECUTION_TIME;
                    var ie = eventInfo.COMPLETION_TIME;
                    if (ie == default(DateTime))
                    {
                        ie = eventInfo.CALLBACK_TIME;
                    }
                    TimeSpan span = ie - et;

                    double time = span.TotalMinutes;
                    if (span.TotalSeconds < 1)
                    {
                        time = 0.02;
                    }

                    eventInfo.ExTime = span;
                    eventInfo.ExTimeInMins = time;
                    wakeupEventInfo.Events.Add(eventInfo);

                    if (JSUtility.IsErrorState(childState))
                    {
                        jobScheduleInfo.Failed = jobScheduleInfo.Failed + 1;
                    }
                    else if (EventStates.FINISHED.ToString().Equals(strState))
                    {
                        jobScheduleInfo.Success = jobScheduleInfo.Success + 1;
                    }
                    else
                    {
                        jobScheduleInfo.NoRun = jobScheduleInfo.NoRun + 1;
                    }
                    if (!jobScheduleInfo.WkEvents.Contains(wakeupEventInfo)) jobScheduleInfo.WkEvents.Add(wakeupEventInfo);
                    jobScheduleInfo.Include = true;
                }
            }

            // Null, rather than an empty object, tells the caller that nothing was found.
            if (jobScheduleInfo.Include)
            {
                return jobScheduleInfo;
            }

            return null;
        }

        #region Common functions

        /// <summary>
        /// Narrows schedule rows in place. When filters.Stereotype is non-empty, a row's Stereotype
        /// must be listed. When filters.Name is not blank, the row's Name must contain it, ignoring
        /// case. A Name filter of "back" keeps "Nightly Backup" and drops "Cleanup".
        /// </summary>
        public static void ApplyFiltersOnJob(AlfaDataSet ds, ViewFilters filters)
        {
            if (filters.Stereotype.Count > 0)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // Stereotype membership is an exact, case-sensitive string match.
                    if (!filters.Stereotype.Contains(ds.GetString(i, "Stereotype")))
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(filters.Name))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (!ds.GetString(i, "Name").Contains(filters.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes rows whose EXECUTION_TIME falls outside the filter bounds; a bound at
        /// DateTime.MinValue counts as unset. There is no fallback to START_TIME here, so a row
        /// whose EXECUTION_TIME reads as DateTime.MinValue is removed whenever a start bound is
        /// set.
        /// </summary>
        public static void ApplyFilters(AlfaDataSet ds, ViewFilters filters)
        {
            if (filters.ExecutionStartTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetDate(i, "EXECUTION_TIME") < filters.ExecutionStartTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (filters.ExecutionEndTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetDate(i, "EXECUTION_TIME") > filters.ExecutionEndTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only rows whose START_TIME lies in a window picked by filters.TimeFilter. The
        /// window is the last 24 hours, 7 days or 30 days up to the database clock, or the filter's
        /// own start and end bounds for a range. Any other value leaves the rows untouched.
        /// </summary>
        public static void ApplyStartTimeFilters(IAlfaContext aCntx, AlfaDataSet ds, ViewFilters filters)
        {
            DateTime dbTime = aCntx.GetDBTime();

            DateTime toTime = DateTime.MinValue;
            DateTime fromTime = DateTime.MinValue;

            if (filters.TimeFilter.Equals(TimeFilter.Hrs))
            {
                toTime = dbTime;
                fromTime = dbTime.AddHours(-24);
            }
            else if (filters.TimeFilter.Equals(TimeFilter.Week))
            {
                toTime = dbTime;
                // toTime is the current database time, so events due in the future fall outside
                // the window. With Week, a run that started eight days ago is removed, one from an
                // hour ago stays, and one due tomorrow is removed as well.
                fromTime = dbTime.AddDays(-7);
            }
            else if (filters.TimeFilter.Equals(TimeFilter.Month))
            {
                toTime = dbTime;
                fromTime = dbTime.AddDays(-30);
            }
            else if (filters.TimeFilter.Equals(TimeFilter.Range))
            {
                // For a range, either bound may be DateTime.MinValue, which leaves that side open.
                toTime = filters.ExecutionEndTime;
                fromTime = filters.ExecutionStartTime;
            }
            else
            {
                return;
            }

            if (fromTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetDate(i, "START_TIME") < fromTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (toTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetDate(i, "START_TIME") > toTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps rows whose STATE text is in eventStates, compared exactly and case-sensitively; a
        /// null or empty list means no state filter.
        /// </summary>
        public static void ApplyStateFilters(AlfaDataSet ds, List<string> eventStates)
        {
            if (eventStates == null || eventStates.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                if (!eventStates.Contains(ds.GetString(i, "STATE")))
                {
                    ds.Rows.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Works like ApplyFilters, but an event without an EXECUTION_TIME is judged by its
        /// START_TIME, so pending runs not yet executed are placed by when they are due.
        /// </summary>
        public static void ApplyDateRangeFilter(AlfaDataSet ds, DateTime executionStartTime, DateTime executionEndTime)
        {
            if (executionStartTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    DateTime time = ds.GetDate(i, "EXECUTION_TIME");
                    if(time == DateTime.MinValue)
                    {
                        time = ds.GetDate(i, "START_TIME");
                    }

                    if (time < executionStartTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (executionEndTime != DateTime.MinValue)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    DateTime time = ds.GetDate(i, "EXECUTION_TIME");
                    if (time == DateTime.MinValue)
                    {
                        time = ds.GetDate(i, "START_TIME");
                    }
                    if (time > executionEndTime)
                    {
                        ds.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a wakeup event only when its state is unwanted and no row in dsEvents points to
        /// it through BASE_OBJECT; children are not filtered here. A null or empty state list
        /// leaves both datasets unchanged.
        /// </summary>
        public static void ApplyStateFiltersOnWakeUpEvents(AlfaDataSet dsWPEvents, AlfaDataSet dsEvents, List<string> eventStates)
        {
            if (eventStates == null || eventStates.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dsWPEvents.Count; i++)
            {
                if (!eventStates.Contains(dsWPEvents.GetString(i, "STATE")))
                {
                    if (dsEvents.FindRowByValue("BASE_OBJECT",
                        dsWPEvents[i].Reference)==null)
                    {
                        dsWPEvents.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Reads all properties of events whose BASE_OBJECT equals baseObject. A non-blank
        /// eventType narrows the result to that type by replacing the single condition with an AND
        /// of both; a null or blank eventType returns events of every type.
        /// </summary>
        public static AlfaDataSet GetEventsByBaseObject(IAlfaContext aCntx, AlfaReference baseObject, string eventType = null)
        {
            AlfaClass eventClasss = aCntx.FindClassByName("ALFA_EVENT_BUS");
            AlfaSql eventQuery = new AlfaSql("ALFA_EVENT_BUS",
               eventClasss.GetGlobalPropertiesNames().ToCommaString());
            eventQuery.Where = $"BASE_OBJECT='{baseObject.ToString()}'";
            if (!string.IsNullOrWhiteSpace(eventType))
            {
                eventQuery.Where = $"(AND BASE_OBJECT='{baseObject.ToString()}' " +
                    $"EVENT_TYPE='{eventType.Replace("'", "''")}')";
            }

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            return ds;
        }

        /// <summary>
        /// Reads events for many base objects in one statement, keeping only the newest maxCount
        /// per base object when maxCount is positive. ROW_NUMBER numbers each base object's events
        /// from 1 by descending OCCURRENCE_TIME, so with maxCount 3 a schedule with ten wakeup
        /// events keeps its three latest. An empty list returns a new empty dataset without running
        /// a query.
        /// </summary>
        public static AlfaDataSet GetTopEventsByBaseObject(IAlfaContext aCntx, List<AlfaReference> baseObjects, string eventType = null, int maxCount = 0)
        {
            if (baseObjects.Count == 0)
            {
                return new AlfaDataSet();
            }
            // References are joined as quoted literals, so references r1 and r2 give 'r1','r2'.
            string strReferences = $"'{string.Join("','", baseObjects)}'";
            string str = null;
            if (!string.IsNullOrWhiteSpace(eventType))
            {
                // The N prefix makes the event type a Unicode literal, and quotes are doubled as
                // elsewhere.
                str = $" AND EVENT_TYPE = N'{eventType.Replace("'", "''")}' ";
            }

            // The leading semicolon ends any preceding statement before the WITH clause; without a
            // positive maxCount, the outer SELECT returns every numbered row.
            string sql = $";WITH TEMP AS(SELECT *,ROW_NUMBER() OVER (PARTITION BY BASE_OBJECT ORDER BY OCCURRENCE_TIME DESC) AS RN " +
                $" FROM ALFA_EVENT_BUS WHERE ((ALFA_EVENT_BUS.BASE_OBJECT" +
                $" IN ({strReferences}) {str}))) SELECT * FROM TEMP";

            if (maxCount > 0)
            {
                string subsql = $" WHERE RN " +
                    $" <=  {maxCount}";
                sql += subsql;
            }
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
            // Each row's reference is set from its REFSTR column; GetJSDataSet uses these
            // references to find child events through BASE_OBJECT.
            ds.SetRowReferenceFromColumn("REFSTR");
            return ds;
        }

        /// <summary>
        /// Reads events for a single base object, capped at maxCount rows with the newest
        /// START_TIME first. This cap orders by START_TIME, while GetTopEventsByBaseObject orders
        /// by OCCURRENCE_TIME.
        /// </summary>
        public static AlfaDataSet GetEventsByBaseObject(IAlfaContext aCntx, AlfaReference baseObject, string eventType, int maxCount)
        {
            AlfaClass eventClasss = aCntx.FindClassByName("ALFA_EVENT_BUS");
            AlfaSql eventQuery = new AlfaSql("ALFA_EVENT_BUS", eventClasss.GetGlobalPropertiesNames().ToCommaString());
            eventQuery.Where = $"BASE_OBJECT='{baseObject.ToString()}'";
            //Sort
            eventQuery.MaxRecCount = maxCount;
            eventQuery.Sort = "START_TIME";
            eventQuery.SortOrder = SqlSortOrder.Descending;
            if (!string.IsNullOrWhiteSpace(eventType))
            {
                eventQuery.Where = $"(AND BASE_OBJECT='{baseObject.ToString()}' " +
                    $"EVENT_TYPE='{eventType.Replace("'", "''")}')";
            }

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            return ds;
        }

        /// <summary>
        /// Reads events whose BASE_OBJECT is any of baseObjects, optionally of one type; an empty
        /// array returns a new empty dataset without a query.
        /// </summary>
        public static AlfaDataSet GetEventsByBaseObject(IAlfaContext aCntx, AlfaRefArray baseObjects, string eventType = null)
        {
            if (baseObjects.Count == 0)
            {
                return new AlfaDataSet();
            }
            AlfaClass eventClass = aCntx.FindClassByName("ALFA_EVENT_BUS");
            AlfaSql eventQuery = new AlfaSql("ALFA_EVENT_BUS", eventClass.GetGlobalPropertiesNames().ToCommaString());
            string refStr = $"'{string.Join<AlfaReference>("','", baseObjects.ToArray())}'";
            eventQuery.Where = $"BASE_OBJECT IN ({refStr})";

            if (!string.IsNullOrWhiteSpace(eventType))
            {
                eventQuery.Where = $"(AND BASE_OBJECT IN ({refStr}) " +
                    $"EVENT_TYPE='{eventType.Replace("'", "''")}')";
            }

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            return ds;
        }

        /// <summary>
        /// Looks two levels down. It returns events whose BASE_OBJECT is an event that itself
        /// points to one of baseObjects, limited to one state, so passing schedule references gives
        /// the child events of their wakeup events in that state. The state is written by its enum
        /// name.
        /// </summary>
        public static AlfaDataSet GetEventsByBaseObject(IAlfaContext aCntx, AlfaRefArray baseObjects, EventStates state)
        {
            if (baseObjects.Count == 0)
            {
                return new AlfaDataSet();
            }
            string baseObjectsRefStr = $"'{string.Join<AlfaReference>("','", baseObjects.ToArray())}'";
            string sql = $"SELECT * FROM ALFA_EVENT_BUS WHERE BASE_OBJECT " +
               $"IN (SELECT REFSTR FROM ALFA_EVENT_BUS WHERE BASE_OBJECT" +
               $" IN({baseObjectsRefStr})) AND STATE='{state}'";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
            return ds;
        }

        /// <summary>
        /// Reads one event by its own reference, with all its global properties.
        /// </summary>
        public static AlfaDataSet GetEventsByRef(IAlfaContext aCntx, AlfaReference refEvent)
        {
            AlfaClass eventClasss = aCntx.FindClassByName("ALFA_EVENT_BUS");
            AlfaSelectSql eventQuery = new AlfaSelectSql("ALFA_EVENT_BUS", refEvent,
                                           eventClasss.GetGlobalPropertiesNames().ToCommaString());
            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            return ds;
        }

        /// <summary>
        /// Returns the wakeup event of baseObject whose START_TIME equals datetime exactly, to the
        /// tick. When several match, the last one in row order wins; with none, the result is
        /// AlfaReference.Empty.
        /// </summary>
        public static AlfaReference GetWakeUpEventsByBaseObject(IAlfaContext aCntx, AlfaReference baseObject, DateTime datetime)
        {
            AlfaReference rtnRef = AlfaReference.Empty;
            AlfaClass eventClass = aCntx.FindClassByName("ALFA_EVENT_BUS");

            AlfaSql eventQuery = new AlfaSql("ALFA_EVENT_BUS", eventClass.GetGlobalPropertiesNames().ToCommaString());
            eventQuery.Where = $"(AND BASE_OBJECT='{baseObject.ToString()}' " +
                $"EVENT_TYPE='{EventTypes.WAKEUP.ToString()}')";

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            for (int i = 0; i < ds.Count; i++)
            {
                if (DateTime.Equals(ds.GetDate(i, "START_TIME"), datetime))
                {
                    rtnRef = ds[i].Reference;
                }
            }
            return rtnRef;
        }

        /// <summary>
        /// Returns pending events of any type that point to baseObject.
        /// </summary>
        public static AlfaDataSet GetPendingEventsByBaseObject(IAlfaContext aCntx, AlfaReference baseObject)
        {
            // retrieve the pending events
            AlfaClass eventClass = aCntx.FindClassByName("ALFA_EVENT_BUS");

            AlfaSql eventQuery = new AlfaSql("ALFA_EVENT_BUS", eventClass.GetGlobalPropertiesNames().ToCommaString());
            eventQuery.Where = $"(AND STATE = '{EventStates.PENDING}' " +
                $"BASE_OBJECT='{baseObject.ToString()}' )";

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(eventQuery);
            return ds;
        }

        /// <summary>
        /// Get all the Briritor connections
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        public static AlfaDataSet GetBriritorConnections(IAlfaContext aCntx)
        {
            // Lists connection records with only their Name column.
            AlfaSql sql = new AlfaSql("Briritor_DBConnection", "Name", "");

            AlfaDataSet ds = (AlfaDataSet)aCntx.GetDataSet(sql);

            return ds;
        }

        /// <summary>
        /// Get all the computational indicator supported classes
        /// </summary>
        /// <param name="aCntx"></param>
        /// <returns></returns>
        public static AlfaDataSet GetIndicatorSuportedClass(IAlfaContext aCntx)
        {
            //Add Name property to dataset
            AlfaStrArray props = new AlfaStrArray();
            // The result has a single Name column, and each value pairs a class:stereotype key
            // with a display caption.
            props.Add("Name");
            AlfaDataSet ds = new AlfaDataSet(props);

            // Selects class configurations that have an EvaluationTypes relation to an evaluation
            // type used by at least one IndicatorType, where that IndicatorType has a
            // ComputationRules relation. Classes without such an indicator type are excluded.
            string sql = $"SELECT *FROM CLASSCONFIGURATION cconf WHERE EXISTS(SELECT * FROM RELATIONS rel WHERE rel.FROMREF = cconf.REFSTR" +
                $" AND rel.PROPERTY = 'EvaluationTypes' AND EXISTS(SELECT * FROM INDICATORTYPE" +
                $" indt WHERE indt.EVALUATIONTYPE = rel.TOREF AND EXISTS(SELECT * FROM RELATIONS rel1" +
                $" WHERE rel1.FROMREF = indt.REFSTR AND rel1.PROPERTY = 'ComputationRules')))";


            AlfaDataSet classDS = aCntx.ModelSource.GetDataSetSql(sql);


            for (int i = 0; i < classDS.Count; i++)
            {
                string strClassName = classDS.GetString(i, "ClassName", false);
                string strStereotype = classDS.GetString(i, "Stereotype", false);
                // ClassName and Stereotype are joined with ":", so Asset and Pump give Asset:Pump.
                string strClassStereoTypeName = classDS.GetCombinedString(i, "ClassName,Stereotype", ":", true);


                // The null-conditional chain yields null when a caption or stereotype is missing,
                // instead of throwing.
                string strClassCaption = aCntx.FindClassByName(strClassName).Caption?.TrMM();
                string strStereotypeCaption = aCntx.FindClassByName(strClassName).Stereotypes?.Find(strStereotype)?.Caption?.TrMM();

                // The caption is the class caption alone when the stereotype caption is blank;
                // otherwise both are joined with ":", as in Pump:Centrifugal.
                string strCaption = string.IsNullOrWhiteSpace(strStereotypeCaption) ? strClassCaption :
                    strClassCaption + ":" + strStereotypeCaption;

                AlfaDataSetRow row = ds.AddEmptyRow();

                AlfaValue column = new AlfaStrValue(strClassStereoTypeName, strCaption);
                row[0].Set(column);

                // Each row's reference points to its class configuration record.
                row.Reference = classDS.GetReference(i, "REFSTR");
            }

            ds.SortByColumn("Name");


            // The GlobalIndicatorHost row is added after sorting, so it stays last in the returned
            // dataset, and it gets no row reference.
            AlfaClass jobClassCaption = aCntx.ModelSource.FindClassByName("GlobalIndicatorHost");

            AlfaDataSetRow globalrow = ds.AddEmptyRow();

            AlfaValue globalcolumn = new AlfaStrValue(jobClassCaption.Name, jobClassCaption.Caption);
            globalrow[0].Set(globalcolumn);

            return ds;
        }

        /// <summary>
        /// Get the job schedule from the define event reference
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="refEvent"></param>
        /// <returns></returns>
        public static AlfaReference GetJobScheduleByEvent(IAlfaContext aCntx, AlfaReference refEvent)
        {
            // Walks two links in one statement: first the given event's BASE_OBJECT, then that
            // event's BASE_OBJECT. When refEvent is a child of a wakeup event, the second link is
            // the job schedule. Returns AlfaReference.Empty when either link finds no row.
            string strSql =
                $"SELECT BASE_OBJECT FROM ALFA_EVENT_BUS WHERE REFSTR IN" +
                $"(SELECT BASE_OBJECT FROM ALFA_EVENT_BUS WHERE REFSTR" +
                $"='{refEvent}')";

            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSql);
            if (ds.Count > 0)
            {
                return ds.GetReference(0, "BASE_OBJECT");
            }
            return AlfaReference.Empty;
        }


        /// <summary>
        /// Get the computational indicator types
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="refEvaluations"></param>
        /// <returns></returns>
        public static List<DCTIndicatorType> GetComputationalIndicatorTypes(IAlfaContext aCntx, AlfaRefArray refEvaluations)
        {
            // Builds indicator types whose EvaluationType is one of refEvaluations and which have
            // a ComputationRules relation with a non-blank first value; a type failing either test
            // is skipped.
            List<DCTIndicatorType> indicatorTypes = new List<DCTIndicatorType>();
            string refStr = $"'{String.Join<AlfaReference>("','", refEvaluations.ToArray())}'";
            AlfaSql evaluationQuery = new AlfaSql("IndicatorType", "Name,Range,EvaluationType", "Name");
            evaluationQuery.Where = $"EvaluationType IN ({refStr})";

            AlfaDataSet evalDS = (AlfaDataSet)aCntx.GetDataSet(evaluationQuery);
            for (int j = 0; j < evalDS.Count; j++)
            {
                AlfaDataSet dsComputationRuleRelation = aCntx.GetRelationsDataSet(evalDS[j].Reference, "ComputationRules");
                if (dsComputationRuleRelation.Count == 0)
                {
                    continue;
                }

                // Only the first cell of the first relation row is checked.
                if (string.IsNullOrWhiteSpace(dsComputationRuleRelation.Rows[0][0].ToString()))
                {
                    continue;
                }

                DCTIndicatorType type = new DCTIndicatorType();
                type.Reference = evalDS[j].Reference;
                type.RefStr = evalDS[j].Reference.ToString();
                type.Name = evalDS.GetString(j, "Name",false);
                // Both the plain strings and the raw AlfaValue objects are kept for the name and
                // for the evaluation type name.
                type.AlfaName = evalDS.GetValue(j, "Name");
                type.Range = evalDS.GetString(j, "Range");
                type.EvaluationType = evalDS.GetReference(j, "EvaluationType");
                type.EvaluationTypeName = aCntx.GetStrValue(type.EvaluationType, "Name",false);
                type.AlfaEvaluationTypeName = aCntx.GetValue(type.EvaluationType, "Name");

                indicatorTypes.Add(type);
            }

            return indicatorTypes;
        }

        /// <summary>
        /// Lists job schedules with no PENDING event starting now or later by the database server's
        /// clock, leaving out schedules whose recurrence is Once. The Once test is a text match on
        /// RECURRENCEPATTERN with the exact spacing "TypeString": "Once", so a pattern stored in
        /// another spacing is not excluded. A daily schedule whose only pending event lies in the
        /// past is returned.
        /// </summary>
        public static AlfaDataSet GetDeadlockJobs(IAlfaContext aCntx)
        {
            /*
             * Get the entity that has no pending event runs with reacurrence type other than Once.
             */
            string strSql = $@"SELECT REFSTR FROM ALFA_JOB_SCHEDULE WHERE REFSTR NOT IN (SELECT aj.REFSTR from ALFA_EVENT_BUS eb INNER JOIN ALFA_JOB_SCHEDULE aj ON eb.BASE_OBJECT = aj.REFSTR AND eb.START_TIME >= GetDate() AND STATE = 'PENDING') " +
                $"AND RECURRENCEPATTERN NOT LIKE '%\"TypeString\": \"Once\"%'";

            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSql);
            // REFSTR becomes each row's reference, so callers can take the schedule references
            // straight from the rows.
            ds.SetRowReferenceFromColumn("REFSTR");

            return ds;
        }

        /// <summary>
        /// Returns events that have run more than the configured time
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="state"></param>
        /// <param name="exceedingTimeOut"></param>
        /// <returns></returns>
        public static AlfaDataSet GetEventsByState(IAlfaContext aCntx, EventStates state , int exceedingTimeOut)
        {
            // Returns events in the given state whose START_TIME is more than exceedingTimeOut
            // minutes before the server's clock. DATEDIFF counts minute boundaries crossed, so
            // with a timeout of 30 an event 31 boundaries old is returned and one exactly 30
            // boundaries old is not.
            string strSql = $"SELECT REFSTR FROM ALFA_EVENT_BUS WHERE STATE='{state}' " +
                $"AND DATEDIFF(MINUTE, START_TIME, GETDATE())>{exceedingTimeOut}";

            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSql);
            ds.SetRowReferenceFromColumn("REFSTR");

            return ds;
        }

        public static void StopExecutingEvent(IAlfaContext aCntx, AlfaReference eventRef)
        {
            // The event is set to CANCELED with this fixed message by a direct UPDATE that touches
            // only the row whose REFSTR matches, whatever state that row was in before.
            string msg = "Event terminated by RestartEvents";
            string strSql = $"UPDATE ALFA_EVENT_BUS SET STATE = '{EventStates.CANCELED}'," +
                $" MESSAGE='{msg}' " +
                $" WHERE REFSTR='{eventRef.ToString()}'";
            aCntx.ModelSource.DB.ExecuteSql(strSql);
        }

        #endregion
    }
}
