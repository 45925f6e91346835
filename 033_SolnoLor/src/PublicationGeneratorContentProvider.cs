/*
 * Runs a publication or snapshot request without a signed-in session. LoginRequired always returns
 * false, and each request gets a fresh subsession keyed by a new id together with the current URL.
 * PrepareEnvironmentAndManager resets application and presentation state, rejects an empty token,
 * and creates an offline publication manager for the app's model source and the token. Both the
 * synchronous and async handlers run the manager against the main model source and then clear the
 * app's model source in a finally block. Errors from that clearing are logged, not thrown, so they
 * cannot replace an exception raised by the request.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.OfflineExecution;
using SolnoLor.Common;
using System;
using System.Threading.Tasks;

namespace SolnoLor
{
    public class PublicationGeneratorContentProvider : ContentProvider
    {
        private readonly string token;

        public PublicationGeneratorContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState, string aToken) : base(aContext, aSessionState)
        {
            token = aToken;
        }

        public override bool LoginRequired(AlfaCore.AppBookMark bm)
        {
            return false;
        }

        private OfflinePublicationManager PrepareEnvironmentAndManager()
        {
            string subsessionId = AlfaGuid.New();
            InitSubsessionInternal(subsessionId, 1, subsessionId, context.Url.AbsoluteUri);
            subSession.FirstAccess = false;
            App.Reset();

            PresentationManager.Clear();

            // The token is checked after the subsession is set up, so even an invalid request's
            // model source is cleared by the caller's finally block.
            if (token.IsEmptyOrNull())
                throw new AlfaSolutionException(Tr.Translate("Invalid Request"));

            var manager = new OfflinePublicationManager(App.ModelSource, token);
            return manager;
        }

        public async Task HandlePublicationRequestAsync()
        {
            try
            {
                var manager = PrepareEnvironmentAndManager();
                await manager.HandleApplicationServerPublicationRequestAsync(AlfaWebApplication.MainMS);
            }
            finally
            {
                try
                {
                    App.ModelSource?.Clear();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.Internal, "Error while clearing the model source " + ex.Message, ex, false);
                }
            }
        }

        public void HandlePublicationRequest()
        {
            try
            {
                var manager = PrepareEnvironmentAndManager();
                manager.HandleApplicationServerPublicationRequest(AlfaWebApplication.MainMS);
            }
            finally
            {
                try
                {
                    App.ModelSource?.Clear();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.Internal, "Error while clearing the model source " + ex.Message, ex, false);
                }
            }
        }
    }
}
