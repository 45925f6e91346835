/*
 * Lets the user pick a stereotype for a class before a pending operation runs, either in a popup
 * combo editor or through a decision-tree wizard. StereotypeSelector_Show builds a SelectorData,
 * stores it in the pending event sender's Globals under GlobalsTag and opens the
 * "StereotypeSelector" edit view. The EditorHandler fills the combo from that data when the view
 * opens and writes the chosen index back when it closes. On Editor_Close the handler reads that
 * index and renames the pending operation's class to "Class:Stereotype"; cancelling, or choosing
 * nothing, drops the pending event. The wizard path works the same way, taking the stereotype from
 * the decision tree's selected values at Wizard_Close.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.PresentationEventHandlers
{
    //-----------------------------------------------
    // Выбор стереотипа

    public class AlfaPresentationHandlerSelectStereotype : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// Данные, передаваемые редактору
        /// </summary>
        public class SelectorData
        {
            /// <summary>
            /// Names of the offered stereotypes, in the same order as the handler's stereotypes
            /// array, so a combo index maps straight to stereotypes[index].
            /// </summary>
            public AlfaStrArray StereotypeNames
            {
                get;
                set;
            }

            /// <summary>
            /// Translated captions for the combo, added one per stereotype in the same order as
            /// StereotypeNames so the two lists stay index-aligned.
            /// </summary>
            public AlfaStrArray StereotypeCaptions
            {
                get;
                set;
            } = new AlfaStrArray();

            public string Message
            {
                get;
                set;
            } = string.Empty;

            /// <summary>
            /// Index into StereotypeNames of the chosen stereotype; -1 means nothing is chosen, so
            /// the combo gets no preselection and Editor_Close drops the pending event.
            /// </summary>
            public int Selection
            {
                get;
                set;
            } = -1;

            /// <summary>
            /// Key under which the presentation handler and the editor handler share this data
            /// through a Globals collection.
            /// </summary>
            public const string GlobalsTag = "_StereotypeSelectorData";
        };

        /// <summary>
        /// Stereotypes offered by the last StereotypeSelector_Show; Editor_Close indexes it with
        /// the user's Selection, so replacing it while the popup is open would map that index to a
        /// different stereotype.
        /// </summary>
        private AlfaStereotypeArray stereotypes = new AlfaStereotypeArray();

        //-----------------------------------------------

        public AlfaPresentationHandlerSelectStereotype(AlfaPresentationManager aMngr) :
            base(aMngr)
        {
        }

        //-----------------------------------------------

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
            case PresentationEventType.Editor_Close:
            case PresentationEventType.Editor_Cancel:
                {
                    // Captured before the event is retyped, so the RemovePopupModel below closes
                    // the popup that raised this event.
                    string senderId = e.SenderId;
                    // Editor_Close is the OK path; Editor_Cancel only closes the popup and
                    // discards the pending operation.
                    bool theOk = e.Type == PresentationEventType.Editor_Close;
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.StereotypeSelector_Close;
                    e.Stop = true;

                    // Stays false unless a stereotype was chosen and its class was found, so any
                    // step below that fails cancels the pending operation.
                    bool needPendingEvent = false;
                    if (theOk)
                    {
                        // Control values are copied into the edit instance before
                        // CompleteEditOperation, so the operation sees the user's input.
                        manager.PutControlValues(CurrentEditorView, e);
                        if (CompleteEditOperation(e))
                        {
                            PresentationEvent op_pending = e.PendingEvent;
                            // Read back from where the Show branch stored it; Selection holds the
                            // index chosen in the editor, or -1.
                            SelectorData selectorData = op_pending.Sender.Globals[SelectorData.GlobalsTag] as SelectorData;
                            if (selectorData.Selection >= 0)
                            {
                                AlfaClass rightClass = ms.FindClassByName(e.ActionInfo.ClassName);
                                if (rightClass != null)
                                {
                                    needPendingEvent = true;
                                    // Example: class "Order" with Selection 1 over the stereotypes
                                    // [Retail, Wholesale] gives the class name "Order:Wholesale"
                                    // for the operation that runs next.
                                    op_pending.ActionInfo.ClassName = rightClass.Name + ":" + stereotypes[selectorData.Selection].Name;
                                }
                            }
                        }
                    }
                    if (!needPendingEvent)
                    {
                        e.PendingEvent = null;
                    }

                    e.ResponseParts.Add(new RemovePopupModel() { SenderId = senderId });
                }
                break;

            case PresentationEventType.StereotypeSelector_Show:
                {
                    // Arg must be an AlfaStereotypeArray, otherwise the cast throws.
                    stereotypes = (AlfaStereotypeArray)e.Arg;
                    SetModalEvent(e);

                    string editViewName = "StereotypeSelector";
                    AlfaViewDef avd = ModelSource.ViewManager.GetEditViewDef(editViewName);
                    // A missing view definition ends the flow with an AlfaSolutionException
                    // carrying a translated message that names the view.
                    if (avd == null)
                    {
                        throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("Report assistant editor {0} has not been found."), editViewName));
                    }

                    SelectorData selectorData = new SelectorData();
                    selectorData.StereotypeNames = stereotypes.GetNames();
                    foreach (AlfaStereotype st in stereotypes)
                    {
                        // Captions are translated one by one in array order, so index i still
                        // matches stereotypes[i].
                        selectorData.StereotypeCaptions.Add(AlfaCore.Tr.TranslateMM(st.Caption));
                    }
                    selectorData.Message = e.Message;

                    // This lookup runs before ActionInfo is replaced below, while it still names
                    // the class the stereotype is for.
                    AlfaClass relatedClass = ms.FindClassByName(e.ActionInfo.ClassName);
                    if (relatedClass != null && relatedClass.HasStereotypes)
                    {
                        string defaultStereotype = relatedClass?.Properties?.Find("Stereotype")?.DefaultValueString;
                        if (!string.IsNullOrWhiteSpace(defaultStereotype))
                        {
                            // Preselects the class's default Stereotype property value. For
                            // example, a default of "Wholesale" among [Retail, Wholesale] gives
                            // Selection 1.
                            selectorData.Selection = selectorData.StereotypeNames.IndexOf(defaultStereotype);
                        }
                    }

                    // Stored on the pending event's sender so the Editor_Close branch can read it
                    // back from the same place.
                    e.PendingEvent.Sender.Globals[SelectorData.GlobalsTag] = selectorData;

                    // The popup runs as a custom action without a transaction, on a temporary
                    // instance of the view's class when that class exists.
                    AlfaButton btn = new AlfaButton(ButtonOperation.Custom);
                    btn.Type = AlfaButtonType.Action;
                    btn.Transaction = false;
                    e.ActionInfo = new AlfaActionInfo(btn);

                    e.ActionInfo.View = editViewName;
                    AlfaClass editViewClass = ms.FindClassByName(avd.ClassName);
                    if (editViewClass != null)
                    {
                        e.ActionInfo.Instance = ms.CreateTmpInstance(editViewClass);
                    }

                    CreateEditView(e);
                }
                break;

            case PresentationEventType.Wizard_Show:
                {
                    // Arg holds the decision tree definition; the wizard built from its name is
                    // kept in presObject for the later wizard events.
                    var tree = (DecisionTreeDef)e.Arg;
                    var wizard = AlfaWizard.CreateDecisionTreeWizard(ms, tree.Name);
                    this.presObject = wizard;
                    SetModalEvent(e);
                }
                break;

            case PresentationEventType.Wizard_Forward:
            case PresentationEventType.Wizard_Back:
                {
                    AlfaWizard wizard = (AlfaWizard)presObject;
                    // Movement is abandoned when the preprocessing step rejects it.
                    if (!PreprocessWizardMovementEvent(wizard, e))
                    {
                        return;
                    }

                    // Moving forward past the last step closes the wizard as if it were confirmed:
                    // the event is retyped to Wizard_Close with Arg true and handled again
                    // recursively.
                    if (e.Type == PresentationEventType.Wizard_Forward && !wizard.HasNextStep())
                    {
                        e.Type = PresentationEventType.Wizard_Close;
                        e.Arg = true;
                        HandleEvent(e);
                        return;
                    }

                    // Each step's Tag holds the decision-tree state manager; the current node is
                    // left before the wizard executes the move.
                    DecisionTreeStateManager stateManager = (DecisionTreeStateManager)wizard.CurrentStep.Tag;
                    stateManager.LeaveNode(null, e.Type);
                    wizard.PreprocessEvent(e);
                    wizard.ExecuteEvent(e);
                    break;
                }
            case PresentationEventType.Wizard_Close:
                {
                    // Arg is true for a confirmed close; false cancels the pending operation.
                    bool res = (bool)e.Arg;
                    e.Set(this.modalEvent, false);
                    e.Stop = true;
                    e.NeedRescan = false;
                    e.Type = PresentationEventType.Wizard_Close;
                    if (!res)
                    {
                        e.PendingEvent = null;
                        return;
                    }

                    // Values chosen across the tree, read from the current step's state manager;
                    // an empty Stereotype entry also cancels.
                    AlfaNameValueCollection values = ((DecisionTreeStateManager)((AlfaWizard)presObject).CurrentStep.Tag).GetSelectedValues();
                    string stereotype = values["Stereotype"];
                    if (string.IsNullOrEmpty(stereotype))
                    {
                        e.PendingEvent = null;
                        return;
                    }
                    PresentationEvent pendingEvent = e.PendingEvent;
                    AlfaClass relatedClass = ms.FindClassByName(e.ActionInfo.ClassName);
                    // The pending event receives both the chosen values and the "Class:Stereotype"
                    // name; if the class is not found, the pending event is left unchanged.
                    if (relatedClass != null)
                    {
                        pendingEvent.ActionInfo.Values = values;
                        pendingEvent.ActionInfo.ClassName = relatedClass.Name + ":" + stereotype;
                    }
                }
            break;
            }
        }
    }
    
    /// <summary>
    /// Editor handler for the selector view, moving data between the shared SelectorData and the
    /// cbxNames combo.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class StereotypeSelector_EditorHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The as-cast yields null when the tag is absent, and the property access then
                // throws; the catch reports this on the view instead of letting it escape.
                AlfaPresentationHandlerSelectStereotype.SelectorData selectorData = aView.Activator.Globals[AlfaPresentationHandlerSelectStereotype.SelectorData.GlobalsTag] as AlfaPresentationHandlerSelectStereotype.SelectorData;

                IAlfaControl cbx = aView.FindControl("cbxNames");
                // Unsorted and with no empty line, so combo index i is stereotypes[i] in the
                // presentation handler.
                cbx.DataSet = this.Cntx.CreateStringDataSet(selectorData.StereotypeNames, selectorData.StereotypeCaptions, bSort: false, bEmptyLine: false);
                // Only a real index is preselected; -1 leaves the combo with no selection.
                if (selectorData.Selection > -1)
                {
                    cbx.DataSet.Select(selectorData.Selection, true);
                 }

                aView.FindControl("staticMessage").Caption = selectorData.Message;
            }
            catch (Exception ex)
            {
                // Errors are recorded on the view's error state as AppError.Error and are not
                // rethrown.
                aView.ErrorState.Set(ex, AppError.Error);
                return;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                AlfaPresentationHandlerSelectStereotype.SelectorData selectorData = aView.Activator.Globals[AlfaPresentationHandlerSelectStereotype.SelectorData.GlobalsTag] as AlfaPresentationHandlerSelectStereotype.SelectorData;
                IAlfaControl cbx = aView.FindControl("cbxNames");
                // Only the first selected index is used; with nothing selected, Selection keeps
                // its earlier value, such as the preselected default or -1.
                if (cbx.DataSet.SelectedIndexes.Count > 0)
                {
                    selectorData.Selection = cbx.DataSet.SelectedIndexes[0];
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                return;
            }
        }
    }
}
