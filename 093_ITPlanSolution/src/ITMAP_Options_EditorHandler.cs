/*
 * Fills the option controls of an IT map editor and keeps the base object's option attributes in
 * line with what those controls show. OnEnterView gives XClass and YClass defaults from ITMapDef
 * when they are empty. It also hides the relevance and business appraisal controls when the map
 * definition marks those features inactive. Each OnGetControlData handler builds the item list for
 * one control, selects the value stored on the base object, and assigns the list to the control.
 * Several of them write a default or cleared value back to the base object when the stored value
 * is missing or unknown, so merely filling a control can change the options.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
   /// Editor handler for IT Map Options editor.
   /// </summary>
   [AlfaClass("EditorHandler")]
   public class ITMAP_Options_EditorHandler : AlfaExecutable
   {
      #region Constructors
      /// <summary>
      /// Constructor.
      /// </summary>
      public ITMAP_Options_EditorHandler() {}
      #endregion
      #region Methods
      #region OnEnterView
      /// <summary>
      /// Handles EnterView for IT Map Options editor.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            // The instance behind the view's base reference is changed in place. XClass and YClass
            // are set only when empty, so existing choices are kept.
            AlfaInstance options = Cntx.GetInstance(aView.BaseReference);
            if (string.IsNullOrEmpty(Cntx.GetStrValue(options, "XClass")))
            {
               options.PutValue("XClass", ITMapDef.XClass);
            }
            if (string.IsNullOrEmpty(Cntx.GetStrValue(options, "YClass")))
            {
               options.PutValue("YClass", ITMapDef.YClass);
            }

            // A new map definition is built here; its Relevance and BusinessAppraisalDef flags
            // decide whether the two optional controls stay visible.
            ITMapDef itMapDef = ITMapDef.CreateMapDef(Cntx);

            if (!itMapDef.Relevance.IsActive)
            {
               IAlfaControl iCtrl = aView.FindControl("cmbRelevanceGroup");
               if (iCtrl != null)
               {
                  iCtrl.Visible = false;
               }
            }

            if (!itMapDef.BusinessAppraisalDef.IsActive)
            {
               IAlfaControl iCtrl = aView.FindControl("cbxShowBusinessAppraisal");
               if (iCtrl != null)
               {
                  iCtrl.Visible = false;
               }
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }        
      }
      #endregion

      #region OnGetReleaseStatus
      /// <summary>
      /// Handles GetControlData for Release Status combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public virtual void OnGetReleaseStatuses(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {				         
            // Statuses are always taken for the BusinessSupport class, whatever XClass the options
            // hold.
            string xClass = "BusinessSupport";				
            AlfaStrArray statusArray = this.Cntx.ReleaseStatusManager.GetObjectStatusSet(xClass);
            AlfaDataSet statusDS = this.Cntx.CreateStringDataSet(statusArray, false, true, false);
            CommonUtil.TranslateMMDataSet(statusDS);

            string relStatus = this.Cntx.GetStrValue(aView.BaseReference, "ReleaseStatus", false);				
            statusDS.Select(relStatus, true);
            aCtrl.DataSet = statusDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetMasterPlans
      /// <summary>
      /// Handles GetControlData for master plan combo.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public virtual void OnGetMasterPlans(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // Lists all ITMasterPlan objects by Name, sorted by Name.
            AlfaSql sql = new AlfaSql("ITMasterPlan", "Name", "Name");
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // With no master plans, the empty set goes to the control without the blank row.
            if (ds.Count == 0)
            {
               aCtrl.DataSet = ds;
               return;
            }

            // A blank row is inserted at the top. The stored ITMasterPlan is selected by reference
            // only when one is set; otherwise this handler selects nothing.
            ds.InsertRow(0);
				
            AlfaReference mpRef = Cntx.GetRefValue(aView.BaseReference, "ITMasterPlan");
            if (!mpRef.IsEmpty)
            {
               ds.Select(mpRef, true);
            }
            aCtrl.DataSet = ds;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion

      #region OnGetObjectStates
      /// <summary>
      /// Handles GetControlData for ObjectState combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {				         
            AlfaStrArray statesArray = ObjectStateManager.GetStateNames(this.Cntx);
            AlfaDataSet statesDS = Cntx.CreateStringDataSet(statesArray, false, false, false);
            CommonUtil.TranslateMMDataSet(statesDS);

            string objState = Cntx.GetStrValue(aView.BaseReference, "ObjectState", false);
            // Unlike the master plan list, the blank row is inserted even when there are no
            // states. The stored ObjectState is then selected by value.
            statesDS.InsertRow(0);
            statesDS.Select(objState, true);
            aCtrl.DataSet = statesDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetAspects
      /// <summary>
      /// Handles GetControlData for Aspects combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            ITMapDef itMapDef = ITMapDef.CreateMapDef(this.Cntx);
            // Without aspect classes the handler returns before assigning a dataset, so the
            // control keeps whatever data it already has.
            if (itMapDef.AspectClasses.Count == 0)
            {
               return;
            }

            AlfaDataSet aspectDS = ITMap.GetAspectsDataSet(this.Cntx, itMapDef.AspectClasses);

            // Select active aspects
            AlfaRefArray refArr = Cntx.GetRefArrayValue(aView.BaseReference, "Aspects");
            // Rows are selected by reference, so each aspect in the stored Aspects array that also
            // appears in the list is selected.
            aspectDS.Select(refArr, true);
            aCtrl.DataSet = aspectDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion

      #region OnGetOrientation
      /// <summary>
      /// Handles GetControlData for Orientation combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetOrientation(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // Item keys are the stored values. Each row's display text is replaced by a translated
            // caption by position, so the caption order must match the key order.
            AlfaStrArray itemArray = new AlfaStrArray("Process,OrgaUnit", ',');
            AlfaDataSet itemDS = Cntx.CreateStringDataSet(itemArray, false, false, false);
            itemDS[0][0].TranslatedDatum = SolTr.Translate("Along X-Axis");
            itemDS[1][0].TranslatedDatum = SolTr.Translate("Along Y-Axis");

            // A stored value that is empty or not one of the keys is replaced: the first row is
            // selected and its key is written back. For example, an empty Orientation becomes
            // "Process" on the base object.
            string selected = Cntx.GetStrValue(aView.BaseReference, "Orientation");
            if (!string.IsNullOrEmpty(selected) && itemArray.Contains(selected))
            {
               itemDS.Select(selected, true);
            }
            else
            {
               itemDS.Select(0, true);
               Cntx.PutValue(aView.BaseReference, "Orientation", itemArray[0]);
            }
            aCtrl.DataSet = itemDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetViewType
      /// <summary>
      /// Handles GetControlData for ViewType combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetViewType(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaStrArray itemArray = new AlfaStrArray("OperationalView,TacticalView", ',');
            AlfaDataSet itemDS = Cntx.CreateStringDataSet(itemArray, false, false, false);
            itemDS[0][0].TranslatedDatum = SolTr.Translate("Operational View");
            itemDS[1][0].TranslatedDatum = SolTr.Translate("Tactical View");

            // Same rule as orientation: an empty or unknown ViewType becomes OperationalView.
            string selected = Cntx.GetStrValue(aView.BaseReference, "ViewType");
            if (!string.IsNullOrEmpty(selected) && itemArray.Contains(selected))
            {
               itemDS.Select(selected, true);
            }
            else
            {
               itemDS.Select(0, true);
               Cntx.PutValue(aView.BaseReference, "ViewType", itemArray[0]);
            }
            aCtrl.DataSet = itemDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetSortBy
      /// <summary>
      /// Handles GetControlData for Sort By combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetSortBy(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaStrArray itemArray = new AlfaStrArray("OXY,YXO,XYO", ',');
            AlfaDataSet itemDS = Cntx.CreateStringDataSet(itemArray, false, false, false);
            itemDS[0][0].TranslatedDatum = SolTr.Translate("By Business Support Provider");
            itemDS[1][0].TranslatedDatum = SolTr.Translate("By Organization/Market Product");
            itemDS[2][0].TranslatedDatum = SolTr.Translate("By Business Process/Domain");

            // Keys OXY, YXO and XYO map to the three captions by position. An empty or unknown
            // Arrangement is written back as OXY.
            string selected = Cntx.GetStrValue(aView.BaseReference, "Arrangement");
            if (!string.IsNullOrEmpty(selected) && itemArray.Contains(selected))
            {
               itemDS.Select(selected, true);
            }
            else
            {
               itemDS.Select(0, true);
               Cntx.PutValue(aView.BaseReference, "Arrangement", itemArray[0]);
            }
            aCtrl.DataSet = itemDS;
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnGetRelevance
      /// <summary>
      /// Handles GetControlData for Relevance combo box.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetRelevance(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaStrArray relevanceArray = ITMapDef.CreateMapDef(Cntx).GetRelevanceValues();               
            // The dataset is assigned before the empty check, so with no relevance values the
            // control still gets the empty list.
            AlfaDataSet groupDS = Cntx.CreateStringDataSet(relevanceArray, true, true, false);
            CommonUtil.TranslateMMDataSet(groupDS);
            aCtrl.DataSet = groupDS;

            if (groupDS.Count == 0)
            {
               return;
            }

            string relGroup = Cntx.GetStrValue(aView.BaseReference, "Relevance", false);
            // A stored group missing from the values is cleared on the base object and row 0 is
            // selected. Otherwise the stored value is selected, including an empty value when none
            // is set.
            if (relGroup != "" && relevanceArray.IndexOf(relGroup) == -1)
            {
               // This should not happen
               Cntx.PutValue(aView.BaseReference, "Relevance", "");
               groupDS.Select(0, true);
            }
            else
            {
               groupDS.Select(relGroup, true);
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #endregion
   }
}
