/*
 * Handles add-style actions that may first ask the user to pick objects or upload files. Start
 * either runs the action directly, optionally after a confirmation or an enable check, or shows a
 * selector or file upload dialog. It keeps the original sender in realSender and the upload helper
 * in uploadHelper, because the later upload and close events need them. Uploaded files collect in
 * files until a close event turns them into the selection. Close events validate and apply the
 * selection to the sender, run the semantic action and any class operation, then either finish
 * with a rescan or continue into the inherited edit handler.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;

namespace PrideRen.PresentationEventHandlers
{
    public class AlfaPresentationHandlerAdd : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// Sender of the Start event. It is kept because the selector and upload events arrive
        /// later, and the selection is applied to this object rather than to their sender.
        /// </summary>
        private IPresentationObject realSender;
        /// <summary>
        /// Created only in the File selector branch of Start. UploadFile and UploadFile_Check use
        /// it without a null check, so they rely on that branch having run.
        /// </summary>
        private FileUploadHandlingHelper uploadHelper;

        /// <summary>
        /// Checks a selector result before it is applied; it is used only for Selector_Close, not
        /// for upload results.
        /// </summary>
        private readonly SelectionValidationHelper _selectionValidationHelper;

        public AlfaPresentationHandlerAdd(AlfaPresentationManager aMngr,
            SelectionValidationHelper selectionValidationHelper) :
            base(aMngr)
        {
            _selectionValidationHelper = selectionValidationHelper;
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    // Captured before any branch runs, so every later event of this action can
                    // reach the original sender.
                    realSender = e.Sender;
                    {
                        PreprocessEvent(e);
                        if (!e.ActionInfo.ShowSelector)
                        {
                            // Without a selector, the action's Tag is passed on as Arg.
                            e.Arg = e.ActionInfo.Tag;
                            if (e.ActionInfo.ShowConfirmation)
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessage = new EventMessage(e.Message);
                                // The dialog's answer comes back as Message_Close and is handled
                                // by the Message_Close case below.
                                e.CreateNextEvent(PresentationEventType.Message_Close);
                                SetModalEvent(e);
                            }
                            else
                            {
                                if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                                {
                                    // An ActionEnableException from the enable check becomes an
                                    // OK/Cancel question with the exception's text. The break then
                                    // leaves the switch without starting a transaction or running
                                    // the action.
                                    try
                                    {
                                        EnableSemantcAction(e);
                                    }
                                    catch (ActionEnableException ex)
                                    {
                                        e.ActionInfo.Message = ex.Message;
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.OKCancel,"");
                                        SetModalEvent(e);
                                        break;
                                    }

                                }
                                StartTransactionIfAny(e);
                                // ExecuteOnBeforeEdit is switched off before the action runs on
                                // this direct path.
                                e.ActionInfo.ExecuteOnBeforeEdit = false;
                                ExecuteSemanticAction(e);
                                // When AfterEdit is false, the transaction ends and the object is
                                // rescanned at once. Otherwise an edit event is built and the
                                // inherited edit handler continues.
                                if (!e.ActionInfo.AfterEdit)
                                {
                                    EndTransaction(true, false);
                                    e.Stop = true;
                                    RescanObject(e);
                                }
                                else
                                {
                                    CreateEditEvent(e);
                                    base.HandleEvent(e);
                                }
                            }
                        }
                        else
                        {
                            e.Type = PresentationEventType.Selector_Show;
                            // Temporary instance caching is on only while the selector view is
                            // built; the finally resets it even if CreateSelectorView throws.
                            ms.CacheInstancesTmp = true;
                            try
                            {
                                CreateSelectorView(e);
                            }
                            finally
                            {
                                ms.CacheInstancesTmp = false;
                            }
                            // CreateSelectorView can change the event type, so the dialog is
                            // prepared only if the type is still Selector_Show.
                            if (e.Type == PresentationEventType.Selector_Show)
                            {
                                if (e.SelectorType == SelectorType.File)
                                {
                                    // A file selector opens an upload dialog; the helper is kept
                                    // in uploadHelper for the upload events that follow.
                                    var configuration = manager.BriritorServicesProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>();
                                    uploadHelper = new FileUploadHandlingHelper(ms, id, realSender, configuration);
                                    uploadHelper.PrepareUploadFileDialog(e, manager.GetModelFactory<FileUploadDialogFactory>());
                                    SetModalEvent(e);
                                }
                                else
                                {
                                    // Any other selector is built from presObject by
                                    // SelectorDialogFactory and added to the response parts.
                                    e.CurrentObject = presObject;
                                    SetModalEvent(e);
                                    ResponseModelPart model = manager.GetModelFactory<SelectorDialogFactory>().Create(e.CurrentObject);
                                    e.ResponseParts.Add(model);
                                }
                            }
                        }
                        break;
                    }
                case PresentationEventType.UploadFile:
                    {
                        IUploadDownloadFileStorageProvider fileStorageProvider = 
                            manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
                        // Each upload appends the helper's returned files to files, creating the
                        // list on first use. Several UploadFile events therefore accumulate until
                        // a close event consumes them.
                        foreach (IFileInfo file in uploadHelper.HandleUploadFileEvent(e, fileStorageProvider, e.ModuleFileExt))
                        {
                            files ??= new List<IFileInfo>();
                            files.Add(file);
                        }
                        break;
                    }
                case PresentationEventType.UploadFile_Check:
                    {
                        uploadHelper.HandleCheckFilesEvent(e, manager.GetModelFactory<FileUploadDialogFactory>());
                        break;
                    }
                case PresentationEventType.Selector_Close:
                case PresentationEventType.Selector_Cancel:
                case PresentationEventType.UploadFile_Close:
                case PresentationEventType.UploadFile_Completed:
                    {
                        string id = e.SenderId; // нужно потом, для пересоздания селектора или выгрузки файлов

                        // Every type except Selector_Cancel counts as confirmed, so
                        // UploadFile_Close also proceeds. isUploadingCompleted covers both upload
                        // close types.
                        bool confirmed = e.Type != PresentationEventType.Selector_Cancel;
                        bool isUploadingCompleted = e.Type == PresentationEventType.UploadFile_Completed || e.Type == PresentationEventType.UploadFile_Close;
                        bool isSelectorClose = e.Type == PresentationEventType.Selector_Close;
                        try
                        {
                            // The result is kept across e.Set, which restores the stored modal
                            // event. All four close types are then treated as Selector_Close, and
                            // NeedRescan starts as false.
                            var result = e.Arg;
                            e.Set(modalEvent, false);
                            e.Type = PresentationEventType.Selector_Close;
                            e.Arg = result;
                            e.NeedRescan = false;

                            // When uploaded files are pending, the value returned by UploadFiles
                            // replaces Arg and is used as the selection below if it is an
                            // AlfaRefArray.
                            if (confirmed && files != null)
                            {
                                e.Arg = UploadFiles(e);
                            }

                            if (isUploadingCompleted)
                            {
                                uploadHelper?.TerminateUploadingFiles(e);
                            }

                            // A non-empty selection is completed and stripped of empty references.
                            // An Arg that is not a non-empty AlfaRefArray goes to the else branch,
                            // which clears the post operation and stops.
                            if (e.Arg is AlfaRefArray ara && ara.Count > 0)
                            {
                                CompleteSelection(ara);
                                ara.RemoveEmpty();
                                // Example: a selection of two empty references has Count 2 on
                                // entry but 0 after RemoveEmpty, so the dialogs are closed with
                                // Arg false.
                                if (ara.Count == 0)
                                {
                                    //Если ничего не выбрали, то просто закрываем модальные окна 
                                    ClearPostOperation(e);
                                    e.Stop = true;
                                    e.Arg = false;
                                    break;
                                }
                                else
                                {
                                    // The selection is stored in ActionInfo.Tag for the class
                                    // operation and the rescan below. Its first element is the
                                    // value applied to views.
                                    e.ActionInfo.Tag = ara;
                                    AlfaReference sel = ara[0];
                                    // Validation runs only for a real Selector_Close. A failure
                                    // shows a validation message and clears the post operation
                                    // instead of running the action.
                                    if (isSelectorClose)
                                    {
                                        var validationResult = _selectionValidationHelper.ValidateSelection(e, ara, realSender);
                                        if (!validationResult)
                                        {
                                            _selectionValidationHelper.CreateValidationMessageEvent(e);
                                            SetModalEvent(e);
                                            ClearPostOperation(e);
                                            break;
                                        }
                                    }
                                    // The selection is applied by sender type. A view gets the
                                    // first reference as the search value for the pressed button.
                                    // A selector-based view gets it as its new base reference and
                                    // is rescanned. A data set receives the whole array.
                                    AlfaView v = realSender as AlfaView;
                                    if (v != null)
                                    {
                                        v.SetEditSearchValue(e.ButtonId, sel);
                                    }
                                    SelectorBasedObjectView s = realSender as SelectorBasedObjectView;
                                    if (s != null)
                                    {
                                        s.SetBaseReference(sel);
                                        e.NeedRescan = true;
                                    }
                                    AlfaPresentationDataSet ds = realSender as AlfaPresentationDataSet;
                                    if (ds != null)
                                    {
                                        ds.SetSelectorResult(e, ara);
                                        // A data set sender is marked for rescan only when no
                                        // pending event is queued.
                                        e.NeedRescan = e.NeedRescan = e.PendingEvent == null;
                                    }
                                    // From here the flow repeats the Start path: an optional
                                    // confirmation, otherwise the enable check followed by the
                                    // action itself.
                                    if (e.ActionInfo.ShowConfirmation)
                                    {
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(e.Message);
                                        e.CreateNextEvent(PresentationEventType.Message_Close);
                                        SetModalEvent(e);
                                    }
                                    else
                                    {
                                        if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                                        {
                                            try
                                            {
                                                EnableSemantcAction(e);
                                            }
                                            catch (ActionEnableException ex)
                                            {
                                                e.ActionInfo.Message = ex.Message;
                                                e.Type = PresentationEventType.Message_Show;
                                                e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.OKCancel,"");
                                                SetModalEvent(e);
                                                break;
                                            }
                                        }
                                        StartTransactionIfAny(e);
                                        // The workflow handler receives the selection before the
                                        // semantic action runs.
                                        manager.WorkflowHandler.CompleteSelection(ara);
                                        ExecuteSemanticAction(e);
                                        // Unlike the action handler, the class operation here also
                                        // gets a Selection. That is the data set sender's
                                        // selection, or, when it is empty or the sender is not a
                                        // data set, the sender's non-empty base reference as a
                                        // single element.
                                        ClassOperation finalClassOpetation = e.ActionInfo.ClassOperation;
                                        if (finalClassOpetation != null)
                                        {
                                            AlfaRefArray selection = new AlfaRefArray();
                                            AlfaPresentationDataSet pds = realSender as AlfaPresentationDataSet;
                                            if (pds != null)
                                            {
                                                selection = pds.GetSelection();
                                            }
                                            if (selection.Count == 0)
                                            {
                                                if (!AlfaReference.IsNullOrEmpty(realSender?.BaseReference))
                                                {
                                                    selection = new AlfaRefArray(realSender?.BaseReference);
                                                }
                                            }
                                            var coep = new ClassOperationStartInfo(e.ActionInfo.ClassOperationOwner,
                                                finalClassOpetation)
                                            {
                                                Base = realSender?.BaseReference, // base не как в Images / Attachment
                                                Sources = e.ActionInfo.Tag as AlfaRefArray,
                                                Selection = selection,
                                                Instance = e.ActionInfo.Instance
                                            };
                                            e.ActionInfo.ClassOperationEndInfo = ms.Solution.ExecuteClassOperation(coep);
                                            // A returned message takes priority and becomes an
                                            // info dialog. Otherwise a returned instance opens for
                                            // edit with the operation's view or GetEditInfo.
                                            // Failing both, a defined view opens a new temporary
                                            // instance of ActionInfo.ClassName.
                                            if (!string.IsNullOrEmpty(e.ActionInfo.ClassOperationEndInfo.Message))
                                            {
                                                e.EventMessage = new EventMessage(e.ActionInfo.ClassOperationEndInfo.Message, MessageType.Info, MessageBoxButtons.OK);
                                                e.Type = PresentationEventType.Message_Show;
                                            }
                                            else if (e.ActionInfo.ClassOperationEndInfo.Instance != null)
                                            {
                                                e.ActionInfo.Instance = e.ActionInfo.ClassOperationEndInfo.Instance;
                                                e.ActionInfo.NextOperation = ButtonOperation.Edit;
                                                if (e.ActionInfo.ClassOperation.View.IsDefined())
                                                {
                                                    e.ActionInfo.View = e.ActionInfo.ClassOperation.View;
                                                }
                                                else
                                                {
                                                    e.ActionInfo.ViewDef = ms.Solution.GetEditInfo(e.ActionInfo.ClassOperation,
                                                        e.ActionInfo.Instance);
                                                }
                                            }
                                            else if (e.ActionInfo.ClassOperation.View.IsDefined())
                                            {
                                                AlfaClass myClass =
                                                    ms.FindClassByName(e.ActionInfo.ClassName);
                                                e.ActionInfo.Instance = ms.CreateTmpInstance(myClass);
                                                e.ActionInfo.NextOperation = ButtonOperation.Edit;
                                                e.ActionInfo.View = e.ActionInfo.ClassOperation.View;
                                            }
                                        }
                                        // Without AfterEdit, the transaction ends. Indicators and
                                        // data quality rules are rescanned for the selected
                                        // references when the sender is an AlfaPresentationObject,
                                        // and Arg true reports completion.
                                        if (!e.ActionInfo.AfterEdit)
                                        {
                                            EndTransaction(true, false);
                                            var refArray = (AlfaRefArray)e.ActionInfo.Tag;
                                            if (refArray != null)
                                            {
                                                var handler = e.Sender as AlfaPresentationObject;
                                                if (handler != null)
                                                {
                                                    handler.RescanIndicatorsFlexBaseObject(refArray);
                                                    handler.RescanDataQualityRulesBaseObject(refArray);
                                                }
                                            }
                                            e.Arg = true;
                                            RescanObject(e);
                                            e.Stop = true;
                                        }
                                        else
                                        {
                                            // With AfterEdit, an edit event is built and the
                                            // inherited edit handler continues inside the open
                                            // transaction.
                                            CreateEditEvent(e);
                                            base.HandleEvent(e);
                                        }
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                ClearPostOperation(e);
                                e.Stop = true;
                            }
                        }
                        finally
                        {
                            // если закрывается диалог выгрузки файлов, то он уже убран
                            if (!isUploadingCompleted)
                            {
                                // Runs on every exit from this case, including the breaks above
                                // and exceptions. It removes the popup identified by the SenderId
                                // captured before e.Set.
                                e.ResponseParts.Add(new RemovePopupModel { SenderId = id });
                            }
                        }
                        break;
                    }
                case PresentationEventType.Message_Close:
                    {
                        // A close coming from an AlfaPresentationExplorer is handled entirely by
                        // the inherited handler.
                        if (e.Sender != null && e.Sender is AlfaPresentationExplorer)
                        {
                            base.HandleEvent(e);
                        }
                        else
                        {
                            // Same dialog-result handling as the close cases above, but the event
                            // type becomes Action.
                            bool confirmed = (bool)e.Arg;
                            e.Set(modalEvent, false);
                            e.Type = PresentationEventType.Action;
                            if (confirmed)
                            {
                                StartTransactionIfAny(e);
                                ExecuteSemanticAction(e);
                                if (!e.ActionInfo.AfterEdit)
                                {
                                    EndTransaction(confirmed, false);
                                    if (confirmed)
                                    {
                                        // Tag may be null here, which skips the indicator and data
                                        // quality rescan.
                                        AlfaRefArray refArray = (AlfaRefArray)e.ActionInfo.Tag;
                                        if (refArray != null)
                                        {
                                            var handler = e.Sender as AlfaPresentationObject;
                                            if (handler != null)
                                            {
                                                handler.RescanIndicatorsFlexBaseObject(refArray);
                                                handler.RescanDataQualityRulesBaseObject(refArray);
                                            }
                                        }
                                    }
                                    RescanObject(e);
                                    e.Stop = true;
                                }
                                else
                                {
                                    // AfterEdit hands over to the inherited edit handler with the
                                    // transaction still open.
                                    CreateEditEvent(e);
                                    base.HandleEvent(e);
                                }
                            }
                            else
                            {
                                // Cancelled confirmation: the post operation is cleared and
                                // nothing is executed.
                                ClearPostOperation(e);
                                e.Stop = true;
                            }
                        }
                        break;
                    }
                default:
                    {
                        base.HandleEvent(e);
                        break;
                    }
            }
        }

    }
}
