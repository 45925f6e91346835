/*
 * Shows a dialog that lets the client fetch a file already prepared on the server. The constructor
 * requires a path and a final file name and creates a random base-36 token. Start builds the
 * FileDownloadDialog edit view and sends the file info together with that token. A later
 * Download_File must echo the same token, after which a download response pointing at the stored
 * path is returned and the event is stopped. Editor_Cancel removes the popup, and any other event
 * type throws.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationObjects;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using MibeNor.Model.Response;
using System;

namespace PrideRen.PresentationEventHandlers;

/// <summary>
/// Handles file downloads events.
/// Creates a dialog that triggers a prepared file for download.
/// </summary>
internal class AlfaPresentationHandlerFileDownload : AlfaPresentationHandler
{
  #region Private fields
  private const string FileDownloadEditorViewDefName = "FileDownloadDialog";
  private readonly string _path;
  private readonly string _finalFileName;
  private readonly string _prompt;
  private readonly string _fileToken;
  #endregion Private fields

  #region Ctor

  /// <summary>
  ///   Create an instance of the file download event handler.
  /// </summary>
  public AlfaPresentationHandlerFileDownload(AlfaPresentationManager aMngr, IPresentationObject anObj, string path, string finalFileName, string prompt ) : base(aMngr, anObj)
  {
    if (string.IsNullOrEmpty(path))
    {
      throw new InvalidOperationException("file path is null or empty in the presentation handler AlfaPresentationHandlerFileDownload");
    }
    
    if (string.IsNullOrEmpty(finalFileName))
    {
      throw new InvalidOperationException("final file name is null or empty in the presentation handler AlfaPresentationHandlerFileDownload");
    }
    
    _path = path;
    _finalFileName = finalFileName;
    _prompt = prompt;
    // The token ties the later download request to this handler instance; a request carrying a
    // different token is rejected.
    _fileToken = Base36Utility.CreateBase36Guid();
  }

  #endregion
  
  #region Event handling.
  public override void HandleEvent(PresentationEvent e)
  {
    switch (e.Type)
    {
      case PresentationEventType.Start:
      {
        curEvent = e;
        
        var viewDef = ms.ViewManager.GetEditViewDef(FileDownloadEditorViewDefName);
        if (viewDef == null)
        {
          throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The Edit view {0} does not exist."), FileDownloadEditorViewDefName));
        }

        // The view id joins "edt", the handler id and the view definition's runtime id; for
        // example, handler id 7 and runtime id 3 give "edt7_3".
        string viewId = "edt" + id + '_' + viewDef.RunTimeId;
        var obj = new AlfaView(ms, viewDef, viewId)
        {
          TestMode = e.TestMode,
          TestView = e.TestView,
          LocalViewScheme = e.ViewScheme,
          Activator = presObject,
        };
        
        obj.Init();
        // The new view replaces the constructor's object as presObject, after that object was
        // recorded as its Activator.
        presObject = obj;
        
        e.CurrentObject = presObject;

        var prm = manager.GetModelFactory<FileDownloadDialogFactory>().CreateFileInfo(obj, _finalFileName, _fileToken);
        e.ResponseParts.Add(prm);
        return;
      }

      case PresentationEventType.Download_File:
      {
        var fileToken = (string)e.EventPayload["fileToken"];
        if (string.IsNullOrEmpty(fileToken))
        {
          throw new InvalidOperationException("No file token received.");
        }

        // An empty or foreign token stops the download before any file path is used.
        if (fileToken != _fileToken)
        {
          throw new InvalidOperationException("Incorrect file token received.");
        }

        // Each download response gets a fresh base-36 id; only the stored path and final name come
        // from the constructor.
        var resp = new FileDownloadResponseModel() { 
          Id = "download_" + Base36Utility.CreateBase36Guid(),
          PhysicalFilePath = _path,
          FinalFileName = _finalFileName
        };

        e.ResponseParts.Add(resp);
        // Setting the type to None and stopping the event ends processing after the download part
        // is added.
        e.Type = PresentationEventType.None;
        e.Stop = true;
        return;
      }

      case PresentationEventType.Editor_Cancel:
      {
        e.Stop = true;
        // presObject is the dialog view created at Start, so its id identifies the popup to
        // remove.
        e.ResponseParts.Add(new RemovePopupModel() { SenderId = presObject.Id });
        return;
      }

    default:
        // Only Start, Download_File and Editor_Cancel are accepted.
        throw new InvalidOperationException($"Unknown event type: {e.Type} in AlfaPresentationHandlerDownloadFile.");
    }
  }
  #endregion Event handling.
}
