/*
 * Turns an export button press into a downloadable file. Every event first gets an empty response
 * part. On Start with a button and a sender, the IncludeFilterSummary action only toggles that
 * flag and returns the refreshed toolbar state. Otherwise the sender may be replaced by the
 * button's delegating owner and an exporter is taken from the factory. If the page setup manager
 * says no file should be created yet, the event is handed to the manager. If a file is due, it is
 * written into the temp folder between OnBeforeExport and OnAfterExport, and the event becomes
 * Download_File. Other event types go to the base handler.
 */
using QuanoLix;
using AlfaCore.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationExport;
using PrideRen.PresentationObjects;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.IO;

namespace PrideRen.PresentationEventHandlers;

/// <summary>
///   Handles export events.
/// </summary>
internal class AlfaPresentationHandlerExport : AlfaPresentationHandler
{
  private static readonly string[] _uncompressedExportFileExtensions = new string[] { ".html", ".xls", ".xlsx", ".vsd", ".ppt", ".ppt2", ".pptx", ".pdf", ".docx", ".csv" };

  #region Ctor

  /// <summary>
  ///   Create an instance of the export event handler.
  /// </summary>
  public AlfaPresentationHandlerExport(AlfaPresentationManager aMngr, IPresentationObject anObj) : base(aMngr, null) {}

  #endregion Ctor

  #region Event handling.

  public override void HandleEvent(PresentationEvent ev)
  {
    ev.ResponseParts.Add(EmptyResponseModel.Default);
    
    if (ev.Type == PresentationEventType.Start)
    {
      if (ev.ActionInfo == null || ev.ActionInfo.Button == null || ev.Sender == null)
        return;

      // A direct cast, so a sender of another type throws InvalidCastException.
      var sender = (AlfaPresentationObject)ev.Sender;
      if (ev.ActionInfo.Name.Equals("IncludeFilterSummary"))
      {
        sender.ToggleIncludeFilterSummary();
        var state = manager.GetModelFactory<PresentationObjectToolbarModelFactory>().CreateToolbarState(sender);
        ev.ResponseParts.Add(state);
        return;
      }
      
      // If the button belongs to a multilevel dataset, use that one.
      if (ev.ActionInfo.Button.DelegatingOwner is AlfaPresentationObject multilevel)
      {
        sender = multilevel;
        ev.Sender = sender;
      }

      AlfaPresentationExport exportClass = manager.ModelSource.ServiceProvider.GetRequiredService<PresentationExportObjectFactory>().GetPresentationExportObject(sender);
      if (exportClass == null)
        return;

      if (sender.View != null)
      {
        exportClass.Caption = sender.View.Caption;
        exportClass.SubCaption = sender.View.SubCaption;
      }

      // True means no file should be created yet: the manager takes the event, and Stop is reset
      // so processing continues.
      if (TryCreateExportSetupDialog(ev))
      {
        manager.HandleEvent(ev);
        ev.Stop = false;
        return;
      }

      var actionInfo = ev.ActionInfo;
      string op = actionInfo.Button.OperationInfo;
      var ext = exportClass.GetDownloadFileExtension(op);
      // The physical name is a fresh GUID plus the extension, for example "<guid>.pdf", while the
      // name the user sees is built separately at the download step.
      string exportFileName = AlfaGuid.New() + ext;
      string physFileName = Path.Combine(manager.BriritorServicesProvider.GetRequiredService<IRuntimePathManager>().GetTempFolderPhysicalPath(), exportFileName);

      // Without client screen data, a new default screen model supplies the width and height. The
      // invariant culture keeps the digits independent of the server culture.
      var screen = ev.ClientMedia?.Screen ?? new ClientScreenModel();
      actionInfo.LocalVars["screenWidth"] = screen.AvailWidth.ToString(CultureInfo.InvariantCulture);
      actionInfo.LocalVars["screenHeight"] = screen.AvailHeight.ToString(CultureInfo.InvariantCulture);

      // The state returned here is passed back in finally, so the sender is restored even if
      // writing the file throws.
      object exportState = sender.OnBeforeExport(ev);

      try
      {
        exportClass.CreateExportFileWeb(physFileName, op, actionInfo);
        string fn = AlfaPresentationExport.GetExportFileName(sender) + ext;
        ev.ActionInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(fn, physFileName, true);
        ev.Type = PresentationEventType.Download_File;
      }
      finally
      {
        sender.OnAfterExport(ev, exportState);
      }
    }
    else
    {
      base.HandleEvent(ev);
    }
  }
  
  /// <summary>
  /// Inverts ShouldCreateExportFile: it returns true when the export file should not be created
  /// yet.
  /// </summary>
  private bool TryCreateExportSetupDialog(PresentationEvent ev)
  {
    if (!ExportPageSetupManager.ShouldCreateExportFile(ev, this.ModelSource))
    {
      return true;
    }
    
    return false;
  }

  #endregion Event handling
}
