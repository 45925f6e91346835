using System;
using System.Collections.Generic;

namespace AlfaCore.Design
{
    public partial class ExpandManager
    {
        /// <summary>
        /// The Expand modules the user may open (HasExpandModule), in the order of
        /// ExpandModule.Types; the Expand desktop shows one link for each.
        /// </summary>
        public List<AlfaExpandModule> GetExpandModules()
        {
            List<AlfaExpandModule> modules = new List<AlfaExpandModule>();
            HashSet<ExpandModule.Types> seen = new HashSet<ExpandModule.Types>();
            foreach (ExpandModule.Types aType in Enum.GetValues(typeof(ExpandModule.Types)))
            {
                // The enum's alias names give the same value again.
                if (!seen.Add(aType))
                    continue;
                if (HasExpandModule(aType))
                    modules.Add(new AlfaExpandModule(aType));
            }
            return modules;
        }
    }
}
