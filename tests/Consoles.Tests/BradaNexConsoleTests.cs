/*
 * Runs console programs in-process through ConsoleRun.Main and checks what each returns, prints
 * and logs. The BradaNex tests need no database: they cover the usage text, a refused licence
 * import, a misplaced -workflow switch and operations that name an unknown alias. The -Check test
 * seeds a workflow with one overdue pending step in the LocalPostgreSQL repository, runs either
 * program against it, reads the step's stored state back, and deletes what it created in a finally
 * block so later runs start clean.
 */
using System;
using System.IO;
using System.Linq;
using AlfaCore;
using PrideRen.Infrastructure;
using QuanoLix;
using Xunit;

namespace Consoles.Tests
{
    /// <summary>
    /// 006's database admin console through its own Main: without arguments it shows its usage
    /// (exit code 1); a licence file import is refused on the placeholder key and leaves the alias
    /// file as it was.
    /// </summary>
    public class BradaNexConsoleTests
    {
        [Fact]
        public void BradaNex_ShowsUsage_AndRefusesALicenceFile()
        {
            using ConsoleRun run = new ConsoleRun();
            Assert.Equal(1, run.Main("BradaNex"));
            Assert.Contains("-db_archive -OutputFile FileName", run.Output);
            Assert.Contains("-db_restore -InputFile FileName", run.Output);

            string licence = Path.Combine(run.Folder, "test.alfaLic");
            File.WriteAllText(licence, "LICA1109" + new string('x', 64));
            // The alias file's text is captured right after writing, so the later comparison shows
            // that the refused import did not rewrite it.
            File.WriteAllText(run.AliasFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<BriritorAliases><AlfaMSAlias Name=\"LIC\"><DatabaseSettings Driver=\"PostgreSQL\" Host=\"localhost\" Database=\"none\" /></AlfaMSAlias></BriritorAliases>\n");
            string aliases = File.ReadAllText(run.AliasFile);

            // The exit code is not asserted here; the refusal is judged only by the log and the
            // unchanged alias file.
            run.Main("BradaNex", "-msalias", "LIC", "-msaliasesfile", run.AliasFile, "-logpath", run.Folder, "-import_license", "-license_file", licence);
            Assert.Contains("Base-64", run.Log);
            Assert.Equal(aliases, File.ReadAllText(run.AliasFile));
        }

        [Fact]
        public void BradaNex_RefusesAWorkflowSwitchThatIsNotFirst_WithAFailureCode()
        {
            using ConsoleRun run = new ConsoleRun();
            // The test name states why this fails: -workflow is not the first switch in the list
            // that run.AliasArgs builds.
            Assert.Equal(1, run.Main("BradaNex", run.AliasArgs("-workflow", "-Auto", "*")));
            Assert.Contains("Invalid operation", run.Output);
        }

        [Theory]
        [InlineData("-enablewindowseventlog")]
        [InlineData("-ms_set_db_userpassword", "-DbUser", "u", "-DbPassword", "p")]
        [InlineData("-db_set_connection", "-DbUser", "u", "-DbPassword", "p", "-DbDatabase", "h\\db")]
        [InlineData("-editvariables", "-variable", "V", "-value", "1")]
        public void BradaNex_NamesAnAliasTheAliasFileDoesNotHold(params string[] operation)
        {
            using ConsoleRun run = new ConsoleRun();
            // Exit code 2 for a missing alias, unlike the 1 returned for usage and operation
            // errors.
            Assert.Equal(2, run.Main("BradaNex", run.AliasArgs(operation)));
            Assert.Contains("MSalias " + ConsoleRun.UnknownAlias + " not found.", run.Output);
        }

        /// <summary>
        /// -Check on the local repository: a pending step whose due date has passed and that has no
        /// reminder frequency is expired (BradaNex -workflow: WorkflowAdmin.CheckPerformance; 070:
        /// the core's AlfaWorkflowManager.CheckPerformance).
        /// </summary>
        [Theory]
        [InlineData("BradaNex", new[] { "-workflow" })]
        [InlineData("AlfaWorkflowCommandPrompt", new[] { "-alfaLoginName", "BATCH" })]
        public void CheckExpiresAnOverdueStepWithoutReminders(string program, string[] programArgs)
        {
            using ConsoleRun run = new ConsoleRun();
            // Uses the alias file in the test's output folder; the LocalPostgreSQL alias must
            // reach a live database.
            string aliasFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "briritorms.xml");
            AlfaMSAliasManager aliases = new AlfaMSAliasManager();
            aliases.ReadXml(aliasFile);
            using var scope = PresentationServicesBuilder.CreateStandaloneAppScope("Consoles.Tests", null, null);
            AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = scope.ServiceProvider };
            ms.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(aliases.Aliases.FindByName("LocalPostgreSQL")), true, true, false);
            // A fresh GUID-based name keeps -Check from matching workflows left by other runs.
            string name = "WF" + Guid.NewGuid().ToString("N");
            // All three instances are created in one transaction; asserting Executed makes sure
            // they are stored before the console reads them.
            ms.StartInMemoryTransaction(true);
            AlfaInstance template = ms.CreateInstance("ALFA_WF_RUNTIMETEMPLATE");
            // The template's single step is named Approve, matching the step instance's name
            // below.
            template.PutValue("XmlDef", "<AlfaWorkflowTemplate Name=\"" + name + "\"><AlfaWorkflowStep Name=\"Approve\" /></AlfaWorkflowTemplate>");
            AlfaInstance wf = ms.CreateInstance("Workflow");
            wf.PutValue("Name", name);
            wf.PutValue("State", AlfaWorkflow.States.Running.ToString());
            wf.PutValue("RuntimeTemplate", template.Reference);
            AlfaInstance step = ms.CreateInstance("WorkflowStep");
            step.PutValue("Name", "Approve");
            step.PutValue("State", AlfaWorkflowStep.States.Pending.ToString());
            // Due yesterday and with no reminder frequency set, the step meets both conditions for
            // expiry.
            step.PutValue("DueDate", DateTime.Today.AddDays(-1));
            step.PutValue("Workflow", wf.Reference);
            Assert.True(ms.EndInMemoryTransaction(true).Executed);
            try
            {
                // Switches unique to each program come first. The return value is ignored, and the
                // outcome is read back from the database.
                run.Main(program, programArgs.Concat(new[] { "-Check", name, "-msalias", "LocalPostgreSQL", "-msaliasesfile", aliasFile, "-logpath", run.Folder }).ToArray());
                Assert.Equal(AlfaWorkflowStep.States.Expired.ToString(), ms.GetDataSet(new AlfaSelectSql("WorkflowStep", step.Reference, "State")).GetString(0, "State"));
            }
            finally
            {
                // Events the run may have written are removed by SQL, because they are not among
                // the instances deleted next.
                ms.DB.ExecuteSql("DELETE FROM WORKFLOWEVENTTABLE WHERE WORKFLOW = " + wf.Reference.ToSqlString());
                ms.StartInMemoryTransaction(true);
                // Deletion reverses creation: the step references the workflow, which references
                // the template.
                ms.DeleteInstance(step.Reference);
                ms.DeleteInstance(wf.Reference);
                ms.DeleteInstance(template.Reference);
                ms.EndInMemoryTransaction(true);
                ms.Clear();
            }
        }
    }
}
