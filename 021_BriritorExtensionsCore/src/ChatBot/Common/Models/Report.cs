using System;
using System.Collections.Generic;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    /// <summary>
    /// A report found for a query of the chat bot (existing or built ad hoc), with the hits that
    /// led to it and the values by which the result cards are ordered (Rank, then Score, last
    /// visit and popularity).
    /// </summary>
    public class Report
    {
        public AlfaReference Ref { get; set; } = new AlfaReference();

        public string Caption { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// True for a report the chat bot built for the query.
        /// </summary>
        public bool AdHoc { get; set; }

        public string ApplyToClass { get; set; }

        public string ApplyToClassCaption { get; set; }

        public string BaseClassCaption { get; set; }

        public string SemanticClasses { get; set; }

        public string Evaluation { get; set; }

        public string RoleType { get; set; }

        public int RecordCount { get; set; }

        public int Rank { get; set; }

        public double Score { get; set; }

        public DateTime LastVisitDateCurrentUser { get; set; }

        public int Popularity { get; set; }

        public List<string> Hits { get; set; } = new List<string>();
        public List<string> StereotypeHits { get; set; } = new List<string>();
        public List<string> ObjectHits { get; set; } = new List<string>();
        public List<string> EnumHits { get; set; } = new List<string>();
        public List<string> IndicatorHits { get; set; } = new List<string>();
        public List<string> RoleTypeHits { get; set; } = new List<string>();
        public List<string> OrgaUnitHits { get; set; } = new List<string>();
        public List<string> PersonHits { get; set; } = new List<string>();

        public Report()
        {
        }

        public Report(AlfaReference reference, string caption)
        {
            Ref = reference;
            Caption = caption;
        }

        public Report(AlfaReference reference, string caption, string description) : this(reference, caption)
        {
            Description = description;
        }

        /// <summary>
        /// Copies a report; the reference and the hit lists are copied too, so edits to the copy
        /// do not reach the source.
        /// </summary>
        public Report(Report report)
        {
            Ref = new AlfaReference(report.Ref);
            Caption = report.Caption;
            Description = report.Description;
            AdHoc = report.AdHoc;
            ApplyToClass = report.ApplyToClass;
            ApplyToClassCaption = report.ApplyToClassCaption;
            BaseClassCaption = report.BaseClassCaption;
            SemanticClasses = report.SemanticClasses;
            Evaluation = report.Evaluation;
            RoleType = report.RoleType;
            RecordCount = report.RecordCount;
            Rank = report.Rank;
            Score = report.Score;
            LastVisitDateCurrentUser = report.LastVisitDateCurrentUser;
            Popularity = report.Popularity;
            Hits = new List<string>(report.Hits);
            StereotypeHits = new List<string>(report.StereotypeHits);
            ObjectHits = new List<string>(report.ObjectHits);
            EnumHits = new List<string>(report.EnumHits);
            IndicatorHits = new List<string>(report.IndicatorHits);
            RoleTypeHits = new List<string>(report.RoleTypeHits);
            OrgaUnitHits = new List<string>(report.OrgaUnitHits);
            PersonHits = new List<string>(report.PersonHits);
        }
    }
}
