/*
 * Shows full-text search hits one document at a time as HTML, with Previous, Next and Navigate
 * buttons. When the context's DoSearch flag is set, OnGetData searches again and shows the hit
 * last selected for the same group and string, or else the first hit. When the flag is clear, it
 * re-renders the hit at the current position. OnExecuteAction moves that position and saves the
 * selected hit's reference under a key built from the group and the string, which RestoreSettings
 * reads back after a later search. EnableButtons allows Previous only past the first hit and Next
 * only before the last.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRCH_FullTextSearchHtml : SRCH_FullTextSearch
    {
        public SRCH_FullTextSearchHtml()
        { }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationHtml anObject)
        {
            try
            {
                // DoSearch clears this flag, so once a search has run, later requests take the
                // else branch until the flag is set again.
                bool boolValue = Cntx.GetBoolValue(anObject.ContextReference, "DoSearch");
                if (boolValue == true)
                {
                    anObject.HtmlText = "";
                    // Buttons stay off until AfterSearch has positioned the result and called
                    // EnableButtons.
                    anObject.EnableAllButtons(false);
                    DoSearch(anObject);
                    AfterSearch(anObject);
                }
                else
                {
                    EnableButtons(anObject);

                    // A CurrentPosition of -1 means no hit is selected, so the HTML is left as it
                    // was.
                    if (result != null && result.CurrentPosition != -1)
                    {
                        anObject.HtmlText = Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, result.CurrentPosition);
                       
                        EnableButtons(anObject);
                    }
                }
                CreateCaption(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.None);
            }
        }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Name;
                switch (name)
                {
                    case "Previous" :
                        // The position stays in range because EnableButtons enables Previous only
                        // above position 0 and Next only below Count - 1.
                        result.CurrentPosition = result.CurrentPosition - 1;
                        // HtmlText is not changed here; the non-search branch of OnGetData renders
                        // the document at the new position.
                        SaveSettings(anObject);
                        break;
                    case "Next" :
                        result.CurrentPosition = result.CurrentPosition + 1;
                        SaveSettings(anObject);
                        break;
                }
                CreateCaption(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.None);
            }
        }
        //*******************************************************************
        private void SaveSettings(AlfaPresentationObject anObj)
        {
            FullTextSearchSettings fullTextSearchSettings = new FullTextSearchSettings();
            // Nothing is saved while no hit is selected.
            if (result != null && result.CurrentPosition != -1)
            {
                fullTextSearchSettings.SelectedItem = result.DataSet[result.CurrentPosition].Reference.ToString();
                string key = GetSettingsKey(anObj);	
				Cntx.ModelSource.Solution.SetSettings(key,fullTextSearchSettings);
            }            
        }
        //*******************************************************************
        private string GetSettingsKey(AlfaPresentationObject anObj)
        {
            string searchGroup = Cntx.GetStrValue(anObj.ContextReference, "SearchGroup");
            string searchString = Cntx.GetStrValue(anObj.ContextReference, "SearchString");
            searchString = searchString.Trim();
            // Group and trimmed string are joined with no separator, e.g. group "G1" with " abc "
            // gives the key "G1abc".
            return (searchGroup.ToString() + searchString);
        }
        //*******************************************************************
        private bool RestoreSettings(AlfaPresentationObject anObj)
        {
            // With no hits there is nothing to restore into, and returning false makes AfterSearch
            // show the first hit.
            if (result == null || AlfaDataSet.IsNullOrEmpty(result.DataSet))
            {
                return false;
            }

            String key = GetSettingsKey(anObj);

            FullTextSearchSettings fullTextSearchSettings = 
							Cntx.ModelSource.Solution.GetSettings(key) as FullTextSearchSettings;
            if (fullTextSearchSettings == null)
            {
				return false;
            }
					
            AlfaReference selectedRef = new AlfaReference(fullTextSearchSettings.SelectedItem);
            int itemIndex = result.DataSet.Rows.IndexOf(selectedRef);
            // The saved hit is not in this result, so the caller falls back to the first hit.
            if (itemIndex == -1)
            {
				return false;
            }
					
            // Display the selected html
            result.CurrentPosition = itemIndex;
            ((AlfaPresentationHtml)anObj).HtmlText = Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, result.CurrentPosition);
            return true;
        }
        //*******************************************************************
        protected override void CreateCaption(AlfaPresentationObject anObject)
        {
            if (result == null || result.Count == 0)
            {
                anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                return;
            }
                // For example, position 0 of 5 hits reads "1 of 5"; this format string is not
                // passed through the translator.
                anObject.CaptionBarString = string.Format("{0} of {1}",result.CurrentPosition + 1, result.Count);
        }
        //*******************************************************************
        protected override void EnableButtons(AlfaPresentationObject anObject)
        {
            // Everything is disabled first, so each button below is on only when its own condition
            // holds.
            anObject.EnableAllButtons(false);
            if (result == null || result.DataSet.Count == 0)
			{
				return;
			}
            if (result.CurrentPosition != -1)
            {
                AlfaReference Ref = result.DataSet[result.CurrentPosition].Reference;
                AlfaPresentationItemDef itemDef = anObject.GetItemDef(Ref);
                // Navigate follows the CanNavigate flag of the item definition found for the
                // current hit.
                if (itemDef != null && itemDef.CanNavigate)
                    anObject.EnableButton("Navigate", true);
                else
                    anObject.EnableButton("Navigate", false);
            }
            if (result.CurrentPosition > 0)
                anObject.EnableButton("Previous", true);
            // With 3 hits, position 2 leaves Next off and position 0 leaves Previous off.
            if (result.CurrentPosition < result.Count-1)
                anObject.EnableButton("Next", true);

        }
        //*******************************************************************
        protected override void AfterSearch(AlfaPresentationObject anObject)
        {
            base.AfterSearch(anObject);
            // RestoreSettings runs only when there are hits; if it finds no saved or matching
            // selection, the first hit is shown.
            if (result != null && result.Count != 0 && !(this.RestoreSettings(anObject)))
            {
                result.CurrentPosition = 0;
                ((AlfaPresentationHtml)anObject).HtmlText = Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, result.CurrentPosition);
            }
            EnableButtons(anObject);
        }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "Navigate")
                {
                    if (result == null)
                    {
                        return;
                    }
                    // Sends navigation to the hit currently shown.
                    anInfo.Reference = result.DataSet[result.CurrentPosition].Reference;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.None);
            }
        }
    }
}
