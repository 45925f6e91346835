using System.Collections.Generic;

namespace AlfaCore.Design
{
    public partial class ExpandManager
    {
        // The objects flagged by SetChanges since the last save; GetModelChanges parks them.
        private readonly List<object> changedObjects = new List<object>();

        /// <summary>
        /// The developer modules the session may use; the design test of the GP designer restricts
        /// it to GPDesigner.
        /// </summary>
        public DeveloperModules Modules { get; set; } = DeveloperModules.AllLicensed;

        /// <summary>
        /// The unsaved changes, to park them while the session is reloaded.
        /// </summary>
        public ModelChanges GetModelChanges()
        {
            return new ModelChanges(changedObjects);
        }

        /// <summary>
        /// Hands parked changes back: each object is flagged as changed again.
        /// </summary>
        public void AddChanges(ModelChanges aChanges)
        {
            if (aChanges == null)
                return;
            foreach (object anObj in aChanges.ChangedObjects)
                SetChanges(anObj);
        }
    }
}
