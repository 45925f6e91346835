/*
 * Answers a masthead search by splitting the view's context arguments into search text and a class
 * list. It builds a search-all dataset from them and puts a caption naming what was searched. When
 * the arguments or the search text are blank, the method returns without setting a dataset or
 * caption.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Model;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRCH_MastheadSearchDataSet : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            var contextArgs = ((AlfaView) anObject.Activator).ContextArgs;
            if (string.IsNullOrWhiteSpace(contextArgs)) return;

            var (searchText, classList) = MastHeadModelFactory.GetSearchArgs(contextArgs);


            if (string.IsNullOrWhiteSpace(searchText)) return;


            AlfaDataSet dataSet =
                MastheadSearchList.BuildSearchAllQueryDS(Cntx.ModelSource, searchText, classList);

            // Row numbers are shown only when the view is not embedded in a hosting content area.
            dataSet.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType ==
                                          AlfaView.HostingContentAreaItemTypes.NotEmbedded;

            dataSet.Info.NavigateOnRow = true;

            dataSet.Info.PersistClientSideState = false;
            
            string searchResult = null; 

            // The earlier return already makes searchText non-blank here, so one of the two
            // branches always sets searchResult; the second covers an empty class list.
            if (!string.IsNullOrWhiteSpace(classList) && !string.IsNullOrWhiteSpace(searchText))
                searchResult = string.Format(SolTr.Translate("Search Result for: '{0}' in Classes: '{1}'."), searchText, classList);
            else if (!string.IsNullOrWhiteSpace(searchText))
                searchResult = string.Format(SolTr.Translate("Search Result for: '{0}'."), searchText);

            anObject.CaptionBarType = CaptionBarType.Info;
            anObject.CaptionBarString = searchResult;

            anObject.DataSet = dataSet;
        }
    }
}
