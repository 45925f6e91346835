using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A property group entry that an object view adds at runtime for a workflow step: it is not
    /// part of the configured view, and it shows the property group of the step's artifact instead
    /// of the object the view was opened on.
    /// </summary>
    public class WorkflowStepRuntimeViewEntry : AlfaViewEntry
    {
        public WorkflowStepRuntimeViewEntry()
        {
        }

        /// <summary>
        /// Reference of the workflow step artifact whose properties the entry shows.
        /// </summary>
        public AlfaReference ArtifactRef { get; set; }
    }
}
