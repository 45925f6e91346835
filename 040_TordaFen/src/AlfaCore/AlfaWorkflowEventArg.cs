/*
 * Carries the workflow, step template, step, action, check, references and error text for one
 * workflow event. Internal fields are filled inside the assembly, and public properties expose
 * them read-only.
 */
using System;
namespace AlfaCore
{
	public class AlfaWorkflowEventArg
	{
		internal AlfaWorkflow workflow = null;

		internal AlfaWorkflowStepTemplate stepTempl = null;
		internal AlfaWorkflowStep step = null;
		internal AlfaRefArray refs = null;
		internal AlfaWorkflowStepAction action = null;
		internal AlfaWorkflowCheck check = null;

		internal string error = "";

		public AlfaWorkflow Workflow => workflow;
		public AlfaWorkflowStepTemplate StepTemplate => stepTempl;
		public AlfaWorkflowStep Step => step;
		public AlfaWorkflowStepAction Action => action;
		public AlfaWorkflowCheck Check => check;
		public AlfaRefArray References => refs;
		public string Error => error;
	}
}
