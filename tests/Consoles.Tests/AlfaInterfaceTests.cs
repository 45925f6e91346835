using System;
using System.Globalization;
using System.IO;
using System.Threading;
using AlfaInterfaceCommon;
using Xunit;

namespace Consoles.Tests
{
    public class AlfaInterfaceTests
    {
        private sealed class PlainInterface : AlfaInterface
        {
            public PlainInterface() : base(null)
            {
            }
        }

        /// <summary>
        /// 081: a run whose argument parsing fails leaves the caller's format culture and UI
        /// culture as they were, each restored to its own value.
        /// </summary>
        [Fact]
        public void ExecuteMain_RestoresFormatAndUICultureWhenParsingFails()
        {
            Thread thread = Thread.CurrentThread;
            CultureInfo oldCulture = thread.CurrentCulture;
            CultureInfo oldUICulture = thread.CurrentUICulture;
            TextWriter oldOut = Console.Out;
            try
            {
                Console.SetOut(new StringWriter());
                thread.CurrentCulture = new CultureInfo("de-DE");
                thread.CurrentUICulture = new CultureInfo("fr-FR");

                // No arguments: parsing shows the help and fails.
                Assert.Equal(1, new PlainInterface().ExecuteMain(new string[0]));

                Assert.Equal("de-DE", thread.CurrentCulture.Name);
                Assert.Equal("fr-FR", thread.CurrentUICulture.Name);
            }
            finally
            {
                Console.SetOut(oldOut);
                thread.CurrentCulture = oldCulture;
                thread.CurrentUICulture = oldUICulture;
            }
        }
    }
}
