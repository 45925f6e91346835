/*
 * Connects a workflow's template to user code loaded through the model source's assembly manager,
 * and passes workflow events to that code. The constructor captures the workflow and its model
 * source. Init reads the template's assembly name and class, so it has to run before any event
 * method uses codeExecutor. Each On method finds a handler by type name on the workflow template,
 * the step template, a check or an action, and wraps the objects involved in an
 * AlfaWorkflowEventArg. It runs the handler through the executor and returns the resulting
 * ErrorState, with any exception recorded in that state instead of thrown.
 */
using System;
using System.Reflection;

using QuanoLix;

namespace AlfaCore
{
  public class AlfaWorkflowCodeHandler : AlfaCodeHandler
  {
    /// <summary>
    /// Taken from the workflow's context at construction. It supplies the assembly manager in Init
    /// and the context passed to every executed handler.
    /// </summary>
    private AlfaModelSource ms;
    private AlfaWorkflow workflow;
	  //------------------------------------------------------------------------------
    public AlfaWorkflowCodeHandler(AlfaWorkflow aWorkflow)
    {
      workflow = aWorkflow;
      ms = workflow.Cntx.ModelSource;
    }
	  //------------------------------------------------------------------------------
	  public void Init()
	  {
		  AlfaAssemblyManager am = ms.AssemblyManager;
      assemblyName = workflow.Template.AssemblyName;
      assemblyClass = workflow.Template.AssemblyClass;
      // If either value is empty, the method returns before InitCodeExecutor, so no code executor
      // is set up for this workflow.
      if (assemblyName == "" || assemblyClass == "") return;
      InitCodeExecutor(am);
    }
	  //------------------------------------------------------------------------------
	  public override void DisposeCodeExecutor()
	  {
		  // The base disposal runs first. The names are cleared afterwards, so a later Init reads
		  // them again from the template.
		  base.DisposeCodeExecutor(); 
      assemblyName = "";
      assemblyClass = "";
    }
	  //------------------------------------------------------------------------------
	  public override AlfaMethodArray GetExecutableMethods()
	  {
		  // Collects methods in this order: the workflow-level methods, then for each step
		  // template its own methods, its actions' methods and its checks' methods. Duplicates are
		  // not filtered.
		  AlfaMethodArray arr = new AlfaMethodArray();
      for (int i = 0; i < workflow.Template.Methods.Count; i++) arr.Add(workflow.Template.Methods[i]);
      for (int i = 0; i < workflow.Template.StepTemplates.Count; i++)
      {
        AlfaWorkflowStepTemplate step = workflow.Template.StepTemplates[i];
        for (int j = 0; j < step.Methods.Count; j++) arr.Add(step.Methods[j]);
        for (int j = 0; j < step.Actions.Count; j++)
        {
          AlfaWorkflowStepAction action = step.Actions[j];
          for (int k = 0; k < action.Methods.Count; k++) arr.Add(action.Methods[k]);
        }
        for (int j = 0; j < step.Checks.Count; j++)
        {
          AlfaWorkflowCheck check = step.Checks[j];
          for (int k = 0; k < check.Methods.Count; k++) arr.Add(check.Methods[k]);
        }
      }
      return arr;
	  }
	  //------------------------------------------------------------------------------
	  public ErrorState OnStartWorkflow()
    {
      ErrorState err = new ErrorState();
      try
      {
        AlfaMethod method = workflow.Template.Methods.FindByType("OnStartWorkflow");
        // A handler that is absent, or whose MethodInfo did not resolve, counts as success: the
        // fresh ErrorState is returned without calling the executor.
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
        object[] parms = new object[] { arg };
        // The handler receives one event argument, and its return value is cast to ErrorState. Any
        // exception from the call or the cast is caught below and recorded with AppError.Error.
        err = (ErrorState)codeExecutor.Execute(ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set(e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
	  public ErrorState OnGetStepObject (AlfaWorkflowStep aStep)
    {
			ErrorState err = new ErrorState();
      try
      {
        // This handler is looked up on the step's own template, not on the workflow template.
        AlfaMethod method = aStep.Template.Methods.FindByType ("OnGetStepObject");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
				arg.step = aStep;
        object [] parms = new object[]{arg};
        err = (ErrorState)codeExecutor.Execute (ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set (e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
	  public ErrorState OnGetStepType (AlfaWorkflowStepTemplate aTempl, AlfaWorkflowStep aStep)
    {
			ErrorState err = new ErrorState();
      try
      {
        // The handler is found through aStep's template; aTempl is only carried in the argument's
        // stepTempl field.
        AlfaMethod method = aStep.Template.Methods.FindByType ("OnGetStepType");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
				arg.stepTempl = aTempl;
				arg.step = aStep;
        object [] parms = new object[]{arg};
        err = (ErrorState)codeExecutor.Execute (ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set (e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
	  public ErrorState OnCheckStep (AlfaWorkflowStep aStep, AlfaWorkflowCheck aCheck)
    {
			ErrorState err = new ErrorState();
      try
      {
        // Check and action handlers are looked up on the check or action object itself.
        AlfaMethod method = aCheck.Methods.FindByType("OnCheckStep");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
        arg.step = aStep;
				arg.check = aCheck;
        object [] parms = new object[]{arg};
        err = (ErrorState)codeExecutor.Execute (ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set (e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
    public ErrorState OnExecuteAction(AlfaWorkflowStep aStep, AlfaWorkflowStepAction anAction, AlfaReference aRef)
    {
      ErrorState err = new ErrorState();
      try
      {
        AlfaMethod method = anAction.Methods.FindByType("OnExecuteAction");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
        arg.step = aStep;
        arg.action = anAction;
        // The single reference is wrapped in a reference array, because the argument's refs field
        // holds an array.
        arg.refs = new AlfaRefArray(aRef);
        object[] parms = new object[] { arg };
        err = (ErrorState)codeExecutor.Execute(ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set(e, AppError.Error);
      }
      return err;
    }
	  //------------------------------------------------------------------------------
	  public ErrorState OnFinishWorkflow()
    {
			ErrorState err = new ErrorState();
      try
      {
        AlfaMethod method = workflow.Template.Methods.FindByType ("OnFinishWorkflow");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
        object [] parms = new object[]{arg};
        err = (ErrorState)codeExecutor.Execute (ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set (e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
	  public ErrorState OnError (AlfaWorkflowStep aStep, string anError)
    {
			ErrorState err = new ErrorState();
      try
      {
        // This is a workflow-level handler that receives the failing step and the error text in
        // its argument.
        AlfaMethod method = workflow.Template.Methods.FindByType ("OnError");
        if (method == null || method.MethodInfo == null) return err;
        AlfaWorkflowEventArg arg = new AlfaWorkflowEventArg();
        arg.workflow = workflow;
				arg.step = aStep;
				arg.error = anError;
        object [] parms = new object[]{arg};
        err = (ErrorState)codeExecutor.Execute (ms.Context, method.MethodInfo, parms, typeof(ErrorState));
      }
      catch (Exception e)
      {
        err.Set (e, AppError.Error);
      }
    return err;
  }
	  //------------------------------------------------------------------------------
  }
}
