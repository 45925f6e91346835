/*
 * Builds the text lines for an export's page header and footer from the page setup and the
 * presentation object, and hands each list on for paragraph creation. The header list is built and
 * passed first, then the footer list, and each side is handled only when its item string is
 * non-empty. Both sides use the same four checks in the same order, so lines always come out as
 * caption, date, user, alias, whatever order the setup string names them in.
 */
using System;
using System.Collections.Generic;
using Syncfusion.DocIO.DLS;

namespace PrideRen.PDFExport
{
    internal static partial class ExportHeaderFooterHelper
    {
        /// <summary>
        /// Each selection is a substring test on the setup string, so a key matches anywhere in it.
        /// A non-empty string that matches no key still triggers the call, with an empty list.
        /// </summary>
        internal static void ReadValuesForHeaderAndFooterParagraph (IWSection aSection, ExportPageSetup aPageSetup, AlfaPresentationObject aPo)
        {
            var headerItems = new List<string>();
            var footerItems = new List<string>();

            bool headerSelected = false;
            bool footerSelected = false;

            if (!string.IsNullOrEmpty (aPageSetup.HeaderItems))
            {
                headerSelected = true;

                if (aPageSetup.HeaderItems.Contains ("Object/View Caption"))
                {
                    string objViewCaption = "Object/View Caption: ";
                    // Falls back to the object's own caption when no view is set.
                    objViewCaption += (aPo.View != null) ? aPo.View.Caption : aPo.Caption;
                    headerItems.Add (objViewCaption);
                }
                if (aPageSetup.HeaderItems.Contains ("Export Date and Time"))
                {
                    // Uses local time formatted with the current culture; the footer takes its own
                    // reading, so the two stamps can differ slightly.
                    var currDate = DateTime.Now;
                    string currDateStr = "Export Date: ";
                    currDateStr += currDate.ToString();
                    headerItems.Add (currDateStr);
                }
                if (aPageSetup.HeaderItems.Contains ("User Name"))
                {
                    string userStr = "User: ";
                    userStr += aPo.ModelSource.User.Name;
                    headerItems.Add (userStr);
                }
                if (aPageSetup.HeaderItems.Contains ("Alias Name"))
                {
                    string alias = "Alias Name: ";
                    alias += aPo.ModelSource.Alias.Name;
                    headerItems.Add(alias);
                }
                CreateAndPopulateHeaderFooterParagraphs (headerItems, aSection, aPageSetup, headerSelected, footerSelected, aPo);
                // Reset so the footer call below gets the pair false/true, mirroring the header's
                // true/false; without it a footer call would receive both flags as true.
                headerSelected = false;
            }
            if (!string.IsNullOrEmpty (aPageSetup.FooterItems))
            {
                footerSelected = true;

                if (aPageSetup.FooterItems.Contains ("Object/View Caption"))
                {
                    string objViewCaption = "Object/View Caption: ";
                    objViewCaption += (aPo.View != null) ? aPo.View.Caption : aPo.Caption;
                    footerItems.Add (objViewCaption);
                }
                if (aPageSetup.FooterItems.Contains ("Export Date and Time"))
                {
                    var currDate = DateTime.Now;
                    string currDateStr = "Export Date: ";
                    currDateStr += currDate.ToString();
                    footerItems.Add (currDateStr);
                }
                if (aPageSetup.FooterItems.Contains ("User Name"))
                {
                    string userStr = "User: ";
                    userStr += aPo.ModelSource.User.Name;
                    footerItems.Add (userStr);
                }
                if (aPageSetup.FooterItems.Contains ("Alias Name"))
                {
                    string alias = "Alias Name: ";
                    alias += aPo.ModelSource.Alias.Name;
                    footerItems.Add(alias);
                }
                CreateAndPopulateHeaderFooterParagraphs (footerItems, aSection, aPageSetup, headerSelected, footerSelected, aPo);
            }
        }
    }
}
