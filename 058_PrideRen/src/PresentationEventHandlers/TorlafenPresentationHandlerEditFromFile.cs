/*
 * Runs an edit-from-file action in two rounds. On Start it marks the event as modal and turns it
 * into a request to show the upload dialog. When that dialog closes, it restores the modal event
 * and stops if no files are held. Otherwise it uploads the files and re-enters the base edit
 * handler as a new Start with an import operation. All other event types go straight to the base
 * edit handler.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.PresentationObjects;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using System;

namespace PrideRen.PresentationEventHandlers;

public class AlfaPresentationHandlerEditFromFile : AlfaPresentationHandlerEdit
{
    #region Ctor

    /// <summary>
    ///   Create an instance of the edit event handler.
    /// </summary>
    /// <param name="aMngr">Presentation manager.</param>
    public AlfaPresentationHandlerEditFromFile(AlfaPresentationManager aMngr) : base(aMngr) {}

    #endregion Ctor

    #region Event handling.

    public override void HandleEvent(PresentationEvent e)
    {
      this.curEvent = e;

      switch (e.Type)
      {
      case PresentationEventType.Start:
        {
          this.SetModalEvent(e);

          e.Type = PresentationEventType.UploadFile_Show;
          e.CurrentObject = this.presObject;
          // The button's extension is only a fallback, so an extension already set on the event
          // wins.
          if (e.ActionInfo != null && e.ActionInfo.Button != null && string.IsNullOrWhiteSpace(e.FileExt) && !string.IsNullOrWhiteSpace(e.ActionInfo.Button.FileExt))
            e.FileExt = e.ActionInfo.Button.FileExt;
        }
        break;


      case PresentationEventType.UploadFile_Close:
        {
          // The closing event takes over the modal event's state, which is why its type has to be
          // set again afterwards.
          e.Set(this.modalEvent, false);

          e.Type = PresentationEventType.UploadFile_Close;
          if (this.files == null)
          {
            this.ClearPostOperation(e);
            e.Stop = true;
            return;
          }
          this.UploadFiles(e);
            

          e.Type = PresentationEventType.Start;          
          // InsertNew is switched to its Override variant; any other subtype becomes EditFromFile.
          // The change is made on both the event and its action info, so the base handler sees one
          // consistent operation.
          if (e.SubType == ButtonOperation.ImportDataFromFile_InsertNew)
          {
            e.SubType = ButtonOperation.ImportDataFromFile_InsertNew_Override;
            e.ActionInfo.SetOperation(ButtonOperation.ImportDataFromFile_InsertNew_Override);
          }
          else
          {
            e.ActionInfo.SetOperation(ButtonOperation.EditFromFile);
            e.SubType = ButtonOperation.EditFromFile;
          }
          base.HandleEvent(e);
          // The rescan is requested after the base handler has run, so it is not cleared by that
          // handler.
          e.NeedRescan = true;
        }
        break;

      case PresentationEventType.Message_Close:
      {
        e.Stop = true;
        e.NeedRescan = true;
      }
      break;
      
      default:
        base.HandleEvent(e);
        break;
      }
    }


    #endregion Event handling
  }
