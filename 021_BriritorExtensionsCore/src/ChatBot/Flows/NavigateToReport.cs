/*
 * Leads a chat conversation to a report and, when the report applies to a class, to the base
 * object it should run on. The report search is stored in Context.Params.ReportParam. A found
 * report either navigates at once or switches the conversation to asking for a base object. The
 * user's answers to that question come back as ProvideObjectName, ProvideKeywords or
 * ObjectSelected turns. The two parameter flows built in the constructor take over whenever a
 * search does not reach Found.
 */
using Briritor.Extensions.Core;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class NavigateToReport : Flow
    {
        GetReportParam _getReportParam;
        GetBaseObjectParam _getBaseObjectParam;

        public NavigateToReport(FlowContext context) : base(context)
        {
            _getReportParam = new GetReportParam(context, Response);
            _getBaseObjectParam = new GetBaseObjectParam(context, Response);
        }

        public override ChatResponse Execute()
        {
            switch (Context.Intent)
            {
                case Intent.NavigateToReport:
                    FindReport();
                    break;
                case Intent.ClassOrStereotypeSelected:
                    FindBaseObject();
                    break;
                case Intent.ReportSelected:
                    ReportFound();
                    break;
                case Intent.ObjectSelected:
                    FulfillWithBaseObject();
                    break;
                case Intent.ProvideObjectName:
                    // A name is applied to the object search only when the bot asked for a base
                    // object. Under any other awaited intent, the name is treated as a report
                    // caption.
                    if (Context.AwaitedIntent == AwaitedIntent.BaseObjectName)
                    {
                        Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
                        ProcessBaseObjectParamState();
                    }
                    else
                    {
                        Context.Params.ReportParam.Find(Context.Entities.ReportCaption);
                        ProcessReportParamState();
                    }
                    break;
                case Intent.ProvideKeywords:
                    switch (Context.AwaitedIntent)
                    {
                        case AwaitedIntent.BaseObjectKeywords:
                            Context.Params.ObjParam.FindByKeywords(Context.Entities.Keywords);
                            ProcessBaseObjectParamState();
                            break;
                        case AwaitedIntent.ReportKeywords:
                            Context.Params.ReportParam.FindByKeywords(Context.Entities.Keywords);
                            ProcessReportParamState();
                            break;
                    }
                    break;
            }

            return Response;
        }

        void FindReport()
        {
            Context.Params.ReportParam = new ReportParameter(Context.MS);
            Context.Params.ReportParam.Find(Context.Entities.ReportCaption);
            ProcessReportParamState();
        }

        /// <summary>
        /// A found report moves on straight away; any other state goes to the report parameter
        /// flow.
        /// </summary>
        void ProcessReportParamState()
        {
            if (Context.Params.ReportParam.State == ReportParamState.Found)
            {
                ReportFound();
                return;
            }

            _getReportParam.ProcessState();
        }

        void ReportFound()
        {
            // An empty or null ApplyToClass means the report needs no base object.
            if (string.IsNullOrEmpty(Context.Params.ReportParam.SelectedReport.ApplyToClass))
            {
                Fulfill();
                return;
            }
            else
            {
                AskForBaseObject();
            }
        }

        void AskForBaseObject()
        {
            string stereotype = string.Empty;
            // ParseClassName returns the class name and sets stereotype through the ref argument.
            // Both are then used to build the class the base object must belong to.
            string className = AlfaCore.AlfaClass.ParseClassName(Context.Params.ReportParam.SelectedReport.ApplyToClass, ref stereotype);
            ClassOrStereotype classOrStereotype = new ClassOrStereotype(Context.MS, className, stereotype);

            Context.Params.ClassParam = new BaseClassParameter(Context.MS, classOrStereotype);
            // No search runs on this turn. It only asks the question and sets AwaitedIntent, so
            // the user's next reply is routed to the object parameter prepared here.
            Response.MessageText = string.Format(Constants.BotResponse.AskForReportBaseObject.Tr(), classOrStereotype.Caption);
            Context.Params.ObjParam = new ObjectParameter(Context.MS, Context.Params.ClassParam.SelectedClassOrStereotype);
            Context.AwaitedIntent = AwaitedIntent.BaseObjectName;
        }

        void FindBaseObject()
        {
                // Reuses the object parameter that AskForBaseObject created rather than building a
                // new one.
                Context.Params.ObjParam.Find(Context.Entities.ObjectCaption);
                ProcessBaseObjectParamState();
        }

        void ProcessBaseObjectParamState()
        {
            if (Context.Params.ObjParam.State == ObjectParamState.Found)
            {
                FulfillWithBaseObject();
                return;
            }

            _getBaseObjectParam.ProcessState();
        }

        void Fulfill()
        {
            Response.MessageText = string.Format(Constants.BotResponse.NavigatedToReport.Tr(), AlfaCore.Tr.TranslateMM(Context.Params.ReportParam.SelectedReport.Caption));
            // Passing null as the second argument opens the report without a base object.
            // FulfillWithBaseObject passes the selected object's Ref instead.
            Response.SetupNavigateReport(Context.Params.ReportParam.SelectedReport.Ref, null);
            Response.CloseConversation = true;
        }

        void FulfillWithBaseObject()
        {
            Response.MessageText = string.Format(Constants.BotResponse.NavigatedToReport.Tr(), AlfaCore.Tr.TranslateMM(Context.Params.ReportParam.SelectedReport.Caption));
            Response.SetupNavigateReport(Context.Params.ReportParam.SelectedReport.Ref, Context.Params.ObjParam.SelectedObject.Ref);
            Response.CloseConversation = true;
        }
    }
}
