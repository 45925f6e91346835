/*
 * Subclass of RuntimeEditorHandler that adds only an empty constructor.
 */
using PrideRen;

namespace ITPlanSolution
    {
    public class ApplicationRuntimeEditorHandler : RuntimeEditorHandler
        {
        public ApplicationRuntimeEditorHandler()
            {
            }

        }
    }
