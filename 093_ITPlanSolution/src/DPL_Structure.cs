/*
 * Handles presentation-object events for a deployment view, doing its work through one
 * DeploymentManager. OnGetData creates the manager, loads the dataset for the base reference and
 * builds a legend. The add, navigate, action and selector handlers branch on the action name and
 * either call the manager or replace the action's reference. Only OnGetData assigns the manager
 * field, so the other handlers depend on OnGetData having run first on the same instance. Every
 * handler catches all exceptions and records them in the object's ErrorState instead of letting
 * them propagate.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class DPL_Structure : AlfaExecutable
  {
    /// <summary>
    /// Replaced on every OnGetData call and null before the first one. If a handler uses it while
    /// it is null, the call throws and the exception ends up in ErrorState.
    /// </summary>
    private DeploymentManager dm;


    public DPL_Structure()
    {
    }

    #region Common (needed for run-time execution)
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared before loading so that, if creating the manager or the query throws, the object
        // holds no dataset instead of keeping the previous one.
        anObject.DataSet = null;
        dm = new DeploymentManager(Cntx);
        AlfaDataSet ds = dm.GetDeploymentDataSet(anObject.BaseReference);
        anObject.DataSet = ds;
        // Bold 8-point font used by the three captioned legend entries; the captionless entry at
        // the end gets no font.
        Font ft = ds.GetFont("Tahoma", 8, FontStyle.Bold);
        AlfaPOLegendGroup lg = anObject.CreateLegend(110).CreateGroup();
        AlfaPOLegendItem leg;
        leg = lg.CreateRectangleWithCaption(SolTr.Translate("Component"), "COM", Color.WhiteSmoke, Color.DarkGray);
        leg.CaptionFont = ft;
        leg.RectangleSize = new Size(40, 0);
        leg = lg.CreateRectangleWithCaption(SolTr.Translate("Standard Platform"), "SP", Color.WhiteSmoke, Color.DarkGray);
        leg.CaptionFont = ft;
        leg.RectangleSize = new Size(40, 0);
        leg = lg.CreateRectangleWithCaption(SolTr.Translate("Configuration Item"), "CFI", Color.WhiteSmoke, Color.DarkGray);
        leg.CaptionFont = ft;
        leg.RectangleSize = new Size(40, 0);
        leg = lg.CreateRectangle(SolTr.Translate("Included from Stack"), Color.LemonChiffon, Color.DarkGray);
        leg.RectangleSize = new Size(44, 18);

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string mName = anInfo.Name;
        switch (mName)
        {
          case "DeployAllOnDevice":
            // Passes an empty array as the selection, unlike DeployOnDevice, which sends the
            // user's selection and does nothing when that selection is empty.
            AlfaRefArray sel = new AlfaRefArray();
            dm.DeployElementsOnDevice(anObject.BaseReference, sel, anInfo.Reference);
            break;
          case "DeployOnDevice":
            sel = anObject.GetSelection();
            if (sel.Count == 0)
            {
              return;
            }
            dm.DeployElementsOnDevice(anObject.BaseReference, sel, anInfo.Reference);
            break;
          case "ReuseDeployment":
            sel = anObject.GetSelection();
            // Returns silently unless exactly one item is selected; OnGetSelector reports a
            // message for the same condition.
            if(sel.Count != 1)
            {
              return;
            }
            dm.ReuseDeployment(sel[0], anInfo.Reference);
            break;
          default:
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string action = anInfo.Name;
        switch (action)
        {
          case "ComponentDetails":
            // Each case replaces the action's reference with the object held in one reference
            // property of the clicked item, so navigation goes to that object. An empty property
            // throws, and the message is recorded in ErrorState.
            AlfaReference r = Cntx.GetRefValue(anInfo.Reference, "Component");
            if (r.IsEmpty)
            {
              throw new AlfaSolutionException(SolTr.Translate("The item does not reference a component."));
            }
            anInfo.Reference = r;
            break;
          case "StackElementDetails":
            AlfaReference r1 = Cntx.GetRefValue(anInfo.Reference, "StackElement");
            if (r1.IsEmpty)
            {
              throw new AlfaSolutionException(SolTr.Translate("The item does not reference stack element."));
            }
            anInfo.Reference = r1;
            break;
          case "DeviceDetails":
            AlfaReference r2 = Cntx.GetRefValue(anInfo.Reference, "Device");
            if (r2.IsEmpty)
            {
              throw new AlfaSolutionException(SolTr.Translate("The item does not reference a device."));
            }
            anInfo.Reference = r2;
            break;
          case "DeploymentDetails":
            AlfaReference r3 = Cntx.GetRefValue(anInfo.Reference, "UsedDeployment");
            if (r3.IsEmpty)
            {
              throw new AlfaSolutionException(SolTr.Translate("The item does not reference a deployment."));
            }
            anInfo.Reference = r3;
            break;
          default:
            break;
        }

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string s = anInfo.Name;
        switch (s)
        {
          case "RemoveDevice":
            AlfaRefArray sel = anObject.GetSelection();
            if (sel.Count == 0)
            {
              return;
            }
            dm.ClearDevices(anObject.BaseReference, sel);
            break;
          case "RemoveDeviceFromAllDeployments":
            // An empty array replaces the selection here; that is the only difference from the
            // RemoveDevice call to ClearDevices.
            AlfaRefArray arr = new AlfaRefArray();
            dm.ClearDevices(anObject.BaseReference, arr);
            break;
          case "ExpandStack":
            dm.ExpandComponentStack(anObject.BaseReference, anInfo.Reference);
            break;
          case "CollapseStack":
            dm.CollapseComponentStack(anObject.BaseReference, anInfo.Reference);
            break;
          case "RemoveUsedDeployment":
            dm.RemoveUsedDeployment(anInfo.Reference);
            break;
          case "RescanDeployment":
            dm.RescanDeployment(anObject.BaseReference);
            break;
          default:
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the ReuseDeployment action sets up a selector; any other action name leaves
        // SelectorInfo unchanged.
        if (anInfo.Name == "ReuseDeployment")
        {
          AlfaRefArray sel = anObject.GetSelection();
          if (sel.Count != 1)
          {
            throw new AlfaSolutionException(SolTr.Translate("You must select one component."));
          }
          // Requires exactly one selected component that has at least one deployment. Either
          // failure throws, and the message goes to ErrorState before any selector field is set.
          AlfaDataSet defs = dm.GetComponentDeployments(sel[0]);
          if (defs.Count == 0)
          {
            throw new AlfaSolutionException(SolTr.Translate("The selected component does not have deployments."));
          }
          // The selector presents the component's deployments as a dataset and accepts only the
          // Deployment class.
          anInfo.SelectorInfo.SelectableClasses.Add("Deployment");
          anInfo.SelectorInfo.Caption = SolTr.Translate("Select Existing Deployment");
          anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
          anInfo.SelectorInfo.DataSet = defs;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion
  }
}
