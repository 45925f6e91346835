/*
 * Adds a search step to the selector dialog. With more than three classes, OnEnterView moves the
 * full list to OriginalClassesList and empties Classes, so nothing is listed until a search runs.
 * With three or fewer, the search panel is removed and all classes show directly. Each button
 * click rebuilds Classes from OriginalClassesList and refreshes the selector, so OnEnterView must
 * have run first.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections;
using System.Linq;

namespace ZendeLin
{
   [AlfaClass("EditorHandler")]
   public class ClassPropertySelectorWithSearchDialogHandler : ClassPropertySelectorDialogHandler
   {
      private const string SelectorControlName = "presSelectProp";
      private const string SearchTextControlName = "edtSearchStr";
      private const string SearchPanelControlName = "panelSearch";
      private const int minSearchTextLength = 3;
      private const int minClassesCountForSearch = 3;

      #region EditorHandler

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public override void OnEnterView(IAlfaView aView)
      {
         // If the base call recorded an error, the dialog data may be unusable, so stop.
         base.OnEnterView(aView);
         if (aView.ErrorState.IsError)
         {
            return;
         }
         var ClsPrpSelDlgData = GetDialogData(aView);

         // Example: four classes keep the search panel, while three remove it.
         if (ClsPrpSelDlgData.Classes.Count > minClassesCountForSearch)
         {
            ClsPrpSelDlgData.OriginalClassesList = ClsPrpSelDlgData.Classes;
            ClsPrpSelDlgData.Classes = [];
            return;
         }
         var searchPanel = aView.FindControl(SearchPanelControlName);
         ((AlfaView)aView).Controls.Remove(searchPanel);
      }

      [AlfaMethod("EditorHandler", "OnButtonClick")]
      public virtual void OnSearchButtonClick(IAlfaView aView, IAlfaControl aCtrl)
      {
         var ClsPrpSelDlgData = GetDialogData(aView);
         // The fresh empty collection is assigned to both Classes and the local. A text shorter
         // than three characters leaves the list empty: "ab" shows nothing, "abc" filters.
         var classes = ClsPrpSelDlgData.Classes = [];
         var searchTxt = aView.GetCntxStrValue(SearchTextControlName);
         if (searchTxt.Length >= minSearchTextLength)
         {
            var culture = Cntx.ModelSource.CurrentCulture;
            var compareInfo = culture.CompareInfo;

            // The match is ordinal and ignores case, so the culture plays no part. Any key
            // containing the text matches; for example, "cust" matches "Customer".
            foreach (DictionaryEntry entry in ClsPrpSelDlgData.OriginalClassesList.Cast<DictionaryEntry>().Where(e => compareInfo.IndexOf((string)e.Key, searchTxt, System.Globalization.CompareOptions.OrdinalIgnoreCase) >= 0))
            {
               classes.Add((string)entry.Key, entry.Value);
            }
         }
         // The presentation object must rebuild to show the changed Classes.
         var classSelector = (ClassPropertySelector)((AlfaControl)aView.FindControl(SelectorControlName)).PresentationObject;
         classSelector.RebuildPropsExplorer();
      }


      #endregion
   }
}
