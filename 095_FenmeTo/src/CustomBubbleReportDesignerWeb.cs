/*
 * Loads a custom bubble report definition from the view's root control, shows it in the property
 * grid, and writes it back as XML when the view is accepted.
 */
using System;
using ITPlanSolution;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using QuanoLix;

namespace FenmeTo {
  [AlfaClass("EditorHandler")]
  public class CustomBubbleReportDesignerWeb : WebReportDesignerBase {
    private CustomBubbleReportDef _reportDef;

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView) {
      try {
        InitBase(aView);
        // Create report from control definition
        AlfaViewDef viewDef = alfaReport.ViewDef;
        if (viewDef == null) {
          viewDef = alfaReport.CreateCustomReportView(Cntx.ModelSource);
        }

        controlDef = CustomBubbleReportHandler.GetReportRootControlDef(viewDef);
        if (controlDef != null) {
          _reportDef = new CustomBubbleReportDef();
          // An empty XmlDef keeps the default-constructed definition instead of parsing it.
          if (controlDef.XmlDef.HasContent()) {
            XmlSerializableUtils.ReadXml(_reportDef, "CustomBubbleReportDef", controlDef.XmlDef);
          }
        }
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes) {
      if (!bRes) return;
      // Nothing is written when the view was cancelled or no root control was found on entry.
      if (controlDef == null || _reportDef == null) return;

      try {
        controlDef.XmlDef = XmlSerializableUtils.WriteXml(_reportDef);
        ((ExpandDesigner)reportDesigner).SetChanges(alfaReport); // this will trigger refreshing of view
      } catch (Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject) {
      try {
        anObject.SelectedObject = null;

        // The descriptor wraps the _reportDef field that OnExitView later serializes; if
        // OnEnterView found no control, that field is still null here.
        AlfaObjDescriptor def = new CustomBubbleReportDescriptor(anObject, _reportDef);
        anObject.SelectedObject = def;
      } catch (Exception exc) {
        anObject.CaptionBarException = exc;
      }
    }
  }  // CustomBubbleReportDesignerWeb
} // FenmeTo
