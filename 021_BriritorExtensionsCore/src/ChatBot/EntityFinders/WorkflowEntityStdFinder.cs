/*
 * Returns every workflow whose translated caption contains the search caption. Both sides are
 * lower-cased first, so matching ignores case, and an empty search caption matches all workflows.
 */
using System.Collections.Generic;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class WorkflowEntityStdFinder : WorkflowFinder
    {
        public WorkflowEntityStdFinder(AlfaModelSource ms, string wfCaption) : base(ms, wfCaption) { }

        public override List<Workflow> Find()
        {
            List<Workflow> allWorkFlows = Utilities.FindAllWorkflows(MS);
            List<Workflow> matchedFlows = new List<Workflow>();
            foreach (var item in allWorkFlows)
            {
                if(Tr.TranslateMM(item.Caption).ToLower().Contains(_wfCaption.ToLower()))
                {
                    matchedFlows.Add(item);
                }
            }

            return matchedFlows;
        }
    }
}
