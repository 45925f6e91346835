using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
    {
    /// <summary>
    /// Relies entirely on the standard handler behaviour.
    /// </summary>
    [AlfaClass(CLH.ClassHandler)]
    public class VMMeasureType_ClassHandler : ClassHandler_Standard
        {
        public VMMeasureType_ClassHandler()
            {
            }
        }
    }
