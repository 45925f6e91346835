/*
 * Runs the same class, aspect and object resolution as the edit dialogue, but opens an existing
 * object for viewing. The class and aspect are both searched from the user's first message, and a
 * matching aspect can supply the class. The found object is then shown on the aspect's graphic
 * view, report or page, or on its default page when no aspect was settled. State lives in
 * Context.Params across turns. A search that does not end in one match hands the turn to a helper
 * that asks the user in Response.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows;

public class NavigateToArtifact : Flow
{
    private GetClassOrStereotypeParam _getClassParam;
    private GetObjectParam _getObjectParam;
    private GetAspectParam _getAspectParam;

    public NavigateToArtifact(FlowContext context) : base(context)
    {
        // The navigation-specific class helper decides how unresolved class searches are
        // questioned; the object and aspect helpers share Response too.
        _getClassParam = new GetNavClassOrStereotypeParam(context, Response);
        _getObjectParam = new GetObjectParam(context, Response);
        _getAspectParam = new GetAspectParam(context, Response);
    }

    public override ChatResponse Execute()
    {
        switch (Context.Intent)
        {
            case Intent.NavigateToArtifact:
            case Intent.ProvideClassOrStereotypeName:
                FindClassOrStereotype();
                break;
            case Intent.ClassOrStereotypeSelected:
                // After the user picks a class, the stored aspect parameter is searched again with
                // this turn's aspect caption.
                Context.Params.AspectParam.Find(Context.Entities.AspectCaption);
                ProcessAspectParamState();
                break;
            case Intent.AspectSelected:
                ProcessAspectParamState();
                break;
            case Intent.ObjectSelected:
                Fulfill();
                break;
            case Intent.ProvideObjectName:
                Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
                ProcessObjectParamState();
                break;
            case Intent.ProvideKeywords:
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
        }
        return Response;
    }

    private void FindClassOrStereotype()
    {
        // Class and aspect are searched from one message; the aspect parameter is tied to the
        // class search's current selection.
        Context.Params.ClassParam = new NavClassParameter(Context.MS);
        Context.Params.ClassParam.Find(Context.Entities.ClassOrStereotypeCaption);
        Context.Params.AspectParam = new NavAspectParameter(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype);
        Context.Params.AspectParam.Find(Context.Entities.AspectCaption);
        ProcessClassParamState();
    }

    private void ProcessClassParamState()
    {
        if (Context.Params.ClassParam.State == ClassParamState.Found)
        {
            // A class found by name goes straight to the object search here; Fulfill still reads
            // the aspect's state afterwards.
            FindObject();
        }
        else
        {
            // A found or ambiguous aspect may still supply the class; only when neither search
            // resolves is the user asked for the class.
            if (Context.Params.AspectParam.State == AspectParamState.Found || Context.Params.AspectParam.State == AspectParamState.MultipleFound)
                ProcessAspectParamState();
            else _getClassParam.ProcessState();
        }
    }

    private void ProcessAspectParamState()
    {
        // Found fills in the class if needed, several matches ask the user to choose, and any
        // other state goes on by class alone.
        switch (Context.Params.AspectParam.State)
        {
            case AspectParamState.Found:
                AspectFound();
                FindObject();
                break;
            case AspectParamState.MultipleFound:
                _getAspectParam.ProcessState();
                break;
            default:
                FindObject();
                break;
        }
    }

    private void AspectFound()
    {
        // A class resolved by name is kept even when the aspect names another one.
        if (Context.Params.ClassParam.State == ClassParamState.Found) return;
        Context.Params.ClassParam.SelectedClassOrStereotype = new ClassOrStereotype(
          Context.MS,
          Context.Params.AspectParam.SelectedAspect.ClassName,
          Context.Params.AspectParam.SelectedAspect.StereotypeName
        );
        // Setting Found lets the class count as settled for the object search and Fulfill.
        Context.Params.ClassParam.State = ClassParamState.Found;
    }
    private void FindObject()
    {
        // Each object search starts from a new parameter for the chosen class.
        Context.Params.ObjParam = new ObjectParameter(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype);
        Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
        ProcessObjectParamState();
    }

    private void ProcessObjectParamState()
    {
        // Navigation happens only on a single found object; otherwise the helper asks the user.
        if (Context.Params.ObjParam.State == ObjectParamState.Found)
        {
            Fulfill();
            return;
        }
        _getObjectParam.ProcessState();
    }

    private void Fulfill()
    {
        var className = Context.Params.ClassParam.SelectedClassOrStereotype.ClassName;
        var stereotypeName = Context.Params.ClassParam.SelectedClassOrStereotype.StereotypeName;
        var objRef = Context.Params.ObjParam.SelectedObject.Ref;
        var objRefImage = Utilities.GetObjRefImage(Context.MS, objRef, className, stereotypeName);

        // A settled aspect chooses the target: its graphic view, its report opened with the
        // aspect's view reference and the object, or the object's page with the aspect's view
        // name.
        if (Context.Params.AspectParam.State == AspectParamState.Found)
        {
            Response.MessageText = string.Format(ExtensionsTr.Tr(BotResponse.NavigatedToObjectAspect), Context.Entities.AspectCaption, Tr.TranslateMM(objRefImage));
            if (Context.Params.AspectParam.SelectedAspect.ViewType == ObjectViewType.GraphicView)
            {
                Response.SetupNavigateGraphicView(objRef, Context.Params.AspectParam.SelectedAspect.ViewName);
            }
            else if (Context.Params.AspectParam.SelectedAspect.ViewType == ObjectViewType.Report)
            {
                Response.SetupNavigateReport(Context.Params.AspectParam.SelectedAspect.ViewRef, objRef);
            }
            else
            {
                Response.SetupNavigateArtifact(objRef);
                Response.ViewName = Context.Params.AspectParam.SelectedAspect.ViewName;
            }
        }
        else
        {
            // Without a settled aspect the object's default page opens.
            Response.MessageText = string.Format(ExtensionsTr.Tr(BotResponse.NavigatedToObject), Tr.TranslateMM(objRefImage));
            Response.SetupNavigateArtifact(objRef);
        }
        // Every outcome closes the conversation.
        Response.CloseConversation = true;
        return;
    }
}
