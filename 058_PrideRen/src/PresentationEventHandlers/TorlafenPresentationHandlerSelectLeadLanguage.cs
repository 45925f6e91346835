/*
 * Shows a lead language picker and a decision tree wizard, and feeds their results into the
 * pending event. On LeadLanguageSelector_Show, the cultures in Arg become display names, stored
 * with the message in the pending event sender's Globals, and an edit view is created on a
 * temporary instance. On Editor_Close, control values are applied and checked, and the chosen
 * index picks a culture whose base culture becomes the pending event's lead language. A cancel,
 * failed check or missing choice drops the pending event instead. The wizard cases step through
 * the decision tree and, on a confirmed close with a culture chosen, may copy the selected values
 * to the pending event's action info.
 */
namespace PrideRen.PresentationEventHandlers
{
    using QuanoLix;
    using AlfaCore;
    using MibeNor.Model.Response;
    using System.Collections.Generic;

    public class AlfaPresentationHandlerSelectLeadLanguage : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// Kept between Show and Editor_Close so the selected index can be mapped back to a
        /// culture. Its positions match the list of names shown.
        /// </summary>
        private AlfaMMCultureArray cultures = new AlfaMMCultureArray();

        public AlfaPresentationHandlerSelectLeadLanguage(AlfaPresentationManager aMngr) : base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.LeadLanguageSelector_Show:
                    this.cultures = (AlfaMMCultureArray)e.Arg;
                    this.SetModalEvent(e);

                    string viewDefName = "LeadlanguageSelector";
                    AlfaViewDef viewDef = this.ModelSource.ViewManager.GetEditViewDef(viewDefName);
                    if (viewDef == null)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Editor dialog '{0}' has not been found."), viewDefName));

                    var data = new SelectorData();
                    var cultureNames = new List<string>();
                    // A null array gives an empty list, because the null-conditional count makes
                    // the comparison false. A null entry appears as a "None" choice at its
                    // position.
                    for (int i = 0; i < this.cultures?.Count; i++)
                    {
                        AlfaMMCulture alfaMMCulture = this.cultures[i];
                        if (alfaMMCulture == null)
                        {
                            cultureNames.Add(Tr.Translate("None"));
                        }
                        else
                        {
                            cultureNames.Add(alfaMMCulture.DisplayName);
                        }
                    }

                    data.StatutoryLanguageNames = cultureNames;
                    data.Message = e.Message;

                    // The data is attached to the pending event's sender, which is where
                    // Editor_Close reads the selection back.
                    e.PendingEvent.Sender.Globals[SelectorData.GlobalsTag] = data;

                    // The editor is opened as an action without a transaction.
                    AlfaButton button = new AlfaButton(ButtonOperation.Operation_Open);
                    button.Type = AlfaButtonType.Action;
                    button.Transaction = false;
                    e.ActionInfo = new AlfaActionInfo(button);
                    e.ActionInfo.View = viewDefName;
                    // A temporary instance is created only when the view definition's class
                    // exists; otherwise the action info has no instance.
                    AlfaClass cls = ms.FindClassByName(viewDef.ClassName);
                    if (cls != null)
                    {
                        e.ActionInfo.Instance = ms.CreateTmpInstance(cls);
                    }

                    this.CreateEditView(e);
                    break;

                case PresentationEventType.Wizard_Show:
                    DecisionTreeDef dtd = (DecisionTreeDef)(e.Arg);
                    // The wizard is built from the decision tree named in Arg and kept in
                    // presObject for the movement and close cases.
                    AlfaWizard aWizard = AlfaWizard.CreateDecisionTreeWizard(ms, dtd.Name);
                    presObject = aWizard;
                    SetModalEvent(e);
                    break;

                case PresentationEventType.Editor_Close:
                case PresentationEventType.Editor_Cancel:
                    {
                        string popupId = e.SenderId;
                        bool bRes = e.Type == PresentationEventType.Editor_Close;
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.LeadLanguageSelector_Close;
                        e.Stop = true;

                        bool close = false;

                        // Control values are applied before CompleteEditOperation, which checks
                        // them.
                        if (bRes)
                        {
                            manager.PutControlValues(this.CurrentEditorView, e);
                            if (this.CompleteEditOperation(e))
                            {
                                var instance = e.PendingEvent;
                                var sData = instance.Sender.Globals[SelectorData.GlobalsTag] as SelectorData;
                                // Selection starts at -1, so no choice keeps close false and drops
                                // the pending event. Choosing a null "None" entry sets the lead
                                // language to 0.
                                if (sData.Selection >= 0)
                                {
                                    AlfaMMCulture resultCulture = this.cultures[sData.Selection];
                                    if (resultCulture == null)
                                    {
                                        instance.ActionInfo.LeadLanguage = 0;
                                    }
                                    else
                                    {
                                        instance.ActionInfo.LeadLanguage = resultCulture.BaseCulture;
                                    }

                                    close = true;
                                }
                            }
                        }

                        if (!close)
                        {
                            e.PendingEvent = null;
                        }

                        // The popup is removed on both OK and Cancel, whatever the outcome.
                        e.ResponseParts.Add(new RemovePopupModel
                        {
                            SenderId = popupId
                        });

                        break;
                    }
                case PresentationEventType.Wizard_Forward:
                case PresentationEventType.Wizard_Back:
                    {
                        AlfaWizard wizard = (AlfaWizard)(presObject);
                        // A movement rejected by PreprocessWizardMovementEvent leaves the wizard
                        // where it is.
                        if (!this.PreprocessWizardMovementEvent(wizard, e))
                        {
                            break;
                        }

                        // Forward on the last step is turned into a confirmed Wizard_Close and
                        // handled by a recursive call.
                        if (e.Type == PresentationEventType.Wizard_Forward && !wizard.HasNextStep())
                        {
                            e.Type = PresentationEventType.Wizard_Close;
                            e.Arg = true;
                            this.HandleEvent(e);
                            return;
                        }

                        ((DecisionTreeStateManager)(wizard.CurrentStep.Tag)).LeaveNode(null, e.Type);
                        // The current node is left with the movement type before the wizard
                        // preprocesses and runs the event.
                        wizard.PreprocessEvent(e);
                        wizard.ExecuteEvent(e);
                        break;
                    }
                case PresentationEventType.Wizard_Close:
                    {
                        // Arg is the confirmation flag; false drops the pending event.
                        bool bRes = (bool)(e.Arg);
                        e.Set(modalEvent, false);
                        e.Stop = true;
                        e.NeedRescan = false;
                        e.Type = PresentationEventType.Wizard_Close;
                        if (!bRes)
                        {
                            e.PendingEvent = null;
                            break;
                        }

                        DecisionTreeStateManager stateManager = ((DecisionTreeStateManager)(((AlfaWizard)presObject).CurrentStep.Tag));
                        AlfaNameValueCollection selvs = stateManager.GetSelectedValues();
                        // A missing or empty Culture value drops the pending event even when the
                        // wizard was confirmed.
                        if (string.IsNullOrEmpty(selvs["Culture"]))
                        {
                            e.PendingEvent = null;
                            break;
                        }
                        PresentationEvent allv = e.PendingEvent;
                        // Values are copied only when the class named in this event's action info
                        // exists. Otherwise the pending event is kept without them.
                        if (ms.FindClassByName(e.ActionInfo.ClassName) != null)
                        {
                            allv.ActionInfo.Values = selvs;
                        }

                        break;
                    }
            }
        }
        /// <summary>
        /// Shared between the handler and the selector view through Globals under GlobalsTag.
        /// Selection stays -1 until a choice is made.
        /// </summary>
        public class SelectorData
        {
            public const string GlobalsTag = "_LeadlanguageSelectorData";

            public List<string> StatutoryLanguageNames { get; set; }

            public string Message { get; set; } = string.Empty;

            public int Selection { get; set; } = -1;
        }
    }
}
