/*
 * Edits which data quality rule groups a data workbench perspective uses. OnEnterView finds the
 * workbench and takes its current perspective as a data quality definition. OnGetDataQualityGroup
 * lists every DataQualityRuleGroup name and preselects those the perspective already holds.
 * SaveData writes the selected names back to the perspective. It runs from both a button click and
 * a confirmed exit, each followed by a usage-cache update; the button also rescans the owning
 * presentation object and the business graphics object found in the view globals.
 */
using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class DataWorkbenchDataQuality_DesignerWeb : WebReportDesignerBase
    {
        #region Field 
        AlfaDataWorkbench workbench;
        DataWorkbenchDataQualityDef currentPerspective;
        public AlfaDataWorkbench DataWorkbench 
        { 
            get { return workbench; } 
        }
        #endregion Field
 
        public DataWorkbenchDataQuality_DesignerWeb()
		{
		}

        private void InitForDataWorbench(IAlfaView aView)
        {

            aView.Caption = SolTr.Translate("Data Quality Settings");

            // The direct cast requires the global under the subview key to be an
            // AlfaPresentationDataSet or null; when it is present with a view, the workbench is
            // taken from that presentation object's Tag.
            AlfaPresentationDataSet alfaPresDs = (AlfaPresentationDataSet)aView.Globals[PrideRen.SubViews.PresObjButtonOpSubviews.PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
            if (alfaPresDs != null && alfaPresDs.View != null)
            {
                workbench = (AlfaDataWorkbench)((AlfaPresentationObject)alfaPresDs.View).Tag;
            }
            else  // This is the popup toolbar, and probably not the form toolbar
            {
                // Locate the (possible) workbench object added to the global
                // variables of the form view
                workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            }
                                
            // currentPerspective stays null when no workbench was found or its perspective is not
            // a data quality definition; the later handlers dereference it inside try blocks, so
            // the failure ends up in the view's error state.
            if (workbench != null)  
            {
                currentPerspective = workbench.CurrentPerspective as DataWorkbenchDataQualityDef;
            }
        }

        /// <summary>
        /// Saves first, then updates the usage cache, so the cached state reflects the new groups
        /// before any dependent object is rescanned.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                
                SaveData(aView);
                base.Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, workbench.PersistChanges);

                // Reload the panelDataSet - even when the call goes to another handler
                AlfaPresentationObject owningPresentationObject = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                if (owningPresentationObject != null)
                {
                    owningPresentationObject.RescanObject();
                }

                
                // Rescans the business graphics object too, when one was stored in the globals, so
                // it picks up the changed groups.
                AlfaPresentationObject businessGraphics = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsBusinessGraphicsObjectKey] as AlfaPresentationObject;
                if (businessGraphics != null)
                {
                    businessGraphics.RescanObject();
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex,AppError.Error);
            }
        }



        #region EditorHandler
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
			    
			  	ms = Cntx.ModelSource;
                InitForDataWorbench(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex,AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDataQualityGroup(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray assignedDataQualityGroups = currentPerspective.DataQualityGroups;

                // A single string column named "Name" holds one row per rule group.
                AlfaDataSet AlfaDataSet = new AlfaDataSet();
                AlfaDataSet.AddColumn("Name", AlfaValueType.String, true);

                AlfaSql sql = new AlfaSql("DataQualityRuleGroup", "Name", "Name");
                AlfaDataSet alfaDs = ms.GetDataSet(sql);

                // When the query returns null, the lifted comparison i < null is false, so the
                // loop never runs and the control receives an empty list.
                for (int i = 0; i < alfaDs?.Count; i++)
                {
                    AlfaValue alfaValCol = alfaDs.GetValue(i, "Name");
                    if (alfaValCol == null || !alfaValCol.Defined()) continue;
                    // Rows whose Name is undefined or not a string value are skipped, so they can
                    // be neither shown nor saved.
                    if (!(alfaValCol is AlfaStrValue itemVal)) continue;
                    string name = itemVal.Datum;
                    // The raw datum in name is what gets matched against the perspective and saved
                    // back later; GetString supplies the second value passed to AlfaStrValue.
                    string translatedName = alfaDs.GetString(i, "Name");

                    AlfaDataSet.AddEmptyRow();
                    AlfaDataSet.PutValue(AlfaDataSet.Count - 1, "Name", new AlfaStrValue(name, translatedName));

                    if (assignedDataQualityGroups.Contains(name))
                    {
                        // Preselects rows whose name is already assigned, so the control opens
                        // showing the current choice.
                        AlfaDataSet[AlfaDataSet.Count - 1].IsSelected = true;
                    }
                }

                aCtrl.DataSet = AlfaDataSet;
            }
            catch (Exception ex)
            {
                // Failures here are logged and shown in the view's error state.
                ex.AlfaDebug("OnGetDataQualityGroup");
                aView.ErrorState.Set(ex, AppError.Error);
            }

        }


        /// <summary>
        /// Replaces the perspective's group list with exactly the selected, defined names from the
        /// first column. A missing control leaves the perspective unchanged, while a null data set
        /// clears its list. The direct AlfaStrValue cast relies on the rows built by
        /// OnGetDataQualityGroup.
        /// </summary>
        private void SaveData(IAlfaView aView)
        {
            
            IAlfaControl ctrl = null;

            ctrl = aView.FindControl("DataQualityGroup");
            if (ctrl != null)
            {
                AlfaStrArray assignedDataQualityGroups = new AlfaStrArray();
                for(int i = 0; i < ctrl.DataSet?.Count; i++)
                {
                    if (ctrl.DataSet[i].IsSelected)
                    {
                        AlfaValue itemValue = ctrl.DataSet[i].Values[0];
                        if (itemValue != null && itemValue.Defined())
                        {
                            assignedDataQualityGroups.Add(((AlfaStrValue)itemValue).Datum);
                        }
                    }
                }

                currentPerspective.DataQualityGroups = assignedDataQualityGroups;
            }


        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // An exit without confirmation (bRes false) saves nothing and skips the usage update.
            if (!bRes) return;

            try
            {
                SaveData(aView);
                // Update the cached usage status, so the usage-nr in the workbench will be updated
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, false, workbench.Def.ConfigName, workbench.PersistChanges);                
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion EditorHandler
    }
}
