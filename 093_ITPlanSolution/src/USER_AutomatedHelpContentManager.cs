/*
 * Reuses the base listing but clears admin mode after the base constructor has set it, so rows are
 * limited to the current user.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class USER_AutomatedHelpContentManager: ADMIN_AutomatedHelpContentManager
    {
        public USER_AutomatedHelpContentManager()
        {
            this.AdminMode = false;
        }

        public USER_AutomatedHelpContentManager( bool adminMode )
        {
            this.AdminMode = adminMode;
        }
    }
}
