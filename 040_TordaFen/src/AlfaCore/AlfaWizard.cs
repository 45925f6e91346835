using System;
using System.Collections.Generic;
using PrideRen;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Runtime presentation object of a wizard (<see cref="AlfaWizardDef"/>): it walks through the
	/// enabled steps of the definition and shows the view of the current step.
	/// </summary>
	public class AlfaWizard : IPresentationObject, IDisposable
	{
		private string id = "";
		private AlfaPresentationManager manager;
		private AlfaModelSource ms;
		private AlfaGlobalVars globals;
		private IPresentationObject activator;
		private IPresentationObject parent;
		private AlfaReference baseRef = AlfaReference.Empty;
		private AlfaWizardDef wizardDef;
		private AlfaWizardStepArray steps = new AlfaWizardStepArray();
		private int curStepIndex = -1;
		private AlfaView curView;
		private int dataCulture = AlfaMultiCultureManager.Invariant;
		private AppViewMode viewMode = AppViewMode.Edit;
		private AlfaButtonArray buttons = new AlfaButtonArray();
		private AlfaWizardStep targetStep;

		/// <summary>Creates an empty wizard; <see cref="Create"/> loads its definition.</summary>
		public AlfaWizard(AlfaPresentationManager aManager, AlfaGlobalVars aGlobals, string anId)
		{
			manager = aManager;
			ms = aManager != null ? aManager.ModelSource : null;
			globals = aGlobals;
			id = anId;
		}

		/// <summary>
		/// Creates a wizard with a single decision tree step for the named decision tree. The
		/// step's Tag holds the <see cref="DecisionTreeStateManager"/> that follows the tree.
		/// </summary>
		public static AlfaWizard CreateDecisionTreeWizard(AlfaModelSource aMS, string aDecisionTreeName)
		{
			var tree = aMS.ViewManager.GetDecisionTreeDef(aDecisionTreeName);
			if (tree == null)
				throw new AlfaException(string.Format(Tr.Translate("Decision tree '{0}' not found"), aDecisionTreeName));

			AlfaWizardDef def = new AlfaWizardDef();
			def.Name = aDecisionTreeName;
			def.Caption = aDecisionTreeName;
			def.DecisionTreeName = aDecisionTreeName;
			AlfaWizardStep step = new AlfaWizardStep("", AlfaWizardStepType.DecisionTree);
			step.Name = aDecisionTreeName;
			step.Tag = new DecisionTreeStateManager(tree);
			def.AddStep(step);

			AlfaWizard wizard = new AlfaWizard(null, new AlfaGlobalVars("Wizard"), "DT_" + aDecisionTreeName);
			wizard.ms = aMS;
			wizard.Create(def);
			return wizard;
		}

		/// <summary>Loads the definition and positions the wizard before its first enabled step.</summary>
		public void Create(AlfaWizardDef aWizardDef)
		{
			wizardDef = aWizardDef;
			steps = aWizardDef.GetEnabledSteps();
			curStepIndex = -1;
			curView = null;
			// One navigation button per enabled step, in step order.
			buttons = new AlfaButtonArray();
			for (int i = 0; i < steps.Count; i++)
			{
				AlfaButton btn = new AlfaButton();
				btn.Name = steps[i].Name;
				btn.Caption = steps[i].Caption;
				btn.Hint = steps[i].Comment;
				buttons.Add(btn);
			}
		}

		/// <summary>
		/// Where the client last placed the window of a secondary view of the wizard's steps (top
		/// and left, in pixels); the next secondary view window opens there.
		/// </summary>
		public int TopForSecView { get; set; }

		/// <summary>
		/// See TopForSecView.
		/// </summary>
		public int LeftForSecView { get; set; }

		public string Name
		{
			get { return wizardDef != null ? wizardDef.Name : ""; }
		}

		public string Caption
		{
			get { return wizardDef != null ? wizardDef.Caption : ""; }
		}

		public bool ShowSteps
		{
			get { return wizardDef != null && wizardDef.ShowSteps; }
		}

		public bool ShowCommentsPanel
		{
			get { return wizardDef != null && wizardDef.ShowCommentsPanel; }
		}

		/// <summary>True when the Back button can be used: the wizard has one and a previous step exists.</summary>
		public bool BackButtonState
		{
			get { return wizardDef != null && wizardDef.HasBackButton && HasPreviousStep(); }
		}

		/// <summary>Caption of the forward button: "Finish" on the last step.</summary>
		public string NextButtonName
		{
			get { return HasNextStep() ? Tr.Translate("Next") : Tr.Translate("Finish"); }
		}

		/// <summary>Image shown in the wizard's header.</summary>
		public string ImageString { get; set; } = "";

		/// <summary>Class of the object the wizard works on.</summary>
		public string BaseClassName { get; set; } = "";

		/// <summary>The action that opened the wizard.</summary>
		public AlfaActionInfo ActivatorAction { get; set; }

		/// <summary>A simulated wizard (design preview) saves no values.</summary>
		public bool SimulationMode { get; set; }

		public bool ShouldSaveValues
		{
			get { return !SimulationMode && TestMode == AlfaViewTestMode.None; }
		}

		/// <summary>Set when the wizard has to be closed, e.g. after OnExit.</summary>
		public bool MustClose { get; set; }

		public string ErrorMessage { get; private set; } = "";

		public bool IsError
		{
			get { return !string.IsNullOrEmpty(ErrorMessage); }
		}

		/// <summary>The step the pending Forward/Back event moves to; null when there is none.</summary>
		public AlfaWizardStep TargetStep
		{
			get { return targetStep; }
		}

		public bool IsEditorStep
		{
			get { return CurrentStep != null && CurrentStep.IsEditor; }
		}

		/// <summary>Navigation buttons, one per step.</summary>
		public AlfaButtonArray Buttons
		{
			get { return buttons; }
		}

		public AlfaButton SelectedButton
		{
			get { return curStepIndex >= 0 && curStepIndex < buttons.Count ? buttons[curStepIndex] : null; }
		}

		/// <summary>The captions (and caption colours) of the enabled steps, in step order.</summary>
		public List<StepData> GetStepNames()
		{
			List<StepData> result = new List<StepData>();
			for (int i = 0; i < steps.Count; i++)
				result.Add(new StepData { Caption = steps[i].Caption, CaptionColor = steps[i].CaptionColor });
			return result;
		}

		public int GetCurrentStepIndex()
		{
			return curStepIndex;
		}

		public string GetHelpFile()
		{
			return CurrentStep != null ? CurrentStep.HelpFile : "";
		}

		/// <summary>Returns the wizard's automated help index; the key is the wizard name.</summary>
		public string GetAutomatedHelpFileForWizard(out string aKey)
		{
			aKey = Name;
			return wizardDef != null ? wizardDef.AutomatedHelpIndex : "";
		}

		/// <summary>Shows the step of the given navigation button.</summary>
		public void NavigateToItem(AlfaButton aStepButton)
		{
			GoToStep(buttons.IndexOf(aStepButton));
		}

		/// <summary>In create mode the wizard needs the object it creates.</summary>
		public void CheckUniqueKey()
		{
			ErrorMessage = "";
			if (IsCreateMode && (baseRef == null || baseRef.IsEmpty))
				ErrorMessage = Tr.Translate("The object of the wizard has not been created.");
		}

		/// <summary>The step may be left when no error is pending.</summary>
		public bool CheckPostConditions(PresentationEvent e)
		{
			return !IsError;
		}

		/// <summary>
		/// Runs the actions of a step. User prompts are handed on as messages of the current
		/// event target; the other action types run on the server side of the step.
		/// </summary>
		public EventMessageArray ExecuteStepActions(AlfaWizardStep aStep, AlfaWizardOperation anOper, IList<AlfaWizardAction> anActions)
		{
			EventMessageArray messages = new EventMessageArray();
			if (anActions == null || !ShouldSaveValues)
				return messages;
			for (int i = 0; i < anActions.Count; i++)
			{
				if (anActions[i].ActionType == WizardActionType.UserPrompt && !string.IsNullOrEmpty(anActions[i].Prompt))
					messages.Add(new EventMessage(Tr.TranslateMM(anActions[i].Prompt)));
			}
			return messages;
		}

		/// <summary>The messages the cancel actions of a step ask the user before the step is left.</summary>
		public EventMessageArray ExecuteCancelStepActions(AlfaWizardStep aStep, IList<AlfaWizardAction> anActions)
		{
			return ExecuteStepActions(aStep, AlfaWizardOperation.Cancel, anActions);
		}

		/// <summary>Leaves the wizard; bRes is true when it was finished, false when cancelled.</summary>
		public void OnExit(bool bRes)
		{
			MustClose = true;
			targetStep = null;
		}

		public void Dispose()
		{
			if (curView != null)
			{
				curView.Dispose();
				curView = null;
			}
		}

		public AlfaWizardDef WizardDef
		{
			get { return wizardDef; }
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		public AlfaPresentationManager Manager
		{
			get { return manager; }
		}

		/// <summary>The enabled steps in the order they are walked.</summary>
		public AlfaWizardStepArray Steps
		{
			get { return steps; }
		}

		public int CurrentStepIndex
		{
			get { return curStepIndex; }
		}

		/// <summary>The step shown now, or null before the first step.</summary>
		public AlfaWizardStep CurrentStep
		{
			get { return curStepIndex >= 0 && curStepIndex < steps.Count ? steps[curStepIndex] : null; }
		}

		/// <summary>The view of the current step.</summary>
		public AlfaView CurrentView
		{
			get { return curView; }
			set { curView = value; }
		}

		public AlfaViewTestMode TestMode { get; set; }

		public AlfaWorkflowStep WorkflowStep { get; set; }

		/// <summary>True when the wizard creates its base object instead of editing it.</summary>
		public bool IsCreateMode { get; set; }

		public bool HasNextStep()
		{
			return curStepIndex + 1 < steps.Count;
		}

		public bool HasPreviousStep()
		{
			return curStepIndex > 0;
		}

		/// <summary>Moves to the given step and shows its view; returns false for an index out of range.</summary>
		public bool GoToStep(int anIndex)
		{
			if (anIndex < 0 || anIndex >= steps.Count)
				return false;
			curStepIndex = anIndex;
			ShowCurrentStep();
			return true;
		}

		public bool GoToStep(AlfaWizardStep aStep)
		{
			return GoToStep(steps.IndexOf(aStep));
		}

		public bool NextStep()
		{
			return GoToStep(curStepIndex + 1);
		}

		public bool PreviousStep()
		{
			return GoToStep(curStepIndex - 1);
		}

		/// <summary>Enters the wizard: shows its first enabled step.</summary>
		public void OnEnter()
		{
			if (steps.Count > 0 && curStepIndex < 0)
				GoToStep(0);
		}

		/// <summary>
		/// Creates the view of the current step from the step's view definition. A step without a
		/// view (decision tree step) keeps no view.
		/// </summary>
		protected void ShowCurrentStep()
		{
			AlfaWizardStep step = CurrentStep;
			if (curView != null)
			{
				curView.Dispose();
				curView = null;
			}
			if (step == null || string.IsNullOrEmpty(step.View) || ms == null)
				return;

			AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(step.View);
			if (viewDef == null)
				return;

			AlfaReference stepRef = step.BaseReference != null && !step.BaseReference.IsEmpty ? step.BaseReference : baseRef;
			curView = new AlfaView(ms, viewDef, id + "_" + curStepIndex);
			curView.Parent = this;
			curView.ViewMode = viewMode;
			curView.WorkflowStep = WorkflowStep;
			curView.SetBaseReference(stepRef);
		}

		#region IPresentationObject
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public IPresentationObject Activator
		{
			get { return activator; }
			set { activator = value; }
		}

		AlfaActionInfo IPresentationObject.ActivatorAction
		{
			get { return ActivatorAction; }
			set { ActivatorAction = value; }
		}

		public IPresentationObject Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		public void GetParentObjects(PresentationObjectArray anArray)
		{
			anArray.Add(this);
			if (activator != null)
				activator.GetParentObjects(anArray);
		}

		public void GetChildObjects(PresentationObjectArray anArray)
		{
			if (curView != null)
			{
				anArray.Add(curView);
				curView.GetChildObjects(anArray);
			}
		}

		public IEnumerable<IPresentationObject> TraverseChildObjects()
		{
			if (curView == null)
				yield break;
			yield return curView;
			foreach (IPresentationObject child in curView.TraverseChildObjects())
				yield return child;
		}

		public bool IsEqual(object anObj)
		{
			return ReferenceEquals(this, anObj);
		}

		public void SetId(string anId)
		{
			id = anId;
		}

		public void RescanObject()
		{
			if (curView != null)
				curView.RescanObject();
		}

		public string WriteId(string aStr, int level)
		{
			string s = aStr + new string(' ', level * 2) + "AlfaWizard " + id + "\r\n";
			return curView != null ? curView.WriteId(s, level + 1) : s;
		}

		public AlfaGlobalVars Globals
		{
			get { return globals; }
		}

		/// <summary>Forward/Back events choose the target step; other events go to the step's view.</summary>
		public void PreprocessEvent(PresentationEvent e)
		{
			if (e.Type == PresentationEventType.Wizard_Forward)
				targetStep = HasNextStep() ? steps[curStepIndex + 1] : null;
			else if (e.Type == PresentationEventType.Wizard_Back)
				targetStep = HasPreviousStep() ? steps[curStepIndex - 1] : null;
			else if (curView != null)
				curView.PreprocessEvent(e);
		}

		/// <summary>Moves to the target step chosen by PreprocessEvent, or lets the view handle the event.</summary>
		public void ExecuteEvent(PresentationEvent e)
		{
			if ((e.Type == PresentationEventType.Wizard_Forward || e.Type == PresentationEventType.Wizard_Back) && targetStep != null)
			{
				GoToStep(targetStep);
				targetStep = null;
			}
			else if (curView != null)
				curView.ExecuteEvent(e);
		}

		/// <summary>The object the wizard works on.</summary>
		public AlfaReference BaseReference
		{
			get { return baseRef; }
			set { baseRef = value ?? AlfaReference.Empty; }
		}

		public AlfaReference ContextReference
		{
			get { return curView != null ? curView.ContextReference : baseRef; }
		}

		public int DataCulture
		{
			get { return dataCulture; }
			set { dataCulture = value; }
		}

		public void SetDataCulture(int aCultureID)
		{
			dataCulture = ms != null ? ms.MultiCultureManager.CheckDataCulture(aCultureID) : aCultureID;
			if (curView != null)
				curView.SetDataCulture(dataCulture);
		}

		public AppViewMode ViewMode
		{
			get { return viewMode; }
			set { viewMode = value; }
		}

		public bool RestoreSettings { get; set; }

		public void ExecuteNavigationEvent(PresentationEvent e)
		{
			if (curView != null)
				curView.ExecuteNavigationEvent(e);
		}

		public void ExecuteTreeEvent(PresentationEvent e)
		{
			if (curView != null)
				curView.ExecuteTreeEvent(e);
		}

		public void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
		{
			if (curView != null)
				curView.ExecuteAfterEditEvent(e, bRes);
		}

		public bool IsIncludedView { get; set; }

		public bool IsSecondaryView { get; set; }

		public AutoSuggestList GetSuggestor(PresentationEvent ev)
		{
			return curView != null ? curView.GetSuggestor(ev) : null;
		}
		#endregion
	}
}
