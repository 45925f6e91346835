/*
 * Keeps the current page of a pageable dataset presentation in the owner's sub session. The page
 * from an event is saved under a key built from the presentation object's view and read back with
 * the same key, so the returned page is always the stored one. Nothing is saved when the dataset
 * or its Info is missing.
 */
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class DatasetPagerSettings
    {


        /// <summary>
        /// Current page requested by the user.
        /// </summary>        
        public static int GetCurrentDataSetPageFromPageEvent(IContentProvider anOwner, PageableDataSetBasedPO presDs, PresentationEvent ev)
        {
            int iCol;
            // The page arrives in the "col" attribute; if it is absent or not an integer, nothing
            // is saved and the page stored earlier is returned.
            if (int.TryParse(ev.XmlAttributes["col"], out iCol))
                DatasetPagerSettings.SaveDataSetPageToSubSession(anOwner, presDs, iCol);
            int page = DatasetPagerSettings.GetDataSetPageFromSubSession(anOwner, presDs);
            return page;
        }
        /// <summary>
        /// Saves the current dataset page in the sub session under the key of the requested view
        /// </summary>
        public static void SaveDataSetPageToSubSession(IContentProvider anOwner, PageableDataSetBasedPO aPresObj, int page)
        {
            // Without a dataset or its Info the save is skipped, so a later read gets whatever the
            // sub session already held under this key.
            if (aPresObj.DataSet != null && aPresObj.DataSet.Info != null)
            {
                string key = GetDataSetPageFromSubSessionKey(aPresObj);

                anOwner.SaveDataSetPageToSubSession(page, key);
            }
        }

        public static int GetDataSetPageFromSubSession(IContentProvider anOwner, AlfaPresentationObject aPresObj)
        {            
            string key = GetDataSetPageFromSubSessionKey(aPresObj);
            return anOwner.GetDataSetPageFromSubSession(key);

        }

        private static string GetDataSetPageFromSubSessionKey(AlfaPresentationObject aPresObj)
        {
            string key = null;
            if (aPresObj.View != null)
            {
                key = string.IsNullOrEmpty(aPresObj.View.Name) ? aPresObj.View.Id : aPresObj.View.Name;
            }
            else
            {
                key = "noview_" + (string.IsNullOrEmpty(aPresObj.Control?.Name) ? aPresObj.Id : aPresObj.Control.Name) + "_" + aPresObj.ModelSource.User.Reference;
            }
            // The "page" prefix keeps these keys apart from the filter keys that
            // GetFiltersSessionKey builds for the same view; a view named "Orders" gives
            // "pageOrders".
            key = "page" + key;
            // The key contains the view-tag, which is required to distinguish DW views
            if ((aPresObj.View != null) && aPresObj.View.IsDataWorkbench)
                key += aPresObj.View.ViewDef.Tag;

            return key;
        }
    }
    
}
