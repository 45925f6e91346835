using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds the debugging state of dynamic (customer) code.
    /// </summary>
    public static class AlfaDebugContainer
    {
        [ThreadStatic]
        private static AlfaStrArray dynamicCodeDebugStack;

        /// <summary>
        /// The stack of dynamic code entries being run by the current thread (innermost last).
        /// Each thread has its own stack, since dynamic code runs per request.
        /// </summary>
        public static AlfaStrArray DynamicCodeDebugStack
        {
            get
            {
                if (dynamicCodeDebugStack == null)
                {
                    dynamicCodeDebugStack = new AlfaStrArray();
                }
                return dynamicCodeDebugStack;
            }
        }
    }
}
