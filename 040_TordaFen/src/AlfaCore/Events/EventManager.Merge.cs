using System;
using QuanoLix;

namespace AlfaCore.Events
{
    /// <summary>
    /// Removing event templates for the meta-model merges: a removed template's row is deleted
    /// with the next save.
    /// </summary>
    public partial class EventManager
    {
        /// <summary>Removes the template; its stored row is deleted with the next save.</summary>
        public void RemoveObject(AEMF_EventTemplate aTemplate)
        {
            EventTemplates.Remove(aTemplate);
            if (!AlfaReference.IsNullOrEmpty(aTemplate.Reference) && !RemovedObjects.Contains(aTemplate.Reference))
                RemovedObjects.Add(aTemplate.Reference);
        }

        /// <summary>Removes the configuration's own (private) templates.</summary>
        public void RemoveConfiguration()
        {
            for (int i = EventTemplates.Count - 1; i >= 0; i--)
            {
                if (EventTemplates[i].IsPrivate())
                    RemoveObject(EventTemplates[i]);
            }
        }
    }
}
