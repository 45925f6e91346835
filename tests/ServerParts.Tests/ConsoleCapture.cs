/*
 * Swaps Console.Out for a string writer while a program's Main runs, then returns everything it
 * printed.
 */
using System;
using System.IO;

namespace ServerParts.Tests
{
    /// <summary>
    /// Runs a program's Main with its console output captured.
    /// </summary>
    internal static class ConsoleCapture
    {
        public static string Run(Func<object> main, out object result)
        {
            TextWriter oldOut = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                result = main();
            }
            finally
            {
                // Restored in finally, so an exception from main reaches the caller with the
                // console put back, though the text captured so far is not returned.
                Console.SetOut(oldOut);
            }
            return sw.ToString();
        }
    }
}
