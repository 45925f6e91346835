using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A named report query (the root query of a cards view, the queries of a lane, diagram list or
    /// aspect indicators report): a search entry, stored as its "Query" element with the Name and
    /// Query attributes. The report definitions cast it to AlfaSearchEntry and copy it with
    /// <c>new ReportQueryDef(other)</c>; the designers copy its Name and edit its query text.
    /// </summary>
    public class ReportQueryDef : AlfaSearchEntry, IReportQuery, INameable
    {
        public ReportQueryDef() { }

        public ReportQueryDef(AlfaSearchEntry anEntry) : base(anEntry) { }

        /// <summary>The query text as the native SQL editor shows it; stored trimmed.</summary>
        public string NativeSqlEditor
        {
            get { return Query; }
            set { Query = (value ?? String.Empty).Trim(); }
        }

        /// <summary>The query text as the AQL editor shows it; stored trimmed.</summary>
        public string AQLEditor
        {
            get { return Query; }
            set { Query = (value ?? String.Empty).Trim(); }
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Name) ? XMLTAG : Name;
        }
    }
}
