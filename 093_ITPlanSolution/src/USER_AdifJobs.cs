/*
 * Presentation handler that inherits all behaviour from ADMIN_AdifJobs and only sets AdminMode:
 * false by default, or as the caller passes.
 */
namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;
    using MibeNor;

    [AlfaClass("PresentationObjectHandler")]
    public class USER_AdifJobs : ADMIN_AdifJobs
    {
        ///<summary>USER_AdifJobs</summary>
        public USER_AdifJobs()
        {
            AdminMode = false;
        }

        ///<summary>USER_AdifJobs</summary>
        public USER_AdifJobs(bool adminMode)
        {
            AdminMode = adminMode;
        }
    }
}
