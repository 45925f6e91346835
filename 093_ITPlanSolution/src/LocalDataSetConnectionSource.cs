/*
 * Supplies named data sources, either reports or database views, from which a presentation object
 * can fetch an AlfaDataSet. The factory maps a stereotype name to one of the two concrete sources,
 * keeps one instance per name, and throws for any other name. Each source lists the items it
 * offers, resolves the item names stored in a connection instance's Connection property, and runs
 * one named item into a data set. Both sources take their manager from the context's model source
 * on first use and read it from the database only when it holds no entries.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Base for the reports and views sources. Subclasses share the context passed to the
    /// constructor and implement listing, resolving and data set retrieval by item name.
    /// </summary>
    public abstract class LocalDataSetConnectionSource
    {
        /// <summary>
        /// GetSource compares against these stereotype names exactly to choose the reports or the
        /// views source.
        /// </summary>
        public const string ReportsConnectionStereotypeName = "ReportsDatasetProvider";
        public const string ViewsConnectionStereotypeName = "DatabaseViewsDatasetProvider";

        /// <summary>
        /// Name of the instance property whose string values are the selected item names; both
        /// GetIncludedSourceItems overrides read it.
        /// </summary>
        public const string ConnectionPropertyName = "Connection";

        protected IAlfaContext _cntx;

        /// <summary>
        /// Item descriptor returned by both listing methods: the model reference, the name used to
        /// look the item up again in GetDataSet, and a display caption.
        /// </summary>
        internal struct NameCaptionRef
        {
            internal AlfaReference AlfaRef;
            internal string Name;
            internal string Caption;
        }

        internal abstract IEnumerable<NameCaptionRef> GetAvailableSourceItems();
        internal abstract IEnumerable<NameCaptionRef> GetIncludedSourceItems(AlfaInstance aConnectionInst);
        internal abstract AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string aSourceItemName);
        
        protected LocalDataSetConnectionSource(IAlfaContext aContext)
        {
            _cntx = aContext;
        }
    }

    internal class LocalDataSetReportsConnectionSource : LocalDataSetConnectionSource
    {
        /// <summary>
        /// Guards the lazy load in Initialize. _rm is assigned only after _relevantCategories, so a
        /// non-null _rm means both fields are ready.
        /// </summary>
        private readonly object lockObj = new object();
        private AlfaReportManager _rm;
        private AlfaStrArray _relevantCategories;

        public LocalDataSetReportsConnectionSource(IAlfaContext aContext) : base(aContext)
        {
            
        }

        /// <summary>
        /// Double-checked lazy load. The outer null test skips the lock once loading is done, and
        /// the inner test stops a thread that waited on the lock from loading a second time.
        /// </summary>
        private void Initialize()
        {
            if (_rm == null)
            {
                lock (lockObj)
                {
                    if (_rm == null)
                    {
                        var rm = _cntx.ModelSource.ReportManager;
                        // Reads reports from the database only when the manager holds none, so an
                        // already populated manager is reused as it is.
                        if (rm.Reports.Count == 0)
                        {
                            rm.ReadFromDatabase();
                        }
                        _relevantCategories = MMUseCaseManager.GetCategories(_cntx.ModelSource, MMUseCaseManager.UseCases.Unspecified, MMUseCaseManager.Scopes.Report);

                        // Assigned last, so the unlocked outer check can see a non-null _rm only
                        // after the categories are in place.
                        _rm = rm;
                    }
                }
            }
        }
        
        private AlfaReportManager GetReportManager()
        {
            Initialize();
            return _rm;
        }

        private AlfaStrArray GetRelevantCategories()
        {
            Initialize();
            return _relevantCategories;
        }

        /// <summary>
        /// Keeps reports of query type that have a non-empty query. With no relevant categories,
        /// every such report passes; otherwise the report's category must be non-empty and in the
        /// list. For example, with categories {A}, a report in A is kept and one with no category
        /// is dropped.
        /// </summary>
        internal override IEnumerable<NameCaptionRef> GetAvailableSourceItems()
        {
            var cats = GetRelevantCategories();
            bool noCategories = cats.Count == 0;
            return GetReportManager().Reports.OfType<AlfaReport>().Where(r => (r.Type == AlfaReport.Types.Query || r.Type == AlfaReport.Types.Query) && r.Query.HasContent() && (noCategories || r.Category.HasContent() && cats.Contains(r.Category))).Select(r => new NameCaptionRef { Name = r.Name, Caption = r.Caption, AlfaRef = r.Reference });
        }

        internal override AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string aSourceItemName)
        {
            // An unknown name gives null rather than an exception. Otherwise the report's own
            // query is passed to the helper together with two empty references.
            AlfaReport report = GetReportManager().GetReport(aSourceItemName);
            if (report == null)
            {
                return null;
            }
            return Helpers.SqlReportHelper.GetReportDataSet(report, anObject, report.Query, false, AlfaReference.Empty, AlfaReference.Empty, _cntx, true);
        }

        /// <summary>
        /// Each stored name is looked up in the report manager, and names that no longer match a
        /// report are dropped silently. A missing or undefined property gives an empty sequence.
        /// </summary>
        internal override IEnumerable<NameCaptionRef> GetIncludedSourceItems(AlfaInstance aConnectionInst)
        {
            var val = aConnectionInst.GetStrCValue(LocalDataSetConnectionSource.ConnectionPropertyName);
            if (val == null || !val.Defined())
            { 
                return Enumerable.Empty<LocalDataSetConnectionSource.NameCaptionRef>();
            }

            return val.Datum.Select(s => GetReportManager().GetReport(s)).Where(r => r != null).Select(r => new NameCaptionRef { Name = r.Name, Caption = GetItemCaption(r), AlfaRef = r.Reference });
        }

        /// <summary>
        /// Falls back to the bare name when there is no caption. Otherwise the caption is passed
        /// through Tr.TranslateMM and followed by a dash and the name, so report R1 gives
        /// "&lt;caption&gt; - R1".
        /// </summary>
        internal static string GetItemCaption(AlfaReport aRep)
        {
            if(!aRep.Caption.HasContent())
            {
                return aRep.Name;
            }
            return Tr.TranslateMM(aRep.Caption) + " - " + aRep.Name;
        }
    }

    internal class LocalDataSetViewsConnectionSource : LocalDataSetConnectionSource
    {
        /// <summary>
        /// Loaded on the first GetViewManager call without a lock; views are read from the database
        /// only when the manager holds none.
        /// </summary>
        private AlfaDbExtManager _vm;

        public LocalDataSetViewsConnectionSource(IAlfaContext aContext) : base(aContext)
        {
        }

        private AlfaDbExtManager GetViewManager()
        {
            if (_vm == null)
            {
                _vm = _cntx.ModelSource.DbExtensionManager;
                if (_vm.Views.Count == 0)
                {
                    _vm.ReadFromDatabase();
                }
            }
            return _vm;
        }

        internal override IEnumerable<NameCaptionRef> GetAvailableSourceItems()
        {
            // Views have no separate caption, so the view name fills both the Name and Caption
            // fields.
            return GetViewManager().Views.Cast<AlfaDbView>().Select(v => new NameCaptionRef { Name = v.Name, Caption = v.Name, AlfaRef = v.Reference });
        }

        internal override AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string aSourceItemName)
        {
            // A null from the indexer is treated as an unknown view name and gives a null data
            // set.
            AlfaDbView v = GetViewManager().Views[aSourceItemName];
            if (v == null)
            {
                return null;
            }

            AlfaModelSource modelSource = _cntx.ModelSource;
            // Briritor views run their AQL query, and every other type runs its native query with
            // no parameters. Both queries are preprocessed by the presentation object first, and
            // an empty query gives null.
            if (v.Type == AlfaDbView.Types.AQL)
            {
                string q = v.AQLQuery;
                if (q.IsEmptyOrNull())
                {
                    return null;
                }
                string briritorQuery = anObject.PreprocessQuery(q);
                // The preprocessed text is wrapped by AlfaReportManager.CreateAlfaSqlQuery before
                // GeneralQueryExecutor runs it.
                return new GeneralQueryExecutor(modelSource).GetDataSetByBriritorQuery(AlfaReportManager.CreateAlfaSqlQuery(modelSource.Context, briritorQuery));
            }
            else
            {
                string n = v.Query;
                if (n.IsEmptyOrNull())
                {
                    return null;
                }
                string nativeQuery = anObject.PreprocessQuery(n);
                return new GeneralQueryExecutor(modelSource).GetDataSetByNativeQuery(nativeQuery, new NameValueCollection());
            }
        }

        /// <summary>
        /// Follows the same rules as the reports source: an undefined property gives an empty
        /// sequence, and view names that no longer resolve are dropped.
        /// </summary>
        internal override IEnumerable<NameCaptionRef> GetIncludedSourceItems(AlfaInstance aConnectionInst)
        {
            var val = aConnectionInst.GetStrCValue(LocalDataSetConnectionSource.ConnectionPropertyName);
            if (val == null || !val.Defined())
            { 
                return Enumerable.Empty<LocalDataSetConnectionSource.NameCaptionRef>();
            }

            return val.Datum.Select(vn => GetViewManager().Views[vn]).Where(v => v != null).Select(v => new NameCaptionRef { Name = v.Name, Caption = v.Name, AlfaRef = v.Reference });
        }
    }

    /// <summary>
    /// Keeps one source per stereotype name for the life of this factory, so repeated GetSource
    /// calls share the managers those sources have already loaded.
    /// </summary>
    internal class LocalDataSetConnectionSourceFactory
    {
        readonly private IAlfaContext _cntx;
        private IDictionary<string, LocalDataSetConnectionSource> _sourcesHash;

        internal LocalDataSetConnectionSourceFactory(IAlfaContext aContext)
        {
            _cntx = aContext;
            _sourcesHash = new Dictionary<string, LocalDataSetConnectionSource>();
        }

        /// <summary>
        /// An unknown stereotype throws AlfaSolutionException carrying the name. Nothing is stored
        /// in that case, so a later call with the same name throws again.
        /// </summary>
        internal LocalDataSetConnectionSource GetSource(string aStereotypeName)
        {
            if (!_sourcesHash.TryGetValue(aStereotypeName, out var v))
            {
                if(aStereotypeName == LocalDataSetConnectionSource.ReportsConnectionStereotypeName)
                {
                    v = new LocalDataSetReportsConnectionSource(_cntx);
                }
                else if (aStereotypeName == LocalDataSetConnectionSource.ViewsConnectionStereotypeName)
                {
                    v = new LocalDataSetViewsConnectionSource(_cntx);
                }
                else
                {
                    throw new AlfaSolutionException(String.Format(SolTr.Translate("Unknown local data connection stereotype: {0}"), aStereotypeName));
                }
                _sourcesHash.Add(aStereotypeName, v);
            }
            return v;
        }

        /// <summary>
        /// Creates a new factory on every call, so nothing is shared across calls and each returned
        /// source loads its manager afresh.
        /// </summary>
        static internal LocalDataSetConnectionSource CreateSource(string aStereotypeName, IAlfaContext aContext)
        {
            return new LocalDataSetConnectionSourceFactory(aContext).GetSource(aStereotypeName);
        }
    }
}
