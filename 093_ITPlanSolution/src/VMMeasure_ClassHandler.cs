/*
 * Class handler for VMMeasure with standard behavior and only an empty constructor.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
    {
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class VMMeasure_ClassHandler : ClassHandler_Standard
        {
        public VMMeasure_ClassHandler()
            {
            }
        }
    }
