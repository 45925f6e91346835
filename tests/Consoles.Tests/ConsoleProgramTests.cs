/*
 * Runs each console program's entry point in this process through ConsoleRun, which loads the
 * program's assembly by name, swaps the console streams, and keeps what Main printed in Output.
 * ConsoleRun.Log reads back the log files written to its temporary folder. Most tests pass
 * AliasArgs, which points the program at ConsoleRun's alias file that holds no alias, so the
 * expected end is exit code 1 and the alias message in the log. Parallel runs are switched off
 * because Console.SetOut and SetIn change process-wide state that overlapping tests would mix.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Consoles.Tests
{
    /// <summary>
    /// One test per console program, through its own Main: without a repository each program can
    /// only get as far as its argument rules and the model source alias, so the tests check that
    /// it shows its usage, refuses what its rules refuse and stops with its own message at an
    /// alias the alias file does not hold (exit code 1, the message in its log).
    /// </summary>
    public class ConsoleProgramTests
    {
        /// <summary>
        /// Built from UnknownAlias so the text follows the constant, and it is matched as a
        /// substring of the log files, not of the console output.
        /// </summary>
        private const string AliasNotFound = "The model source alias " + ConsoleRun.UnknownAlias + " has not been found";

        /// <summary>
        /// Judges a run that has already happened: the caller passes Main's result, and the log is
        /// read afterwards from the same folder. Log joins every .log file there, so a message
        /// written by any run in the same test counts.
        /// </summary>
        private static void AssertStopsAtUnknownAlias(ConsoleRun run, int exitCode)
        {
            Assert.Equal(1, exitCode);
            Assert.Contains(AliasNotFound, run.Log);
        }

        [Fact]
        public void ADIFConsole_ShowsHelpWithoutJob_AndExportStopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            // With no arguments ADIFConsole returns -1, not the 1 the other programs use, and its
            // help puts a tab between the switch and its description.
            Assert.Equal(-1, run.Main("ADIFConsole"));
            Assert.Contains("-export\t<starts ADIF export console application>", run.Output);

            // The job switch must come first.
            AssertStopsAtUnknownAlias(run, run.Main("ADIFConsole", new[] { "-export" }.Concat(run.AliasArgs()).ToArray()));
        }

        [Fact]
        public void QuameFen_ShowsUsageWithoutArguments_AndStopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            Assert.Equal(1, run.Main("QuameFen"));
            Assert.Contains("Command line syntax", run.Output);
            Assert.Contains("-jobClass", run.Output);

            // AliasArgs puts the alias switches first and appends -jobClass ANY after them.
            AssertStopsAtUnknownAlias(run, run.Main("QuameFen", run.AliasArgs("-jobClass", "ANY")));
        }

        [Fact]
        public void QuameFen_ShowsUsageWhenThePositionalJobClassIsASwitch()
        {
            using ConsoleRun run = new ConsoleRun();
            // No -msalias switch is given, and the token after the first argument is itself a
            // switch. The run has to end in the usage text, not at the alias lookup.
            Assert.Equal(1, run.Main("QuameFen", ConsoleRun.UnknownAlias, "-alfaLoginName"));
            Assert.Contains("Command line syntax", run.Output);
        }

        [Fact]
        public void AlfaExportUtil_TakesTheAliasFromItsDefinitionFile()
        {
            using ConsoleRun run = new ConsoleRun();
            string definition = Path.Combine(run.Folder, "export.xml");
            // The XML carries both the alias and the alias file as attributes. The command line
            // gives only -f and the log path, so the alias message can only come from reading the
            // definition.
            File.WriteAllText(definition, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AlfaExportDefinition MSAlias=\"" + ConsoleRun.UnknownAlias + "\" MSAliasFile=\"" + run.AliasFile + "\" />\n");

            AssertStopsAtUnknownAlias(run, run.Main("AlfaExportUtil", "-f", definition, "-logpath", run.Folder));
        }

        [Fact]
        public void ValbeDor_UpdatesAndListsTheVariablesOfAnAliasFile()
        {
            using ConsoleRun run = new ConsoleRun();
            string aliasFile = Path.Combine(run.Folder, "vars.xml");
            // The update changes dbport only, and dbhost is checked later to show that an
            // untouched variable is still there after the file is written back.
            File.WriteAllText(aliasFile, "<ServerVars><ServerVar Name=\"dbport\" Value=\"5432\" /><ServerVar Name=\"dbhost\" Value=\"localhost\" /></ServerVars>");

            // The exit code is not checked here; the update is judged by the file content and by
            // the list run that follows.
            run.Main("ValbeDor", "-update", aliasFile, "-dbport", "5433");
            // The file is written back with each variable encrypted.
            Assert.DoesNotContain("5433", File.ReadAllText(aliasFile));

            run.Main("ValbeDor", "-list", aliasFile);
            // Output keeps only the last Main's console text, so these lines come from the -list
            // run and show the values readable again.
            Assert.Contains("Variable name: dbhost\tVariable Value:localhost", run.Output);
            Assert.Contains("Variable name: dbport\tVariable Value:5433", run.Output);
        }

        [Fact]
        public void AlfaWorkflowCommandPrompt_StopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            AssertStopsAtUnknownAlias(run, run.Main("AlfaWorkflowCommandPrompt", run.AliasArgs("-Check", "*")));
        }

        [Fact]
        public void AuditInitTables_RunsFromItsEncodedParameters()
        {
            using ConsoleRun run = new ConsoleRun();
            // -encodeparams prints the command line to use instead and runs nothing.
            Assert.Equal(1, run.Main("AuditInitTables", run.AliasArgs("-encodeparams")));
            // The encoded value is the run of non-space characters after the switch. If it is
            // missing, the assertion message shows the whole output.
            Match encoded = Regex.Match(run.Output, @"-encodedparams (\S+)");
            Assert.True(encoded.Success, run.Output);
            // No log file in the folder shows that the -encodeparams run opened no log.
            Assert.Empty(Directory.GetFiles(run.Folder, "*.log"));

            // Only the encoded value is passed, so the alias, alias file and log path must come
            // out of it for the alias message to appear in this folder's log.
            AssertStopsAtUnknownAlias(run, run.Main("AuditInitTables", "-encodedparams", encoded.Groups[1].Value));
        }

        [Fact]
        public void ExternalSourceSyncronization_StopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            AssertStopsAtUnknownAlias(run, run.Main("ExternalSourceSyncronization", run.AliasArgs("-pool", "P", "-source", "S")));
        }

        [Fact]
        public void FullTextSearchUtil_TakesTheAliasFromCreateIndex()
        {
            using ConsoleRun run = new ConsoleRun();
            // This program takes the alias as the value of -createindex instead of -msalias, so
            // AliasArgs does not fit and the switches are spelled out.
            AssertStopsAtUnknownAlias(run, run.Main("FullTextSearchUtil", "-createindex", ConsoleRun.UnknownAlias, "-msaliasesfile", run.AliasFile, "-logpath", run.Folder, "-alfaLoginName", "sa"));
        }

        [Fact]
        public void aPFConcole_RefusesAMissingPublication_AndStopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            // The missing -publication is caught before any alias lookup: exit 1, with the message
            // on the console rather than in the log.
            Assert.Equal(1, run.Main("aPFConcole", run.AliasArgs("-outputfile", "out.docx")));
            Assert.Contains("Argument publication is mandatory", run.Output);

            AssertStopsAtUnknownAlias(run, run.Main("aPFConcole", run.AliasArgs("-publication", "P", "-outputfile", "out.docx")));
        }

        [Fact]
        public void QueryExecutor_StopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            AssertStopsAtUnknownAlias(run, run.Main("QueryExecutor", run.AliasArgs("-xmlfile", "queries.xml")));
        }

        [Fact]
        public void RescanColorRules_StopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            // No switches beyond the alias ones are needed for these programs to reach the alias
            // lookup.
            AssertStopsAtUnknownAlias(run, run.Main("RescanColorRules", run.AliasArgs()));
        }

        [Fact]
        public void RescanAutoIndicatorsConsole_StopsAtUnknownAlias()
        {
            using ConsoleRun run = new ConsoleRun();
            AssertStopsAtUnknownAlias(run, run.Main("RescanAutoIndicatorsConsole", run.AliasArgs()));
        }
    }
}
