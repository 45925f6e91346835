/*
 * Guides a chat conversation to a diagram, which can be narrowed by a master object or by its
 * class. Control runs as a chain: a class lookup, then an object lookup, then a diagram lookup,
 * each stored in Context.Params. When a step reaches Found, the next step starts at once. When it
 * does not, the matching parameter flow built in the constructor takes over the turn. Later turns
 * pick up the chain from the intent the user's reply carries; for example, ObjectSelected goes
 * straight to the diagram search. Once a diagram is found, the response is set up to navigate and
 * the conversation closes.
 */
using System;
using Briritor.Extensions.Core;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class NavigateToDiagram : Flow
    {
        GetDiagramParam _getDiagramParam;
        GetClassOrStereotypeParam _getClassParam;
        GetObjectParam _getMasterObjParam;
        public NavigateToDiagram(FlowContext context) : base(context)
        {
            // The three parameter flows are created up front so that every branch of Execute can
            // hand off to them, and all of them share this flow's Context and Response.
            _getClassParam = new GetNavClassOrStereotypeParam(context, Response);
            _getMasterObjParam = new GetObjectParam(context, Response);
            _getDiagramParam = new GetDiagramParam(context, Response);
        }

        public override ChatResponse Execute()
        {
            switch (Context.Intent)
            {
                case Intent.NavigateToDiagram:
                    // If the request names a class or an object, the diagram is searched under a
                    // master object. Otherwise the diagram is searched directly.
                    if (!string.IsNullOrEmpty(Context.Entities.ClassOrStereotypeCaption) || !string.IsNullOrEmpty(Context.Entities.ObjectCaption))
                    {
                        // user specified objclass or master object
                        FindClassOrStereotype();
                    }
                    else
                    {
                        FindDiagram();
                    }

                    break;
                case Intent.ProvideClassOrStereotypeName:
                    // user asked for objclass first, then user specifies objclass
                    FindClassOrStereotype();
                    break;
                case Intent.ClassOrStereotypeSelected:
                    FindObject();
                    break;
                case Intent.DiagramSelected:
                    DiagramFound();
                    break;
                case Intent.ObjectSelected:
                    FindDiagramWithMasterObj();
                    break;
                case Intent.ProvideObjectName:
                    // AwaitedIntent tells which question the user is answering, because the same
                    // intent arrives both for object names and after the class composition prompt.
                    switch (Context.AwaitedIntent)
                    {
                        case AwaitedIntent.ObjectName:
                            Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
                            ProcessObjectParamState();
                            break;
                        case AwaitedIntent.ObjClassComposition:
                        case AwaitedIntent.ObjClassCompositionCancel:
                            FindDiagram(); // this is when user does not want to provide object
                            break;
                    }
                    break;
                case Intent.ProvideKeywords:
                    // Keywords refine the search the bot last asked about. ObjectKeywords goes to
                    // the diagram parameter, and BaseObjectKeywords goes to the object parameter.
                    switch (Context.AwaitedIntent)
                    {
                        case AwaitedIntent.ObjectKeywords:
                            Context.Params.DiagramParam.FindByKeywords(Context.Entities.Keywords);
                            ProcessDiagramParamState();
                            break;
                        case AwaitedIntent.BaseObjectKeywords:
                            Context.Params.ObjParam.FindByKeywords(Context.Entities.Keywords);
                            ProcessObjectParamState();
                            break;
                    }
                    break;
                case Intent.WantToProvideDiagramName:
                    // Setting this state by hand means ProcessDiagramParamState does not see
                    // Found, so it passes the turn to the diagram parameter flow.
                    Context.Params.DiagramParam.State = DiagramParameterState.AskDiagramName;
                    ProcessDiagramParamState();
                    break;
                case Intent.WantToProvideDiagrramDefName:
                    Context.Params.DiagramParam.State = DiagramParameterState.AskDiagramDefName;
                    ProcessDiagramParamState();
                    break;
                case Intent.WantToProvideMasterObj:
                    FindClassOrStereotype();
                    break;
            }

            return Response;
        }

        void FindDiagram()
        {
            // Builds a diagram parameter with no master object and passes null as the class
            // filter.
            Context.Params.DiagramParam = new DiagramParameter(Context.MS);
            Context.Params.DiagramParam.FindDiagram(Context.Entities.DiagramCaption, Context.Entities.DiagramDefCaption, null);
            ProcessDiagramParamState();
        }

        void ProcessDiagramParamState()
        {
            if (Context.Params.DiagramParam.State == DiagramParameterState.Found)
            {
                DiagramFound();
                return;
            }

            _getDiagramParam.ProcessState();
        }

        void DiagramFound()
        {
            // A standard diagram needs a view and a custom diagram needs a report. Each is looked
            // up here, before Fulfill reads ViewName or ReportRef.
            if (Context.Params.DiagramParam.SelectedDiagram.Type == DiagramType.Standard)
            {
                Context.Params.DiagramParam.FindStdDiagramView();
            }
            else
            {
                Context.Params.DiagramParam.FindCustomDiagramReport();
            }

            Fulfill();
        }

        void FindClassOrStereotype()
        {
            // Each call starts a new class search and replaces any earlier class parameter.
            Context.Params.ClassParam = new BaseClassParameter(Context.MS);
            Context.Params.ClassParam.Find(Context.Entities.ClassOrStereotypeCaption);
            ProcessClassParamState();
        }

        void ProcessClassParamState()
        {
            if (Context.Params.ClassParam.State == ClassParamState.Found)
            {
                // If there is a diagram definition but no object caption, the class alone filters
                // the diagrams, so the object step is skipped.
                if (string.IsNullOrEmpty(Context.Entities.ObjectCaption) && !string.IsNullOrEmpty(Context.Entities.DiagramDefCaption))
                {
                    // showing diagram already configured cluster by class
                    FindDiagramWithMasterObjClass();
                    return;
                }

                FindObject();
                return;
            }

            _getClassParam.ProcessState();
        }

        void FindObject()
        {
            // The object search is limited to the class chosen in the previous step, so ClassParam
            // must already hold a selection.
            Context.Params.ObjParam = new ObjectParameter(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype);

            Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
            ProcessObjectParamState();
        }

        void ProcessObjectParamState()
        {
            if (Context.Params.ObjParam.State == ObjectParamState.Found)
            {
                FindDiagramWithMasterObj();
                return;
            }

            _getMasterObjParam.ProcessState();
        }

        void FindDiagramWithMasterObj()
        {
            // The selected object becomes the diagram's master object, which limits the search to
            // diagrams tied to it.
            Context.Params.DiagramParam = new DiagramParameter(Context.MS, Context.Params.ObjParam.SelectedObject);
            Context.Params.DiagramParam.FindDiagram(Context.Entities.DiagramCaption, Context.Entities.DiagramDefCaption, null);
            ProcessDiagramParamState();
        }

        void FindDiagramWithMasterObjClass()
        {
            Context.Params.DiagramParam = new DiagramParameter(Context.MS);
            // Here the selected class, not an object, is passed as the third argument of
            // FindDiagram.
            Context.Params.DiagramParam.FindDiagram(Context.Entities.DiagramCaption, Context.Entities.DiagramDefCaption, Context.Params.ClassParam.SelectedClassOrStereotype);
            ProcessDiagramParamState();
        }

        void Fulfill()
        {
            // The message uses the NavigatedToObject text filled in with the diagram caption.
            Response.MessageText = string.Format(Constants.BotResponse.NavigatedToObject.Tr(), Context.Params.DiagramParam.SelectedDiagram.Caption);

            // A custom diagram opens through its report, with the diagram's Ref as the reference.
            // A standard diagram opens as a graphic view by its ViewName. Any other type sets no
            // navigation, but the conversation still closes.
            switch (Context.Params.DiagramParam.SelectedDiagram.Type)
            {
                case DiagramType.Custom:
                    Response.SetupNavigateReport(Context.Params.DiagramParam.SelectedDiagram.ReportRef, Context.Params.DiagramParam.SelectedDiagram.Ref);
                    break;
                case DiagramType.Standard:
                    Response.SetupNavigateGraphicView(Context.Params.DiagramParam.SelectedDiagram.Ref, Context.Params.DiagramParam.SelectedDiagram.ViewName);
                    break;
            }

            Response.CloseConversation = true;
        }
    }
}
