/*
 * Drives the multi-turn dialogue that creates a new object. It first resolves the class or
 * stereotype to create. For dependent kinds it then resolves a context class with its view aspect
 * and a context object, and finally builds the reply that opens the right editor or view. Each
 * call to Execute handles one user turn: the intent decides where the chain resumes, and every
 * step stores its result in Context.Params so a later turn can continue from there. When a search
 * does not end in a single match, a parameter helper writes a follow-up question into the shared
 * Response instead of going on.
 */
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows;

public class CreateArtifact : Flow
{
    /// <summary>
    /// Assigned only in ProcessClassParamState, not in the constructor, so it stays null until a
    /// class search ends in a state other than Found.
    /// </summary>
    private GetClassOrStereotypeParam _getClassParam;
    private GetContextClassOrStereotypeParam _getContextClassParam;
    private GetObjectParam _getContextObjectParam;

    public CreateArtifact(FlowContext context) : base(context)
    {
        // Both helpers are built with the base class's Response, so what they write ends up in the
        // reply that Execute returns.
        _getContextClassParam = new GetContextClassOrStereotypeParam(context, Response);
        _getContextObjectParam = new GetObjectParam(context, Response);
    }

    public override ChatResponse Execute()
    {
        // Each turn is routed by the current intent; an intent with no case returns Response as
        // first built.
        switch (Context.Intent)
        {
            case Intent.CreateArtifact:
            case Intent.ProvideClassOrStereotypeName:
                // A fresh create-specific parameter replaces any earlier one, so naming a class
                // restarts the search rather than refining it.
                Context.Params.ClassParam = new CreateClassParameter(Context.MS);
                Context.Params.ClassParam.Find(Context.Entities.ClassOrStereotypeCaption);
                ProcessClassParamState();
                break;
            // Selection and keyword intents assume the matching parameter was filled on an earlier
            // turn of this conversation.
            case Intent.ClassOrStereotypeSelected:
                ClassOrStereotypeFound();
                break;
            case Intent.ContextClassOrStereotypeSelected:
                ContextClassFound();
                break;
            case Intent.ObjectSelected:
                Fulfill();
                break;
            case Intent.ProvideKeywords:
                // Keywords apply to whichever parameter the bot last asked about; any other
                // awaited intent does nothing.
                switch (Context.AwaitedIntent)
                {
                    case AwaitedIntent.ClassOrStereotypeKeywords:
                        Context.Params.ClassParam.FindByKeywords(Context.Entities.Keywords);
                        ProcessClassParamState();
                        break;
                    case AwaitedIntent.ObjectKeywords:
                        Context.Params.ObjParam.FindByKeywords(Context.Entities.Keywords);
                        ProcessObjectParamState();
                        break;
                }
                break;
            case Intent.ProvideObjectName:
                Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
                ProcessObjectParamState();
                break;
        }
        return Response;
    }

    private void ProcessClassParamState()
    {
        if (Context.Params.ClassParam.State == ClassParamState.Found)
        {
            ClassOrStereotypeFound();
            return;
        }
        // Any state but a single match goes to the create-specific helper, which puts the
        // follow-up question into Response.
        _getClassParam = new GetCreateClassOrStereotypeParam(Context, Response);
        _getClassParam.ProcessState();
        return;
    }

    private void ClassOrStereotypeFound()
    {
        // Dependent artifacts need a context class or stereotype first; any other type goes
        // straight to Fulfill.
        if (Context.Params.ClassParam.SelectedClassOrStereotype.Type == ArtifactCreationType.Dependent)
        {
            Context.Params.ContextClassParam = new ContextClassOrStereotypeParameter(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype);
            // The caption the user gave for the class is reused to search for the context.
            Context.Params.ContextClassParam.Find(Context.Entities.ClassOrStereotypeCaption);
            if (Context.Params.ContextClassParam.State == ClassParamState.Found)
            {
                ContextClassFound();
                return;
            }
            _getContextClassParam.ProcessState();
            return;
        }
        Fulfill();
    }

    private void ContextClassFound()
    {
        // Runs first because Fulfill reads SelectedContextAspect on every dependent path,
        // including the early return below.
        ExtractContextAspect();
        var contextClassOrStereotype = new ClassOrStereotype(Context.MS, Context.Params.ContextClassParam.SelectedContextClass.ClassName, Context.Params.ContextClassParam.SelectedContextClass.StereotypeName);
        // With no context class name there is no context object to search for, so Fulfill runs at
        // once.
        if (string.IsNullOrEmpty(contextClassOrStereotype.ClassName))
        {
            Fulfill();
            return;
        }
        Context.Params.ObjParam = new ObjectParameter(Context.MS, contextClassOrStereotype);
        Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
        ProcessObjectParamState();
    }

    private void ExtractContextAspect()
    {
        var contextClassOrStereotype = Context.Params.ContextClassParam.SelectedContextClass;
        // First throws if no aspect matches the selected context's class, stereotype and view name
        // all together.
        var selectedContextAspect = Context.Params.ContextClassParam.ContextAspects.First(x => x.ClassName.Equals(contextClassOrStereotype.ClassName)
          && x.StereotypeName.Equals(contextClassOrStereotype.StereotypeName)
          && x.ViewName.Equals(contextClassOrStereotype.ViewName));
        Context.Params.ContextClassParam.SelectedContextAspect = selectedContextAspect;
    }

    private void ProcessObjectParamState()
    {
        if (Context.Params.ObjParam.State == ObjectParamState.Found)
        {
            Fulfill();
            return;
        }
        _getContextObjectParam.ProcessState();
    }

    protected void Fulfill()
    {
        // There are three outcomes. An independent type opens the create editor. A dependent
        // aspect with no class name opens its view with a default reference and no message.
        // Otherwise the context object's view opens with a create instruction attached.
        if (Context.Params.ClassParam.SelectedClassOrStereotype.Type == ArtifactCreationType.Independent)
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(BotResponse.CreateObjectEditorOpened), Context.Params.ClassParam.SelectedClassOrStereotype.Caption);
            Response.SetupCreateArtifact(Context.Params.ClassParam.SelectedClassOrStereotype.ClassName, Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName);
        }
        else if (string.IsNullOrEmpty(Context.Params.ContextClassParam.SelectedContextAspect.ClassName))
        {
            Response.SetupNavigateGraphicView(new AlfaReference(), Context.Params.ContextClassParam.SelectedContextAspect.ViewName);
        }
        else
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(BotResponse.CreateContextDependentObjectViewOpened), Context.Params.ContextClassParam.SelectedContextAspect.ViewCaption, Context.Params.ObjParam.SelectedObject.Caption);
            Response.SetupNavigateGraphicView(Context.Params.ObjParam.SelectedObject.Ref, Context.Params.ContextClassParam.SelectedContextAspect.ViewName);
            // The instruction carries the Create command with the class, stereotype, view and
            // create-button names, and rides along as an auxiliary instruction of the reply.
            var botInstruction = new FAQBotInstruction();
            botInstruction.InitialIntent = ChatItemBase.Commands.Create;
            botInstruction.ClassName = Context.Params.ClassParam.SelectedClassOrStereotype.ClassName;
            botInstruction.StereotypeName = Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName;
            botInstruction.ViewName = Context.Params.ContextClassParam.SelectedContextAspect.ViewName;
            botInstruction.ViewReference = Context.Params.ContextClassParam.SelectedContextAspect.ViewRef;
            botInstruction.ViewType = Context.Params.ContextClassParam.SelectedContextAspect.ViewType.ToString();
            botInstruction.PresentationObjectName = Context.Params.ContextClassParam.SelectedContextAspect.PresObjectName;
            botInstruction.ButtonNames.AddRange(Context.Params.ContextClassParam.SelectedContextAspect.CreateButtons);
            Response.AuxInstructions.Add(botInstruction);
        }
        // Each of the three branches closes the conversation.
        Response.CloseConversation = true;
    }
}
