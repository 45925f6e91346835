/*
 * Handles file transfer and several view-level events for the application content provider. Export
 * builds a file for a presentation object in the temporary download folder and queues it for
 * download. Uploads are checked and passed on to the current presentation object, or stored as a
 * picture value or as file-picker temp files on a control. Most handlers find the target view
 * either directly or as a wizard's CurrentView. They then either pass the event to
 * PresentationManager and render its response, or rewrite the event's Type and Arg into a
 * navigation for the caller to send back. Failures go to HandleException or are shown as a message
 * form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.PresentationEventHandlers;
using TelbeVo;
using SolnoLor.Common;
using PrideRen.PresentationExport;
using Microsoft.Extensions.DependencyInjection;

namespace SolnoLor
{
    public partial class ApplicationContentProvider : Common.ContentProvider
    {
        #region Event Handling
        /// <summary>
        /// Picks the object to export, preferring the button's delegating owner over the sender. It
        /// then either lets PresentationManager handle an event that needs no export file, or
        /// writes the file under a new GUID name and queues it for download. The filter-summary
        /// action is answered with a toolbar enabler script only.
        /// </summary>
        protected void HandleExportEvent(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            // When any of the action info, its button or the sender is missing, nothing happens
            // beyond the type reset above.
            if (ev.ActionInfo != null && ev.ActionInfo.Button != null && ev.Sender != null)
            {
                AlfaPresentationObject sender = (AlfaPresentationObject)ev.Sender;
                // This action produces no file: it flips the flag on the sender and sends back
                // script that refreshes the toolbar's button states. The name comparison is
                // ordinal and case-sensitive.
                if (ev.ActionInfo.Name.Equals("IncludeFilterSummary"))
                {
                    sender.ToggleIncludeFilterSummary();
                    string script = POToolBar.GetEnablerScript(this, sender);
                    AddContentObject("", null, script);
                    return;
                }
                // A button that belongs to another object through delegation exports that owner,
                // and ev.Sender is replaced too so later handlers see the same object.
                AlfaPresentationObject operatingObject = ev.ActionInfo.Button.DelegatingOwner as AlfaPresentationObject;
                if (operatingObject != null)
                {
                    sender = operatingObject;
                    ev.Sender = sender;
                }

                // Events that do not call for a file are handled as ordinary presentation events.
                if(!ExportPageSetupManager.ShouldCreateExportFile(ev, App.ModelSource))
                {
                    PresentationManager.HandleEvent(ev);
                    HandlePresentationManagerResponse(ev);
                    return;
                }

                // The factory is resolved from the host service provider; GetRequiredService
                // throws if it is not registered. A null export object makes the whole branch a
                // no-op.
                AlfaPresentationExport po = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<PresentationExportObjectFactory>().GetPresentationExportObject(sender);
                if (po != null)
                {
                    if (!MobileApp)
                    {                     
                        if (sender.View != null)
                        {
                            po.Caption = sender.View.Caption;
                            po.SubCaption = sender.View.SubCaption;
                        }
                        AlfaActionInfo actInf = ev.ActionInfo;
                        // The button's OperationInfo carries the requested file extension, which
                        // is passed unchanged to CreateExportFileWeb.
                        string fileExt = actInf.Button.OperationInfo;

                        string compFileExt = fileExt;
                        // Any extension not listed as uncompressed is delivered as a zip: for
                        // example, if ".xlsx" is not in the list, the file is named GUID + ".zip"
                        // while ".xlsx" still goes to the export call.
                        if (!_uncompressedExportFileExtensions.Contains(compFileExt))
                            compFileExt = ".zip";

                        // The GUID name keeps concurrent exports apart in the shared download
                        // folder; the name the user sees is built separately below.
                        string exportFileName = AlfaGuid.New() + compFileExt;
                        string physicalFileName = WebUtils.NormalizeFileName(Path.Combine(AlfaCore.AlfaRunTimeEnv.TmpPhysicalPathFileDownload, exportFileName));
                        // Screen size goes into the action's local vars as invariant-culture
                        // strings, so the number format does not depend on the current culture.
                        actInf.LocalVars["screenWidth"] = ScreenSize.Width.ToString(CultureInfo.InvariantCulture);
                        actInf.LocalVars["screenHeight"] = ScreenSize.Height.ToString(CultureInfo.InvariantCulture);

                        // The state returned by OnBeforeExport is handed back to OnAfterExport.
                        // The finally block makes sure that call and the reset of
                        // OperatingPresentationObject happen even when export throws.
                        object operationState = sender.OnBeforeExport(ev);
                        try
                        {
                            ContentProvider.OperatingPresentationObject = sender;
                            po.CreateExportFileWeb(physicalFileName, fileExt, actInf);
                        }
                        finally
                        {
                            ContentProvider.OperatingPresentationObject = null;
                            sender.OnAfterExport(ev, operationState);
                        }
                        // The download name uses the same extension as the physical file, so a
                        // zipped export is offered as a .zip.
                        string downloadFileName = AlfaPresentationExport.GetExportFileName(sender) + compFileExt;
                        PrepareFileDownload(physicalFileName, downloadFileName, "");
                    }
                    else
                    {
                        ShowMobileAppMessage(ev, AlfaCore.Tr.Translate("The download functionality is not supported in mobile apps."));
                    }
                }
            }
        }

        /// <summary>
        /// Only AlfaDocumentDesktop senders are handled; their event is consumed, and a request
        /// without a document element stops there.
        /// </summary>
        private void HandleUploadFileCheckEvent(PresentationEvent ev)
        {
            if (ev.Sender is AlfaDocumentDesktop)
            {
                ev.Type = PresentationEventType.None;
                if (ev.XmlDocument.DocumentElement == null)
                    return;
                FileUploadForm.CheckUploadFiles(this, ev);
            }
        }

        /// <summary>
        /// Checks every request file in turn, and the first failure throws, so HandleException
        /// reports it and no file is passed on. Files that pass are attached to the current
        /// handler. An UploadFile_Completed event then goes to the current presentation object, and
        /// the application is rescanned only if that handler asks.
        /// </summary>
        public virtual void UploadFiles()
        {
            try
            {
                FileExtensionLists fileExtensionLists = DownloadManager.GetFileExtensionList(App.ModelSource);

                // Check upload files.
                foreach (AlfaRequestFile requestFile in context.Files)
                {
                    // A file with a disallowed extension is rejected like a file that fails a
                    // check below.
                    if (fileExtensionLists.IsExtensionAllowed(requestFile.FileName))
                    {
                        #region Malware scanning
                        // The malware scan runs only when it is switched on and a scanner is
                        // available; otherwise the file goes on to the next checks unscanned.
                        if (AlfaWebApplication.ScanMalware)
                        {
                            if (AntiMalwareScan.IsScanAvailable())
                            {
                                // Scan stream to check if it´s clean data
                                bool isClean = AntiMalwareScan.ScanBuffer(AntiMalwareScan.StreamToByteArray(requestFile.InputStream), null);
                                if (!isClean)
                                {
                                    // Infected, don't save file and show a message
                                    throw new AlfaSolutionException(string.Format(Tr.Translate("The file {0} you have tried to upload has failed the malware scan and cannot be uploaded."), requestFile.FileName));
                                }
                            }
                        }
                        #endregion

                        #region ZIP bomb check
                        string fileExt = Path.GetExtension(requestFile.FileName);
                        // The extension test is case-insensitive, so "DATA.ZIP" is also checked
                        // against the archive limits.
                        if (!string.IsNullOrEmpty(fileExt) && !string.IsNullOrWhiteSpace(fileExt) && string.Equals(fileExt, ".zip", StringComparison.OrdinalIgnoreCase))
                        {
                            QuanoLix.Zip.ZipHelper.CheckLimits(requestFile.InputStream);                            
                        }
                        #endregion

                        #region File type check
                        // The content is copied to a separate stream for type validation. Both
                        // streams are then set back to position 0, so the validator reads the copy
                        // from its start and later readers of context.Files start at the
                        // beginning.
                        MemoryStream streamCopy = new MemoryStream();
                        requestFile.InputStream.CopyTo(streamCopy);
                        requestFile.InputStream.Position = streamCopy.Position = 0;
                        var isTypeValid = QuanoLix.Utilities.FileTypeValidator.Validate(streamCopy, fileExt);
                        if (!isTypeValid) throw new AlfaSolutionException(Tr.Translate("Invalid upload file content: " + requestFile.FileName + "."));
                        #endregion
                    }
                    else
                        throw new AlfaSolutionException(string.Format(Tr.Translate("The extension of the file {0} is not allowed."), requestFile.FileName));
                }

                // Completion is reported to whatever presentation object is current, with the
                // current event as PreviousEvent so the handler can relate the upload to the event
                // that started it.
                PrideRen.IPresentationObject referer = PresentationManager.GetCurrentPresentationObject();

                PresentationEvent ev = new PresentationEvent(referer, PresentationEventType.UploadFile_Completed);
                ev.PreviousEvent = PresentationManager.CurrentEvent;
                // The handler receives a new list holding the same file objects that were just
                // checked.
                PresentationManager.CurrentHandler.Files = new List<Microsoft.Extensions.FileProviders.IFileInfo>(context.Files);
                PresentationManager.HandleEvent(ev);
                if (ev.NeedRescan)
                {
                    RescanApplication(ev);
                    HandlePresentationManagerResponse(ev);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Stores the first uploaded file as the picture value of the control named by the
        /// "_sender" header in the current view. A missing view, id, control or file makes it
        /// return silently. Validation errors inside the inner try become a message form. On
        /// success the response is a Navigate_ExternalUrl event pointing at the prepared picture's
        /// temp path.
        /// </summary>
        public void UploadControlPicture()
        {
            try
            {
                PrideRen.IPresentationObject o = PresentationManager.GetCurrentPresentationObject();
                AlfaView v = null;
                if (o is AlfaView)
                    v = (AlfaView)o;
                else if (o is AlfaWizard)
                    v = ((AlfaWizard)o).CurrentView;

                if (v == null)
                    return;

                // The header value is HTML-encoded before it is used as the control id for the
                // lookup.
                string ctrlId = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
                if (string.IsNullOrEmpty(ctrlId))
                    return;

                AlfaControl ctrl = v.FindControlById(ctrlId);
                if (ctrl == null)
                    return;

                if (context.Files == null || context.Files.Count == 0)
                    return;

                try
                {
                    AlfaRequestFile file = context.Files[0];
                    string fileName = file.FileName;
                    // Names with more than one dot are rejected: "photo.png" splits into 2 parts,
                    // while "a.b.png" gives 3 and fails.
                    string[] names = fileName.Split('.');
                    if (names.Length > 2)
                        throw new Exception(Tr.Translate("Invalid file name."));
                    string fileExt = Path.GetExtension(fileName);
                    // The extension, dot included, must be at least 4 characters long, so ".png"
                    // passes and ".ai" fails. The dot is then removed before the picture type is
                    // parsed.
                    if (string.IsNullOrEmpty(fileExt) || fileExt.Length < 4 || fileExt[0] != '.')
                        throw new Exception(Tr.Translate("Invalid type of file for picture"));
                    fileExt = fileExt.Substring(1);
                    PicType pt = AlfaImage.ParsePicType(fileExt);
                    if (pt == PicType.JPEG)
                        throw new Exception(Tr.Translate("Invalid type of file for picture"));

                    // The control must be bound to a property of Picture type on the view's base
                    // instance class.
                    string prop = ctrl.ControlDef.PropertyName;
                    AlfaProperty dgProp = v.BaseInstance.Class.GetProperty(prop);
                    if (dgProp == null || dgProp.Type != AlfaValueType.Picture)
                        throw new Exception(string.Format(Tr.Translate("The target property {0} does not exist or does not have a picture type defined."), prop));

                    // Store the file.
                    int fileLength = (int)file.InputStream.Length;
                    // The size limit is 102400 bytes, and the message shows 102400 / 1024 = 100K.
                    int maxfileLength = 102400;
                    if (fileLength > maxfileLength)
                        throw new Exception(string.Format(Tr.Translate("The size of image must be less {0}K"), maxfileLength / 1024));

                    byte[] imgData = new byte[fileLength];
                    file.InputStream.Read(imgData, 0, fileLength);

                    AlfaImage im = new AlfaImage(fileName, imgData);
                    im.SubType = pt;
                    // The image is written into the property's existing value object.
                    // PreparePicture then updates the control, whose Picture path is sent back as
                    // a relative temp path.
                    AlfaValue d = v.BaseInstance.GetValue(prop);
                    if (d == null)
                        throw new Exception(string.Format(Tr.Translate("Cannot save the picture to {0}."), prop));

                    d.Set(im);
                    v.PreparePicture(ctrl, (AlfaPicValue)d);

                    PresentationEvent ev = new PresentationEvent();
                    ev.Type = PresentationEventType.Navigate_ExternalUrl;
                    ev.Arg = AlfaRunTimeEnv.GetTmpRelFilePath(ctrl.Picture);
                    PutEventIntoResponce(ev);
                }
                catch (Exception ex)
                {
                    // Errors in the upload steps are shown to the user as a message, while errors
                    // before them (view or control lookup) go to HandleException in the outer
                    // catch.
                    PresentationEvent evMessage = new PresentationEvent();
                    evMessage.Type = PresentationEventType.Message_Show;
                    evMessage.EventMessage = new EventMessage(ex);
                    CreateMessageFormFromEvent(evMessage);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        /// <summary>
        /// Saves every uploaded file for the control named by "_sender" to its own temp file. It
        /// records the original name and temp path of each file in an UploadedFilesArray stored as
        /// the control's UserData. The response Arg is the file-name string that FilePicker builds
        /// for editing.
        /// </summary>
        public void FilePickerUpload()
        {
            try
            {
                PrideRen.IPresentationObject o = PresentationManager.GetCurrentPresentationObject();
                AlfaView v = null;
                if (o is AlfaView)
                    v = (AlfaView)o;
                else if (o is AlfaWizard)
                    v = ((AlfaWizard)o).CurrentView;

                if (v == null)
                    return;

                string ctrlId = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
                if (string.IsNullOrEmpty(ctrlId))
                    return;

                AlfaControl ctrl = v.FindControlById(ctrlId);
                if (ctrl == null)
                    return;

                if (context.Files == null || context.Files.Count == 0)
                    return;

                try
                {
                    UploadedFilesArray arrFiles = new UploadedFilesArray();                    
                    foreach (AlfaRequestFile requestFile in context.Files)
                    {
                        string fileName = requestFile.FileName;
                        string[] names = fileName.Split('.');
                        // The same one-dot rule as for pictures applies, checked for each file.
                        if (names.Length > 2)
                            throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid file name: {0}."), fileName));

                        // The allowed extensions come from the application's model source and are
                        // looked up for each file.
                        FileExtensionLists fileExtensionLists = DownloadManager.GetFileExtensionList(App.ModelSource);
                        if (!fileExtensionLists.IsExtensionAllowed(fileName))
                        {                            
                            throw new AlfaSolutionException(string.Format(Tr.Translate("File type not allowed: {0}."), fileName));
                        }

                        int fileLength = (int)requestFile.InputStream.Length;
                        byte[] data = new byte[fileLength];
                        requestFile.InputStream.Read(data, 0, fileLength);

                        string fileExt = Path.GetExtension(fileName);
                        // The file is stored on disk under "df_" plus a GUID plus the original
                        // extension, and its original name is kept only in the UploadedFile entry.
                        string tmpFile = AlfaRunTimeEnv.GetTmpPhysFileName("df_" + AlfaGuid.New() + fileExt);
                        File.WriteAllBytes(tmpFile, data);
                        UploadedFile uf = new UploadedFile(fileName, tmpFile);
                        arrFiles.Add(uf);
                        // Each temp path is added to the view's TmpFiles. If a later file fails,
                        // files already written stay registered there, and UserData keeps its
                        // previous value.
                        v.TmpFiles.Add(tmpFile);
                    }

                    // The new array replaces any earlier selection as a whole.
                    ctrl.UserData = arrFiles;

                    PresentationEvent ev = new PresentationEvent();
                    ev.Type = PresentationEventType.Navigate_ExternalUrl;
                    ev.Arg = FilePicker.GetFileNamesStringForEdit(arrFiles);
                    PutEventIntoResponce(ev);
                }
                catch (Exception ex)
                {
                    PresentationEvent evMessage = new PresentationEvent();
                    evMessage.Type = PresentationEventType.Message_Show;
                    evMessage.EventMessage = new EventMessage(ex);
                    CreateMessageFormFromEvent(evMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        /// <summary>
        /// Clears the picture of an AlfaControl sender whose bound property holds a Picture value,
        /// and empties the control's Picture path. Any other sender or value type is ignored, and
        /// any exception is swallowed.
        /// </summary>
        private void RemoveControlPicture(PresentationEvent ev)
        {
            try
            {
                if (!(ev.Sender is AlfaControl))
                    return;

                AlfaControl ctrl = (AlfaControl)ev.Sender;
                AlfaView v = ctrl.View;
                AlfaValue val = v.BaseInstance.GetValue(ctrl.ControlDef.PropertyName);
                if (val == null || val.Type != AlfaValueType.Picture)
                    return;
                val.Clear();
                ctrl.Picture = "";
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes the temp files of the control's stored selection that still exist, then drops
        /// the selection. The sender is cast directly, so it must be an AlfaControl.
        /// </summary>
        private void FilePickerClearSelection(PresentationEvent ev)
        {
            AlfaControl ctrl = (AlfaControl)ev.Sender;
            if (ctrl.UserData != null)
            {
                UploadedFilesArray arrFiles = (UploadedFilesArray)ctrl.UserData;
                for (int i = 0; i < arrFiles.Count; i++)
                {
                    UploadedFile uf = arrFiles[i];
                    if (File.Exists(uf.PhysFilePath))
                        File.Delete(uf.PhysFilePath);
                }
                ctrl.UserData = null;
            }
        }

        /// <summary>
        /// ev.Arg must be "property|relation": for example, "Name|Customer" stores "Customer" under
        /// "Name". An existing entry is removed first so that Add does not throw on a duplicate
        /// key, and the dictionary is then assigned back through the view's setter.
        /// </summary>
        private void DoNotAutoTranslatePropertyFromView(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            AlfaView view = null;
            if (ev.Sender is AlfaView)
                view = ev.Sender as AlfaView;
            else if (ev.Sender is AlfaWizard)
                view = (ev.Sender as AlfaWizard).CurrentView;
            if (view == null)
                return;

            string argStr = (string)ev.Arg;
            string[] arg = argStr.Split('|');
            string prop = arg[0];
            string relation = arg[1];

            Dictionary<string, string> dict = view.NoAutoTranslatableProps;
            if (dict.ContainsKey(prop))
                dict.Remove(prop);
            dict.Add(prop, relation);
            view.NoAutoTranslatableProps = dict;
        }

        /// <summary>
        /// Builds the help form for the view. If it has content, it is shown as a modal dialog. If
        /// it is empty but has a help URL, the event becomes a navigation to that URL in a new tab
        /// with no rescan. Otherwise the event stays consumed and nothing is shown.
        /// </summary>
        private void CreateHelpForView(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.None;
            AlfaView view = null;
            if (ev.Sender is AlfaView)
                view = ev.Sender as AlfaView;
            else if (ev.Sender is AlfaWizard)
                view = (ev.Sender as AlfaWizard).CurrentView;
            if (view == null)
                return;

            string parentId = "";
            if (ev.Arg != null)
                parentId = (string)ev.Arg;

            var dlg = new ViewHelpForm(this, view, parentId);

            // Each modal level adds 3000 to the tab index. At ModalLevel 0 the value is (0 + 2) *
            // 3000 + 15000 = 21000, and at level 1 it is 24000.
            dlg.TabIndex = (PresentationManager.ModalLevel + 2) * 3000 + 15000;

            // These attributes are copied to the dialog only when the event carries non-empty
            // values.
            string retfcs = ev.XmlAttributes["retfcs"];
            if (!string.IsNullOrEmpty(retfcs))
                dlg.Attributes["retfcs"] = retfcs;
            string rectstr = ev.XmlAttributes["rectstr"];
            if (!string.IsNullOrEmpty(rectstr))
                dlg.Attributes["rectstr"] = rectstr;

            dlg.CreateContent(true);

            if (!dlg.IsEmpty)
            {
                ModalDialogForm.ShowDialog(this, dlg);
            }
            else if (!string.IsNullOrEmpty(dlg.ViewHelpUrl))
            {
                ev.Type = PresentationEventType.Navigate_ExternalUrl;
                ev.SubType = ButtonOperation.Open;
                ev.Arg = dlg.ViewHelpUrl;
                ev.NewTab = 1; // Always open in new tab
                ev.NeedRescan = false;
            }
        }

        /// <summary>
        /// Returns "" for null. A wizard is resolved through its current view, so a wizard with no
        /// current view also gives "". A view with a presentation selector uses the selector's
        /// search view name. Any other object returns its Id.
        /// </summary>
        public string GetObjectJsVarName(IPresentationObject anObj)
        {
            if (anObj == null)
                return "";
            else if (anObj is AlfaWizard)
            {
                AlfaView curView = ((AlfaWizard)anObj).CurrentView;
                return GetObjectJsVarName(curView);
            }
            else if (anObj is AlfaView)
            {
                AlfaView view = (AlfaView)anObj as AlfaView;
                AlfaPresentationSelector ps = view.GetPresentationSelector();
                if (ps == null)
                    return ViewPanel.JsVarName(view);
                else
                    return ViewPanel.JsVarName(ps.SearchView);
            }
            else
                return anObj.Id;
        }

        /// <summary>
        /// The sender must be a wizard or a view, since any other type fails the cast. If
        /// translation to primary values needs a check, the XML document is kept on the view and
        /// the event is re-sent as ChangeDataCultureCheckTrToPrimary. Otherwise control values are
        /// applied, ev.Result is parsed as an integer into Arg, and the edit form is rebuilt.
        /// </summary>
        private void HandleChangeDataCulture(PresentationEvent ev)
        {
            AlfaView view = null;
            if (ev.Sender is AlfaWizard)
                view = ((AlfaWizard)ev.Sender).CurrentView;
            else
                view = (AlfaView)ev.Sender;

            bool isNotSimpleTrJump = false;
            isNotSimpleTrJump = AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(view, ev);
            if (isNotSimpleTrJump)
            {
                view.XmlDocumentTrToPrimary = ev.XmlDocument;
                ev.Type = PresentationEventType.ChangeDataCultureCheckTrToPrimary;
                PresentationManager.HandleEvent(ev);
                HandlePresentationManagerResponse(ev);
            }
            else
            {
                ViewPanel.PutControlValues(view, ev);
                ev.Arg = int.Parse(ev.Result);
                PresentationManager.HandleEvent(ev);
                CreateEditForm(ev, false, true);
            }
        }

        /// <summary>
        /// Runs the same steps as the direct branch above, and sets the type back to
        /// ChangeDataCulture before handling so PresentationManager treats it as a plain culture
        /// change.
        /// </summary>
        private void HandleChangeDataCultureAfterMessage(PresentationEvent ev)
        {
            AlfaView view = null;
            if (ev.Sender is AlfaWizard)
                view = ((AlfaWizard)ev.Sender).CurrentView;
            else
                view = (AlfaView)ev.Sender;

            ViewPanel.PutControlValues(view, ev);
            ev.Arg = int.Parse(ev.Result);
            ev.Type = PresentationEventType.ChangeDataCulture;
            PresentationManager.HandleEvent(ev);
            CreateEditForm(ev, false, true);            
        }

        /// <summary>
        /// The sender is rescanned after handling, and null is returned so the caller does nothing
        /// more with the event.
        /// </summary>
        private PresentationEvent ShowCollaborationPanel(PresentationEvent ev)
        {            
            PresentationManager.HandleEvent(ev);
            RescanSender(ev);
            return null;
        }      

        /// <summary>
        /// Reads the "row" (a row id, not a position) and "col" attributes and the matching cell
        /// info, and returns null when any of them is missing. A link filter takes precedence over
        /// a make-reference filter. Navigation, Report and EditView links rewrite the event into a
        /// URL that the caller sends back. Editor and GuidedDataView links are handled here in full
        /// and return null. Other link types return the event unchanged.
        /// </summary>
        private PresentationEvent HandleDataSetCellNavigation(PresentationEvent ev)
        {
            PageableDataSetBasedPO dsPresentationObject = ev.Sender as PageableDataSetBasedPO;
            if (dsPresentationObject == null)
                return null;

            string rowStr = ev.XmlAttributes["row"];
            if (string.IsNullOrEmpty(rowStr))
                return null;
            int rowInd = int.Parse(rowStr);

            AlfaDataSetRow row = dsPresentationObject.DataSet.FindRowByRowID(rowInd);
            if (row == null)
                return null;

            string colStr = ev.XmlAttributes["col"];
            if (string.IsNullOrEmpty(colStr))
                return null;
            int colInd = int.Parse(colStr);

            AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colInd);
            // && binds tighter than ||, so this returns when the cell info is null or when both
            // filters are null.
            if (cellInfo == null || cellInfo.MakeRefValueFilter == null && cellInfo.LinkFilter == null)
                return null;

            if (cellInfo.LinkFilter != null)
            {
                AlfaReference cellRef = row.Reference;
                switch (cellInfo.LinkFilter.LinkType)
                {
                    case AlfaViewType.Navigation:
                    case AlfaViewType.Report:
                    case AlfaViewType.EditView:
                        // A non-empty reference on the cell replaces the row's reference.
                        if (cellInfo.Reference != null && !cellInfo.Reference.IsEmpty)
                            cellRef = cellInfo.Reference;
                        // A Report link with an empty reference produces no URL and leaves the
                        // event as it was; the other two types build a link even with an empty
                        // reference.
                        if (!cellRef.IsEmpty || cellInfo.LinkFilter.LinkType != AlfaViewType.Report)
                        {
                            AlfaActionInfo actInf = new AlfaActionInfo("DSCellNavigation", ButtonOperation.Open);
                            actInf.View = cellInfo.LinkFilter.Arg;
                            actInf.Reference = cellRef;

                            // Fill local vars
                            if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                            {
                                #region Local vars format
                                // Pass the current column name as @COLUMN
                                actInf.LocalVars["@COLUMN"] = dsPresentationObject.DataSet.Columns[colInd];
                                // Data is a comma list of column names, and the clicked column's
                                // name is always passed as "@COLUMN". For example, "Country,City"
                                // on a row with both values set adds "@Country" and "@City".
                                AlfaStrArray localVarsColumns = new AlfaStrArray(cellInfo.LinkFilter.Data, ',');
                                for (int i = 0; i < localVarsColumns.Count; i++)
                                {
                                    colInd = dsPresentationObject.DataSet.GetColIndex(localVarsColumns[i]);
                                    // Entries that name no column are skipped, and so are columns
                                    // whose cell is null or empty.
                                    if (colInd == -1) // Assuming any values not being columns are constants
                                        continue;

                                    AlfaValue valDsCell = row[colInd];
                                    if (!AlfaValue.IsNullOrEmpty(valDsCell))
                                        actInf.LocalVars["@" + localVarsColumns[i]] = valDsCell.ToString();
                                }
                                #endregion
                            }

                            ev.Type = PresentationEventType.Navigate_ExternalUrl;
                            ev.SubType = ButtonOperation.Open;
                            // The "keys" attribute decides the event's NewTab value, which is
                            // passed to the link builder.
                            ev.SetEventTab(ev.XmlAttributes["keys"]);
                            ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", actInf, ev.NewTab, null);
                        }
                        break;
                    case AlfaViewType.Editor:
                        AlfaReference primRef = row.Reference;
                        // For NAVIGATETORESOLUTION links, a non-empty cell reference replaces the
                        // row reference as the record to edit.
                        if(cellInfo.LinkFilter.Name == "NAVIGATETORESOLUTION")
                        {
                            if(!AlfaReference.IsNullOrEmpty(cellInfo.Reference))                            
                                primRef = cellInfo.Reference;
                        }
                        AlfaPresentationObject.CreateEditEvent(App.ModelSource, ev, "dseditlink", cellInfo.LinkFilter.Arg, primRef, true);
                        ev.CurrentObject = dsPresentationObject as IPresentationObject;
                        if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                        {
                            // Item2 is a 1-based page number stored 0-based: 3 becomes "2". For
                            // Editor links it goes into the object's LocalVars.
                            var args = AlfaFilter.GetStepPageArgsForEditLink(cellInfo.LinkFilter.Data);
                            if (args.Item2 >= 1)
                                ((AlfaPresentationObject)dsPresentationObject).LocalVars["localvarscurrentpagekey"] = ((args.Item2) - 1).ToString(CultureInfo.InvariantCulture);
                        }

                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                        // The event has been fully handled here, so null is returned to the
                        // caller.
                        ev = null;
                        break;
                    case AlfaViewType.GuidedDataView:
                        AlfaReference refDg = row.Reference;
                        if (cellInfo.LinkFilter.Name == "NAVIGATETORESOLUTION")
                        {
                            if (!AlfaReference.IsNullOrEmpty(cellInfo.Reference))
                                refDg = cellInfo.Reference;
                        }
                        AlfaPresentationObject.CreateWizardEvent(App.ModelSource, ev, "dseditlink", cellInfo.LinkFilter.Arg, refDg, true);
                        ev.CurrentObject = dsPresentationObject as IPresentationObject;
                        if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                        {
                            // For guided data views, Item1 (the step key) and the 0-based page go
                            // into Globals rather than LocalVars.
                            var args = AlfaFilter.GetStepPageArgsForEditLink(cellInfo.LinkFilter.Data);
                            if (!string.IsNullOrEmpty(args.Item1))
                                ((AlfaPresentationObject)dsPresentationObject).Globals["LocalVarsCurrentStepKey"] = args.Item1;
                            if (args.Item2 >= 1)
                                ((AlfaPresentationObject)dsPresentationObject).Globals["localvarscurrentpagekey"] = ((args.Item2) - 1).ToString(CultureInfo.InvariantCulture);
                        }

                        PresentationManager.HandleEvent(ev);
                        HandlePresentationManagerResponse(ev);
                        ev = null;
                        break;
                }
            }
            else if (cellInfo.MakeRefValueFilter != null)
            {
                // A make-reference filter turns the click into navigation to the cell's reference,
                // which is handled here and then returned.
                MakeNavigateReferenceEvent(this, ev, cellInfo.Reference);
                HandleNavigationEvent(ev);
            }
            return ev;
        }

        /// <summary>
        /// A DS_Submitted event is preprocessed and passed to the submit handler, and if that turns
        /// it into Message_Show, the message is displayed. Any other event type is treated as a
        /// master property value change. Null is always returned.
        /// </summary>
        private PresentationEvent HandleDataSetValueChangedEvent(PresentationEvent ev)
        {
            AlfaPresentationDataSet dsPresentationObject = ev.Sender as AlfaPresentationDataSet;
            if (dsPresentationObject == null)
                return null;

            if (ev.Type == PresentationEventType.DS_Submitted)
            {
                PreprocessDataSetEvent(dsPresentationObject, ev);
                DataSetControl.HandleSubmittedEvent(this, dsPresentationObject, ev);
                if (ev.Type == PresentationEventType.Message_Show)
                    CreateMessageFormFromEvent(ev);
            }
            else
                DataSetControl.HandleMasterPropertyValueChangedEvent(this, dsPresentationObject, ev);

            // Event setup for the master in DataSet.        
            AlfaControl masterDelegate = dsPresentationObject.Control;
            if (masterDelegate != null)
            {
                // A master control is submitted on its view and the view is refreshed. Otherwise
                // only a submit that is still DS_Submitted and has a view refreshes that view, so
                // an event changed into a message skips this step.
                if (masterDelegate.IsMaster)
                {
                    dsPresentationObject.View.SubmitControl(masterDelegate);
                    UpdateViewAfterSubmit(masterDelegate);
                }
                else if (ev.Type == PresentationEventType.DS_Submitted
                            && dsPresentationObject.View != null)
                {
                    UpdatePresentationObjectViewAfterSubmitControl(dsPresentationObject);
                }
            }

            return null;
        }

        /// <summary>
        /// Data capture operations are handled by HandleADIFOperation, and its result is returned
        /// unchanged.
        /// </summary>
        protected PresentationEvent HandleDataCaptureOperation(PresentationEvent ev)
        {            
            return HandleADIFOperation(ev);
        }
    }
}
