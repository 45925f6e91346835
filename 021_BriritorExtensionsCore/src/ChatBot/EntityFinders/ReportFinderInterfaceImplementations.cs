/*
 * Looks up reports by caption with a filtered query on ALFA_REPORT and turns each row into a
 * Report with its reference, its caption and the class it applies to.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class ReportFinder : EntityFinder<Report>
    {
        public ReportFinder(AlfaModelSource ms) : base(ms) { }
    }

    public class ReportEntityStdFinder: ReportFinder
    {
        private readonly string _reportCaption;
        public ReportEntityStdFinder(AlfaModelSource ms, string reportCaption) : base(ms)
        {
            _reportCaption = reportCaption;
        }

        public override List<Report> Find()
        {
            AlfaSql reportSql = new AlfaSql("ALFA_REPORT", "CAPTION, APPLYTOCLASS");
            // Keeps only active, visible reports whose caption contains the lowercased input.
            // Single quotes are doubled so the input stays within the quoted LIKE pattern.
            string resultSetFilter = $"(AND STATE='Active' ALFAUIBEHAVIOUR='Visible' CAPTION LIKE '%{_reportCaption.ToLowerInvariant().Replace("'", "''")}%')" ; 
            reportSql.Where = resultSetFilter;
            AlfaDataSet ds = MS.GetDataSet(reportSql);
            var reports = new List<Report>();
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                // Columns follow the select list: Values[0] is CAPTION and Values[1] is
                // APPLYTOCLASS.
                Report reportObj = new Report(ds[i].Reference, ds[i].Values[0].ToString());
                reportObj.ApplyToClass = ds[i].Values[1].ToString();
                reports.Add(reportObj);
            }
            return reports;
        }
    }
}
