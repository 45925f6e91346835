/*
 * Runs a full-text search from values held in the presentation object's context and turns the hits
 * into a caption and a navigation definition. DoSearch reads the search group, the trimmed search
 * string and the fuzziness, clears the DoSearch flag, and stores the search manager's answer in
 * the shared result field. That field stays null when the group is unknown. AfterSearch reads the
 * field and, when there are hits, rebuilds the object's definition with one navigable item per
 * class found, then sets the caption. Subclasses override EnableButtons, CreateCaption and
 * AfterSearch, and call DoSearch before AfterSearch.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;
using ObdaLix;

namespace ITPlanSolution
{
	public class SRCH_FullTextSearch : AlfaExecutable
	{
		protected AlfaSearchResult result;
        //*******************************************************************
		public SRCH_FullTextSearch()
		{}
		//*******************************************************************
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
        {
            
        }
        //*******************************************************************
		protected virtual void DoSearch(AlfaPresentationObject anObj)
		{
            // Cleared first so that a skipped search leaves no hits from an earlier call.
            result = null;
            // Resets the flag the HTML handler checks, so its next data request shows the current
            // hit instead of searching again.
            Cntx.PutValue(anObj.ContextReference, "DoSearch", false);
            string searchGroup = Cntx.GetStrValue(anObj.ContextReference, "SearchGroup");
			string searchString = Cntx.GetStrValue(anObj.ContextReference, "SearchString");
            searchString = searchString.Trim();
            int fuzziness = Cntx.GetIntValue(anObj.ContextReference, "Fuzziness");
            // int.MinValue marks an unset value here, and it becomes 0.
            if (fuzziness == int.MinValue) fuzziness = 0;
			AlfaSearchManager sm = Cntx.ModelSource.SearchManager;
            if (sm.GetSearchGroup(searchGroup) == null)			
				return;
          	int mask = Cntx.UserMandateMask;
			this.result = sm.SearchGroup(Cntx.ModelSource, searchGroup, searchString, anObj.BaseReference, mask, fuzziness);
		}
        //*******************************************************************
		protected virtual void AfterSearch(AlfaPresentationObject anObject)
		{
            if (result == null)
            {
                return;
            }
			if (this.result.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                EnableButtons(anObject);
				return;
			}
			CreateNavigationDef(anObject);
			int count = this.result.Count;
			CreateCaption(anObject);
            EnableButtons(anObject);
		}
        //**************************************************************
        protected virtual void CreateCaption(AlfaPresentationObject anObject)
        {
            if (result == null || result.Count == 0)
			{
                anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                return;
            }
           
                anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), result.Count);
            
         
        }
		//*******************************************************************
		protected void CreateNavigationDef(AlfaPresentationObject anObject)
		{
			AlfaPresentationDef srcDef = anObject.ObjectDef;
			// The copy's item list is emptied and refilled below with one item per hit class, and
			// the copy then replaces the object's definition.
			AlfaPresentationDef dstDef = Cntx.ModelSource.ViewManager.CopyPresentationDef(srcDef);
			((List<AlfaPresentationItemDef>)dstDef.Items).Clear();
			anObject.ObjectDef=dstDef;
			AlfaStrArray classes = new AlfaStrArray();
            for (int i = 0; i < result.Count; i++)
            {
               
                string parcel = Cntx.GetClassName(result.DataSet[i].Reference);
				classes.Adjoin(parcel);
			}
            for (int j = 0; j < ((List<string>)classes).Count; j++)
            {
                // Class names the model cannot resolve get no item, so hits of those classes
                // cannot be navigated.
                if (Cntx.ModelSource.FindClassByName(((List<string>)classes)[j]) == null)
                    continue;
                AlfaPresentationItemDef item = new AlfaPresentationItemDef(((List<string>)classes)[j]);
				((List<AlfaPresentationItemDef>)dstDef.Items).Add(item);
				// The HTML handler enables Navigate only when the item definition found for the
				// current hit has CanNavigate set.
				item.CanNavigate = true;
				
            }
        }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        { }
    }
}
