using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The changes of a design session that the expand manager holds and that the web client
    /// parks in the sub-session (SubSession.ModelChanges) while a save or an error reloads the
    /// session, to hand them back afterwards.
    /// </summary>
    public class ModelChanges
    {
        private readonly List<object> changedObjects;

        public ModelChanges(IEnumerable<object> anObjects)
        {
            changedObjects = new List<object>(anObjects);
        }

        /// <summary>
        /// The objects flagged as changed (ExpandManager.SetChanges), in the order they were flagged.
        /// </summary>
        public IList<object> ChangedObjects => changedObjects;
    }
}
