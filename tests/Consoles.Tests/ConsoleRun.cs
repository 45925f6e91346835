using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Consoles.Tests
{
    /// <summary>
    /// Runs a console program's Main in this process, with its own temporary folder for the alias
    /// file (one that holds no alias) and the log, and keeps what it wrote to the console.
    /// </summary>
    internal sealed class ConsoleRun : IDisposable
    {
        public const string UnknownAlias = "NOPE";

        public ConsoleRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "consoles-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            AliasFile = Path.Combine(Folder, "briritorms.xml");
            File.WriteAllText(AliasFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<BriritorAliases5.2 />\n");
        }

        public string Folder { get; }
        public string AliasFile { get; }
        public string Output { get; private set; } = "";

        /// <summary>The switches that name the unknown alias, the alias file, the log folder and a login.</summary>
        public string[] AliasArgs(params string[] more)
        {
            return new[] { "-msalias", UnknownAlias, "-msaliasesfile", AliasFile, "-logpath", Folder, "-alfaLoginName", "sa" }.Concat(more).ToArray();
        }

        public int Main(string program, params string[] args)
        {
            MethodInfo main = Assembly.Load(new AssemblyName(program)).EntryPoint;
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                Console.SetIn(new StringReader(Environment.NewLine));
                object result = main.Invoke(null, new object[] { args });
                // Programs whose Main returns nothing count as exit code 0.
                return result is int exitCode ? exitCode : 0;
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
                Output = output.ToString();
            }
        }

        public string Log
        {
            get { return string.Join("\n", Directory.GetFiles(Folder, "*.log").Select(File.ReadAllText)); }
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
