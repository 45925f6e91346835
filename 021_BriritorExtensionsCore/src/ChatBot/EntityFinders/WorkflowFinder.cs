/*
 * Abstract base for workflow finders that keeps the search caption in a protected field for
 * subclasses to match against.
 */
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class WorkflowFinder : EntityFinder<Workflow>
    {
        protected string _wfCaption;

        public WorkflowFinder(AlfaModelSource ms, string wfCaption) : base(ms)
        {
            _wfCaption = wfCaption;
        }
    }
}
