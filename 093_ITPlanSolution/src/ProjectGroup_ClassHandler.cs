/*
 * Class handler for ProjectGroup with standard behavior and only an empty constructor.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
    {
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class ProjectGroup_ClassHandler : ClassHandler_Standard
        {
        public ProjectGroup_ClassHandler()
            {
            }
        }
    }
