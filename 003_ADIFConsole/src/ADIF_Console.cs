/*
 * Adds nothing to its parent; ADIF_ExportConsole derives from it and passes the service provider
 * through.
 */
using System;
using AlfaInterfaceCommon.StandardServerJobs;

namespace ADIF_Console
{
    public class ADIF_Console : AlfaServerExecutable_Console
    {
        public ADIF_Console(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }
}
