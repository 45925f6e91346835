using QuanoLix.Exceptions;
using NLog;
using System;
using System.Runtime.CompilerServices;

namespace QuanoLix
{
    /// <summary>
    /// This assert should be used ONLY in code that we are sure it is bug free. In the code that is not mature, or is being adjusted, 
    /// you should use TorlafenAssert instead.
    /// </summary>
    public static class AlfaCodeQualityAssert
    {
        private const string DefaultExceptionMessage = "An unexpected code path.";

        public static void IsTrue(bool bAssertionValue, string aMessage = null)
        {
            if (bAssertionValue == false)
            {
                // An empty or null message falls back to the default text, but the log entry still
                // gets the caller's message, which may be null.
                Exception e = new AlfaCodeQualityAssertionException(String.IsNullOrEmpty(aMessage) ? DefaultExceptionMessage : aMessage);
                LogHelper.WriteError(LogSubjects.System, aMessage, e);
                throw e;
            }
        }

        public static void IsNotNull(Object anEvaluatedObject, string aMessage = null)
        {
            if (anEvaluatedObject == null)
            {
                Exception e = new AlfaCodeQualityAssertionException(String.IsNullOrEmpty(aMessage) ? DefaultExceptionMessage : aMessage);
                LogHelper.WriteError(LogSubjects.System, aMessage, e);
                throw e;
            }
        }
    }
}
