/*
 * Runs the generator's entry point with console output captured, inside a fresh temporary
 * directory that is made current for the call and restored afterwards. The tests then check which
 * files the generator left there. One test gives it a copy of the service assembly under the
 * expected name; the other gives it an empty directory. Each directory is deleted in finally
 * whether or not the test passes.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// 064 AlfaServerServiceGenerator, run as its README says (-server alias) in a directory that
    /// holds 063's AlfaServerService.exe.
    /// </summary>
    public class ServiceGeneratorTests
    {
        private static string RunGenerator(string directory, params string[] args)
        {
            MethodInfo main = typeof(AlfaServerServiceGenerator.AlfaSServiceGenerator).Assembly.EntryPoint;
            string oldDir = Directory.GetCurrentDirectory();
            // The generator works in the current directory, so it is switched here; finally puts
            // it back even if Main throws, so later tests never run in a directory that has been
            // deleted.
            Directory.SetCurrentDirectory(directory);
            try
            {
                object result;
                // Only the printed output is returned; Main's return value is discarded.
                return ConsoleCapture.Run(() => main.Invoke(null, new object[] { args }), out result);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
            }
        }

        private static string NewDirectory()
        {
            // The "N" format GUID gives each test its own directory, with no hyphens in the name.
            string dir = Path.Combine(Path.GetTempPath(), "AlfaServiceGen" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void GeneratesTheServiceOfTheAlias()
        {
            string dir = NewDirectory();
            try
            {
                // The service assembly under test is copied in under the file name the generator
                // looks for beside itself.
                File.Copy(typeof(AlfaServerService.AlfaSService).Assembly.Location, Path.Combine(dir, "AlfaServerService.exe"));

                RunGenerator(dir, "-server", "myalias");

                string exe = Path.Combine(dir, "AlfaServerServicemyalias.exe");
                Assert.True(File.Exists(exe));
                // The temporary source file the generator compiles from must be removed once the
                // build is done.
                Assert.False(File.Exists(Path.Combine(dir, "tmpServiceCode.cs")));
                // the generated service derives from 063's service and names the alias
                Assembly generated = Assembly.Load(File.ReadAllBytes(exe));
                // Loading from bytes leaves the file unlocked, so the finally block can delete the
                // directory; the namespace and type name are fixed prefixes with the alias
                // appended.
                Type service = generated.GetType("AlfaServermyalias.AlfaSServicemyalias");
                Assert.Equal("AlfaServerService.AlfaSService", service.BaseType.FullName);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WithoutTheServiceBesideItNothingIsGenerated()
        {
            string dir = NewDirectory();
            try
            {
                string output = RunGenerator(dir, "-server", "myalias");

                // Without the service assembly beside it, the generator names the missing file in
                // its output and builds no service.
                Assert.Contains("AlfaServerService.exe", output);
                Assert.False(File.Exists(Path.Combine(dir, "AlfaServerServicemyalias.exe")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
