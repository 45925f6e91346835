/*
 * Opens a selector dialog for an edit search and writes the chosen references back to the object
 * that launched it. On Start it resolves the real target and preprocesses the event. It then
 * builds the selector view, marks the event as modal and adds a selector dialog model to the
 * response. realSender holds that target from Start until the selector closes, so the close events
 * rely on a prior Start on the same instance. On Close the selection is validated and then applied
 * by target type; on Cancel it is treated as empty. Either close path always queues removal of the
 * popup.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationObjects;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using System;
using System.Linq;

namespace PrideRen.PresentationEventHandlers;

/// <summary>
///   Handles edit search events.
/// </summary>
public class AlfaPresentationHandlerEditSearch : AlfaPresentationHandler
{
    #region Private fields

    /// <summary>
    /// Target resolved at Start and read again when the selector closes.
    /// </summary>
    IPresentationObject realSender;
    readonly SelectionValidationHelper _selectionValidationHelper;

    #endregion Private fields

    #region Ctor

    /// <summary>
    ///   Create an instance of the lookup event handler.
    /// </summary>
    public AlfaPresentationHandlerEditSearch(AlfaPresentationManager aMngr, SelectionValidationHelper selectionValidationHelper) : base(aMngr, null)
    {
      _selectionValidationHelper = selectionValidationHelper;
    }

    #endregion Ctor

    #region Event handling.

    public override void HandleEvent(PresentationEvent e)
    {
      // An event without a sender is answered with an empty response and stopped.
      if (e.Sender == null)
      {
        e.Stop = true;
        e.ResponseParts.Add(EmptyResponseModel.Default);
        return;
      }
      
      this.curEvent = e;
      switch (e.Type)
      {
      case PresentationEventType.Start:
        {
          realSender = e.Sender;
          AlfaView originalSender = null;

          var multilevelPresentationDataSet = e.Sender as MultilevelPresentationDataSet;
          if (multilevelPresentationDataSet != null)
          {
            // A multilevel dataset hands over the sender it detects. originalSender stays null, so
            // this sender is not swapped back after preprocessing.
            e.Sender = multilevelPresentationDataSet.DetectActualEventSenderPresentationObject(e);
          }
          else if (e.Sender is AlfaPresentationDataSet)
          {
            originalSender = null;
          }
          else
          {
            AlfaControl ctrl = e.Sender as AlfaControl;
            if (ctrl != null)
            {
              // For a control, its view becomes the sender and the control's id is kept as
              // ButtonId, so the view can be found and restored later.
              originalSender = ctrl.View;
              e.Sender = originalSender;
              e.ButtonId = ctrl.Id;
            }
            else
            {
              originalSender = e.Sender as AlfaView;
              // For a view, the control is looked up by the ButtonId the event already carries.
              ctrl = originalSender.FindControlById(e.ButtonId);
            }

            if (ctrl == null)
              throw new PrideRenException(Tr.Translate("Cannot find selector interface control for the editor."));

            // A selector-based object, or a dataset under a ByCriteria search, becomes the real
            // target instead of the control or view.
            if (ctrl.PresentationObject is SelectorBasedObjectView || (ctrl.PresentationObject is AlfaPresentationDataSet && e.SubType == ButtonOperation.ByCriteria))
            {
              realSender = ctrl.PresentationObject;
              e.Sender = ctrl.PresentationObject;
            }
          }

          try
          {
            PreprocessEvent(e);
          }
          finally
          {
            // The view is restored as the sender even if preprocessing throws.
            if (originalSender != null)
              e.Sender = originalSender;
          }

          e.Type = PresentationEventType.Selector_Show;

          this.CreateSelectorView(e);

          e.CurrentObject = this.presObject;

          this.SetModalEvent(e);
          
          // The event payload is copied to the modal event so it is available again when the
          // selector closes.
          ModalEvent.CopyEventPayload(e);
          
          var selectorDialogFactory = manager.GetModelFactory<SelectorDialogFactory>();          
          var selectorDialogResponseModel = selectorDialogFactory.Create(e.CurrentObject);
          e.ResponseParts.Add(selectorDialogResponseModel);
        }
        break;


      // Selected!                 
      case PresentationEventType.Selector_Cancel:
      case PresentationEventType.Selector_Close:
        {
          // Only Close counts as a completed selection; Cancel ends with an empty selection.
          var selectionCompleted = e.Type == PresentationEventType.Selector_Close;
          var popupId = e.SenderId;
          try
          {
            // Arg is saved before the modal event's state is copied in, and then put back, so the
            // result the close event carries is kept.
            var viewScheme = e.Arg;
            e.Set(this.modalEvent, false);
            e.Stop = true;
            e.Arg = viewScheme;
            e.NeedRescan = false;
            e.Type = PresentationEventType.Control_EditSearchClosed;
          
            if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
            {
              // Only an explicitly empty array clears the target: a data-workbench dataset or a
              // bound value control. A null Arg clears nothing.
              if (e.Arg != null && (e.Arg as AlfaRefArray) is { Count: 0 })
              {
                if (realSender is AlfaPresentationDataSet { View.IsDataWorkbench: true } dataSet)
                {
                  dataSet.SetSelectorResult(e, []);
                  e.NeedRescan = e.PendingEvent == null;
                }
                else if (realSender is AlfaControl { PropertyName: { Length: > 0 }, ControlDef: ValueControlDef } ctrl)
                {
                  var emptyReferenceArray = new AlfaRefArray();
                  ctrl.View.SetEditSearchValue(ctrl, emptyReferenceArray);
                }
              }

              this.ClearPostOperation(e);
            }

            // Examples: Cancel gives a new empty array, and Close with a null Arg also gives an
            // empty array.
            AlfaRefArray selection = selectionCompleted
                                       ? (e.Arg != null) ? (AlfaRefArray)e.Arg : new AlfaRefArray()
                                       : new AlfaRefArray();

            if (selectionCompleted)
            {
              CompleteSelection(selection);
            }
            else
            {
              selection = new AlfaRefArray();
            }

            // Blank references are dropped first; if nothing is left, the follow-up operation is
            // cleared.
            selection.RemoveEmpty();
            if (selection.Count == 0)
              this.ClearPostOperation(e);


            // Single-value targets take only the first reference; TorlafenReference.Empty when
            // nothing was selected.
            var reference = selection.Any() ? selection[0] : AlfaReference.Empty;

            if (selectionCompleted)
            {
              // On failed validation the event is turned into a modal validation message and the
              // write-back is skipped. The popup is still removed by the finally block.
              if (!_selectionValidationHelper.ValidateSelection(e, selection, realSender))
              {
                _selectionValidationHelper.CreateValidationMessageEvent(e);
                SetModalEvent(e);                
                
                this.ClearPostOperation(e);
                break;
              }

              // Order matters: MultilevelPresentationDataSet must be tested before
              // TorlafenPresentationDataSet or the general case would catch it.
              switch (realSender)
              {
                case AlfaView view:
                  // A view receives only the first reference, stored under the control identified
                  // by ButtonId.
                  view.SetEditSearchValue(e.ButtonId, reference);
                  break;
      
                case SelectorBasedObjectView refObj:
                  refObj.SetBaseReference(reference);
                  e.NeedRescan = true;
                  break;

                case MultilevelPresentationDataSet mldsObj:
                  var senderDataSet = e.Sender as AlfaPresentationDataSet;
                  senderDataSet.SetSelectorResult(e, selection);
                  // A rescan is requested only when no pending event is waiting.
                  e.NeedRescan = e.PendingEvent == null;
                  e.Sender = mldsObj; // Restore the original event sender for re-posting
                  break;

                case AlfaPresentationDataSet dset:
                  dset.SetSelectorResult(e, selection);
                  e.NeedRescan = e.PendingEvent == null;
                  break;
      
                case AlfaControl ctrl:
                  // A control receives the whole selection rather than just its first reference.
                  ctrl.View.SetEditSearchValue(ctrl, selection);
                  break;
              };
            }
          }
          finally
          {
            // Popup removal is added in finally, so the dialog closes even on a validation failure
            // or an exception.
            e.ResponseParts.Add(new RemovePopupModel() { SenderId = popupId });
          }
        }
        break;
      default:
        base.HandleEvent(e);
        break;
      }
    }
    #endregion Event handling
}
