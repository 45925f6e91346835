using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;

namespace PrideRen.Model
{
    /// <summary>
    /// Tells docked controls from controls placed by coordinates.
    /// </summary>
    internal static class ControlDockingHelper
    {
        /// <summary>
        /// Splits the controls into those with a docking (AlfaDocking.IsDocked) and the others,
        /// keeping their order.
        /// </summary>
        public static (List<AlfaControl> childDockControls, List<AlfaControl> childUndockedControls) SplitControlsByDocking(IEnumerable<AlfaControl> aControls)
        {
            var docked = new List<AlfaControl>();
            var undocked = new List<AlfaControl>();
            if (aControls != null)
            {
                foreach (AlfaControl control in aControls)
                {
                    if (control == null)
                        continue;
                    if (AlfaDocking.IsDocked(control.Dock))
                        docked.Add(control);
                    else
                        undocked.Add(control);
                }
            }
            return (docked, undocked);
        }

        /// <summary>
        /// True when at least one of the controls is docked (inferred from the callers, which
        /// stack only views and pages that are not in docked layout).
        /// </summary>
        public static bool IsDockedLayout(IEnumerable<AlfaControl> aControls)
        {
            return SplitControlsByDocking(aControls).childDockControls.Any();
        }
    }
}
