/*
 * Runs a file upload popup: it builds the dialog, checks proposed file names and sizes against the
 * current document folder, validates received files and deletes leftover uploads.
 * PrepareUploadFileDialog has to run first, because it stores the view id, owner id, diagnostic
 * control id, desktop and multiple-files flag that the later handlers read. HandleCheckFilesEvent
 * acts only when the dialog was opened from a document desktop. HandleUploadFileEvent is an
 * iterator, so its error reporting and clean-up run only once the caller has enumerated it to the
 * end.
 */
#region using

using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Zip;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


#endregion

namespace PrideRen.PresentationEventHandlers
{
    internal class FileUploadHandlingHelper
    {
        /// <summary>
        /// Set in PrepareUploadFileDialog and used by TerminateUploadingFiles to remove the popup.
        /// </summary>
        private string viewId;
        /// <summary>
        /// Stays null unless the dialog was opened from a desktop whose view has a Diagnostic
        /// control.
        /// </summary>
        private string diagnosticMessageControlId;
        private string poId;
        /// <summary>
        /// Set only when the dialog is prepared from a desktop, and HandleCheckFilesEvent does
        /// nothing while it is null.
        /// </summary>
        private AlfaDocumentDesktop documentDesktop;
        /// <summary>
        /// Lets a caller override the value that PrepareUploadFileDialog copies from the button's
        /// MultiSelect setting.
        /// </summary>
        internal bool MultipleFiles { set => multipleFiles = value; }
        private bool multipleFiles;
        private readonly IPresentationObject presObject;
        private readonly AlfaModelSource ms;
        private readonly int id;
        private readonly IOptions<BriritorRuntimeOptions> rtOptions;


        public FileUploadHandlingHelper(AlfaModelSource modelSource, int handlerId, IPresentationObject presObject, IOptions<BriritorRuntimeOptions> opts)
        {
            ms = modelSource;
            id = handlerId;
            this.presObject = presObject;
            rtOptions = opts;
        }

        public IPresentationObject PrepareUploadFileDialog(PresentationEvent e, FileUploadDialogFactory factory)
        {
            string folderPath = string.Empty;
            bool checkFiles = false;

            // A desktop sender supplies the current folder and turns on file checking, while every
            // other sender keeps checking off.
            if (e.Sender is AlfaDocumentDesktop desktop)
            {
                DocNodeInfo folder = desktop.GetCurrentDocFolder();
                folderPath = folder.Path;
                // The virtual root gets a translated label in place of its path.
                if (folder.IsVirtualRoot)
                {
                    folderPath = Tr.Translate("Root Folder");
                }
                poId = desktop.Id;
                checkFiles = true;
                documentDesktop = desktop;
            }
            else
            {
                // IDocument Tree folder
                if (e.ActionInfo.Button.ClassName == "ALFA_IDOCUMENT")
                {
                    // For the document tree button, the label depends on whether the model alias
                    // stores documents internally.
                    folderPath = ms.Alias.DocStorageType == DocStorageType.InternalStorage ? Tr.Translate("Default IDoc Folder") : Tr.Translate("External Document Storage");
                }
                // ADIF node
                else if (e.ActionInfo.Button.Tag is ADIF_Button)
                {
                    folderPath = Tr.Translate("ADIF Temporary Storage");
                }
                poId = e.SenderId;
            }

            AlfaViewDef viewDef = ms.ViewManager.GetEditViewDef("FileUploadDialog");
            if (viewDef == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The Edit view {0} does not exist."), "FileUploadDialog"));
            }

            // For example, handler id 3 and run-time id 7 give "upl3_7", so each handler gets its
            // own popup id.
            this.viewId = "upl" + this.id.ToString(CultureInfo.InvariantCulture) + "_" + viewDef.RunTimeId;

            AlfaView popup = new AlfaView(ms, viewDef, this.viewId)
            {
                TestMode = e.TestMode,
                TestView = e.TestView,
                LocalViewScheme = e.ViewScheme,
                Activator = presObject
            };

            popup.Init();
            AlfaControl lc = popup.FindControlByName("UploadControl");
            lc.AcceptFiles = e.FileExt;

            // The chained assignment keeps the helper's flag and the control's flag equal, and
            // HandleUploadFileEvent later reads the helper's copy.
            this.multipleFiles = lc.AllowMultipleFiles = e.ActionInfo.Button.MultiSelect;

            lc.CheckFiles = checkFiles;
            lc.FilesOwnerID = this.poId;

            var diagnosticMessage = popup.FindControlByName("Diagnostic");
            if (diagnosticMessage != null)
            {
                // When checking is off, the diagnostic area is removed and the control and popup
                // are moved up and shrunk by its height so no empty gap remains.
                if (!checkFiles)
                {
                    lc.Top -= diagnosticMessage.Height;
                    popup.Height -= diagnosticMessage.Height;
                    popup.Controls.Remove(diagnosticMessage);
                }
                else
                {
                    diagnosticMessageControlId = diagnosticMessage.Id;
                }
            }
            
            ResponseModelPart part = factory.Create(popup, folderPath, poId);
            e.ResponseParts.Add(part);

            return popup;
        }

        public void HandleCheckFilesEvent(PresentationEvent ev, FileUploadDialogFactory factory)
        {
            try
            {
                // Events from any other sender are ignored, and so is every event when the dialog
                // did not come from a desktop.
                if (this.documentDesktop == null || ev.SenderId != this.documentDesktop.Id)
                {
                    return;
                }

                DocNodeInfo? aFolder = this.documentDesktop.GetCurrentDocFolder();
                if (aFolder == null)
                {
                    return;
                }

                // Without a "data" entry nothing is checked, and the finally block supplies the
                // empty response.
                if (ev.EventPayload.ContainsKey("data"))
                {
                    FileSizeCheckElement[] fileSizeCheckArray = ev.EventPayload["data"].ToObject<FileSizeCheckElement[]>();

                    var checkList = new DocNodeInfoArray();
                    // Entries with no name or no size are dropped. Each path joins the folder path
                    // and the name, and any forward slashes become backslashes, so "Docs" and
                    // "a/b.txt" give "Docs\a\b.txt".
                    checkList.AddRange(fileSizeCheckArray.Where(el => !string.IsNullOrEmpty(el.Name) && el.Size.HasValue).Select(el => new DocNodeInfo(AlfaCore.DocNodeType.Document) { Name = el.Name, Path = Path.Combine(aFolder.Path, el.Name).Replace("/", "\\"), Size = (int)el.Size.Value }).ToArray());

                    if (checkList.Count == 0)
                    {
                        return;
                    }

                    this.ms.DocManager.CheckUploadFiles(checkList);
                    var part = factory.CreateUploadedFilesValidationResult(checkList.Cast<DocNodeInfo>(), this.poId, this.diagnosticMessageControlId);
                    ev.ResponseParts.Add(part);
                }
            }
            finally
            {
                // This runs on every exit, including the early returns and exceptions, so the
                // event always carries at least one response part.
                if (!ev.ResponseParts.Any())
                {
                    ev.ResponseParts.Add(EmptyResponseModel.Default);
                }
            }
        }

        public IEnumerable<IFileInfo> HandleUploadFileEvent(PresentationEvent e, IUploadDownloadFileStorageProvider fileProvider, string commaSeparatedListOfExpectedExtensions)
        {
            IList<string> spareFiles;
            ICollection<string> filesToHandle;

            // In single-file mode only the first id is handled: with ids a, b, c, file a is
            // validated while b and c are queued for removal.
            if (multipleFiles)
            {
                filesToHandle = e.FileIDs.ToArray();
                spareFiles = new List<string>();
            }
            else
            {
                filesToHandle  = e.FileIDs.Take(1).ToArray();
                spareFiles = e.FileIDs.Skip(1).ToList();
            }

            List<EventMessage> errorMessages = new List<EventMessage>();

            foreach (string fileId in filesToHandle)
            {
                IFileInfo fi = fileProvider.GetFileInfo(fileId);
                // Ids whose file no longer exists are skipped without a message and are not queued
                // for removal.
                if (fi.Exists)
                {
                    try
                    {
                        ValidateUploadedFile(fi, commaSeparatedListOfExpectedExtensions);
                    }
                    catch (Exception ex)
                    {
                        // A rejected file is not yielded; it is queued for removal and its
                        // exception message is shown to the user.
                        spareFiles.Add(fileId);
                        errorMessages.Add(new EventMessage(ex.Message, MessageType.Error, MessageBoxButtons.OK, ""));
                        continue;
                    }
                    yield return fi;
                }
            }

            // Any error turns the event into a message box that lists every collected message;
            // otherwise an empty response part is added.
            if (errorMessages.Any())
            {
                e.Type = PresentationEventType.Message_Show;

                e.EventMessages = new EventMessageArray();
                e.EventMessages.AddRange(errorMessages);
            }
            else
            {
                e.ResponseParts.Add(EmptyResponseModel.Default);
            }

            // Because this is an iterator, this removal happens only after the caller has consumed
            // every yielded file.
            DisposeUploadedFiles(spareFiles, fileProvider);
        }

        /// <summary>
        /// Blocks on each asynchronous removal in turn and swallows failures, so one failed removal
        /// does not stop the rest.
        /// </summary>
        public static void DisposeUploadedFiles(IEnumerable<string> fileIds, IUploadDownloadFileStorageProvider fileProvider)
        {
            foreach (string fileId in fileIds)
            {
                try
                {
                    var removeTask = fileProvider.RemoveFileAsync(fileId).Result;
                }
                catch (Exception)
                {
                }
            }
        }


        public void TerminateUploadingFiles(PresentationEvent e)
        {
            e.ResponseParts.Add(new RemovePopupModel() { SenderId = this.viewId });
        }
      

        /// <summary>
        /// Checks run in a fixed order: the allowed extension first, then an optional malware scan,
        /// zip limits for .zip files, and last a content check against the extension. A failure
        /// throws AlfaSolutionException, whose message HandleUploadFileEvent shows to the user.
        /// </summary>
        private void ValidateUploadedFile(IFileInfo fileInfo, string moduleFileExt)
        {
            string name = fileInfo.Name;
            if (DownloadManager.GetFileExtensionList(this.ms).IsExtensionAllowed(name, moduleFileExt))
            {
                // The scan runs only when the runtime options ask for it and a scanner is
                // available; it reads the whole file into memory.
                if (this.rtOptions.Value.ScanMalware && AntiMalwareScan.IsScanAvailable())
                {
                    using (Stream rStream = fileInfo.CreateReadStream())
                    {
                        if (!AntiMalwareScan.ScanBuffer(rStream.StreamToByteArray(), null))
                        {
                            throw new AlfaSolutionException(string.Format(Tr.Translate("The file {0} you have tried to upload has failed the malware scan and cannot be uploaded."), name));
                        }
                    }
                }
                string extension = Path.GetExtension(name);
                // The comparison ignores case, so ".ZIP" is checked as well.
                if (!string.IsNullOrEmpty(extension) && !string.IsNullOrWhiteSpace(extension) && string.Equals(extension, ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream rStream = fileInfo.CreateReadStream())
                    {
                        ZipHelper.CheckLimits(rStream);
                    }
                }
                // Each check opens a fresh stream, because an earlier one may already have read
                // the previous stream to its end.
                using (Stream rStream = fileInfo.CreateReadStream())
                {
                    if (!FileTypeValidator.Validate(rStream, extension))
                    {
                        throw new AlfaSolutionException(Tr.Translate("Invalid upload file content: " + name + "."));
                    }
                }
            }
            else
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The extension of the file {0} is not allowed."), name));
            }
            
        }

        /// <summary>
        /// Shape of each element in the check event's "data" payload; both members are nullable so
        /// incomplete entries can be dropped.
        /// </summary>
        private class FileSizeCheckElement
        {
            public string? Name { get; set; }
            public long? Size { get; set; }
        }
    }
}
