/*
 * Handles an information flow editor. OnEnterView records the current Status.
 * OnGetSourceTargetInterfaces fills an interface chooser for either the source or the target end,
 * depending on the control's Parameters. OnGetRelaseStatuses lists the allowed statuses with the
 * current one selected. On confirmed exit OnExitView checks the StartDate/EndDate pair and passes
 * the recorded status to CheckReleaseStatus.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClassAttribute("EditorHandler")]
   public class InformationFlowEditorHandler : AlfaExecutable
   {
      /// <summary>
      /// The Status at entry, passed to the release status check on exit.
      /// </summary>
      string releaseStatus = "";

      public InformationFlowEditorHandler()
      {
      }

      [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            releaseStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public void OnGetSourceTargetInterfaces(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaReference afRef = AlfaReference.Empty;
            AlfaReference ifRef = AlfaReference.Empty;

            // "SourceInterface" uses the SourceInterface and From properties; any other parameter
            // uses TargetInterface and To.
            if (aCtrl.Parameters == "SourceInterface")
            {
               ifRef = Cntx.GetRefValue(aView.BaseReference, "SourceInterface");
               afRef = Cntx.GetRefValue(aView.BaseReference, "From");
            }
            else
            {
               ifRef = Cntx.GetRefValue(aView.BaseReference, "TargetInterface");
               afRef = Cntx.GetRefValue(aView.BaseReference, "To");
            }

            string containerType = Cntx.GetClassName(afRef.ClassId);

            // A PlatformElement is replaced by its Component, one step only, before the class is
            // checked again.
            if(containerType == "PlatformElement")
            {
               afRef = Cntx.GetRefValue(afRef, "Component");

               containerType = Cntx.GetClassName(afRef.ClassId);
            }

            // For any other container class, the control's data is left untouched.
            if (containerType == "Application" || containerType == "Component")
            {
               AlfaRefArray arr = ApplicationManager.GetLocalComponents(Cntx, afRef);
               // The container itself is added to its local components, so it can also be chosen
               // as the interface.
               arr.Add(afRef);

               AlfaDataSet ds = Cntx.GetDataSet(arr, "Name,Version", "Name,Version");
               
               // A leading empty row lets the user pick no interface.
               ds.InsertRow(0, AlfaReference.Empty);

               // The stored interface reference is preselected.
               ds.Select(ifRef, true);
               aCtrl.DataSet = ds;
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public void OnGetInterfaceSystems(IAlfaView aView, IAlfaControl aCtrl)
      {
      }

      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public virtual void OnGetRelaseStatuses(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaStrArray arr = Cntx.ReleaseStatusManager.GetObjectStatusSet(aView.BaseReference);

            AlfaDataSet sds = Cntx.CreateStringDataSet(arr, false, true, false);

            CommonUtil.TranslateMMDataSet(sds);

            string statText = Cntx.GetStrValue(aView.BaseReference, "Status", false);

            // The status's position in arr is shifted by one when selecting in sds; for example,
            // arr[0] selects row 1.
            int idx = arr.IndexOf(statText);

            // A status that is not in the allowed set leaves nothing selected.
            if(idx >= 0)
               sds.Select(idx + 1, true);

            aCtrl.DataSet = sds;
         }
         catch(Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnExitView")]
      public virtual void OnExitView (IAlfaView aView, Boolean bRes)
      {
			if (bRes)
			{
				try
				{
					// Validation runs only when the view is confirmed, and any exception is
					// recorded on the view.
					CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
               CommonUtil.CheckReleaseStatus(Cntx, aView.BaseReference, releaseStatus);
				}
				catch(Exception ex)
				{
					aView.ErrorState.Set(ex);
				}
			}
      }
   }
}
