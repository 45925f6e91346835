/*
 * Runs a faceted report search for the chat bot and returns the result as a card view with facet
 * filters. Search reads the configured intent type, gathers the facets the user has already
 * narrowed, picks the semantic results, the ad hoc results or both, and passes them to
 * CreateNewFacetedSearch, which builds the facet group and the card dataset. Selections make a
 * round trip: CreateFacetGroup writes each value's selected flag into a facet row, and
 * GetFacetsWithSelections reads those rows back on the next request. A search that reaches the end
 * is then recorded in the model inside its own transaction.
 */
using PrideRen;
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Configuration;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Helpers;
using PrideRen.Facets;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;
using Newtonsoft.Json;
using Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch;
using Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport;
using System.Data;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch
{
    public class FacetSearchManager
    {
        /// <summary>
        /// Context shared by all methods: it supplies the model source, dataset creation, class
        /// icons and the transaction used by SaveSearchData.
        /// </summary>
        AlfaCore.IAlfaContext _cntx;

        public FacetSearchManager(AlfaCore.IAlfaContext cntx)
        {
            _cntx = cntx;
        }

        /// <summary>
        /// Returns a new FacetedSearch built from the results, not the object passed in. On any
        /// exception the error is logged and a message is set on whatever fsearch points to at that
        /// moment, which is the new object if the failure comes after it is replaced.
        /// </summary>
        public FacetedSearch Search (FacetedSearch fsearch)
        {
            try
            {
                AlfaChatBotConfig config = new AlfaChatBotConfig(_cntx.ModelSource);

                // Read before the switch so that the Both case can pull the Report Type facet out
                // of the user's selections.
                List<SearchFacet> facetsWithSelections = GetFacetsWithSelections(fsearch);

                SemanticSearchManager semSearchManager = new SemanticSearchManager(_cntx);
                AdHocReportManager adHocReportManager = new AdHocReportManager(_cntx);

                SemanticSearchResults semSearchResult = new SemanticSearchResults();
                AdHocSearchResults adHocResult = new AdHocSearchResults();

                List<Report> reports = new List<Report>();
                List<SearchFacet> facets = new List<SearchFacet>();
                // The intent type decides which result sets feed the page. Search and
                // GenerateReports assign the result's own lists, so later changes such as the
                // RemoveAll below also act on those result objects.
                switch (config.AnalyzeIntentType)
                {
                    case AnalyzeIntentType.Search:
                        reports = semSearchResult.Reports;
                        facets = semSearchResult.Facets;
                        break;
                    case AnalyzeIntentType.GenerateReports:
                        reports = adHocResult.Reports;
                        facets = adHocResult.Facets;
                        break;
                    case AnalyzeIntentType.Both:
                        // SingleOrDefault throws if two selected facets share this name, and that
                        // ends in the catch block. Removing the facet keeps it out of the selected
                        // group that CreateNewFacetedSearch puts first, so it returns through
                        // facets instead.
                        SearchFacet reportTypeFacet = facetsWithSelections.SingleOrDefault(x => x.Name.Equals("Report Type"));
                        if (reportTypeFacet != null)
                        {
                            facetsWithSelections.Remove(reportTypeFacet);
                        }

                        //AdHoc reports shouldn't be promoted to the top, thus set their Rank to 0.
                        adHocResult.Reports.ForEach(x => x.Rank = 0);

                        // The Report Type facet is offered only when both kinds of report exist;
                        // with only one kind, the choice would filter nothing.
                        if (adHocResult.Reports.Count > 0 && semSearchResult.Reports.Count > 0)
                        {
                            if (reportTypeFacet != null)
                            {
                                facets.Add(reportTypeFacet);
                            }
                            else
                            {
                                // The order of the values matters: index 0 is the ad hoc type and
                                // index 1 the configured type, and the checks below read them by
                                // those positions. Insert at 0 places the facet first among the
                                // unselected facets.
                                SearchFacet sf = new SearchFacet("Report Type", "Report Type");
                                sf.Values.Add(new FacetValue("Automatically Generated", 0));
                                sf.Values.Add(new FacetValue("Configured", 0));
                                facets.Insert(0, sf);
                            }
                        }

                        // Values[0] adds the ad hoc set and Values[1] adds the semantic set,
                        // matching the order the facet was built in, and selecting both shows
                        // both. A facet with fewer than two values makes the index throw, which
                        // the catch block handles.
                        if (reportTypeFacet != null)
                        {
                            //Display only the reports corresponding to the facet value (report type) selection
                            if (reportTypeFacet.Values[0].IsSelected == true)
                            {
                                reports.AddRange(adHocResult.Reports);
                                facets.AddRange(adHocResult.Facets);
                            }
                            if (reportTypeFacet.Values[1].IsSelected == true)
                            {
                                reports.AddRange(semSearchResult.Reports);
                                facets.AddRange(semSearchResult.Facets);
                            }
                        }
                        else
                        {
                            // With no type chosen, ad hoc reports and facets go into the lists
                            // first, followed by the semantic ones. The display order is set later
                            // by the sort in CreateCardsViewDataSet.
                            reports.AddRange(adHocResult.Reports);
                            facets.AddRange(adHocResult.Facets);

                            reports.AddRange(semSearchResult.Reports);
                            facets.AddRange(semSearchResult.Facets);
                        }
                        break;
                }

                // A facet with exactly one value offers no choice, so it is dropped; facets with
                // zero values stay. The Report Type facet built above has two values and is kept.
                facets.RemoveAll(x => x.Values.Count == 1);
                fsearch = CreateNewFacetedSearch(fsearch.InputString, reports, facets, facetsWithSelections);

                // Only the message depends on the intent type; the empty result page is still
                // returned.
                if (reports.Count == 0)
                {
                    if (config.AnalyzeIntentType == AnalyzeIntentType.GenerateReports)
                    {
                        fsearch.MessageString = ExtensionsTr.Translate("No reports were created for your query. Please modify the query and try again.", true);
                    }
                    else
                    {
                        fsearch.MessageString = ExtensionsTr.Translate("No results were found for your query. Please modify the query and try again.", true);
                    }
                }

                // Runs only on the success path. If it throws, the catch block below reports a
                // search error even though the page was already built.
                SaveSearchData(fsearch.InputString, semSearchResult, adHocResult, config.AnalyzeIntentType);
                return fsearch;
            }
            catch (Exception ex)
            {
                // The full exception text and stack trace go to the general log, while the user
                // sees only a translated generic message.
                FileHelper.WriteToLogHelper(string.Format(ExtensionsTr.Tr(Common.Constants.Messages.Error.SemanticSearchError), ex.GetCombinedMessageFromExceptions()) + " - " + ex.StackTrace, LogSubjects.General);
                fsearch.MessageString = ExtensionsTr.Translate("An error has occured while trying to perform the search. Please contact your system administrator or try again.", true);
                return fsearch;
            }
        }

        /// <summary>
        /// Rebuilds the user's current choices from the incoming filter. A facet is kept only if it
        /// has at least one selected index, and it keeps all of its rows: the caption comes from
        /// the first column, and rows flagged as selected are marked. Counts reset to 0 because the
        /// incoming rows carry none. A null filter gives an empty list.
        /// </summary>
        protected List<SearchFacet> GetFacetsWithSelections(FacetedSearch fsearch)
        {
            List<SearchFacet> facetsWithSelections = new List<SearchFacet>();
            if (fsearch.Filter is null) return facetsWithSelections;
            foreach (FacetGroup group in fsearch.Filter)
            {
                foreach (Facet facet in group)
                {
                    if (facet.SelectionRange.SelectedIndexes.Count > 0)
                    {
                        SearchFacet sf = new SearchFacet(GetFacetName(facet.Caption), facet.Caption);
                        foreach (AlfaDataSetRow row in facet.SelectionRange.Rows)
                        {
                           
                            FacetValue fv = new FacetValue(row.GetString(0), 0);
                            if (row.IsSelected == true)
                                fv.IsSelected = true;

                            sf.Values.Add(fv);
                        }
                        facetsWithSelections.Add(sf);
                    }
                }
            }
            return facetsWithSelections;
        }

        /// <summary>
        /// Maps the two translated captions back to fixed internal names, so facet names stay the
        /// same in every UI language. For example, if the translation of "Apply To" equals the
        /// caption, the result is "ApplyTo". Any other caption is used as the name unchanged.
        /// </summary>
        protected string GetFacetName(string caption)
        {
            if (Tr.TranslateMM("Report Template") == caption)
                return "ReportTemplate";
            if (Tr.TranslateMM("Apply To") == caption)
                return "ApplyTo";
            return caption;
        }

        /// <summary>
        /// Selected facets come first with their selection flags, followed by the result facets
        /// whose Name matches none of them. For example, selections [ApplyTo] and facets [Hits,
        /// ApplyTo] give [ApplyTo (selected), Hits]. All facets go into one group of one filter,
        /// and the report definition sets a stacked card layout.
        /// </summary>
        public FacetedSearch CreateNewFacetedSearch(string query, List<Report> reports, List<SearchFacet> facets, List<SearchFacet> facetsWithSelections)
        {
            FacetedSearch newSearch = new FacetedSearch();
            newSearch.InputString = query;

            List<SearchFacet> newFacets = new List<SearchFacet>();
            newFacets.AddRange(facetsWithSelections);
            var remainingFacets = facets.Where(x => !facetsWithSelections.Any(y => y.Name.Equals(x.Name)));
            newFacets.AddRange(remainingFacets);

            FacetGroup group = CreateFacetGroup(newFacets);
            newSearch.Filter = new FacetedFilter("");
            newSearch.Filter.Add(group);

            newSearch.ResultDataset = CreateCardsViewDataSet(reports);

            newSearch.ReportDef = new CardsViewReportDef();
            newSearch.ReportDef.ControlLayout = AlfaPresentationCardsView.LayoutType.Stack;
            newSearch.ReportDef.CardWidth = 300;
            newSearch.ReportDef.ApplyCommonContainerSkin = true;
            newSearch.ReportDef.MaxValueItemWidth = 250;
            newSearch.ReportDef.MinValueItemWidth = 140;
            newSearch.ReportDef.ShowRowNumbers = false;
            newSearch.ReportDef.ShowUndefinedValues = false;
            newSearch.ReportDef.ColsFollowedByNewLines = "Name";

            return newSearch;
        }

        /// <summary>
        /// Builds one card row per report with 18 fixed columns. The row.Values indexes below, 0 to
        /// 17, follow the AddColumn order, so adding, removing or reordering a column means
        /// shifting every index after it.
        /// </summary>
        private AlfaDataSet CreateCardsViewDataSet(List<Report> reports)
        {
            FileHelper.WriteToLogHelper("SemanticSearch - creating dataset.", LogSubjects.General, LogHelperType.Info);
            AlfaDataSet ds = _cntx.CreateDataSet();

            ds.AddColumn(ExtensionsTr.Translate("Report Type", true), AlfaValueType.String, true);

            ds.AddColumn(ExtensionsTr.Translate("Name", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Description", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Evaluation", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Role Type", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Apply To", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Base Class", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Hits", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Last Visited", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Popularity", true), AlfaValueType.Real, true);
            ds.AddColumn(ExtensionsTr.Translate("Stereotypes", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Enumeration", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Object", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Indicator", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Role", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Organization", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Person", true), AlfaValueType.String, true);
            ds.AddColumn(ExtensionsTr.Translate("Record Count", true), AlfaValueType.Real, true);

            ds.CreateDefaultInfo();

            //Apply OrderBy at the end to ensure Poularity values ([null] are considered first)
            foreach (Report report in reports.OrderBy(x => x.Rank).ThenByDescending(x => x.Score).ThenByDescending(x => x.LastVisitDateCurrentUser).ThenByDescending(x => x.Popularity))
            {
                // Rows are appended in the sort order given above, and Reference links each card
                // to its report.
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Reference = report.Ref;

                // Column 0 gets both a type icon and a text. ds.Rows.Count - 1 is the index of the
                // row just added, so the cell info must be created after AddEmptyRow.
                if(report.AdHoc == true)
                {
                    ds.CreateCellInfo(ds.Rows.Count - 1, 0, AlfaDataSetColSubType.Icon).Data = "Automatically_GeneratedReport";
                    row.Values[0].Set(ExtensionsTr.Translate("Automatically Generated", true));
                }
                else
                {
                    ds.CreateCellInfo(ds.Rows.Count - 1, 0, AlfaDataSetColSubType.Icon).Data = "Report";
                    row.Values[0].Set(ExtensionsTr.Translate("Configured", true));
                }
                row.Values[1].Set(report.Caption);
                row.Values[2].Set(report.Description);
                row.Values[3].Set(report.Evaluation);
                row.Values[4].Set(report.RoleType);

                // The class icon is looked up only when the report names a class; the caption is
                // set either way.
                if(!string.IsNullOrEmpty(report.ApplyToClass))
                {
                    ds.CreateCellInfo(ds.Rows.Count - 1, 5, AlfaDataSetColSubType.Icon).Data = _cntx.GetClassIcon(report.ApplyToClass);
                }
                row.Values[5].Set(report.ApplyToClassCaption);

                row.Values[6].Set(report.BaseClassCaption);
                // Hits are joined with ", ", so ["Cost", "Risk"] becomes "Cost, Risk".
                row.Values[7].Set(string.Join(", ", report.Hits));
                row.Values[8].Set(report.LastVisitDateCurrentUser);
                row.Values[9].Set(report.Popularity);

                // The optional hit columns are set only when their list is non-empty, and Record
                // Count only when it is above 0; otherwise the cell stays undefined.
                if(report.StereotypeHits.Count > 0)
                    row.Values[10].Set(string.Join(", ", report.StereotypeHits));
                if (report.EnumHits.Count > 0)
                    row.Values[11].Set(string.Join(", ", report.EnumHits));
                if (report.ObjectHits.Count > 0)
                    row.Values[12].Set(string.Join(", ", report.ObjectHits));
                if (report.IndicatorHits.Count > 0)
                    row.Values[13].Set(string.Join(", ", report.IndicatorHits));
                if (report.RoleTypeHits.Count > 0)
                    row.Values[14].Set(string.Join(", ", report.RoleTypeHits));
                if (report.OrgaUnitHits.Count > 0)
                    row.Values[15].Set(string.Join(", ", report.OrgaUnitHits));
                if (report.PersonHits.Count > 0)
                    row.Values[16].Set(string.Join(", ", report.PersonHits));
                if (report.RecordCount > 0)
                    row.Values[17].Set(report.RecordCount);
            }

            // The formatting rules refer to columns by their translated captions, so these must
            // match the captions used in AddColumn.
            string popularityCaption = ExtensionsTr.Translate("Popularity", true);
            string lastVisitedCaption = ExtensionsTr.Translate("Last Visited", true);

            // Popularity bands map to rating icons. For example, a popularity of 45 falls in
            // "41,50" and gets 5StarRating_25, and values above 100 get 5StarRating_50. A
            // popularity of 0 matches no band and gets no icon.
            string instructions = $"PICTUREASSIGNMENT({popularityCaption}, Between, \"1,10\", Free:5StarRating_05, Icon, \"{popularityCaption}\", \"Half Star\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"11,20\", Free:5StarRating_10, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"21,30\", Free:5StarRating_15, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"31,40\", Free:5StarRating_20, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"41,50\", Free:5StarRating_25, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"51,60\", Free:5StarRating_30, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"61,70\", Free:5StarRating_35, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"71,85\", Free:5StarRating_40, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, Between, \"86,100\", Free:5StarRating_45, Icon, \"{popularityCaption}\", \"Medium\");";
            instructions +=       $"PICTUREASSIGNMENT({popularityCaption}, GreaterThan, \"100\", Free:5StarRating_50, Icon, \"{popularityCaption}\", \"High\");";

            // Last Visited cells are coloured by a substring of their text. "day ago" and "days
            // ago" need separate rules because "days ago" does not contain "day ago"; "week"
            // matches both "week ago" and "weeks ago".
            instructions +=       $"COLORASSIGNMENT({lastVisitedCaption}, Contains, \"hours ago\", #00005f, Transparent, \"{lastVisitedCaption}\");";
            instructions +=       $"COLORASSIGNMENT({lastVisitedCaption}, Contains, \"Yesterday\", #0000ab, Transparent, \"{lastVisitedCaption}\");";
            instructions +=       $"COLORASSIGNMENT({lastVisitedCaption}, Contains, \"day ago\", #1f62ff, Transparent, \"{lastVisitedCaption}\");";
            instructions += $"COLORASSIGNMENT({lastVisitedCaption}, Contains, \"days ago\", #9fc2ff, Transparent, \"{lastVisitedCaption}\");";
            instructions += $"COLORASSIGNMENT({lastVisitedCaption}, Contains, \"week\", #dff0ff, Transparent, \"{lastVisitedCaption}\");";

            // All rules are applied in one call, after every row exists.
            ds.ExecuteInstructions(instructions);

            FileHelper.WriteToLogHelper("SemanticSearch - dataset created.", LogSubjects.General, LogHelperType.Info);
            return ds;
        }

        /// <summary>
        /// Turns each SearchFacet into a multi-select Facet with a fresh id and a one-column
        /// selection dataset: one row per value caption, carrying the selected flag. Counts are not
        /// written, and the facet keeps only the caption, which GetFacetName maps back to a name on
        /// the next request.
        /// </summary>
        protected FacetGroup CreateFacetGroup(List<SearchFacet> facets)
        {
            FacetGroup fg = new FacetGroup("Group 1");
            foreach(SearchFacet sf in facets)
            {
                Facet f = new Facet(sf.Caption);
                f.Type = FacetType.Multiselect;
                f.Id = AlfaGuid.New();


                f.SelectionRange = new AlfaDataSet("Name");
                foreach(FacetValue fv in sf.Values)
                {
                    AlfaDataSetRow row = f.SelectionRange.AddRow(fv.Caption);
                    if(fv.IsSelected == true)
                        row.IsSelected = true;
                }

                fg.Add(f);
            }
            return fg;
        }

        /// <summary>
        /// Records the query, the semantic search settings, both result counts, the intent type,
        /// the user, the profile and the UTC time as a new instance of the processed query class.
        /// commited is set only after every value is written, so EndTransaction gets false when any
        /// PutValue throws, and the exception still reaches the catch block in Search.
        /// </summary>
        void SaveSearchData(string query, SemanticSearchResults semSearchResults, AdHocSearchResults adHocResults, AnalyzeIntentType analyzeIntentType)
        {
            _cntx.StartTransaction();
            bool commited = false;

            // In Search mode this is the same list that RemoveAll trimmed, so a Hits facet with a
            // single value is no longer found here.
            SearchFacet hitsFacet = semSearchResults.Facets.SingleOrDefault(x => x.Name.Equals("Hits"));

            try
            {
                AlfaClass cls = _cntx.ModelSource.FindClassByName("ALFA_SEMANTICSEARCH_PROCESSED_QUERY");
                AlfaInstance newInst = _cntx.ModelSource.CreateInstance(cls);
                newInst.PutValue("QUERY", query);
                newInst.PutValue("SEMSEARCH_PROCESSED_QUERY", semSearchResults.ProcessedQuery);
                newInst.PutValue("SEMSEARCH_ENTITY_EMPHASIS", semSearchResults.EntityEmphasis);
                newInst.PutValue("SEMSEARCH_RESULTS_COUNT", semSearchResults.Reports.Count);
                newInst.PutValue("ADHOC_RESULTS_COUNT", adHocResults.Reports.Count);
                newInst.PutValue("ANALYZEINTENTTYPE", analyzeIntentType.ToString());
                newInst.PutValue("USER", _cntx.ModelSource.User.Reference);
                newInst.PutValue("USER_PROFILE", _cntx.ModelSource.User.CurrentProfile.Reference);
                newInst.PutValue("TIMESTAMP", DateTime.UtcNow);
                newInst.PutValue("SEMSEARCH_USEWORDNETRELATEDWORDS", semSearchResults.UseWordNetRelatedWords);

                // Hit captions are stored comma-joined, for example "Cost, Risk"; with no Hits
                // facet the field is left unset.
                if (hitsFacet != null)
                {
                    IEnumerable<string> hitsCaptions = hitsFacet.Values.Select(x => x.Caption);
                    newInst.PutValue("SEARCHHITS", string.Join(", ", hitsCaptions));
                }
                commited = true;
            }
            finally
            {
                _cntx.EndTransaction(commited);
            }
        }
    }
}
