/*
 * Class handler for ValueArc with standard behavior and only an empty constructor.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
    {
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class ValueArc_ClassHandler : ClassHandler_Standard
        {
        public ValueArc_ClassHandler()
            {
            }
        }
    }
