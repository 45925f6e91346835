/*
 * Drives the service's protected OnStart by reflection against an alias file written beside the
 * test assembly, and checks the message of the exception that refuses the start. Each test writes
 * the alias file before calling Start, since the start reads that file. Start unwraps the
 * TargetInvocationException that reflection puts around the service's own exception. All tests
 * share the one alias file path, so they depend on the assembly running its tests one after
 * another.
 */
using System;
using System.Reflection;
using AlfaCore;
using AlfaServerService;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// 063 AlfaServerService: the start that the service control manager (or mono-service) makes,
    /// through the service's OnStart, against the alias file beside the program.
    /// </summary>
    public class AlfaServerServiceTests
    {
        /// <summary>
        /// Writes the alias file with one alias for each given name and nothing else, so calling it
        /// with no names gives a file that holds no aliases.
        /// </summary>
        private static void WriteAliasFile(params string[] aliasNames)
        {
            AlfaMSAliasManager manager = new AlfaMSAliasManager();
            foreach (string name in aliasNames)
            {
                manager.Aliases.Add(new AlfaMSAlias { Name = name });
            }
            manager.WriteXml(AlfaMSAliasManager.FileFullName);
        }

        /// <summary>
        /// Every start in these tests is expected to throw, and the assertion fails if OnStart
        /// returns normally; the inner exception is the refusal the service itself raised.
        /// </summary>
        private static Exception Start(AlfaSService service)
        {
            MethodInfo onStart = typeof(AlfaSService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => onStart.Invoke(service, new object[] { new string[0] }));
            return ex.InnerException;
        }

        [Fact]
        public void StartWithoutAliasesIsRefused()
        {
            WriteAliasFile();
            AlfaSService service = new AlfaSService();

            Exception ex = Start(service);

            Assert.Equal("No Briritor aliases found", ex.Message);
        }

        [Fact]
        public void StartOfAGeneratedServiceWithAnUnknownAliasIsRefused()
        {
            // The file does hold an alias, just not the one the service asks for, so the refusal
            // comes from the name and not from an empty file.
            WriteAliasFile("first");
            AlfaSService service = new AlfaSService();
            // the generated service (064) sets the alias name its service runs for
            typeof(AlfaSService).GetField("alfaServerName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, "myalias");

            Exception ex = Start(service);

            Assert.Equal("Briritor alias 'myalias' not found", ex.Message);
            // After the refused start the private server field is still null, so no server object
            // was kept for the unknown alias.
            Assert.Null(typeof(AlfaSService).GetField("server", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service));
        }
    }
}
