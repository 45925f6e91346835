using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
    {
    /// <summary>
    /// Relies entirely on the standard handler behaviour.
    /// </summary>
    [AlfaClass(CLH.ClassHandler)]
    public class ValueNode_ClassHandler : ClassHandler_Standard
        {
        public ValueNode_ClassHandler()
            {
            }
        }
    }
