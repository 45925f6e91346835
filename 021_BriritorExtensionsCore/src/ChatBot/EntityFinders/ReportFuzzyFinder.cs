/*
 * Ranks active, visible reports by cosine similarity between each sanitized report caption and the
 * sanitized caption asked for. Only scores above the chat bot manager's fuzziness threshold are
 * kept, and they are returned best first.
 */
using System.Collections.Generic;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class ReportFuzzyFinder : EntityFinder<FuzzyMatch<Report>>
    {
        private readonly string _reportCaption;

        public ReportFuzzyFinder(AlfaModelSource ms, string reportCaption) : base(ms)
        {
            _reportCaption = reportCaption;
        }

        public override List<FuzzyMatch<Report>> Find()
        {
            var allReports = FindAllReports(MS);
            var chatBotManager = new AlfaChatBotManager(MS.Context);
            var reportScoreList = new List<FuzzyMatch<Report>>();
            foreach (var report in allReports)
            {
                var reportCaption = Utilities.SanitizeForCosineSimilarity(report.Caption);
                // Reports whose caption sanitizes to an empty string are never scored.
                if (string.IsNullOrEmpty(reportCaption)) continue;

                var name2 = Utilities.SanitizeForCosineSimilarity(_reportCaption);
                // A one-character sanitized caption is scored with order 1 and any longer one with
                // order 2; for example "sales" uses 2.
                var order = reportCaption.Length > 1 ? 2 : 1;
                var score = CosineSimilarity.Calc(reportCaption, name2, order);
                // A score equal to the threshold is dropped, because it must be strictly greater.
                if (score <= chatBotManager.FuzzinessThreshold) continue;

                var fuzzyMatch = new FuzzyMatch<Report>(report, score);
                reportScoreList.Add(fuzzyMatch);
            }

            if (reportScoreList.Count > 1)
            {
                // Negating the comparison sorts by descending score. List.Sort is not stable, so
                // equal scores may come out in any order.
                reportScoreList.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }

            return reportScoreList;
        }

        /// <summary>
        /// Loads CAPTION and APPLYTOCLASS for every report whose STATE is Active and
        /// ALFAUIBEHAVIOUR is Visible. Values[0] and Values[1] follow that column order.
        /// </summary>
        private List<Report> FindAllReports(AlfaModelSource ms)
        {
            var alfaSql = new AlfaSql("ALFA_REPORT", "CAPTION, APPLYTOCLASS");
            alfaSql.Where = "(AND STATE='Active' ALFAUIBEHAVIOUR='Visible')";
            AlfaDataSet dataSet = ms.GetDataSet(alfaSql);
            var allReports = new List<Report>();
            for (int i = 0; i < dataSet.Rows.Count; i++)
            {
                var item = new Report(dataSet[i].Reference, dataSet[i].Values[0].ToString());
                item.ApplyToClass = dataSet[i].Values[1].ToString();
                allReports.Add(item);
            }

            return allReports;
        }
    }
}
