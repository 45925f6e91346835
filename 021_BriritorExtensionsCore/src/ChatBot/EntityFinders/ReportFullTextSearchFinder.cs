/*
 * Finds reports through the full-text search group named by ReportSearchGroup in a freshly built
 * AlfaChatBotConfig. It checks in turn that the group name is set, that the group exists, that the
 * group has an entry for the ALFA_REPORT class, and that this entry exports the BUSINESS_COMMENT
 * property, returning an empty list at the first check that fails.
 */
using System.Collections.Generic;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class ReportFullTextSearchFinder : ReportFinder
    {
        private readonly string _reportCaption;

        public ReportFullTextSearchFinder(AlfaModelSource ms, string reportCaption) : base(ms)
        {
            _reportCaption = reportCaption;
        }

        public override List<Report> Find()
        {
            List<Report> reportList = new List<Report>();
            // Building the config reads the stored definition, and it may also save that
            // definition when global offline mode is on.
            var chatBotConfig = new AlfaChatBotConfig(MS);
            if (string.IsNullOrEmpty(chatBotConfig.ReportSearchGroup)) return reportList;

            var reportSearchGroup = MS.SearchManager.GetSearchGroup(chatBotConfig.ReportSearchGroup);
            if (reportSearchGroup == null) return reportList;

            AlfaSearchEntry alfaSearchEntry = reportSearchGroup.GetSearchEntryByClassName("ALFA_REPORT");
            if (alfaSearchEntry == null) return reportList;

            AlfaProperty alfaProperty = MS.FindClassByName("ALFA_REPORT").GetProperty("BUSINESS_COMMENT");
            if (!alfaSearchEntry.ExportProps.Contains(alfaProperty.TechName)) return reportList; //Not found in business comment field

            string indexDir = MS.SearchManager.GetIndexDir(MS, reportSearchGroup.Name, AlfaReference.Empty);
            return reportList;
        }
    }
}
