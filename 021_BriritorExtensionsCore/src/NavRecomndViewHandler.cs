/*
 * Fills two HTML controls when a view is entered. htmCurrentFlow shows the presentation path of
 * the current web sub-session, and htmRecommendedFlow lists flows from the latest clustering model
 * that match that path. GetCurrentFlow supplies the path oldest first, GetCurrentModelSession
 * picks the newest model's ID, and GetCurrentPresUsageData wraps the path into the input
 * GetModelPrediction takes. Text in both controls uses the scheme's info fore color. Without a
 * current flow, the method returns after filling only the first control.
 */
using System;
using Briritor.Extensions.Helpers;
using PrideRen;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using System.Drawing;
using AlfaCore;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class NavRecomndViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Shown in two cases: in place of the current flow when none was found, and as the only
        /// list entry when the model predicts nothing.
        /// </summary>
        public const string DefaultText = "Unable be identify !";

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            string sSessionTempPath = AlfaRunTimeEnv.TmpPhysicalPath;
            ClusteringUserSessions oClusterUsrSess = new ClusteringUserSessions(Cntx, sSessionTempPath);

            Color errorbackcolor = Cntx.ModelSource.GuiScheme.ErrorBackColor;
            Color infoforecolor = Cntx.ModelSource.GuiScheme.InfoForeColor;
            string sForeColor = System.Drawing.ColorTranslator.ToHtml(infoforecolor);
            string sBackColor = string.Empty;

            List<string> lstCurrentFlow = GetCurrentFlow();

            string displayMessage = DefaultText;

            if (lstCurrentFlow.Count > 0)
            {
                // Steps are joined oldest first; for example, Home, Orders, Detail becomes Home ->
                // Orders -> Detail.
                displayMessage = String.Join(" -> ", lstCurrentFlow)?? "";
            }
           

            ((AlfaControl)aView.FindControl("htmCurrentFlow")).HtmlSource = $"<html>" +
                $"<body>" +
                $"<font color=\"\"><span><li style=\"list-style:none;color:{sForeColor};background-color:{sBackColor};\">{displayMessage}</li></span></font>" +
                $"</body>" +
                $"</html>";

            //Set to latest session id
            if (lstCurrentFlow.Count <= 0) { return; }
            // Reached only with a non-empty flow. GetLatestModelID returns an empty GUID when no
            // stored model row exists.
            string lastSessionID = GetCurrentModelSession();
            PresentationUsageData objCurrentPrstUsageData = GetCurrentPresUsageData(lstCurrentFlow);
            List<CosineCluster> lstPredictionResults = oClusterUsrSess.GetModelPrediction(lastSessionID, objCurrentPrstUsageData);

            List<string> lstDisplayMessages = new List<string>();

            if (lstPredictionResults.Count <= 0)
            {
                lstDisplayMessages.Add(DefaultText);
            }

            // Each cluster match becomes one li item holding its visited presentations joined with
            // arrows, in the order the prediction lists them.
            lstPredictionResults.ForEach(item =>
            {
                string inrecommenedFlow = String.Join(" -> ", item.lstVisitedPres);
                lstDisplayMessages.Add($"<li style=\"color:{sForeColor};background-color:{sBackColor};\">{inrecommenedFlow}</li>");
            });

            ((AlfaControl)aView.FindControl("htmRecommendedFlow")).HtmlSource = $"<html>" +
                $"<body>" +
                $"<font color=\"\"><span><ol>{string.Join("",lstDisplayMessages)}</ol></span></font>" +
                $"</body>" +
                $"</html>";
        }

        private List<string> GetCurrentFlow()
        {
            string sWebSubSessionID = Cntx.ModelSource.WebSubsessionID;
            PresentationUsageProcessor oPresUsageProcessor = new PresentationUsageProcessor(Cntx);
            List<string> lstCurrentFlow = oPresUsageProcessor.GetCurrentSessionFlow(sWebSubSessionID);
            // GetCurrentSessionFlow returns the newest step first, so reversing gives the
            // chronological order that both the display and the prediction input use.
            lstCurrentFlow.Reverse();
            return lstCurrentFlow;
        }

        private string GetCurrentModelSession()
        {
            string sSessionTempPath = AlfaRunTimeEnv.TmpPhysicalPath;
            RecommendationModelManager oModelManager = new RecommendationModelManager(Cntx, sSessionTempPath);
            return oModelManager.GetLatestModelID();
        }

        /// <summary>
        /// The flow is copied into a new list, so the usage data does not share the caller's list.
        /// </summary>
        private PresentationUsageData GetCurrentPresUsageData(List<string> lstCurrentFlow)
        {
            PresentationUsageData objCurrentPrstUsageData = new PresentationUsageData()
            {
                userSubSessionId = Cntx.ModelSource.WebSubsessionID,
                trackId = Cntx.ModelSource.WebSessionID,
                lstVisitedPresentaion = new List<string>()
            };
            objCurrentPrstUsageData.lstVisitedPresentaion.AddRange(lstCurrentFlow);
            return objCurrentPrstUsageData;
        }
    }
}
