/*
 * Connects BusinessSupport to the standard class-operation handling and adds no behaviour of its
 * own.
 */
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class BusinessSupport_ClassHandler : ClassHandler_Standard
    {
        public BusinessSupport_ClassHandler() : base()
        {
        }

        #region Event and function

        #endregion
    }

}
