using System.IO;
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
            File.WriteAllText(run.AliasFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<BriritorAliases><AlfaMSAlias Name=\"LIC\"><DatabaseSettings Driver=\"PostgreSQL\" Host=\"localhost\" Database=\"none\" /></AlfaMSAlias></BriritorAliases>\n");
            string aliases = File.ReadAllText(run.AliasFile);

            run.Main("BradaNex", "-msalias", "LIC", "-msaliasesfile", run.AliasFile, "-logpath", run.Folder, "-import_license", "-license_file", licence);
            Assert.Contains("Base-64", run.Log);
            Assert.Equal(aliases, File.ReadAllText(run.AliasFile));
        }

        [Fact]
        public void BradaNex_RefusesAWorkflowSwitchThatIsNotFirst_WithAFailureCode()
        {
            using ConsoleRun run = new ConsoleRun();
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
            Assert.Equal(2, run.Main("BradaNex", run.AliasArgs(operation)));
            Assert.Contains("MSalias " + ConsoleRun.UnknownAlias + " not found.", run.Output);
        }
    }
}
