/*
 * Finds reports by handing the keyword list given at construction to
 * Utilities.SearchReportByKeywords, which does all the matching.
 */
using System.Collections.Generic;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class ReportKeywordsFinder : ReportFinder
    {
        private readonly List<string> _keywords = new List<string>();

        public ReportKeywordsFinder(AlfaModelSource ms, List<string> keywords) : base(ms)
        {
            _keywords = keywords;
        }

        public override List<Report> Find()
        {
            return Utilities.SearchReportByKeywords(MS, _keywords);
        }
    }
}
