/*
 * Prepares an incoming presentation event before its action runs. It works out which button and
 * action the event means and attaches the objects the action applies to. Then, per operation, it
 * fires the script events, fills in selector, confirmation, navigation or template data, or turns
 * the event into a message. PreprocessEvent is the entry point and stores the resolved action in
 * curActionInfo. It shares partial-class state such as NewReferences, newRefs, baseReference, View
 * and ms. GenerateSelectorInfo and AddConfirmationIfNeeded are helpers used by several branches.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.XPath;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Licensing;
using PrideRen.PresentationEventHandlers;
using ObdaLix;

namespace PrideRen;

public partial class AlfaPresentationObject : IPresentationObject, IDisposable
{
    #region Processing events

    /// <summary>
    /// Resolves the action in three steps: take the button from ActionInfo, else look it up by id,
    /// else map a built-in id. Every ExecuteActionEvent or ExecuteButtonHandlerEvent call that
    /// returns false leads to ThrowNewException. Some branches return early and leave a
    /// confirmation, message or next operation on the event for the caller.
    /// </summary>
    public virtual void PreprocessEvent(PresentationEvent e) {
        // Cleared first so references from an earlier event are not reported for this one; only
        // the selector and create branch adds to it again.
        NewReferences.Clear();

        AlfaButton button = null;
        if (e.ActionInfo != null && e.ActionInfo.Button != null) {
            button = e.ActionInfo.Button;
        }
        // The lookup walks the rootButton tree by ButtonId; it can stay null when the id names a
        // built-in operation rather than a defined button.
        if (button == null)
            button = rootButton.FindButtonById(e.ButtonId);

        // An ActionInfo is built only when the event arrives without one. A found button is
        // wrapped directly; otherwise the id is matched against the fixed names below, and any
        // other id leaves ActionInfo null.
        if (e.ActionInfo == null) {
            if (button != null) {
                e.ActionInfo = new AlfaActionInfo(button);
            }
            else {
                switch (e.ButtonId) {
                case "Edit":
                {
                    e.ActionInfo = new AlfaActionInfo("Edit", ButtonOperation.Edit);
                    break;
                }
                case "GroupEdit":
                {
                    e.ActionInfo = new AlfaActionInfo("GroupEdit", ButtonOperation.GroupEdit);
                    break;
                }
                case "Show":
                {
                    e.ActionInfo = new AlfaActionInfo("Show", ButtonOperation.Show);
                    break;
                }
                case "Navigate":
                {
                    e.ActionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
                    break;
                }
                case "Delete":
                {
                    e.ActionInfo = new AlfaActionInfo("Delete", ButtonOperation.Delete);
                    break;
                }
                case "Detach":
                {
                    e.ActionInfo = new AlfaActionInfo("Detach", ButtonOperation.Detach);
                    break;
                }
                case "Export":
                {
                    e.ActionInfo = new AlfaActionInfo("Export", ButtonOperation.Export);
                    break;
                }
                case "Zoomin":
                {
                    e.ActionInfo = new AlfaActionInfo("Zoomin", ButtonOperation.ZoomIn);
                    break;
                }
                case "Zoomout":
                {
                    e.ActionInfo = new AlfaActionInfo("Zoomout", ButtonOperation.ZoomOut);
                    break;
                }
                case "AsyncOperationPoll":
                {
                    // The poll action uses a synthetic button named after the operation with
                    // Transaction set; the cancel button below does not set Transaction.
                    e.ActionInfo = 
                        new AlfaActionInfo(
                            new AlfaButton(ButtonOperation.AsyncOperationPoll) {
                                Name = ButtonOperation.AsyncOperationPoll.ToString(),
                                Transaction = true
                            }
                        );
                    break;
                }
                case "AsyncOperationCancel":
                {
                    e.ActionInfo =
                        new AlfaActionInfo(
                            new AlfaButton(ButtonOperation.AsyncOperationCancel) {
                                Name = ButtonOperation.AsyncOperationCancel.ToString()
                            }
                        );
                    break;
                }
                }
            }
        }

        AlfaActionInfo actionInfo = e.ActionInfo;
        // For example, ButtonId "Foo" with no matching button and no ActionInfo reaches this point
        // as null and stops here.
        if (actionInfo == null) {
            throw new PrideRenException(Tr.Translate("Cannot identify the action."));
        }

        // Show mode forces read-only viewing for every operation, before any branch below runs.
        if (bShowMode == true)
            e.ActionInfo.ViewMode = AppViewMode.ReadOnly;

        AlfaRefArray t_ao = GetOperationObjects(actionInfo);
        if (t_ao.Count > 0 && actionInfo.Reference.IsEmpty)
            actionInfo.Reference = t_ao[0];

        // Stored before the switch, so the script events and handlers called below work against
        // this action.
        curActionInfo = actionInfo;

        switch (actionInfo.Operation) {

        // The selection is copied into RefBlock before the script event fires, so the script sees
        // the objects being added.
        case ButtonOperation.AddToClipboard: {
            actionInfo.RefBlock.Set(t_ao);
            if (!ExecuteActionEvent("OnBeforeAddToClipboard", actionInfo)) {
                ThrowNewException();
            }
            break;
        }
        case ButtonOperation.RemoveFromClipboard: {
            if (!ExecuteActionEvent("OnBeforeRemoveFromClipboard", actionInfo)) {
                ThrowNewException();
            }
            break;
        }
        // Group edit gives the script the whole selection through RefBlock before the edit
        // information is built.
        case ButtonOperation.GroupEdit:
        {
            actionInfo.RefBlock.Set(t_ao);
            if (ExecuteActionEvent("OnBeforeGroupEdit", actionInfo) == false) {
                ThrowNewException();
            }

            GetEditInfo(actionInfo);
            break;
        }
        // Edit and Create share one path. A non-empty reference is first recorded in newRefs.
        case ButtonOperation.Edit:
        case ButtonOperation.Create:
        {
            if (!actionInfo.Reference.IsEmpty) {
                this.newRefs.Adjoin(actionInfo.Reference);
            }

            // In a data workbench with a target view, the recorded reference is dropped again
            // unless the button's own operation is Edit.
            if (View.IsDataWorkbench && !string.IsNullOrEmpty(actionInfo.View)) {
                if (actionInfo.Button == null || actionInfo.Button.Operation != ButtonOperation.Edit) {
                    this.newRefs.Clear();
                }
            }

            // When ExecuteOnBeforeEdit is set, the script event runs first and the button handler
            // second; a false from either one stops the edit.
            if (e.ActionInfo.ExecuteOnBeforeEdit) {
                if (ExecuteActionEvent("OnBeforeEdit", actionInfo) == false) {
                    ThrowNewException();
                }
            }
            if (e.ActionInfo.ExecuteOnBeforeEdit) {
                if (ExecuteButtonHandlerEvent(actionInfo) == false) {
                    ThrowNewException();
                }
            }

            // The instance is loaded only when none was supplied and a reference exists; a create
            // with an empty reference keeps Instance null here.
            if (actionInfo.Instance == null && !actionInfo.Reference.IsEmpty) {
                actionInfo.Instance = ReadInstance(actionInfo.Reference);
            }

            // Check if it is wizard operation
            CheckForWizardOperations(e);
            // The flag is read after CheckForWizardOperations has run on the event, and it picks
            // wizard information or plain edit information.
            if (actionInfo.IsWizardOperation) {
                GetWizardInfo(actionInfo);
            }
            else {
                GetEditInfo(actionInfo);
            }

            break;
        }

        case ButtonOperation.Show: {
            if (ExecuteActionEvent("OnBeforeShow", actionInfo) == false) {
                ThrowNewException();
            }
            break;
        }
        case ButtonOperation.Navigate: {
            // With a button that must confirm, only the confirmation is set and navigation
            // preprocessing is skipped for this pass.
            if (AddConfirmationIfNeeded(actionInfo))
                return;

            PreprocessNavigationEvent(actionInfo);
            break;
        }
        // The report to open is found in this order: the status report of the data capture info on
        // the button's Tag1; a report on the button's Tag, which also pushes context into the view
        // globals; otherwise the action's own reference.
        case ButtonOperation.ClassOperation_NavigateCallback: {
            if (ExecuteActionEvent("OnBeforeNavigate", actionInfo) == false) {
                ThrowNewException();
            }

            AlfaReference reportRef = AlfaReference.Empty;
            AlfaDataCaptureInfo dataCaptureInfo = button.Tag1 as AlfaDataCaptureInfo;
            if (dataCaptureInfo != null) {
                reportRef = ((AlfaReportBase)ms.ReportManager.GetReport(dataCaptureInfo.DataCaptureTemplateStatusReport)).Reference;
            }
            else {
                if (View != null) {
                    AlfaReport report = actionInfo.Button.Tag as AlfaReport;
                    if (report != null) {
                        Dictionary<string, object> dict = actionInfo.Tag as Dictionary<string, object>;
                        // The dictionary on the action's Tag carries the context handed to the
                        // report's view.
                        if (dict != null) {
                            // Only reference arrays (wrapped as TorlafenRefCValue),
                            // InternalCntxParam_ entries and the two DataWorkbench keys are copied
                            // into the view globals. Other entries are ignored.
                            foreach (KeyValuePair<string, object> entry in dict) {
                                // Reference arrays are wrapped in AlfaRefCValue before they are
                                // stored; the checks are ordered, so a reference array under an
                                // InternalCntxParam_ key is still wrapped.
                                AlfaRefArray refArr = entry.Value as AlfaRefArray;
                                if (refArr != null) {
                                    AlfaRefCValue v = new AlfaRefCValue(refArr);
                                    View.Globals[entry.Key] = v;
                                    continue;
                                }
                                if (entry.Key.StartsWith("InternalCntxParam_")) {
                                    View.Globals[entry.Key] = entry.Value;
                                    continue;
                                }
                                if (entry.Key == "DataWorkbench_Name") {
                                    View.Globals[entry.Key] = entry.Value;
                                    continue;
                                }
                                if (entry.Key == "DataWorkbench_Object") {
                                    View.Globals[entry.Key] = entry.Value;
                                    continue;
                                }
                            }
                        }

                        View.globals["ShowDWBMenu"] = true;
                        View.globals["ShowDWBMenu"] = true;

                        // When the report's view is not the application's current view, the
                        // current view also gets the workbench keys, the base keys and the context
                        // parameters.
                        if (View != Application.CurrentView) {
                            // Only the listed keys and the InternalCntxParam_ prefix are copied;
                            // any other global stays on View alone.
                            foreach (string key in View.globals.AllKeys) {
                                if ( key == "ShowDWBMenu"
                                    |key == "DataWorkbench_Name"
                                    || key == "@BASES"
                                    || key == "DataWorkbench_Object"
                                    || key == ":BASES"
                                    || key.StartsWith("InternalCntxParam_")) {
                                    Application.CurrentView.Globals[key] = View.globals[key];
                                }
                            }
                        }

                        reportRef = report.Reference;
                    }
                    else {
                        reportRef = actionInfo.Reference;
                    }
                }
                else {
                    reportRef = actionInfo.Reference;
                }
            }

            // An empty report reference ends preprocessing quietly and leaves actionInfo.View
            // unchanged.
            if (reportRef.IsEmpty)
                return;

            AlfaReport rep = ms.ReportManager.GetReport(reportRef);
            if (rep == null) {
                throw new PrideRenException(Tr.Translate("The report no longer exists."));
            }
            // A navigation report that is not in place turns the event into a Navigate action
            // aimed at the report's URL. In-place navigation and every other report type open the
            // view "Report:" plus the report reference.
            if (rep.Type == AlfaReport.Types.Navigation) {
                if (!rep.InplaceNavigation) {
                    e.Type = PresentationEventType.Action;
                    e.SubType = ButtonOperation.Navigate;
                    actionInfo.SetOperation(ButtonOperation.Navigate);

                    string url = rep.Url;
                    // Server variables in the URL are replaced before the scheme check below.
                    url = ms.ApplyServerVarsTo(url, false);
                    if (!url.StartsWith("http://") && !url.StartsWith("https://")) {
                        url = "http://" + url;
                    }
                    actionInfo.View = url;
                }
                else {
                    actionInfo.View = "Report:" + rep.Reference;
                }
            }
            else {
                actionInfo.View = "Report:" + rep.Reference;

                // Only non-navigation reports set the solution-wide object view mode.
                ms.Solution.ObjectViewMode = rep.ObjectViewMode;
            }

            break;
        }
        // ParseClassName splits ActionInfo.ClassName into the class name it returns and retName,
        // which is passed on to CreateInstance.
        case ButtonOperation.Group_ShowSelector:
        case ButtonOperation.ClassOperation_ShowSelector:
        case ButtonOperation.Group_CreateFromSelector: {
            string retName = "";
            string className = AlfaClass.ParseClassName(actionInfo.ClassName, ref retName);

            AlfaClass cl = ms.FindClassByName(className);
            if (cl == null) {
                throw new PrideRenException(String.Format(Tr.Translate("The class {0} has not been found."), className));
            }

            // Tag is replaced by the selection only when something is selected; otherwise the
            // existing Tag is kept.
            actionInfo.Tag = t_ao.Any() ? t_ao : actionInfo.Tag;

            actionInfo.Instance = ms.CreateInstance(cl, retName);

            // The license policy is written to the new instance only when a policy reference is
            // present and validation reports New or OK. The checksum is then updated with the
            // event's instance count.
            if (e.LicenseState != null && !e.LicenseState.PolicyReference.IsEmpty) {
                if (e.LicenseState.Result == AlfaLicenseValidationState.Results.New || e.LicenseState.Result == AlfaLicenseValidationState.Results.OK) {
                    actionInfo.Instance.PutValue("ALFA_LICENSE_POLICY", e.LicenseState.PolicyReference);

                    var licenseProcessor = new AlfaLicenseProcessor(ms);
                    licenseProcessor.UpdateCheckSum(e.LicenseState.PolicyReference, e.LicenseState.InstanceCount);
                }
            }

            // Supplied values are written into the instance before OnCreateInstance, so the script
            // and button handler see them.
            if (actionInfo.Values != null) {
                this.PutInstanceValues(actionInfo.Instance, actionInfo.Values);
            }

            if (ExecuteActionEvent("OnCreateInstance", actionInfo) == false) {
                ThrowNewException();
            }
            if (ExecuteButtonHandlerEvent(actionInfo) == false) {
                ThrowNewException();
            }

            // AfterEdit follows the button's EditAfterCreate and stays false when there is no
            // button.
            actionInfo.AfterEdit = false;
            if (actionInfo.Button != null) {
                actionInfo.AfterEdit = actionInfo.Button.EditAfterCreate;
            }

            // After creation, NewReferences holds exactly this one reference when it is non-empty.
            if (!actionInfo.Reference.IsEmpty) {
                this.NewReferences.Clear();
                this.NewReferences.Add(actionInfo.Reference);
            }

            break;
        }

        // The conditions below are tried in order and the first match wins. Selection-based
        // buttons without a selector use the current selection, which must be non-empty.
        // BaseInstance and Design sources use a fixed reference. The remaining cases show a
        // selector.
        case ButtonOperation.ClassOperation_ShowObjectSelector:
        case ButtonOperation.ClassOperation_AddFromObjectSelector: {
            if (actionInfo.Button == null) {
                throw new PrideRenException(Tr.Translate("Cannot find the button for the action."));
            }

            string retName = "";
            string className = AlfaClass.ParseClassName(actionInfo.ClassName, ref retName);

            AlfaClass cl = ms.FindClassByName(className);
            if (cl == null) {
                throw new PrideRenException(String.Format(Tr.Translate("The class {0} has not been found."), className));
            }

            if (actionInfo.Button.ObjectSelector.IsEmptyOrNull() &&
                (actionInfo.Button.ApplyTo == "Selection" || actionInfo.Button.ApplyTo == "SingleSelection")) {

                actionInfo.ShowSelector = false;
                if (t_ao.Count == 0) {
                    throw new AlfaSolutionException(Tr.Translate("You must select an object."));
                }

                actionInfo.Tag = t_ao;
                // For a Show class operation on a class with stereotypes, with no stereotype given
                // and single selection, ClassName is replaced by the class and stereotype name of
                // the first selected object.
                if (actionInfo.ClassOperation != null && actionInfo.ClassOperation.Type == ButtonOperation.Show && cl.HasStereotypes
                    && retName.IsEmptyOrNull() && actionInfo.Button.ApplyTo == "SingleSelection") {
                    actionInfo.ClassName = ms.GetClassAndStereotypeName(t_ao[0]);
                }
            }
            else if (actionInfo.ClassOperation != null && actionInfo.Button.ApplyTo == ClassOperSources.BaseInstance.ToString()) {
                actionInfo.ShowSelector = false;
                t_ao = new AlfaRefArray(baseReference);
                actionInfo.Tag = t_ao;
            }
            else if (actionInfo.Button.ApplyTo == ClassOperSources.Design.ToString() && !actionInfo.Reference.IsEmpty) {

                actionInfo.ShowSelector = false;
                t_ao = new AlfaRefArray(actionInfo.Reference);
                actionInfo.Tag = t_ao;
            }
            else if (!actionInfo.Button.ObjectSelector.IsEmptyOrNull() && actionInfo.Button.ApplyTo == ClassOperSources.Design.ToString()) {
                // A Design button with its own object selector shows that selector, even when
                // baseReference is set; the base reference is only used in the branch after it.
                GenerateSelectorInfo(actionInfo);
            }
            else if (actionInfo.Button.ApplyTo == ClassOperSources.Design.ToString() && !this.baseReference.IsEmpty) {
                actionInfo.ShowSelector = false;
                t_ao = new AlfaRefArray(this.baseReference);
                actionInfo.Tag = t_ao;
            }
            else {
                GenerateSelectorInfo(actionInfo);
            }

            actionInfo.AfterEdit = false;
            if (actionInfo.Button != null) {
                actionInfo.AfterEdit = actionInfo.Button.EditAfterCreate;
            }

            break;
        }
        // OnGetSelector may supply a ForcedResult. A reference array there is used as the result
        // and cleared, and no selector is shown.
        case ButtonOperation.Group_ShowObjectSelector:
        case ButtonOperation.Group_AddFromObjectSelector: {
            if (!OnGetSelector(actionInfo)) {
                ThrowNewException();
            }

            if (actionInfo.ForcedResult != null && actionInfo.ForcedResult is AlfaRefArray) {
                actionInfo.ShowSelector = false;
                actionInfo.Tag = actionInfo.ForcedResult;
                actionInfo.ForcedResult = null;
            }
            else {
                actionInfo.ShowSelector = true;
                CreateObjectSelectorDef(actionInfo, false);

                // A confirmation is added only when the button must confirm and has a non-empty
                // message.
                if (actionInfo.Button != null && actionInfo.Button.MustConfirm && actionInfo.Button.ConfirmMessage != "") {
                    actionInfo.ShowConfirmation = true;
                    actionInfo.Message = Tr.TranslateMM(actionInfo.Button.ConfirmMessage);
                }
            }
            actionInfo.AfterEdit = false;
            if (actionInfo.Button != null) {
                actionInfo.AfterEdit = actionInfo.Button.EditAfterCreate;
            }

            break;
        }

        // With a class operation that defines a confirm message, preprocessing returns after
        // AddConfirmationIfNeeded; that helper sets a confirmation only when the button must
        // confirm. Without a class operation, the remove handler processes the event here. A class
        // operation without a message does nothing in this branch.
        case ButtonOperation.ClassOperation_Remove: {
            if (actionInfo.ClassOperation != null && actionInfo.ClassOperation.ConfirmMessage.IsDefined()) {
                AddConfirmationIfNeeded(actionInfo);
                return;
            }

            if (actionInfo.ClassOperation == null) {
                var handler = new AlfaClassOperationButtonHandler(ButtonOperation.ClassOperation_Remove, ms, ContextReference, tmpFiles);
                handler.Process(e, button);
            }

            break;
        }
        // Delete and Detach need a non-empty selection and always ask for confirmation.
        case ButtonOperation.Detach:
        case ButtonOperation.Delete: {
            if (t_ao.Count == 0) {
                throw new AlfaSolutionException(Tr.Translate("You have to select items for this operation."));
            }

            actionInfo.ShowConfirmation = true;
            // The message comes from the class operation's message first, then the button's, and
            // last a default text worded by operation.
            if (actionInfo.ClassOperation != null && actionInfo.ClassOperation.ConfirmMessage.IsDefined()) {
                actionInfo.Message = Tr.TranslateMM(actionInfo.ClassOperation.ConfirmMessage);
            }
            else if (actionInfo.Button != null && actionInfo.Button.ConfirmMessage != "") {
                actionInfo.Message = Tr.TranslateMM(actionInfo.Button.ConfirmMessage);
            }
            else {
                if (actionInfo.Operation == ButtonOperation.Detach) {
                    actionInfo.Message = Tr.Translate("Would you like to remove the selected item(s)?");
                }
                else {
                    actionInfo.Message = Tr.Translate("Would you like to delete the selected object(s) and applicable related objects?");
                }
            }

            break;
        }
        case ButtonOperation.FileOperation_ShowFileSelector: {
            // The button's OperationInfo is expected to hold a reference string. When the
            // AlfaReference constructor throws, fileRef stays null and the check below reports
            // that nothing is selected.
            string pId = e.ActionInfo.Button.OperationInfo;

            AlfaReference fileRef = null;
            try {
                fileRef = new AlfaReference(pId);
            }
            catch (Exception ex) {
            }

            var t_refs = new AlfaRefArray();
            t_refs.Add(fileRef);
            // Tag is set before the check, so it holds a one-element array even when that element
            // is null.
            actionInfo.Tag = t_refs;

            if (AlfaReference.IsNullOrEmpty(fileRef)) {
                throw new AlfaSolutionException(Tr.Translate("You have to select items for this operation."));
            }

            actionInfo.ShowConfirmation = false;
            // Here a non-empty button message alone turns on confirmation; MustConfirm is not
            // checked.
            if (actionInfo.Button != null && !String.IsNullOrEmpty(actionInfo.Button.ConfirmMessage)) {
                actionInfo.Message = Tr.TranslateMM(actionInfo.Button.ConfirmMessage);
                actionInfo.ShowConfirmation = true;
            }

            break;
        }
        case ButtonOperation.FolderSelector: {
            actionInfo.ShowSelector = false;
            // OperationInfo is split at ':' and element 1 is parsed as the folder reference; for
            // "Folder:abc" that element is "abc".
            AlfaStrArray strA = new AlfaStrArray(e.ActionInfo.Button.OperationInfo, ":");

            AlfaReference folderRef = null;
            try {
                folderRef = new AlfaReference(strA[1]);
            }
            catch (Exception ex) {
            }

            var t_refs = new AlfaRefArray();
            t_refs.Add(folderRef);
            actionInfo.Tag = t_refs;

            if (AlfaReference.IsNullOrEmpty(folderRef)) {
                throw new AlfaSolutionException(Tr.Translate("You have to select items for this operation."));
            }

            actionInfo.ShowConfirmation = false;
            if (actionInfo.Button != null && actionInfo.Button.ConfirmMessage != "") {
                actionInfo.Message = Tr.TranslateMM(actionInfo.Button.ConfirmMessage);
                actionInfo.ShowConfirmation = true;
            }
            actionInfo.AfterEdit = false;
            if (actionInfo.Button != null) {
                actionInfo.AfterEdit = actionInfo.Button.EditAfterCreate;
            }

            break;
        }
        case ButtonOperation.Action: {
            if (actionInfo.Button == null) {
                throw new PrideRenException(Tr.Translate("The Action button has not been defined."));
            }

            // The OnGetConformationMessage script runs before the button's own confirmation is
            // applied.
            if (ExecuteActionEvent("OnGetConformationMessage", actionInfo) == false) {
                ThrowNewException();
            }

            if (actionInfo.Button.MustConfirm && actionInfo.Button.ConfirmMessage != "") {
                actionInfo.ShowConfirmation = true;
                actionInfo.Message = Tr.TranslateMM(actionInfo.Button.ConfirmMessage);
            }

            // For the rescan class operation, Tag receives the selection or the base reference,
            // depending on ApplyTo; other ApplyTo values leave Tag unchanged.
            if (actionInfo.Name == "RescanDataQualityRuleClassOperation" && actionInfo.ClassOperation != null) {
                if (actionInfo.Button.ApplyTo == ClassOperSources.Selection.ToString()) {
                    actionInfo.Tag = t_ao;
                }
                else if (actionInfo.Button.ApplyTo == ClassOperSources.BaseInstance.ToString()) {
                    actionInfo.Tag = new AlfaRefArray { this.baseReference };
                }
            }

            break;
        }
        case ButtonOperation.NavigateToExplorerNode: {
            if (ExecuteActionEvent("OnNavigateToExplorerNode", actionInfo) == false) {
                ThrowNewException();
            }
            break;
        }
        case ButtonOperation.MailTo: {
            if (ExecuteActionEvent("OnBeforeSendMail", actionInfo) == false) {
                ThrowNewException();
            }
            break;
        }
        case ButtonOperation.Design_OpenPresentationDiagram: {
            if (ExecuteActionEvent("OnOpenPresentationDiagram", actionInfo) == false) {
                ThrowNewException();
            }
            break;
        }
        case ButtonOperation.GenericQueryEdit:
        {
            // The button and class are checked first; this branch then always shows a selector and
            // forces AfterEdit to false.
            if (actionInfo.Button == null) {
                throw new PrideRenException(Tr.Translate("Cannot find the button for the action."));
            }

            string retName = "";
            string className = AlfaClass.ParseClassName(actionInfo.ClassName, ref retName);

            AlfaClass cl = ms.FindClassByName(className);
            if (cl == null) {
                throw new PrideRenException(String.Format(Tr.Translate("The class {0} has not been found."), className));
            }

            if (!OnGetSelector(actionInfo)) {
                ThrowNewException();
            }
            actionInfo.ShowSelector = true;

            CreateObjectSelectorDef(actionInfo, false);

            actionInfo.AfterEdit = false;

            break;
        }
        case ButtonOperation.FileOperation_BeforeSelectFiles: {
            // The button's file extension is used only when the event carries none.
            if (e.ActionInfo != null && e.ActionInfo.Button != null && String.IsNullOrWhiteSpace(e.FileExt) && !String.IsNullOrWhiteSpace(e.ActionInfo.Button.FileExt)) {
                e.FileExt = e.ActionInfo.Button.FileExt;
            }

            break;
        }
        case ButtonOperation.Prepare_For_Export: {
            break;
        }
        case ButtonOperation.ADIF_Operation: {
            // The event itself is stored in Tag so PreprocessADIF_OperationEvent can reach it
            // through the action info.
            actionInfo.Tag = e;
            PreprocessADIF_OperationEvent(actionInfo);

            break;
        }
        case ButtonOperation.ADIF_Log: {
            ShowADIFLog(e);

            break;
        }
        case ButtonOperation.DataCapture_GenerateTemplate: {
            ADIF_Arguments adifArgs = new ADIF_Arguments();
            this.FillADIFParameters(adifArgs);

            AlfaReference template_r = AlfaReference.Empty;

            // A button carrying data capture info finds its template through the info's template
            // query; a link button uses the action's reference directly.
            AlfaDataCaptureInfo dataCaptureInfo = button.Tag1 as AlfaDataCaptureInfo;
            if (dataCaptureInfo != null) {   // if data capture button
                // The object's base reference is preferred; the action's reference is used only
                // when the base reference is empty.
                AlfaReference baseRef = !this.BaseReference.IsEmpty ? this.BaseReference : e.ActionInfo.Reference;
                AlfaDataSet ds = 
                    new GeneralQueryExecutor(
                        this.ms, 
                        AlfaDbRestrictedUserType.Undefined,
                        null)
                    .ExecuteQuery(
                        dataCaptureInfo.TemplateQuery,
                        "",
                        baseRef,
                        this.ContextReference,
                        adifArgs.UserArgs);

                // With no template row, the event becomes a warning message and preprocessing
                // ends.
                if (ds.Count == 0) {
                    if (e.ActionInfo != null) {
                        e.Type = PresentationEventType.Message_Show;
                        e.Message = AlfaCore.Tr.Translate("Data Capture Template has not been found");
                        e.EventMessage = new EventMessage(e.Message, MessageType.Warning, MessageBoxButtons.OK, "");
                    }
                    return;
                }

                // Only the first row of the query result is used as the template.
                template_r = ds[0].Reference;
            }
            else {  // if link button
                template_r = e.ActionInfo.Reference;
            }

            string name = "";
            // The generated file name comes back through name.
            ErrorState err = this.DataCaptureManager.GenerateTemplateFile(template_r, ref name);

            // Errors and warnings from generation become message events and end preprocessing.
            if (err.IsError) {
                e.Type = PresentationEventType.Message_Show;
                e.Message = err.Message;
                e.EventMessage = new EventMessage(e.Message, MessageType.Error, MessageBoxButtons.OK, "");
                return;
            }
            else if (err.IsWarning) {
                e.Type = PresentationEventType.Message_Show;
                e.Message = err.Message;
                e.EventMessage = new EventMessage(e.Message, MessageType.Warning, MessageBoxButtons.OK, "");
                return;
            }

            // A non-blank file name is handed on as an Export descriptor on the button's Tag. A
            // blank one becomes an info message with the error state's text.
            if (!String.IsNullOrWhiteSpace(name)) {
                ADIF_Button adifBtn = new ADIF_Button();
                adifBtn.Type = "Export";
                adifBtn.File = name;

                button.Tag = adifBtn;
            }
            else {
                e.Type = PresentationEventType.Message_Show;
                e.Message = err.Message;
                e.EventMessage = new EventMessage(e.Message, MessageType.Info, MessageBoxButtons.OK, "");
            }

            break;
        }
        case ButtonOperation.DataCapture_DownloadTemplate: {
            ADIF_Arguments adifArgs = new ADIF_Arguments();
            this.FillADIFParameters(adifArgs);

            // The message is translated once and serves both the empty-query case and the
            // missing-file case. With no template row, this branch asks for
            // DataCapture_GenerateTemplate as the next operation instead of showing a message.
            const string ERR_TXT = "Data Capture Template has not been found";
            string t = AlfaCore.Tr.Translate(ERR_TXT);

            AlfaReference template_r = AlfaReference.Empty;

            AlfaDataCaptureInfo dataCaptureInfo = button.Tag1 as AlfaDataCaptureInfo;
            if (dataCaptureInfo != null) {   // if data capture button
                AlfaReference baseRef = !this.BaseReference.IsEmpty ? this.BaseReference : e.ActionInfo.Reference;

                AlfaDataSet ds =
                    new GeneralQueryExecutor(this.ms, AlfaDbRestrictedUserType.Undefined, null)
                    .ExecuteQuery(
                        dataCaptureInfo.TemplateQuery,
                        "",
                        baseRef,
                        this.ContextReference,
                        adifArgs.UserArgs);

                if (ds.Count == 0) {
                    if (e.ActionInfo != null) {
                        e.ActionInfo.NextOperation = ButtonOperation.DataCapture_GenerateTemplate;
                        e.ActionInfo.Message = t;
                    }
                    return;
                }

                template_r = ds[0].Reference;
            }
            else {  // if link button
                template_r = e.ActionInfo.Reference;
            }

            // A blank template file name is reported with the same translated text as the
            // empty-query case.
            string name = this.DataCaptureManager.GetTemplateFile(template_r);
            if (String.IsNullOrWhiteSpace(name)) {
                e.Type = PresentationEventType.Message_Show;
                e.Message = t;
                e.EventMessage = new EventMessage(e.Message, MessageType.Info, MessageBoxButtons.OK, "");
            }
            else {
                // The Export descriptor on the button's Tag names the existing template file.
                ADIF_Button adifBtn = new ADIF_Button();
                adifBtn.Type = "Export";
                adifBtn.File = name;

                button.Tag = adifBtn;
            }

            break;
        }
        case ButtonOperation.DataCapture_UploadTemplate: {
            ADIF_Arguments adifArgs = new ADIF_Arguments();
            this.FillADIFParameters(adifArgs);

            // Upload puts an Import descriptor on the button's Tag.
            ADIF_Button adifBtn = new ADIF_Button();
            adifBtn.Type = "Import";

            button.Tag = adifBtn;

            // Tag1 is replaced by a fresh, empty data capture info; later branches that read this
            // button's Tag1 as AlfaDataCaptureInfo get a non-null value.
            button.Tag1 = new AlfaDataCaptureInfo();

            break;
        }
        }
    }

    /// <summary>
    /// Asks OnGetSelector first and calls ThrowNewException when it returns false. Then it marks
    /// the action to show a selector and builds the object selector definition.
    /// </summary>
    private void GenerateSelectorInfo(AlfaActionInfo anInfo) {
        if (!this.OnGetSelector(anInfo)) {
            this.ThrowNewException();
        }

        anInfo.ShowSelector = true;
        this.CreateObjectSelectorDef(anInfo, false);
    }

    /// <summary>
    /// Returns true after setting a confirmation when the button must confirm. A null button counts
    /// as no confirmation and returns false. The message is translated even when it is empty.
    /// </summary>
    private bool AddConfirmationIfNeeded(AlfaActionInfo anInfo) {
        if (anInfo.Button?.MustConfirm ?? false) {
            anInfo.ShowConfirmation = true;
            anInfo.Message = Tr.TranslateMM(anInfo.Button.ConfirmMessage);

            return true;
        }
        return false;
    }
    #endregion
}
