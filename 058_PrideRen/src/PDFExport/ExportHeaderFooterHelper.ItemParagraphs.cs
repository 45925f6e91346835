using System;
using System.Collections.Generic;
using Syncfusion.DocIO.DLS;

namespace PrideRen.PDFExport
{
    internal static partial class ExportHeaderFooterHelper
    {
        /// <summary>
        /// Writes the items, one paragraph each, into the section's header when headerSelected is
        /// set, else into its footer when footerSelected is set. Inferred from the two calls in
        /// ReadValuesForHeaderAndFooterParagraph, which pass exactly one of the two flags as true.
        /// </summary>
        private static void CreateAndPopulateHeaderFooterParagraphs (List<string> anItems, IWSection aSection, ExportPageSetup aPageSetup, bool headerSelected, bool footerSelected, AlfaPresentationObject aPo)
        {
            if (anItems == null || anItems.Count == 0 || aSection == null)
                return;
            HeaderFooter target = headerSelected ? aSection.HeadersFooters.Header : (footerSelected ? aSection.HeadersFooters.Footer : null);
            if (target == null)
                return;
            foreach (string item in anItems)
            {
                IWParagraph paragraph = target.AddParagraph();
                paragraph.AppendText(item);
            }
        }
    }
}
