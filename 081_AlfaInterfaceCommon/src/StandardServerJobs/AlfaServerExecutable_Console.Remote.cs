#region Using statements

using AlfaCore;
using System;

#endregion

namespace AlfaInterfaceCommon.StandardServerJobs
{
    public abstract partial class AlfaServerExecutable_Console
    {
        /// <summary>
        /// Executes the job on the application server of a remote model source; the consoles call
        /// it only when ms.IsRemote(). No model source here is remote (the alias file reader refuses
        /// remote aliases) and there is no channel that hands a job to an application server, so
        /// the job is refused with an error that names it; ExecuteJobLocal runs every job.
        /// </summary>
        protected virtual void ExecuteJobRemote()
        {
            throw new AlfaCoreException(string.Format(Tr.Translate("The job {0}.{1}.{2} cannot be executed on an application server: the model source alias {3} is not remote."), this.rpc.Assembly, this.rpc.Class, this.rpc.Method, this.ms.Alias.Name));
        }
    }
}
