/*
 * Starts a workflow through a chat conversation. The usual path finds a class or stereotype, then
 * the workflows that use it as their base class, and then, unless the workflow is for a new
 * object, the object to run it on. Each result is kept in Context.Params. Each search that does
 * not reach Found is handed to a parameter flow created on the spot with this flow's Context and
 * Response. The chosen workflow's SourceBaseClass decides which class the object must belong to
 * and which class the start request names.
 */
using Briritor.Extensions.Core;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class StartWorkflow : Flow
    {
        GetWorkflowParam _getWorkflowParam;
        GetClassOrStereotypeParam _getClassParam;
        GetObjectParam _getObjParam;
        public StartWorkflow(FlowContext context) : base(context)
        {
        }

        public override ChatResponse Execute()
        {
            switch (Context.Intent)
            {
                case Intent.StartWorkflow:
                case Intent.ProvideClassOrStereotypeName:
                    // Both a StartWorkflow request and a later class name restart the class
                    // search.
                    FindClassOrStereotype();
                    break;
                case Intent.ProvideWorkflowName:
                    FindWorkflow();
                    break;
                case Intent.WorkflowSelected:
                    WorkflowSelected();
                    break;
                case Intent.ProvideObjectName:
                    FindBaseObj();
                    break;
                case Intent.ObjectSelected:
                    Fulfill();
                    break;
                case Intent.ProvideKeywords:
                    // Keywords refine the workflow search from an earlier turn, so WorkflowParam
                    // must already exist.
                    Context.Params.WorkflowParam.FindByKeywords(Context.Entities.Keywords);
                    ProcessWorkflowParamState();
                    break;
                case Intent.Analyze:
                    break;
                case Intent.ProvideDiagramDef:
                    break;
            }

            return Response;
        }

        void FindClassOrStereotype()
        {
            Context.Params.ClassParam = new NavClassParameter(Context.MS);
            Context.Params.ClassParam.Find(Context.Entities.ClassOrStereotypeCaption);
            ProcessClassParamState();
        }

        void ProcessClassParamState()
        {
            if (Context.Params.ClassParam.State == ClassParamState.Found)
            {
                    // Once a class is found, workflows are searched by that base class and
                    // narrowed by any workflow caption from the same message.
                    Context.Params.WorkflowParam = new WorkflowParameter(Context.MS);
                    Context.Params.WorkflowParam.FindUsingBaseClass(Context.Params.ClassParam.SelectedClassOrStereotype, Context.Entities.WorkflowCaption);
                    ProcessWorkflowParamState();
                    return;
            }

            if (Context.Params.ClassParam.State == ClassParamState.NotFound)
            {
                // If no class matched but the user named a workflow, the workflow is searched by
                // caption alone instead of asking for a class.
                if(!string.IsNullOrEmpty(Context.Entities.WorkflowCaption))
                {
                    FindWorkflow();
                    return;
                }
                _getClassParam = new GetNavClassOrStereotypeParam(Context, Response);
                _getClassParam.ProcessState();
            }
            else
            {
                _getClassParam = new GetNavClassOrStereotypeParam(Context, Response);
                _getClassParam.ProcessState();
            }
        }

        void FindWorkflow()
        {
            Context.Params.WorkflowParam = new WorkflowParameter(Context.MS);
            Context.Params.WorkflowParam.Find(Context.Entities.WorkflowCaption);
            ProcessWorkflowParamState();
        }

        void ProcessWorkflowParamState()
        {
            if (Context.Params.WorkflowParam.State == WorkflowParamState.Found)
            {
                WorkflowSelected();
                return;
            }

            _getWorkflowParam = new GetWorkflowParam(Context, Response);
            _getWorkflowParam.ProcessState();
        }

        void FindBaseObj()
        {
            // Without a SourceBaseClass, the object must be of the workflow's StartBaseClass.
            // Otherwise it must be of the SourceBaseClass.
            if (Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass == null)
            {
                Context.Params.ObjParam = new ObjectParameter(Context.MS, Context.Params.WorkflowParam.SelectedWorkflow.StartBaseClass);
            }
            else
            {
                Context.Params.ObjParam = new ObjectParameter(Context.MS, Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass);
            }

            Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
            ProcessObjectParamState();
        }

        void ProcessObjectParamState()
        {
            if (Context.Params.ObjParam.State == ObjectParamState.Found)
            {
                Fulfill();
                return;
            }

            _getObjParam = new GetObjectParam(Context, Response);
            _getObjParam.ProcessState();
        }

        void WorkflowSelected()
        {
            // start workflowusing base class from wf def
            if (Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass == null)
            {
                // A workflow for a new object needs no existing object, so it completes at once.
                if(Context.Params.WorkflowParam.SelectedWorkflow.ForNewObject)
                {
                    Fulfill();
                    return;
                }
                FindBaseObj();
            }
            else // start workflow from source base class
                FindBaseObj();
        }

        protected void Fulfill()
        {
            Response.MessageText = string.Format(Constants.BotResponse.StartedWorkflow.Tr(), Context.Params.WorkflowParam.SelectedWorkflow.Caption);

            // The class sent with the start request follows the same rule as FindBaseObj.
            // BaseReference is set only when an object was chosen, that is, when SourceBaseClass
            // is set or ForNewObject is false.
            if (Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass == null)
            {
                Response.SetupStartWorkflow(Context.Params.WorkflowParam.SelectedWorkflow.Name, Context.Params.WorkflowParam.SelectedWorkflow.StartBaseClass.ClassName, Context.Params.WorkflowParam.SelectedWorkflow.StartBaseClass.StereotypeName, Context.Params.WorkflowParam.SelectedWorkflow.ForNewObject);
                if (!Context.Params.WorkflowParam.SelectedWorkflow.ForNewObject)
                {
                    Response.BaseReference = Context.Params.ObjParam.SelectedObject.Ref;
                }
            }
            else
            {
                Response.SetupStartWorkflow(Context.Params.WorkflowParam.SelectedWorkflow.Name, Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass.ClassName, Context.Params.WorkflowParam.SelectedWorkflow.SourceBaseClass.StereotypeName, Context.Params.WorkflowParam.SelectedWorkflow.ForNewObject);
                Response.BaseReference = Context.Params.ObjParam.SelectedObject.Ref;
            }

            Response.CloseConversation = true;
        }
    }
}
