using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Core.DCT;
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;
using ITPlan;
using System;
using System.Linq;
using System.Xml.Serialization;
using Briritor.Extensions.Core.ChatBot;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// This class will be called on migration of model after model is updated. 
    /// Custom migration could be implemented in method <see cref="ExecuteMigrationBeforeUpdateMM"/>.
    /// During migraton, script will be called from  "migration" script.
    /// </summary>
    /// <remarks>
    /// In "migration" script, the ApplyScript method should be called with Class and method as params. 
    /// The method will be called in context of its caller.
    /// 
    /// ApplyScript ("..","MyScript.Migration")
    /// </remarks>
    [AlfaClass("ScriptHandler", "Migration")]
    public class MigrationHandler : AlfaMigrationHandler
    {
        /// <summary>
        /// This method will be called on migration before the model is updated.
        /// </summary>                
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public override void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
        {
            // The chat-bot handler is built per call from the current model source, so it always
            // sees the model as it stands at this call.
            ChatBotMigrationHandler anObj = new ChatBotMigrationHandler(this.Cntx.ModelSource);
            anObj.ExecuteMigrationBeforeUpdateMM(aHelper);
        }     

        /// <summary>
        /// Runs after the metamodel update; the job-schedule step runs before the DCT step, and
        /// both share one try block.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]       
        public override void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
        {
            // An exception from either manager is logged as info and not rethrown, so the
            // migration continues; if the job-schedule step throws, the DCT step is skipped.
            try
            {
                JSMigrationManager.ExecuteMigrationAfterUpdateMM(this.Cntx,aHelper);
                DCTMigrationManager.ExecuteMigrationAfterUpdateMM(this.Cntx, aHelper);
            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogInfo(ex.Message);
            }
        }

        /// <summary>
        /// Add custom code to be executed when Standard package is being executed
        /// </summary>
        /// <param name="info">Metamodel update info</param>
        /// <param name="tracer">Log tracer</param>
        public override void ExecuteUpdateMMStandard(AlfaMMUpdateInfo info, AlfaMMUpdateTracer tracer)
        {
            // Only the tracer is passed on; the update info is not used here.
            ChatBotMigrationHandler anObj = new ChatBotMigrationHandler(this.Cntx.ModelSource);
            anObj.ExecuteUpdateMMStandard(tracer);
        }

        /// <summary>
        /// Add custom code to be executed when Configuration package is being executed
        /// </summary>
        /// <param name="info">Metamodel update info</param>
        /// <param name="tracer">Log tracer</param>
        public override void ExecuteUpateMMConfig(AlfaMMUpdateInfo info, AlfaMMUpdateTracer tracer)
        {
            // Same pattern as the Standard package: a fresh chat-bot handler receives only the
            // tracer.
            ChatBotMigrationHandler anObj = new ChatBotMigrationHandler(this.Cntx.ModelSource);
            anObj.ExecuteUpateMMConfig(tracer);
        }
    }


}
