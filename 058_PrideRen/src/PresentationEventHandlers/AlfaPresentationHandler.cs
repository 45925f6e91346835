/*
 * Runs one presentation operation: it holds the manager, the model source, the presentation object
 * it owns, the current and modal events and a count of the in-memory transactions it opened
 * itself. HandleEvent switches on the event type captured on entry and either hands the event to
 * its sender (explorer, data set, view, selector) or to protected helpers, and reports back by
 * adding ResponseParts, changing the event Type or attaching messages. CreateEditView,
 * CreateGroupEditView, CreateObjectWizard and CreateSelectorView build a view, group editor or
 * wizard and make it the new owned object. All of them except CreateEditView first store a copy of
 * the event as the modal event. Uploaded files collect in the files list until DisposeFiles
 * removes them from storage, which UploadFiles and Dispose both do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;


using QuanoLix;
using AlfaCore;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using QuanoLix.Utilities;

using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;

using Microsoft.Extensions.DependencyInjection;
using System.Globalization;

using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

using PrideRen.ContentArea;

namespace PrideRen.PresentationEventHandlers
{
    // PresentationEventHandler is responsible for the semantics of a single operation
    // initiation. Each Class Action, Diagram Operation, Gui Event etc. deletegates
    // it's execution to a separate handler. The base class provides general
    // services to its subclasses that implement the actual behavior
    public partial class AlfaPresentationHandler
    {
        /// <summary>
        /// Starts as Master and changes only when a caller stores other rights through SavedRights.
        /// </summary>
        protected AccessRights savedRights = AccessRights.Master;
        /// <summary>
        /// Copy of a ChangeDataCultureCheckTrToPrimary event, kept while the user answers the
        /// propagation question. The ChangeDataCulture_TrToPrimaryMessage_Close case restores it
        /// into the event and then nulls it, so the check case must run before the close case.
        /// </summary>
        private PresentationEvent continueEvent;
        protected AlfaPresentationManager manager;
        /// <summary>
        /// Set in the constructor to the previous handler's id plus one, and left at 0 for the
        /// first handler. CreateEditView builds its view ids from it, for example id 3 gives
        /// "edt3_" followed by the view def's RunTimeId, and the file upload helper also receives
        /// it.
        /// </summary>
        protected int id;
        protected AlfaModelSource ms;
        /// <summary>
        /// Owned object. The Create* helpers replace it with the view, group editor or wizard they
        /// build, and Dispose(true) disposes it.
        /// </summary>
        protected IPresentationObject presObject;
        protected PresentationEvent curEvent;
        protected PresentationEvent modalEvent;			// Contains the event of a modal operation if any
        protected AlfaBFunction curFunction;			// this points to the current function if any
        protected IPresentationObject sender;			// This points to the presentation object that initiated the action
        /// <summary>
        /// Raised by StartTransaction and lowered by EndTransaction and EndAllHandlerTransactions.
        /// It counts only transactions opened through StartTransaction, so the Apply transaction in
        /// SubmitControl is not included.
        /// </summary>
        protected int iTrans;                           // Number of explicit transactions 
        /// <summary>
        /// Filled by the UploadFile case of HandleEvent and read by UploadFiles. DisposeFiles sets
        /// it back to null.
        /// </summary>
        protected IList<IFileInfo> files = null;
        public AlfaLicenseValidationState LicenseState = AlfaLicenseValidationState.NONE;

        /// <summary>
        /// Construct a presentation event handler.
        /// The handler needs the a PresentationManager to provide functionality to the event.
        /// Additionaly it needs a PresentationObject that provides semantics for the event.
        /// </summary>
        /// <param name="aMngr"></param>
        /// <param name="anObj"></param>
        public AlfaPresentationHandler(AlfaPresentationManager aMngr, IPresentationObject anObj)
        {
            manager = aMngr;
            // The cast requires the manager's model source to be an AlfaModelSource; any other
            // type throws InvalidCastException here.
            ms = (AlfaModelSource)aMngr.ModelSource;
            presObject = anObj;

            // When the manager already has a handler running, this one gets the next id, so nested
            // handlers produce distinct editor view ids.
            if (aMngr.CurrentHandler != null)
            {
                id = aMngr.CurrentHandler.id + 1;
            }
        }

        /// <summary>
        /// Setting this replaces the list without removing the previous files from storage, so only
        /// files still in the list are removed by DisposeFiles.
        /// </summary>
        public IList<IFileInfo> Files
        {
            get => files;
            set { files = value; }
        }


        /// <summary>
        /// The base handler reports false; subclasses that run wizards override it.
        /// </summary>
        public virtual bool IsWizardHandler
        {
            get => false;
        }

        /// <summary>
        /// Access to rights that have been saved when override the access rights
        /// for a new session.
        /// </summary>
        public AccessRights SavedRights
        {
            get { return this.savedRights; }
            set { this.savedRights = value; }
        }

        /// <summary>
        /// method to access the function that is the current scope of evaluation
        /// </summary>
        public AlfaBFunction CurrentFunction
        {
            get => curFunction;
            set { curFunction = value; }
        }

        /// <summary>
        /// Accessor for a runtime id to generate unique ids for views.
        /// </summary>
        public int Id
        {
            get => id;
            set { id = value; }
        }

        /// <summary>
        /// Accessor for the sender of the current action.
        /// </summary>
        public IPresentationObject Sender
        {
            get => sender;
            set { sender = value; }
        }

        /// <summary>
        /// Accessor for the current modelsource
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get => ms;
            set { ms = value; }
        }

        /// <summary>
        /// eccessor for the owning presentation object
        /// </summary>
        public IPresentationObject PresentationObject
        {
            get => presObject;
            set { presObject = value; }
        }

        /// <summary>
        /// Calls Dispose(true), which removes uploaded files from storage and then disposes the
        /// owned presentation object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Gets the upload/download storage provider from the manager's service provider and
        /// removes each file. The code blocks on each removal through Result and ignores the
        /// returned flag. If a removal fails, the exception surfaces wrapped in an
        /// AggregateException and files keeps its value. After a full pass files is null, so a
        /// second call does nothing.
        /// </summary>
        protected void DisposeFiles()
        {
            if (files != null)
            {
                IUploadDownloadFileStorageProvider uploadDownloadFileStorageProvider = manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();

                foreach (IFileInfo fi in files)
                {
                    //close stream and delete file
                    bool res = uploadDownloadFileStorageProvider.RemoveFileAsync(fi).Result;
                }
                files = null;
            }
        }

        /// <summary>
        /// Files are removed whatever bDisposing is. The owned presentation object is disposed and
        /// released only when bDisposing is true.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            DisposeFiles();

            if (bDisposing && presObject != null)
            {
                presObject.Dispose();
                presObject = null;
            }
        }

        /// <summary>
        /// Access method to the current or actual event
        /// </summary>
        public PresentationEvent CurrentEvent
        {
            get => curEvent;
            set { curEvent = value; }
        }

        /// <summary>
        /// Access method to the modal even in case of modal operations like switch to an editor or wizard
        /// </summary>
        public PresentationEvent ModalEvent
        {
            // Read-only. The value is set only through SetModalEvent, which the Create* helpers
            // call.
            get => modalEvent;
        }


        /// <summary>
        /// Search this and all subobjects for an object with the specified ID.
        /// </summary>
        /// <param name="anId">id of the requested dobject</param>
        /// <returns></returns>
        public IPresentationObject FindObjectByID(string anId)
        {
            // Without an owned object nothing can be searched. Otherwise the object's children go
            // into a fresh PresentationObjectArray, which is then searched by ID, so a missing ID
            // returns whatever FindByID yields for no match.
            if (presObject == null)
            {
                return null;
            }

            PresentationObjectArray arr = new PresentationObjectArray(100);
            presObject.GetChildObjects(arr);
            return arr.FindByID(anId);
        }

        /// <summary>
        /// Starts a new transaction, if required
        /// </summary>
        /// <param name="e">PresentationEvent</param>
		public virtual void StartTransactionIfAny(PresentationEvent e)
        {
            // Only the Transaction flag of the action's button decides, so ActionInfo must be
            // non-null. Each transaction started here raises iTrans and needs a matching
            // EndTransaction or EndAllHandlerTransactions.
            bool bStartTransaction = false;

            // Check if Transaction-flag is set in ActionInfo
            if (   e.ActionInfo.Button != null
                && e.ActionInfo.Button.Transaction)
            {
                bStartTransaction = true;
            }

            if (bStartTransaction)
            {
                StartTransaction();
            }
        }

        /// <summary>
        /// Invokes the actually implementing handler method based on the type of the event.
        /// The function sets the event parameters and invokes the corresponding handler method.
        /// The event data take a guess of the behavior.
        /// Handler methods normally set the result of the event.
        /// Handler methods may issue events to be processed later.
        /// If a method issues a modal opeation, the modal event has to be set too.
        /// </summary>
        /// <param name="e"></param>
        public virtual void HandleEvent(PresentationEvent e)
        {
            // The type is read before any case changes e.Type, so the switch always follows the
            // type the event arrived with.
            PresentationEventType type = e.Type;
            curEvent = e;
            // Every case sees the owned object as the event's current object, even when the case
            // later replaces the owned object.
            e.CurrentObject = presObject;
            // A multi-object drag-drop is not handled here at all. The event is turned into a
            // request to choose the drag-drop operation and returned at once.
            if (e.IsDragDropMultiEvent())
            {
                e.Type = PresentationEventType.SelectDragDropOperation;
                return;
            }

            switch (type)
            {
                case PresentationEventType.Explorer_SelectNode:
                case PresentationEventType.Explorer_ExpandNodeInfo:
                case PresentationEventType.Explorer_CollapseNodeInfo:
                case PresentationEventType.Explorer_ExpandAllNodes:
                case PresentationEventType.Explorer_CollapseAllNodes:
				case PresentationEventType.Explorer_NavigateToNode:
				case PresentationEventType.Explorer_FindNextNode:
				case PresentationEventType.Explorer_PrepareSearch:
				case PresentationEventType.Explorer_OpenNodeObjectInNewTab:
				case PresentationEventType.Explorer_GetCntxMenu:
				case PresentationEventType.Explorer_MenuCmd:
				case PresentationEventType.Explorer_Prompt_Show:
				case PresentationEventType.Explorer_Prompt_Close:
                {
                    // Explorer events are handled only when the sender implements IExplorer; any
                    // other sender leaves the event unchanged.
                    if (e.Sender is IExplorer explorer)
                    {
                        explorer.HandleExplorerEvent(e, manager);
                    }

                    break;
                }
                case PresentationEventType.CTRL_Tab_SelectPage:
                {
                    // The client's control values are written to the data model before the page
                    // changes, so values typed on the page being left are kept.
                    if (e.Sender is AlfaControl alfaControl)
                    {
                        AlfaView aView = alfaControl.View;

                        //put client state to datamodel
                        manager.PutControlValues(aView, e);

                        // e.Result holds the index among visible child controls only. For example,
                        // with children A (visible), B (hidden) and C (visible), "1" selects C. A
                        // non-numeric result throws here. An index past the last visible child
                        // yields null as the page id.
                        int nNewPageIndex = int.Parse(e.Result);
                        string sTabPageId = alfaControl.Controls.Where(c => c.Visible).Skip(nNewPageIndex).Select(c => c.Id).FirstOrDefault();
                        aView.SetCurrentPage(sTabPageId);
                        // After the page switch, the tab control's model is rebuilt and added to
                        // the response so the client redraws the tab control.
                        TabControlModel model = (TabControlModel)manager.GetModelFactory<TabControlModelFactory>().Create(alfaControl);

                        e.ResponseParts.Add(model);
                    }
                    break;
                }
                case PresentationEventType.DS_GetEditData:
                {
                    // A pageable data set sender fills the edit data through the data set model
                    // factory.
                    if (   e.Sender is PageableDataSetBasedPO pageableDataSetPO 
                        && pageableDataSetPO is AlfaPresentationDataSet dataset)
                    {
                            dataset.GetEditData(e, manager.GetModelFactory<PresentationDatasetModelFactory>());
                    }
                        
                    // A control sender gets the edit-search response model from the
                    // ValueFieldFactoryHelper service. This check is independent of the data set
                    // check above.
                    if (e.Sender is AlfaControl ctrl)
                    {
                        var responseModel = ModelSource.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().CreateEditSearchResponseModelForControl(ctrl);
                        e.ResponseParts.Add(responseModel);
                    }

                    break;
                }
                case PresentationEventType.DS_CellNavigation:
                {

                    if (e.Sender is PageableDataSetBasedPO pageableDataSetbasedPO && pageableDataSetbasedPO is AlfaPresentationDataSet pageableDataSet)
                    {
                            // The data set returns a follow-up event, or null when the navigation
                            // needs no further step.
                            PresentationEvent handlerRes = pageableDataSet.HandleDataSetCellNavigation(e, manager);

                            if (null != handlerRes)
                            {

                                // The follow-up clears presentation state and carries a view
                                // navigation link as Arg. It then runs through the manager's full
                                // HandleEvent, so it can open a view or do anything else a normal
                                // event can.
                                handlerRes.ClearPresentationState = true;
                                handlerRes.Arg = ApplicationLinkFactory.CreateViewNavigationLink(ModelSource, handlerRes.HtmlOperation, handlerRes.ActionInfo);
                                PresentationEvent modRes = manager.HandleEvent(handlerRes);


                                // Response parts from the follow-up are merged into this event,
                                // and parts already present are skipped so none is sent twice.
                                foreach (ResponseModelPart part in modRes.ResponseParts)
                                {
                                    if (!e.ResponseParts.Contains(part))
                                    {
                                        e.ResponseParts.Add(part);
                                    }
                                }
                            }
                     }
                        

                    break;
                }
                case PresentationEventType.CommitSelection:
                {
                    if (e.Sender is AlfaPresentationObject po)
                    {
                        // Stays true for every recognised presentation object type. It turns false
                        // only in the final else, for a type with no selection handling.
                        bool bCommitSucess = true;  // ground case if no PO needs a commit, we don't want hasChangedExit error
                        if (po is AlfaPresentationDataTable)
                        {
                            PrideRen.LegacyHTML.DataTableControl.CommitDTSelection(e);
                        }
                        else if (po is AlfaPresentationDataSet)
                        {
                            // The result is a space-separated list of row indexes, and empty
                            // entries from repeated spaces are dropped. For example "3  7 " gives
                            // rows 3 and 7. A non-numeric entry throws FormatException.
                            List<int> SelectedRows = e.Result.Split(' ').Where(s => !string.IsNullOrEmpty(s)).Select(int.Parse).ToList();
                            ((AlfaPresentationDataSet)po).SetClientSelection(manager, SelectedRows);
                        }
                        else if (po is AlfaMatrix)
                        {
                            // The index is parsed with the invariant culture, so client number
                            // formatting does not depend on the server locale.
                            if (false == int.TryParse(e.Result, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out int nSelIndex))
                            {
                                // set invalid index to force getting rid of row data for display after submit 
                                nSelIndex = -1;
                            }
                            ((AlfaMatrix)po).SetClientSelection(manager, nSelIndex);
                        }
                        else if (po is AlfaPresentationDiagram)
                        {
                            if (false == int.TryParse(e.Result, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out int nSelIndex))
                            {
                                // set invalid index to force getting rid of row data for display after submit 
                                nSelIndex = -1;
                            }
                            ((AlfaPresentationDiagram)po).SetClientSelection(manager, nSelIndex);
                        }
                        else if (po is AlfaPresentationTreeDiagram)
                        {
                            if (false == int.TryParse(e.Result, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out int nSelIndex))
                            {
                                // set invalid index to force getting rid of row data for display after submit 
                                nSelIndex = -1;
                            }
                            ((AlfaPresentationTreeDiagram)po).SetClientSelection(manager, nSelIndex);
                        }
                        else if (po is AlfaPresentationGanttDiagram)
                        {
                            ((AlfaPresentationGanttDiagram)po).CommitSelection(e, manager);
                        }
                        else if (po is AlfaPresentationCalendar)
                        {
                            ((AlfaPresentationCalendar)po).SetSelection(e.Result);
                        }
                        else
                        {
                            bCommitSucess = false;
                        }

                        // A data set gets a full toolbar model from Create; every other type, data
                        // tables included, gets only the toolbar state. Objects without a toolbar
                        // and unrecognised types fall through to the empty response.
                        if (bCommitSucess && po.HasToolBar)
                        {
                            PresentationObjectToolbarModelFactory factory = manager.GetModelFactory<PresentationObjectToolbarModelFactory>();
                            ResponseModelPart createdToolbarModel = null;
                            if (po is AlfaPresentationDataTable)
                            {
                                createdToolbarModel = factory.CreateToolbarState(po);
                            }
                            else if (po is AlfaPresentationDataSet)
                            {
                                createdToolbarModel = factory.Create(po);
                            }
                            else
                            {
                                createdToolbarModel = factory.CreateToolbarState(po);
                            }

                            e.ResponseParts.Add(createdToolbarModel);
                        }
                        else //Add an empty model for a data table to make sure that the UI gets the corresponding
                             //response.
                        {
                            e.ResponseParts.Add(EmptyResponseModel.Default);
                        }
                    }

                    break;
                }
                case PresentationEventType.UploadFile:
                {
                        // The target is the manager's current presentation object, not e.Sender. A
                        // wizard supplies its current view, and any other object type ends the
                        // case without doing anything.
                        IPresentationObject po = manager.GetCurrentPresentationObject();
                        AlfaView ? view = po is AlfaView ? ((AlfaView)po) : (po is AlfaWizard ? ((AlfaWizard)po).CurrentView : null);
                        if (view != null)
                        {
                            // The payload must hold a controlId. Only a control of type
                            // FileSelector on that view accepts the upload; other controls are
                            // ignored.
                            string controlId = (string)e.EventPayload["controlId"];
                            if (!string.IsNullOrEmpty(controlId))
                            {
                                AlfaControl? ctrl = view.FindControlById(controlId);
                                if (ctrl != null && ctrl.Type == "FileSelector")
                                {
                                    var uploadDownloadFileStorageProvider = manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
                                    var briritorOptions = manager.BriritorServicesProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>();
                                    // The helper gets the model source, this handler's id, the
                                    // owned object and the runtime options. Whether it accepts
                                    // several files and which file types it allows come from the
                                    // control.
                                    var handler = new FileUploadHandlingHelper(ms, id, presObject, briritorOptions);
                                    handler.MultipleFiles = ctrl.AllowMultipleFiles;
                                    var uploadedFiles = handler.HandleUploadFileEvent(e, uploadDownloadFileStorageProvider, ctrl.AcceptFiles);
                                    foreach (IFileInfo file in uploadedFiles)
                                    {
                                        // Each stored file is also tracked in files, so
                                        // UploadFiles can use it later and DisposeFiles removes it
                                        // from storage.
                                        if (files == null) { files = new List<IFileInfo>(); } ;
                                        files.Add(file);
                                        // A local temporary copy is made and its path is
                                        // registered with the view, so the copy is removed with
                                        // the session's temporary files.
                                        string fileLocation = SaveTempFile(view, file);
                                        UploadedFile uploadedFile = new UploadedFile(file.Name, fileLocation);
                                        view.TmpFiles.Add(fileLocation); //add to temp files to be deleted after logout

                                        // The control's UserData holds the list of uploaded files
                                        // shown to the user, and the list is created on first
                                        // upload.
                                        UploadedFilesArray? uploadedFileList = ctrl.UserData as UploadedFilesArray;
                                        if(uploadedFileList is null) 
                                        {
                                            ctrl.UserData = uploadedFileList = new UploadedFilesArray();
                                        }
                                        // A single-file control keeps only the latest file. For
                                        // example, two files uploaded in one event leave only the
                                        // second in the list.
                                        if (!ctrl.AllowMultipleFiles)
                                        {
                                            uploadedFileList.Clear();
                                        }
                                        uploadedFileList.Add(uploadedFile);
                                    }
                                }
                            }
                        }
                }
                break;
            case PresentationEventType.Control_Submit:
            case PresentationEventType.SimpleTab_SetSelectedIndex:
                {
                    try
                    {
                        // For a simple tab, the new index is applied before the submit, so the
                        // submit runs against the newly selected page.
                        if (e.Type == PresentationEventType.SimpleTab_SetSelectedIndex)
                        {
                            SimpleTabSetSelectedIndex(e);
                        }

                        SubmitControl(e);

                        // After the submit, the view's state decides the reply. An OK or warning
                        // state becomes an Info or Warning message and is cleared. Otherwise,
                        // pending submit messages are shown and cleared. Failing both, the
                        // sub-views handle the event.
                        if (e.Sender is AlfaView alfaView)
                        {
                            if (alfaView.ErrorState.IsOk || alfaView.ErrorState.IsWarning)
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessage = new EventMessage(alfaView.ErrorState.Message);
                                e.EventMessage.MessageType = alfaView.ErrorState.IsOk ? MessageType.Info : MessageType.Warning;
                                alfaView.ErrorState.Clear();
                            }
                            else if (!alfaView.CurrentSubmitMessage.IsEmpty)
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessages = alfaView.CurrentSubmitMessage.ToEventMessages();
                                alfaView.CurrentSubmitMessage.Clear();
                            }
                            else
                            {
                                manager.App.SubViews.HandleEvent(e, manager);
                                // An empty response model is added when nothing else was produced,
                                // so the client always gets at least one part.
                                if (!e.ResponseParts.Any())
                                {
                                    e.ResponseParts.Add(EmptyResponseModel.Default);
                                }
                              
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(ex);
                    }
                    break;
                }
            case PresentationEventType.Action:
                {
                    switch (e.SubType)
                    {
                        // Close goes through the guarded preprocessing, so non-regular events are
                        // left alone.
                        case ButtonOperation.Close:
                        {
                            PreprocessEvent(e);
                            break;
                        }
                        case ButtonOperation.DownloadFile:
                        {
                            // Download calls the sender's preprocessing directly, without the
                            // regular-event check. It then retypes the event so the manager
                            // prepares the document of the referenced class.
                            e.Sender.PreprocessEvent(e);
                            e.Type = PresentationEventType.Download_File;
                            manager.PrepareDocumentEvent(e, ms.FindClassById(e.ActionInfo.Reference.ClassId));
                            break;
                        }
                        case ButtonOperation.CutSelection:
                        case ButtonOperation.CopySelection:
                        {
                            try
                            {
                                // Cut and copy failures are turned into a message event instead of
                                // propagating.
                                ExecuteClipboardOperation(e);
                            }
                            catch (Exception ex)
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessage = new EventMessage(ex);
                            }
                            break;
                        }
                        case ButtonOperation.PasteSelection:
                        {
                            ((AlfaPresentationObject)e.Sender).AddSelectedItemToClipboard(e);
                            e.NeedRescan = true;
                            break;
                        }
                        case ButtonOperation.ArchiveSelection:
                        {
                            ((AlfaPresentationObject)e.Sender).AddSelectedItemToClipboard(e);
                            break;
                        }
                    }
                    break;
                }
            case PresentationEventType.ChangeMMCulture:
                {
                    try
                    {
                        ChangeMMCulture(e);
                    }
                    catch (Exception ex)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(ex);
                    }
                    break;
                }
            case PresentationEventType.ChangeDataCultureCheckTrToPrimary:
                {

                        try
                        {
                            AlfaView? aView = null;
                            if (presObject is AlfaWizard)
                            {
                                aView = ((AlfaWizard)presObject).CurrentView;
                            }
                            else
                            {
                                aView = (AlfaView)presObject;
                            }
                            // The culture change does not happen in this step. A full copy of the
                            // event, with payload and Result, is kept in continueEvent, and the
                            // event itself becomes a Yes/No/Cancel question to the user.
                            continueEvent = new PresentationEvent(e);
                            continueEvent.CopyEventPayload(e);
                            continueEvent.Result = e.Result;

                            EventMessageArray msgs = new EventMessageArray();
                            string msgWrn = Tr.Translate("You have changed strings that have been automatically translated.\r\n Do you want to propagate these changes and trigger the automated translation for all other languages? This is recommended only if the change was not a minor correction to the translation.");
                            msgs.Add(new EventMessage(msgWrn, MessageType.Question, MessageBoxButtons.YesNoCancel, ""));
                            if (msgs != null && msgs.Count > 0)
                            {
                                e.Type = PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show;
                                e.EventMessages = msgs;
                            }
                                
                        }
                        catch (Exception ex)
                        {
                            // Failures, such as an owned object that is neither a wizard nor a
                            // view, become a message, and continueEvent keeps whatever was set
                            // before the failure.
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(ex);
                        }

                        break;
                }
            case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close:
                {
                    // The owned object must be a wizard, whose current view is used, or a view
                    // itself; otherwise the cast throws, and this case has no catch.
                    AlfaView? aView = null;
                    if (presObject is AlfaWizard)
                    {
                        aView = ((AlfaWizard)presObject).CurrentView;
                    }
                    else
                    {
                        aView = (AlfaView)presObject;
                    }
                    // Arg carries the user's answer as a bool, and any other type throws. The
                    // answer is stored on the view for the culture change that follows.
                    bool bTrToPrimary = (bool)e.Arg;
                    aView.TranslateToPrimary_Current = bTrToPrimary;

                    // The event is overwritten from the saved copy with its Result restored, so it
                    // continues as the original culture-change request. continueEvent is then
                    // cleared.
                    e.Set(continueEvent, true);

                    e.Result = continueEvent.Result;
                    continueEvent = null;
                    break;
                }
            case PresentationEventType.ChangeDataCulture:
                {
                    try
                    {
                        ChangeDataCulture(e);
                    }
                    catch (Exception ex)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(ex);
                    }
                    break;
                }
            case PresentationEventType.Selector_ChangeClass:
                {
                    // The payload's result is an index into the selector's class options, and an
                    // index out of range throws. The chosen class is set on the selector and the
                    // selector's control model is sent back.
                    int iClass = e.EventPayload["result"].ToObject<int>();
                    var selector = ((AlfaPresentationSelector)e.Sender);
                    var classOptions = selector.GetClassesForComboBox();
                    string strClass = classOptions[iClass];
                    selector.SetClass(strClass);
                    manager.UpdateControlModel(e, selector.Control);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when a visible, enabled Edit or Memo text control in the submitted
        /// data holds a value that the view reports as needing translation propagation. Every
        /// earlier condition that rules the check out returns false.
        /// </summary>
        public static bool ValidateControlDataTranslationToPrimaryValues(AlfaView aView, PresentationEvent ev)
        {
            //#76211
            bool bCheckTranslationToPrimaryValues = false;

            // Nothing is checked when the translation manager has propagation to the primary
            // culture switched off.
            if (!new AlfaTranslationManager(aView.ModelSource).CheckTranslateToPrimary()) { return bCheckTranslationToPrimaryValues; }

            if (!(aView.TranslateToPrimary)) { return bCheckTranslationToPrimaryValues; }
            if (aView.IsShowMode) { return bCheckTranslationToPrimaryValues; }
            // Data edited in the "All" culture or in the default base culture is the primary data
            // itself, so there is nothing to propagate.
            if (aView.DataCulture == (int)AlfaCulture.All || aView.DataCulture == aView.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture) { return bCheckTranslationToPrimaryValues; }

            if (ev.XmlDocument == null || ev.XmlDocument.DocumentElement == null) { return bCheckTranslationToPrimaryValues; }
            // Only the first "data" element is read. Its direct CtrlVal children each carry a
            // control id and a value attribute.
            XmlNodeList xmlDataTags = ev.XmlDocument.GetElementsByTagName("data");
            if (xmlDataTags.Count == 0) { return bCheckTranslationToPrimaryValues; }

            XmlElement docElement = xmlDataTags[0] as XmlElement;

            for (int i = 0; i < docElement.ChildNodes.Count; i++)
            {
                XmlElement ctrlTag = docElement.ChildNodes[i] as XmlElement;
                if (ctrlTag == null) continue;
                if (ctrlTag.Name.Equals("CtrlVal"))
                {
                    AlfaControl ctrl = aView.FindControlById(ctrlTag.GetAttribute("id"));

                    if (ctrl == null) continue;
                    // Controls the user cannot see or change are not checked, even if the client
                    // sent values for them.
                    if (!ctrl.Visible || !ctrl.Enabled) continue;
                    
                    if (ctrl.ControlDef.ValueType == AlfaValueType.Text || ctrl.ControlDef.ValueType == AlfaValueType.Text)
                    {
                        string sType = ctrl.Type;
                        if (sType == "Edit" || sType == "Memo")
                        {
                            string sValue = ctrlTag.GetAttribute("value");
                            string sClientValue = "";

                            // An empty value is passed on as an empty string. Otherwise,
                            // characters invalid in XML are removed before the view compares the
                            // value, so "abc" on control c1 becomes a call for c1 with "abc".
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                sClientValue = sValue.CleanInvalidXmlChars();
                            }

                            bCheckTranslationToPrimaryValues = aView.ValidateControlDataTranslationToPrimary(ctrl, sClientValue);
                        }
                        // The first control that needs propagation ends the scan, so the result is
                        // true when any checked control needs it.
                        if (bCheckTranslationToPrimaryValues)
                            break;
                    }

                }
            }
            return bCheckTranslationToPrimaryValues;
        }

        protected virtual void ClearPostOperation(PresentationEvent e)
        {
            // Clears post action settings to avoid executing these actions
            // on actions executed via dlls.

            if (e.ActionInfo == null)
            {
                // GUI events => return
                return;
            }

            e.ActionInfo.NextOperation = ButtonOperation.None;
            e.ActionInfo.PostNavigation = false;
        }

        protected void SetModalEvent(PresentationEvent e)
        {
            // this makes sure that modal events are deep copies and not multiple references to one event
            modalEvent = new PresentationEvent(e);
        }

        #region transaction support

        /// <summary>
        /// Opens an in-memory transaction on the model source and counts it, so
        /// EndAllHandlerTransactions can close it later.
        /// </summary>
        internal void StartTransaction()
        {
            ms.StartInMemoryTransaction(true);
            iTrans++;
        }

        /// <summary>
        /// Does nothing when this handler has no open transaction of its own, so unmatched calls
        /// cannot close transactions opened elsewhere.
        /// </summary>
        internal void EndTransaction(bool bRes, bool bUpdateOnlyChangedProperties = false)
        {
            if (0 == iTrans)
            {
                return;
            }
            iTrans--;

            // The count drops even when the model source no longer has an active transaction,
            // which happens when the transaction was already ended elsewhere. For example, with
            // iTrans 2, one call leaves 1 and ends at most one transaction.
            if (null != ms.GetActiveTransaction())
            {
                ms.EndInMemoryTransaction(bRes, bUpdateOnlyChangedProperties);
            }
        }

        /// <summary>
        /// Closes every transaction this handler still counts with the same bRes, always passing
        /// false for bUpdateOnlyChangedProperties. For example, iTrans 3 gives up to three
        /// EndInMemoryTransaction calls.
        /// </summary>
        internal void EndAllHandlerTransactions(bool bRes)
        {
            while (iTrans > 0)
            {
                iTrans--;
                if (null != ms.GetActiveTransaction())
                {
                    ms.EndInMemoryTransaction(bRes, false);
                }
            }
        }

        #endregion transaction support

        #region generic presentation helper functions


        /// <summary>
        /// A read-only sender wins over the action's mode, and an event without action info is also
        /// treated as read-only. The sender must be non-null.
        /// </summary>
        protected AppViewMode GetViewMode(PresentationEvent e)
        {
            // if the presentation object itself is in show only mode 
            if (e.Sender.ViewMode == AppViewMode.ReadOnly)
                return AppViewMode.ReadOnly;
            // if no actioninfo
            if (e.ActionInfo == null)
                return AppViewMode.ReadOnly;
            else
                return e.ActionInfo.ViewMode;
        }

        /// <summary>
        /// A control yields its own view. Any other object yields its activator cast to AlfaView,
        /// which throws when the activator is of another type.
        /// </summary>
        private AlfaView? GetViewForNavigateEvent(IPresentationObject anObj)
        {
            if (anObj is AlfaControl)
            {
                return ((AlfaControl)anObj).View;
            }
            else
            {
                return (AlfaView)anObj.Activator;
            }
        }

        /// <summary>
        /// Create and initialize the editor for the object that is base object of the event.
        /// </summary>
        /// <param name="e">event that triggered the operation</param>
        protected void CreateEditView(PresentationEvent e)
        {
            // The rights manager's short-term cache is cleared before anything in this method
            // loads instances or checks edit rights.
            ms.RightsManager.ClearShortTermHash();
            IPresentationObject sender = e.Sender;

            // a single image is replaced by the reference block with that image.
            // This is to support actions for single objects that are selected in
            // image tables which are sued for comparison.
            //
            if (e.ActionInfo.RefImageBlock.Count != 0)
            {
                // Only the first image block entry is used, and it replaces the action's
                // reference.
                e.ActionInfo.Reference = e.ActionInfo.RefImageBlock[0].Reference;
            }

            if (e.ActionInfo.Reference.IsEmpty)
            {
                throw new PrideRenException(Tr.Translate("No instance to be edited."));
            }

            // Instance is the default editor type; document classes below overwrite it and return
            // early.
            e.EditorType = EditorType.Instance;

            AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
            if (cls == null)
            {
                throw new PrideRenException(string.Format(Tr.Translate("Class for {0} does not exists"), e.ActionInfo.Reference));
            }

            //check for Document and call
            AlfaInstance? iB = null;

            // RTF and HTML documents are loaded for update and edited as word documents. The
            // method returns without building a view or adding a response part.
            if (
                   cls.HasParent("ALFA_RTFDOCUMENT")
                || cls.HasParent("ALFA_HTMLDOCUMENT")
            )
            {
                iB = ms.GetInstanceForUpdate(e.ActionInfo.Reference);
                if (iB == null)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("The instance has not been found."));
                }
                e.ActionInfo.Instance = iB;
                e.EditorType = EditorType.WordDocument;
                return;
            }
            else if (
                       e.SubType == ButtonOperation.EditDocument
                    && cls.HasParent("ALFA_IDOCUMENT")
                )
            {
                e.EditorType = EditorType.IDocument;
                return;

            }

            // The button's Transaction flag picks the load mode: a plain read without a
            // transaction, a load for update with one. The button must therefore be set.
            if (e.ActionInfo.Button.Transaction == false)
            {
                iB = ms.GetInstance(e.ActionInfo.Reference);
            }

            else
            {
                iB = ms.GetInstanceForUpdate(e.ActionInfo.Reference);
            }
            if (iB == null)
            {
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("Cannot find the object."));
            }

            e.ActionInfo.Instance = iB;

            // Fills in the view name from the class editor when the action names none.
            GetEditInfo(e.ActionInfo);

            // Decide about the editor.
            AlfaViewDef viewDef = null;
            // A view def already on the action wins. Otherwise the view name must be set, and the
            // test mode decides the lookup: none, or a test view, uses the edit view;
            // CustomizeReport uses the report's view def; CustomizeCustomEditor uses the custom
            // editor def; any other mode uses the edit view.
            if (e.ActionInfo.ViewDef == null)
            {
                if (e.ActionInfo.View == "")
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("The Edit view has not been defined."));
                }
                if (e.TestMode == AlfaViewTestMode.None || e.TestView != null)
                {
                    viewDef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);
                }
                else if (e.TestMode == AlfaViewTestMode.CustomizeReport)
                {
                    AlfaReport rpt = ms.ReportManager.GetReport(e.ActionInfo.View);
                    if (rpt == null)
                    {
                        throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("The report {0} does not exist."), e.ActionInfo.View));
                    }
                    viewDef = rpt.ViewDef;
                }
                else if (e.TestMode == AlfaViewTestMode.CustomizeCustomEditor)
                {
                    viewDef = ms.ViewManager.GetCustomEditorDef(e.ActionInfo.View);
                }
                else
                {
                    viewDef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);
                }
            }
            else
            {
                viewDef = e.ActionInfo.ViewDef;
            }

            if (viewDef == null)
            {
                throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("The Edit view {0} does not exist."), e.ActionInfo.View));
            }

            // Edit rights are checked only for transaction buttons on views that ask for rights
            // checks, and a refusal throws with the accessor's error text.
            if (e.ActionInfo.Button.Transaction && viewDef.CheckRights)
            {
                AlfaInstanceAccessor iAccessor = new AlfaInstanceAccessor(ms);

                if (!iAccessor.CanEditInstance(iB.Reference))
                {
                    throw new QuanoLix.AlfaSolutionException(iAccessor.Error);
                }
            }

            // Custom editor vor instance or stereotypefixed class of view def
            AlfaViewDef? customEditorViewDef = null;
            // With workflow info, only the workflow's custom editor is used, and an empty name
            // means none. Without workflow info, the class-and-stereotype editor is added only
            // when the view def asks for it.
            if (e.ActionInfo.WorkflowInfo != null)
            {
                if (e.ActionInfo.WorkflowInfo.CustomEditor != "")
                {
                    customEditorViewDef = ms.ViewManager.GetCustomEditorDef(e.ActionInfo.WorkflowInfo.CustomEditor);
                }
            }
            else if (viewDef.AddCustomEditor)
            {
                string sClassName = iB.ClassAndStereotypeName;
                customEditorViewDef = ms.Solution.GetClassCustomEditor(sClassName);
            }

            if (customEditorViewDef != null)
            {
                // Merge Views

                // Avoid changing customEditorViewDef by using a persistency-clone
                AlfaViewDef customEditorViewDefClone = new AlfaViewDef();
                XmlSerializableUtils.CopyTo(customEditorViewDef, customEditorViewDefClone);
                customEditorViewDef = customEditorViewDefClone;

                // Fetch class viewsettings and activate controls accordingly
                ClassCustomEditorSettings classViewSettings = ms.Solution.GetClassCustomEditorSettings(iB.ClassAndStereotypeName, customEditorViewDef.Name);
                // Per-class settings adjust only controls with a matching name. Visible becomes
                // true only for Access, and a defined selector replaces the control's object
                // selector. Controls with no setting stay as they are.
                if (classViewSettings != null)
                {
                    AlfaControlDefArray controls = customEditorViewDef.GetAllControls();
                    for (int i = 0; i < controls.Count; i++)
                    {
                        AlfaControlDef aCtrlDef = controls[i];
                        ClassViewControlSettings classCtrlSetting = classViewSettings.Controls.Find(c => c.Name == aCtrlDef.Name);
                        if (classCtrlSetting != null)
                        {
                            aCtrlDef.Visible = classCtrlSetting.AccessRight == ViewAccessRight.Access;
                            if (classCtrlSetting.Selector.IsDefined())
                                aCtrlDef.ObjectSelector = classCtrlSetting.Selector;
                        }
                    }
                }

                // The main view def and the adjusted custom editor def are merged into the def the
                // editor view is built from.
                viewDef = ms.ViewManager.MergeViewDefs(viewDef, customEditorViewDef);
            }

            AlfaGlobalVars vars = sender.Globals;
            string viewId = "edt" + id.ToString() + "_" + viewDef.RunTimeId;
            AlfaView view = new AlfaView(ms, viewDef, viewId);
            view.TestMode = e.TestMode;
            view.TestView = e.TestView;
            view.LocalViewScheme = e.ViewScheme;

            // Workflow info overrides the event's view scheme. A step header becomes a static
            // header with a fixed height of 100.
            if (e.ActionInfo.WorkflowInfo != null)
            {
                view.WorkflowStep = e.ActionInfo.WorkflowInfo.Step;
                view.LocalViewScheme = e.ActionInfo.WorkflowInfo.ViewScheme;
                if (e.ActionInfo.WorkflowInfo.StepHeader != "")
                {
                    view.StaticHeaderHtml = e.ActionInfo.WorkflowInfo.StepHeader;
                    view.HeaderHeight = 100;
                }
            }

            view.BaseReferences = e.ActionInfo.RefImageBlock;
            view.SetBaseReference(e.ActionInfo.Reference);

            // gts view in shwo only mode for historical object
            if (e.ActionInfo.ViewMode == AppViewMode.ReadOnly)
            {
                view.IsShowMode = true;
            }
            else if (e.ActionInfo.ClassOperation != null && e.ActionInfo.ClassOperation.Type != ButtonOperation.ExecuteButton)
            {
                ClassOperationStartInfo operStartInfo = new ClassOperationStartInfo(e.ActionInfo.ClassOperationOwner, e.ActionInfo.ClassOperation, sender.BaseReference, e.ActionInfo.Tag as AlfaRefArray, e.ActionInfo.Instance);
                AlfaPresentationDataSet dsPO = e.Sender as AlfaPresentationDataSet;
                if (dsPO != null)
                {
                    operStartInfo.Selection = dsPO.GetSelection();
                }
                e.ActionInfo.ClassOperationEndInfo = ms.Solution.ExecuteClassOperation(operStartInfo);
            }

            // Globals are chained under "Editor" and the sender becomes the activator. Init runs
            // only after every setting above, and only then does the view replace the owned
            // object.
            view.Globals = vars.CreateNext("Editor");
            view.Activator = sender;
            view.HostedByWizardOrEditor = true;
            view.ActivatorInfo = e.ActionInfo;
            view.Init();
            presObject = view;

            if (manager.WorkflowHandler.IsActive)
            {
                // A workflow's target guided data view is used only when the workflow is active,
                // the step has a target, the step creates a new artifact and the workflow was
                // started for a new object.
                AlfaWorkflowStep? currentStep = manager.WorkflowHandler.GetCurrentStep();
                AlfaWorkflowInfo? currentInfo = manager.WorkflowHandler.GetCurrentInfo();
                if (    currentStep != null 
                    && !currentStep.Template.TargetGDV.IsEmptyOrNull() 
                    && currentStep.NewArtifact 
                    && currentInfo != null 
                    && currentInfo.StartForNewObject
                )
                {
                    view.OptionalGuidedDataView = currentStep.Template.TargetGDV;
                }
            }
            // Without a workflow target, the guided data view is derived from the edited instance.
            if (view.OptionalGuidedDataView.IsEmptyOrNull())
            {
                view.SetOptionalGuidedDataView(iB);
            }
            // The event's current object is switched to the new editor. Its buttons are adjusted
            // for editor rendering before the edit dialog model is created and added to the
            // response.
            e.CurrentObject = presObject;

            AlfaPresentationObject.AdjustPresentationButtonsForRenderingInEditor(view);

            var editDialogModelFactory = manager.GetModelFactory<EditDialogFactory>();
            ResponseModelPart startDisplayModel = editDialogModelFactory.Create(e.CurrentObject);
            e.ResponseParts.Add(startDisplayModel);
        }

        /// <summary>
        /// An explicit view name is kept. Otherwise, the class editor is looked up by class name,
        /// with ":" and the stereotype appended when the class has stereotypes and the value is
        /// defined. For example, class Task with stereotype Bug looks up "Task:Bug". If no editor
        /// is found, View stays empty.
        /// </summary>
        private void GetEditInfo(AlfaActionInfo anInfo)
        {
            if (anInfo.View != "")
            {
                return;
            }

            string sClassName = anInfo.Instance.Class.Name;
            if (anInfo.Instance.Class.HasStereotypes)
            {
                AlfaStrValue v = anInfo.Instance.GetStrValue("Stereotype");
                if (v != null && ((AlfaValue)v).Defined())
                {
                    sClassName = sClassName + ":" + v.Datum;
                }
            }
            else
            {
                sClassName = anInfo.Instance.Class.Name;
            }

            AlfaViewDef viewDef = ms.Solution.GetClassEditor(sClassName);

            if (viewDef != null)
            {
                anInfo.View = viewDef.Name;
            }
        }

        protected void CreateGroupEditView(PresentationEvent e)
        {
            // Unlike CreateEditView, this method stores the modal event, checks no edit rights and
            // adds no response part. The editor view always gets the fixed id "Editor".
            SetModalEvent(e);     // beam to manager, so it can switch to editing

            ms.RightsManager.ClearShortTermHash();
            IPresentationObject sender = e.Sender;

            // Fetch the editor view def
            if (e.ActionInfo.View == "")
            {
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("The Edit view has not been defined."));
            }

            AlfaViewDef viewDef = ms.ViewManager.GetEditViewDef(e.ActionInfo.View);

            if (viewDef == null)
            {
                throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("The Edit view {0} does not exist."), e.ActionInfo.View));
            }

            e.EditorType = EditorType.GroupEditor;

            AlfaGlobalVars vars = sender.Globals;
            AlfaView view = new AlfaView(ms, viewDef, "Editor");
            view.TestMode = e.TestMode;
            view.Globals = vars.CreateNext("Editor");
            view.Activator = sender;
            view.Init();

            // The group editor wraps the initialised view, takes the action's reference as its
            // base and all references of the action's block as the objects edited together, and
            // then replaces the owned object.
            AlfaPresentationGroupEditor ge = new AlfaPresentationGroupEditor(ms, view);
            ge.SetBaseReference(e.ActionInfo.Reference);

            ge.References.Set(e.ActionInfo.RefBlock);

            ge.Init();
            presObject = ge;
        }


        protected void CreateShowView(PresentationEvent e)
        {
            // No view is built here. The method only checks the instance and sets the viewer type
            // and, for links, the message the caller uses.
            SetModalEvent(e);     // beam to manager, so it can switch to editing

            if (e.ActionInfo.Reference.IsEmpty)
            {
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("No instance to be shown."));
            }

            AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);
            if (cls == null)
            {
                throw new PrideRenException(Tr.Translate("The class of reference is not known."));
            }

            e.ActionInfo.Instance = ms.GetInstance(e.ActionInfo.Reference);

            if (e.ActionInfo.Instance == null)
            {
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("The object cannot be found."));
            }

            // Document
            e.ShowViewerType = ShowViewerType.None;
            if (cls.HasParent("ALFA_IDOCUMENT"))
            {
                e.ShowViewerType = ShowViewerType.IDocument;
            }
            // URIs open in new window
            else if (cls.HasParent("ALFA_URI"))
            {
                e.ShowViewerType = ShowViewerType.Url;

                // The URL comes from the LINK value with server variables applied. When LINK is
                // undefined, e.Message keeps its previous value, and an empty message throws.
                AlfaValue v = e.ActionInfo.Instance.GetValue("LINK");
                if (v != null && ((AlfaValue)v).Defined())
                {
                    e.Message = ms.ApplyServerVarsTo(v.ToString(), false);
                }
                if (e.Message == "")
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("URL is not defined."));
                }
            }
            else
            {
                throw new QuanoLix.AlfaSolutionException(Tr.Translate("The object cannot be displayed."));
            }
        }

        /// <summary>
        /// Creates the wizard view
        /// </summary>
        /// <param name="aWizardDef">Wizard definition</param>
        /// <param name="bCreateMode">Indicates whether it's create mode</param>
        protected void CreateObjectWizard(PresentationEvent e, AlfaWizardDef aWizardDef, bool bCreateMode)
        {
            SetModalEvent(e);			// beam to manager, so it can switch to editing

            // Edit rights are checked only when editing an existing reference with a wizard def
            // that asks for the check.
            if (
                   e.ActionInfo.ViewMode == AppViewMode.Edit
                && !e.ActionInfo.Reference.IsEmpty
                && (aWizardDef.CheckRights == true)
            )
            {
                AlfaInstanceAccessor iAccessor = new AlfaInstanceAccessor(ms);

                if (!iAccessor.CanEditInstance(e.ActionInfo.Reference))
                {
                    throw new QuanoLix.AlfaSolutionException(iAccessor.Error);
                }
            }

            IPresentationObject sender = e.Sender;
            AlfaClass cls = ms.FindClassById(e.ActionInfo.Reference.ClassId);

            AlfaGlobalVars vars = sender.Globals;
            // The wizard's globals are chained under "Wizard", and its id is the sender's id with
            // "0" appended.
            AlfaWizard wiz = new AlfaWizard(manager, vars.CreateNext("Wizard"), sender.Id + "0");
            wiz.TestMode = e.TestMode;

            if (e.ActionInfo != null && e.ActionInfo.WorkflowInfo != null)
            {
                wiz.WorkflowStep = e.ActionInfo.WorkflowInfo.Step;
            }
            wiz.IsCreateMode = bCreateMode;
            wiz.BaseReference = e.ActionInfo.Reference;

            // A read-only action makes the wizard read-only. Otherwise the wizard keeps its
            // default mode.
            if (e.ActionInfo.ViewMode == AppViewMode.ReadOnly) wiz.ViewMode = AppViewMode.ReadOnly;

            wiz.Activator = sender;
            wiz.ActivatorAction = e.ActionInfo;
            wiz.BaseClassName = e.ActionInfo.ClassName;
            // The wizard is created from its def and becomes the owned object before OnEnter runs,
            // so OnEnter already sees it as current.
            wiz.Create(aWizardDef);
            presObject = wiz;
            wiz.OnEnter();
        }

        /// <summary>
        /// Set up the data workbench.
        /// </summary>
        /// <param name="e">event that triggered the operation</param>
        protected void CreateDataWorkbench(PresentationEvent e)
        {

        }

        /// <summary>
        /// Selects an object from a list. The selection may be multi selection
        /// or simple selection.
        /// The method modifies the data of the current event to send the selector
        /// application invormation via XML.
        /// After the selection, the event is used to close the selector and return control to
        /// its owner. At the same time data about the selection is returned to the owner.
        /// </summary>
        /// <param name="e">The event that triggered the operation.
        ///                 E is assumed to have sufficient selector information (see SelectorInfo structure.</param>
        protected void CreateSelectorView(PresentationEvent e)
        {
            SetModalEvent(e);     // beam to manager, so it can switch to editing

            IPresentationObject sender = e.Sender;

            // SelectorType stays None only on the no-selector-def error path below. The action's
            // parameters are always passed to the selector.
            e.SelectorType = SelectorType.None;
            e.ActionInfo.SelectorInfo.Parameters = e.ActionInfo.Parameters;

            // Internal document selection needs no selector def. With storage outside the database
            // it only marks a file selector and builds no view, so the owned object stays
            // unchanged.
            if (e.ActionInfo.SelectorInfo.SelectorDef == null && e.ActionInfo.ClassName.Equals("ALFA_IDOCUMENT"))
            {
                e.ActionInfo.SelectorInfo.Activator = sender;
                e.ActionInfo.SelectorInfo.Caption = Tr.Translate("Internal Document Selector");
                e.ActionInfo.SelectorInfo.SelectableClasses.Add("ALFA_IDOCUMENT");
                if (ms.DocManager.StorageType != DocStorageType.InternalStorage)
                {
                    e.SelectorType = SelectorType.File;
                }
                else
                {
                    // With internal storage, a default document selector view is built for the
                    // same reference and becomes the owned object.
                    AlfaViewDef viewDef = AlfaDocumentDesktop.CreateDefaultSelectroViewDef();
                    AlfaView view = new AlfaView(ms, viewDef, "Selector");
                    view.ShowDeveloperInfo = false;
                    view.SetBaseReference(e.ActionInfo.Reference);
                    view.SetSelectorInfo(e.ActionInfo.SelectorInfo);
                    view.Activator = sender;
                    view.HostedByWizardOrEditor = true;
                    view.Init();
                    presObject = view;
                }

            }
            else
            {
                e.SelectorType = SelectorType.Instance;

                // A missing selector def is reported as an info message. Any follow-up operation
                // is cancelled and no view is built.
                if (e.ActionInfo.SelectorInfo.SelectorDef == null)
                {
                    string errMsg = Tr.Translate(AlfaError.ERR_MESS_PARAMNOTAA.GetDescription());
                    e.Type = PresentationEventType.Message_Show;
                    e.EventMessage = new EventMessage(errMsg, MessageType.Info, MessageBoxButtons.OK, "");

                    e.ActionInfo.NextOperation = ButtonOperation.None;
                    e.Message = errMsg;
                    e.Exception = null;
                    return;
                }

                // May throw, or may replace the selector def with a filtered copy holding only the
                // classes the control or button allows.
                ValidateSelectableClasses(e);

                e.ActionInfo.SelectorInfo.Activator = sender;
                AlfaViewDef moViewDef = AlfaSelectorDef.CreateDefaultSelectorViewDef();
                // A selector with a Guid names the view after it and saves its context, so the
                // selector's settings are kept under that name.
                if (!string.IsNullOrEmpty(e.ActionInfo.SelectorInfo.SelectorDef.Guid))
                {
                    moViewDef.Name = e.ActionInfo.SelectorInfo.SelectorDef.Guid;
                    moViewDef.SaveContext = true;
                }
                AlfaView view = new AlfaView(ms, moViewDef, "Selector");
                view.ViewType = AlfaViewType.SelectorView;
                view.ShowDeveloperInfo = false;
                view.SetBaseReference(e.ActionInfo.Reference);
                view.SetSelectorInfo(e.ActionInfo.SelectorInfo);
                view.Activator = sender;
                view.Init();
                presObject = view;
            }
        }


        /// <summary>
        /// Checks whether a class entry of a custom selector is one of the valid classes
        /// </summary>
        private bool ValidCustomSelectorClassEntry(List<string> validClasses, string customSelectorClass, bool bIsTypeInfo)
        {
            if (validClasses.Contains(customSelectorClass))
                return true;

            string p = customSelectorClass.Split(':')[0];
            if (validClasses.Contains(p))
                return true;

            //check parents for valid in case of TypeInfo
            if (bIsTypeInfo && ms != null)
            {
                AlfaClassArray parents = new AlfaClassArray();
                var cType = ms.FindClassByName(p);
                if (cType != null)
                {
                    cType.GetAllParents(parents);
                    if (parents != null && parents.Count > 0)
                    {
                        for (int y = 0; y < validClasses.Count; y++)
                        {
                            string c = validClasses[y].Split(':')[0];
                            if (
                                parents.Contains(c)
                               )
                                return true;
                        }
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// validates if all classes of the custom selector are valid classes in the current selector or if the end-user cannot select any object at all
        /// </summary>
        /// <param name="e"></param>
        private void ValidateSelectableClasses(PresentationEvent e)
        {
            // Stays true unless filtering removes every class entry; only that case ends in the
            // exception at the end.
            bool cxy = true;
            string errMsg = "";
            try
            {
                // Filtering applies only to selector defs registered with the view manager.
                if (ms.ViewManager.Selectors.FindByName(e.ActionInfo.SelectorInfo.SelectorDef.Name) != null)
                {
                    AlfaView view = null;
                    AlfaPresentationDataSet pds = null;
                    AlfaProfileToolBar tb = null;
                    if (e.Sender != null)
                    {
                        if (e.Sender is AlfaView)
                        {
                            view = (AlfaView)e.Sender;
                        }
                        else if (e.Sender is AlfaPresentationDataSet)
                        {
                            pds = (AlfaPresentationDataSet)e.Sender;
                        }
                        else if (e.Sender is AlfaProfileToolBar)
                        {
                            tb = (AlfaProfileToolBar)e.Sender;
                        }
                    }

                    // A view sender needs the id of the control that opened the selector. Data set
                    // and toolbar senders use the action's button instead.
                    if (view != null && !string.IsNullOrEmpty(e.ButtonId))
                    {
                        string samples = "";
                        bool bIsTypeInfo = false;
                        AlfaControl ctrl = view.FindControlById(e.ButtonId);
                        if (ctrl != null && ctrl.Type == "EditSearch")
                        {
                            // Allowed classes come from the first source that is set: the
                            // control's selected class, then the type info of the bound property,
                            // then the selectable classes of its object selector.
                            if (!string.IsNullOrEmpty(ctrl.ControlDef.SelectedClass))
                                samples = ctrl.ControlDef.SelectedClass;
                            //property from instance
                            if (string.IsNullOrEmpty(samples) && !string.IsNullOrEmpty(ctrl.ControlDef.PropertyName) && view.BaseInstance != null)
                            {

                                samples = (view.BaseInstance.Class.GlobalProperties.Find(ctrl.ControlDef.PropertyName)).TypeInfoAsString;
                                if (!string.IsNullOrEmpty(samples))
                                    bIsTypeInfo = true;
                            }

                            if (string.IsNullOrEmpty(samples))
                            {
                                string selectorDefName = ctrl.ControlDef.ObjectSelector;
                                if (!string.IsNullOrEmpty(selectorDefName))
                                {
                                    // Only the part after the first colon names the selector, so
                                    // "Custom:MySel" gives "MySel".
                                    if (selectorDefName.Contains(":"))
                                    {
                                        selectorDefName = selectorDefName.Split(':')[1];
                                    }
                                    // Only a selector that is neither the empty placeholder nor a
                                    // registered selector is read from its XML object definition.
                                    // Read errors are logged and leave the classes empty.
                                    bool bIsEmpty = selectorDefName == "EMPTY_SelectorDef";
                                    bool bValidSelector = ms.ViewManager.Selectors.FindByName(selectorDefName) != null;
                                    if (!bIsEmpty && !bValidSelector)
                                    {
                                        try
                                        {
                                            AlfaXmlObject xmlObject = ms.ViewManager.XmlObjects.FindByName(selectorDefName);
                                            if (xmlObject != null)
                                            {
                                                ObjectSelectorDef oselectorDef = new ObjectSelectorDef();
                                                oselectorDef.ReadXml(xmlObject.XmlDef, ms);
                                                samples = oselectorDef.SelectableClasses.ToCommaString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.WriteDebug(LogSubjects.Indicator, ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        else if (ctrl != null && ctrl.Type == "RoleEditSearch")
                        {
                            samples = "Person,OrgaUnit";
                        }

                        List<string> allowedClassesFromControl = new List<string>();
                        if (!string.IsNullOrEmpty(samples))
                        {
                            // Class names are split on commas as they stand, without trimming, so
                            // they must match entry names exactly.
                            allowedClassesFromControl.AddRange(samples.Split(','));
                        }

                        if (allowedClassesFromControl.Count > 0)
                        {

                            // Filtering works on a copy so the cached selector def is not changed.
                            // It runs from the end so RemoveAt does not skip the next entry.
                            AlfaSelectorDef selectorDefClone = new AlfaSelectorDef();
                            XmlSerializableUtils.CopyTo(e.ActionInfo.SelectorInfo.SelectorDef, selectorDefClone);
                            for (int i = selectorDefClone.ClassEntries.Count - 1; i >= 0; i--)
                            {
                                AlfaSelectorClassEntry entry = selectorDefClone.ClassEntries[i];
                                if (!ValidCustomSelectorClassEntry(allowedClassesFromControl, entry.ClassName, bIsTypeInfo))
                                {
                                    selectorDefClone.ClassEntries.RemoveAt(i);
                                }

                            }
                            if (selectorDefClone.ClassEntries.Count == 0)
                            {
                                cxy = false;
                                errMsg = Tr.Translate("The classes selectable in the assigned custom selector do not match the selectable classes in the control. Please raise this issue with your solution designer.");
                            }
                            // The filtered copy is assigned even when it is empty; the empty case
                            // then throws after the catch block.
                            e.ActionInfo.SelectorInfo.SelectorDef = selectorDefClone;
                        }
                    }
                    else if (pds != null || tb != null)
                    {
                        if (e.ActionInfo.Button != null)
                        {
                            // Buttons use their selected class first and fall back to their object
                            // selector. Parent-class matching is never applied to buttons.
                            string selectorClasses = e.ActionInfo.Button.SelectedClass;
                            if (string.IsNullOrEmpty(selectorClasses))
                            {
                                string selectorDefName = e.ActionInfo.Button.ObjectSelector;

                                if (!string.IsNullOrEmpty(selectorDefName))
                                {
                                    if (selectorDefName.Contains(":"))
                                    {
                                        selectorDefName = selectorDefName.Split(':')[1];
                                    }

                                    bool bIsEmpty = selectorDefName == "EMPTY_SelectorDef";
                                    bool bValidSelector = ms.ViewManager.Selectors.FindByName(selectorDefName) != null;
                                    if (!bIsEmpty && !bValidSelector)
                                    {
                                        try
                                        {
                                            AlfaXmlObject xmlObject = ms.ViewManager.XmlObjects.FindByName(selectorDefName);
                                            if (xmlObject != null)
                                            {
                                                ObjectSelectorDef oselectorDef = new ObjectSelectorDef();
                                                oselectorDef.ReadXml(xmlObject.XmlDef, ms);
                                                selectorClasses = oselectorDef.SelectableClasses.ToCommaString();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.WriteDebug(LogSubjects.Indicator, ex.Message);
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(selectorClasses))
                            {
                                List<string> allowedClasses = new List<string>();
                                if (!string.IsNullOrEmpty(selectorClasses))
                                {
                                    allowedClasses.AddRange(selectorClasses.Split(','));
                                }

                                //prepare selector custom def not dirty the cached object
                                AlfaSelectorDef selectorDefClone = new AlfaSelectorDef();
                                XmlSerializableUtils.CopyTo(e.ActionInfo.SelectorInfo.SelectorDef, selectorDefClone);

                                for (int i = selectorDefClone.ClassEntries.Count - 1; i >= 0; i--)
                                {
                                    AlfaSelectorClassEntry entry = selectorDefClone.ClassEntries[i];
                                    if (!ValidCustomSelectorClassEntry(allowedClasses, entry.ClassName, false))
                                    {
                                        selectorDefClone.ClassEntries.RemoveAt(i);
                                    }
                                }
                                if (selectorDefClone.ClassEntries.Count == 0)
                                {
                                    cxy = false;
                                    errMsg = Tr.Translate("The classes selectable in the assigned custom selector do not match the selectable classes in the button. Please raise this issue with your solution designer.");
                                }
                                e.ActionInfo.SelectorInfo.SelectorDef = selectorDefClone;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure while working out the classes is only logged, and the selector
                // is used as it stands at that point.
                LogHelper.WriteDebug(LogSubjects.Indicator, ex.Message);
            }

            if (!cxy)
            {
                //Cancel validation with message
                throw new QuanoLix.AlfaSolutionException(errMsg);
            }
        }

        /// <summary>
        /// Preprocess an event.
        /// Preprocessing should clear all cached information about the basis for the selecetd
        /// ACTION/vERB/DiagramOperation.:
        /// anInfo clearBasis();
        /// </summary>
        /// <param name="e">The event.
        /// e.sender should be the current callee (this).</param>
        protected void PreprocessEvent(PresentationEvent e)
        {
            // Non-regular events skip preprocessing entirely.
            if (e.IsRegularEvent == false)
                return;

            e.Sender.PreprocessEvent(e);
        }

        /// <summary>
        /// ExecuteSemanticAction executes an action based on its semantics.
        /// E.g. delete deletes the objects that are selected, print sends the
        /// selection to hebe printed. Query executes the object selected as query.
        /// The actions are applied in the order of their selection. The originator for the
        /// verb events is the first mentioned class. (Not done)
        ///
        ///
        /// If any of the actions fr a specific object or relationship in an editor fails, the
        /// entire transaction has to be cancelled. That is either all operations have to
        /// succeed, or none are to be executed.
        /// </summary>
        /// <param name="e"></param>
        protected void ExecuteSemanticAction(PresentationEvent e)
        {
            if (e.IsRegularEvent == false)
                return;

            IPresentationObject sender = e.Sender;

            // The same ExecuteEvent call serves execution and enabling; the EnableAction flag
            // tells the sender which one is meant. Here it is false, and non-regular events are
            // skipped.
            e.ActionInfo.EnableAction = false;
            sender.ExecuteEvent(e);
        }

        /// <summary>
        /// Enables a semantic action. This is called when the action is NOT executed
        /// </summary>
        protected void EnableSemantcAction(PresentationEvent e)
        {
            IPresentationObject sender = e.Sender;
            // Unlike ExecuteSemanticAction, this method runs for non-regular events too.
            e.ActionInfo.EnableAction = true;
            sender.ExecuteEvent(e);
        }

        /// <summary>
        /// This method executes all pending operations associated with the current event.
        /// It should be called during the presentation after all outer level semantic
        /// operations are completed and the user has accepted the results.
        /// It is impossible to execute semantic operations while an editor containing
        /// some related data is open.
        /// All the events that are executed in this sequence are method based events.
        /// That is every one stands for a single semantic method invokation.
        /// There for the event has to have a valid ActionInfo structure.
        /// </summary>
        public void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
        {
            // Passes the edit outcome to the sender, which runs the pending operations.
            e.Sender.ExecuteAfterEditEvent(e, bRes);
        }

        protected void ExecuteClassOperation(ClassOperation curClsOper, PresentationEvent e, AlfaRefArray selection, bool bRes)
        {
            // The caller is the owned object's base reference. When that is missing or empty and
            // the sender is a data set, the data set's base reference is used instead.
            AlfaReference callerRef = presObject?.BaseReference ?? AlfaReference.Empty;
            AlfaPresentationDataSet dsPO = e.Sender as AlfaPresentationDataSet;
            if (dsPO != null && callerRef.IsEmpty)
            {
                callerRef = dsPO.BaseReference;
            }

            ClassOperationStartInfo operStartInfo = new ClassOperationStartInfo(e.ActionInfo.ClassOperationOwner, curClsOper, callerRef, e.ActionInfo.Tag as AlfaRefArray, e.ActionInfo.Instance);
            operStartInfo.Selection = selection;

            e.ActionInfo.ClassOperationEndInfo = ms.Solution.ExecuteClassOperation(operStartInfo);

            // A message from the operation turns the event into an info message, and nothing else
            // is set up.
            if (((string)e.ActionInfo.ClassOperationEndInfo.Message).IsDefined())
            {
                e.EventMessage = new EventMessage(e.ActionInfo.ClassOperationEndInfo.Message, MessageType.Info, MessageBoxButtons.OK, "");
                e.Type = PresentationEventType.Message_Show;
            }

            else if (e.ActionInfo.ClassOperationEndInfo.Instance != null)
            {
                e.ActionInfo.Instance = e.ActionInfo.ClassOperationEndInfo.Instance;
                e.ActionInfo.NextOperation = ButtonOperation.Edit;

                if (((string)e.ActionInfo.ClassOperation.View).IsDefined())
                {
                    e.ActionInfo.View = e.ActionInfo.ClassOperation.View;
                }
                else
                {
                    e.ActionInfo.ViewDef = ms.Solution.GetEditInfo(e.ActionInfo.ClassOperation, e.ActionInfo.Instance);
                }
            }
            else if (((string)e.ActionInfo.ClassOperation.View).IsDefined())
            {
                AlfaClass cls = ms.FindClassByName(e.ActionInfo.ClassName);
                e.ActionInfo.Instance = ms.CreateTmpInstance(cls);
                e.ActionInfo.NextOperation = ButtonOperation.Edit;

                e.ActionInfo.View = e.ActionInfo.ClassOperation.View;
            }
        }

        public void ExecuteClipboardOperation(PresentationEvent e)
        {
            // Every sub type is preprocessed, but only copy and cut are then executed by the
            // sender.
            PreprocessEvent(e);

            switch (e.SubType)
            {
                case ButtonOperation.CopySelection:
                case ButtonOperation.CutSelection:
                    {
                        e.Sender.ExecuteEvent(e);
                        break;
                    }
            }
        }


        /// <summary>
        /// Prepare execution of buttons which depend on result of preceding submit (including rule execution).
        /// The actual execution happens within manager.HandleEvent().
        /// Execution of buttons promotes execution to alfa objects (presentation objects).
        /// </summary>
        /// <param name="e">PresenteationEvent containing the action's information.</param>
        protected void SubmitControl(PresentationEvent e)
        {
            string sButtonId = e.ButtonId;
            // The sender must be a view and the button id must name one of its controls; otherwise
            // the cast or the explicit check throws.
            AlfaView view = (AlfaView)e.Sender;

            AlfaControl ctrl = view.FindControlById(sButtonId);
            if (ctrl == null)
            {
                throw new PrideRenException(string.Format(Tr.Translate("Control {0} does not exist."), sButtonId));
            }

            view.SubmitControl(ctrl);

            // An Apply control registers its saved base instance for save in its own in-memory
            // transaction, which this handler does not count. res stays false unless the instance
            // resolves, so the finally block ends the transaction with false on any failure.
            if (ctrl.ControlDef.SubType == "Apply")
            {
                AlfaReference baseReference = view.GetControlBaseReference(ctrl);
                if (!baseReference.IsEmpty && baseReference.InstanceId > 0)
                {
                    ms.StartInMemoryTransaction(true);
                    bool res = false;
                    try
                    {
                        AlfaInstRef ib = new AlfaInstRef(baseReference);
                        ms.RegisterInstanceForSave(ib);
                        if (ib.Instance == null)
                        {
                            throw new PrideRenException(Tr.Translate("Cannot register the instance for the update."));
                        }
                        res = true;
                    }
                    finally
                    {
                        ms.EndInMemoryTransaction(res, false);
                    }
                }
            }

            AlfaPresentationObject? po = null;
            // look for dependencies
            if (ctrl.Type == "Button" && ctrl.ControlDef.TreeRescan && manager.ModalLevel == 0)
            {
                // find explorer up in the stack;
                PresentationObjectArray parObjects = new PresentationObjectArray();
                view.GetParentObjects(parObjects);
                for (int index = 0; index < parObjects.Count; index++)
                {
                    if (parObjects[index] is AlfaPresentationExplorer)
                    {
                        po = (AlfaPresentationObject)parObjects[index];
                        break;
                    }
                }
                if (po != null && po is AlfaPresentationExplorer)
                {
                    AlfaPresentationExplorer explorer = (AlfaPresentationExplorer)po;
                    explorer.RescanBaseReference(e, explorer.RightView);
                    return; // don't update the button that issued the event because after the rescan the button does not exist
                            // all other buttons are updated, too!
                }
            }

            // The submitted control's model is sent back so the client shows its new state.
            manager.UpdateControlModel(e, ctrl);

            //check inside a cockpit embedded into content area and refresh the content layout
            if (view.HostingContentAreaItemButton != null)
            {
                view.GetFilterSummaryForCockpitEmbeddedView(view.CockpitEmbeddedViewFilterSummary);
                if (view.HostingView != null && view.IsBaseReferenceUserGlobal())
                {
                    var contentAreaService = ms.ServiceProvider.GetRequiredService<ContentAreaPresentationHelper>();
                    e.ResponseParts.AddRange(contentAreaService.RescanContentAreaVieOnGlobalFilterChanged(view.HostingView));
                }
            }
            
        }

        protected void SimpleTabSetSelectedIndex(PresentationEvent e)
        {
            // Arg must be a numeric string; otherwise the cast or parse throws, and HandleEvent
            // turns that into a message.
            int chVal = int.Parse((string)e.Arg);
            AlfaView view = (AlfaView)e.Sender;

            ((AlfaSimpleTabControl)view.FindControlById(e.ButtonId)).SelectedIndex = chVal;

            // Chart view support with entries follows the tab index and stores the setting right
            // away.
            if (view.ChartViewsSupport?.Count > 0)
            {
                view.ChartViewsSupport.SelIndex = chVal;
                view.ChartViewsSupport.WriteSettingsToDB();
            }

        }


        /// <summary>
        /// Saves an instance as the most recent one in optional DB table.
        /// </summary>
        /// <param name="aRef"></param>
        protected void SaveAsRecentObject(AlfaReference aRef)
        {
            // Nothing is recorded when the server option is off or no named user is logged in.
            if (!ms.Alias.ServerOptions.SaveRecentObjects)
            {
                return;
            }

            if (ms.User == null || ms.User.Name == "")
            {
                return;
            }

            // The user name goes through AlfaSql.GetSqlString before it is placed into the
            // statements below.
            string sUserName = AlfaSql.GetSqlString(ms.User.Name);

            AlfaStrArray sqlCmds = new AlfaStrArray();

            // delete ALFA_RECENTOBJ where user, classid and instid...
            string sSql = "DELETE FROM " + "ALFA_RECENTOBJECTS" + " WHERE USER_NAME = '" + sUserName + "'" +
            " AND CLASSID = " + aRef.ClassId.ToString() + " AND INSTID = " + aRef.InstanceId.ToString();

            sqlCmds.Add(sSql);

            // insert ALFA_RECENTOBJ
            DateTime dtNow = DateTime.Now;

            sSql = "INSERT INTO " + "ALFA_RECENTOBJECTS" + " (USER_NAME, CLASSID, INSTID, UPDATE_YEAR, UPDATE_DAY) VALUES( " +
            "'" + sUserName + "', " + aRef.ClassId.ToString() + ", " + aRef.InstanceId.ToString() +
            ", " + dtNow.Year.ToString() + ", " + dtNow.DayOfYear.ToString() + " )";

            sqlCmds.Add(sSql);

            // add/update
            ms.ExecuteNativeSqlDirect(sqlCmds, true);
        }

        protected void CompleteSelection(AlfaRefArray aSelection)
        {
            if (!(presObject is AlfaView))
            {
                return; // unexpected situation
            }

            // An action is executed with the presentation object shown in the editor
            // of the current event being sender and handling object
            // the selected set is in the child selector of this ed as child selector.
            // We have to move the selection in that selector, close that editor, move
            // the selection back in this object and close it. Watch for selectors and non declarative
            // editors.

            AlfaView editor = (AlfaView)presObject; // Call editor now is editor
            // The selection is copied into the editor's selector info before exit and copied back
            // afterwards, so changes made during OnExitMethod reach the caller's array.
            editor.SelectorInfo.Selection.Set(aSelection);

            editor.OnExitMethod(true);


            aSelection.Set(editor.SelectorInfo.Selection);
            // The editor is disposed before its error state is read. An AlfaSolutionException is
            // rethrown wrapped in a new one; any other exception object is thrown again as it is.
            editor.Dispose();

            if (null != editor.ErrorState.Exception)
            {
                if (editor.ErrorState.Exception is AlfaSolutionException)
                {
                    throw new AlfaSolutionException(editor.ErrorState.Exception);
                }

                throw editor.ErrorState.Exception;
            }
        }

        public void ChangeMMCulture(PresentationEvent e)
        {
        }

        /// <summary>
        /// Sets the base culture of the view
        /// </summary>
        /// <param name="e"></param>
        public void ChangeDataCulture(PresentationEvent e)
        {
            // Only an int argument changes the culture; any other argument leaves the sender
            // unchanged. After the change the sender rescans so it shows data in the new culture.
            if (e.Arg != null && e.Arg is int)
            {
                //work around until no base culture is necessary
                e.Sender.SetDataCulture((int)e.Arg);
                e.Sender.RescanObject();
            }
        }
        #endregion generic presentation helper functions

        protected void SetNeedRescan(PresentationEvent e)
        {
            // If the action has a special flag, set this NeedRescan flag
            // Default behaviour is to execute rescan after an action
            // Remark: PublishObject is a special case!
            if (
                   e.ActionInfo != null
                && (e.ActionInfo.Name.Equals("PublishObject"))
            )
            {
                e.NeedRescan = false;
            }
            else if (   e.ActionInfo != null 
                     && !e.ActionInfo.RescanAfterExecution)
            {
                e.NeedRescan = false;
            }
            else
            {
                e.NeedRescan = true;
            }
        }

        protected void RescanObject(PresentationEvent e)
        {
            // No rescan happens here. The method only sets the flag, and a presentation object
            // sender also saves its runtime settings.
            SetNeedRescan(e);

            if (e.Sender is AlfaPresentationObject)
            {
                ((AlfaPresentationObject)e.Sender).SaveRunTimeSettings();
            }
        }

        protected AlfaRefArray UploadFiles(PresentationEvent ev)
        {
            AlfaRefArray result = new AlfaRefArray();

            // With no files, an empty result is returned at once; an empty list stays in files
            // because this return skips DisposeFiles.
            if (files == null || files.Count == 0) return result;

            AlfaPresentationObject po = (AlfaPresentationObject)ev.Sender;

            switch (ev.Type)
            {

                case PresentationEventType.UploadFile_Close:
                    {
                        if (po is AlfaDocumentDesktop)
                        {
                            // Files whose extension the download rules do not allow are skipped
                            // without notice in this branch.
                            FileExtensionLists fileExtFilter = DownloadManager.GetFileExtensionList(ms);

                            ev.NeedRescan = true;
                            AlfaDocumentDesktop dd = po as AlfaDocumentDesktop;

                            DocNodeInfo currentFolder = dd.GetCurrentDocFolder();

                            // Existing documents are read from the current folder, or from the
                            // root when the folder has no reference. They are indexed by PATH so
                            // each upload can find a document with the same path.
                            AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "PATH,EXTERNAL_SOURCE_ID");
                            if (!currentFolder.Reference.IsEmpty)
                            {
                                sql.Where = $"PARENT = '{currentFolder.Reference}'";
                            }
                            else
                            {
                                sql.Where = $"PARENT IS NULL";
                            }
                            AlfaDataSet existingFilesDS = ms.GetDataSet(sql);
                            Hashtable paths = existingFilesDS.CreateHashTableForColumn("PATH");
                            foreach (var file in this.Files)
                            {
                                string fileName = file.Name;
                                if (!fileExtFilter.IsExtensionAllowed(fileName))
                                {
                                    continue;
                                }

                                // The lookup key joins the folder path and file name, for example
                                // folder Docs and file a.pdf give Docs/a.pdf on a system using
                                // '/'. A new path is uploaded; an existing one reloads the first
                                // matching document together with its external id.
                                string filePath = Path.Combine(currentFolder.Path, fileName);
                                AlfaIntArray fileIds = paths[filePath] as AlfaIntArray;
                                using (Stream fileStream = file.CreateReadStream())
                                {
                                    if (fileIds == null || fileIds.Count == 0)
                                    {
                                        ms.DocManager.UploadDocument(currentFolder, fileName, fileStream, DateTime.Now, DateTime.Now, null, null, null); 
                                    } 
                                    else
                                    {
                                        DocNodeInfo info = new DocNodeInfo(DocNodeType.Document);
                                        info.Name = fileName;
                                        info.Path = filePath;
                                        info.Reference = existingFilesDS[fileIds[0]].Reference;
                                        info.ExternalId = existingFilesDS.GetString(fileIds[0], "EXTERNAL_SOURCE_ID");
                                        ms.DocManager.ReloadDocument(info, fileStream);
                                    }
                                }

                            }
                            // After uploading, the desktop is cleared; the rescan flag set above
                            // makes it show the folder's new contents.
                            dd.Clear();
                        }
                        else if (po is AlfaPresentationDesignTree)
                        {
                            // A design tree gets local temporary copies in the action's result
                            // files before the explorer event handles them.
                            foreach (IFileInfo fi in this.Files)
                            {
                                string fileLocation = SaveTempFile(po, fi);
                                ev.ActionInfo.ResultFiles.Add(fileLocation);
                            }

                            AlfaPresentationDesignTree adt = po as AlfaPresentationDesignTree;
                            adt.HandleExplorerEvent(ev, manager);
                        }
                        else
                        {
                            // Any other sender gets only the temporary copies listed in the
                            // action's result files.
                            foreach (IFileInfo fi in this.Files)
                            {
                                string fileLocation = SaveTempFile(po, fi);
                                ev.ActionInfo.ResultFiles.Add(fileLocation);
                            }
                        }
                    }
                    break;

                case PresentationEventType.Selector_Close:
                    // selector for documents
                    if (ms.DocManager.StorageType != DocStorageType.InternalStorage)
                    {
                        var refPath = ms.DocManager.StorageType == DocStorageType.ExternalFileSystem ? AlfaDocMan.ExternalStorageFolderPath : ms.DocManager.DefaultStoragePath;
                        var folderInfo = ms.DocManager.FindFolderByPath(refPath);
                        if (folderInfo != null)
                        {
                            FileExtensionLists fileExtFilter = DownloadManager.GetFileExtensionList(ms);

                            foreach (var fi in this.Files)
                            {
                                string fileName = fi.Name;
                                if (!fileExtFilter.IsExtensionAllowed(fileName))
                                {
                                    throw new AlfaSolutionException(Tr.Translate($"File blocked from upload: {fileName}"));
                                }
                                try
                                {
                                    using (Stream file = fi.CreateReadStream())
                                    {
                                        DocNodeInfo nodeInfo = ms.DocManager.UploadDocument(folderInfo, file, fileName);
                                        AlfaReference newObj = nodeInfo.Reference;
                                        // Only documents that received a reference are returned,
                                        // so the result is filled only in this branch.
                                        if (!newObj.IsEmpty)
                                        {
                                            result.Add(newObj);
                                        }
                                    }
                                }
                                catch (Exception fileUploadEx)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Indicator, fileUploadEx.Message, fileUploadEx);
                                }
                            }
                        }
                    }
                    break;
            }

            // Reached only when no exception escaped; the storage copies are then removed and
            // files is set to null.
            DisposeFiles();
            return result;
        }

        private string SaveTempFile(AlfaPresentationObject aPO, IFileInfo file)
        {
            // The temporary name keeps the base name and extension with a new GUID in between, for
            // example report.pdf becomes report_<guid>.pdf. This lets repeated uploads of the same
            // name coexist.
            string fileLocation = AlfaRunTimeEnv.GetTmpPhysFileName(Path.GetFileNameWithoutExtension(file.Name) + "_" + AlfaGuid.New() + Path.GetExtension(file.Name));

            using (FileStream fileStream = new FileStream(fileLocation, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                using (Stream inputStream = file.CreateReadStream())
                {
                    inputStream.CopyTo(fileStream);
                }
            }
            // The path is registered with the given presentation object so the copy is removed
            // with its temporary files.
            aPO.TmpFiles.Add(fileLocation); //add to temp files to be deleted after logout

            return fileLocation;
        }


        #region Validation
        /// <summary>
        /// used to validate if the handler is valid to react an event. I.e. we can have a stack of handlers and only the last should/may respond to an event
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        public virtual bool IsValidEvent(PresentationEvent ev)
        {
            // The base handler accepts every event; handlers stacked above others override this to
            // restrict which events they answer.
            return true;
        }
        
        public virtual void RescanDataQualityAndIndicatorsForBaseObject()
        {
            // Only a sender that is an AlfaPresentationObject is rescanned; any other sender is
            // ignored.
            if (Sender is AlfaPresentationObject presObj)
            {
                this.RescanDataQualityAndIndicatorsForPresentationObject(presObj);
            }
        }

        public virtual void RescanDataQualityAndIndicatorsForPresentationObject(AlfaPresentationObject po)
        {
            // Objects without a base reference have nothing to rescan. Data quality rules run
            // before indicators, both on the calling thread.
            if (po != null && !AlfaReference.IsNullOrEmpty(po.BaseReference))
            {
                //before we started other tasks, inline for now
                po.RescanDataQualityRulesBaseObject();
                po.RescanIndicatorsFlexBaseObject();
            }
        }
        #endregion

    }
}
