using System;
using System.IO;
using AlfaCore;
using PrideRen.Infrastructure;
using QuanoLix;
using Xunit;

namespace Consoles.Tests
{
    /// <summary>
    /// The faults found by running the consoles' README commands against the local repository
    /// (README: install and setup), each through the program's own code.
    /// </summary>
    public class ProgramFaultsTests
    {
        private const string Alias = "LocalPostgreSQL";
        private static readonly string ShippedAliasFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "briritorms.xml");

        /// <summary>007's job ExpiredReportDeletionJob: its WHERE is read by the AQL parser and its query runs.</summary>
        [Fact]
        public void ExpiredReportDeletionJob_RunsItsQuery()
        {
            using ConsoleRun run = new ConsoleRun();
            AlfaMSAliasManager aliases = new AlfaMSAliasManager();
            aliases.ReadXml(ShippedAliasFile);
            using (var scope = PresentationServicesBuilder.CreateStandaloneAppScope("Consoles.Tests", null, null))
            {
                AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = scope.ServiceProvider };
                ms.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(aliases.Aliases.FindByName(Alias)), true, true, false);
                AlfaLogWriter log = new AlfaLogWriter();
                log.Open(Path.Combine(run.Folder, "job.log"), false);
                ms.Context.LogWriter = log;
                try
                {
                    GaldaTo.ExpiredReportDeletionJob job = new GaldaTo.ExpiredReportDeletionJob();
                    job.SetContext(ms.Context);
                    job.Start(AlfaReference.Empty, new string[0]);
                }
                finally
                {
                    log.Close();
                    ms.Clear();
                }
            }
            Assert.Contains("--- Deleting expired reports: 0 deleted", run.Log);
        }

        /// <summary>044: -whereStatement reaches the delete script, and no -query is no query.</summary>
        [Fact]
        public void AlfaDeleteConsole_SelectsByTheWhereStatement()
        {
            using ConsoleRun run = new ConsoleRun();
            Assert.Equal(0, run.Main("AlfaDeleteConsole", "-msalias", Alias, "-msaliasesfile", ShippedAliasFile, "-logpath", run.Folder,
                "-classes", "Person", "-whereStatement", "(USER_NAME = 'NOBODY " + Guid.NewGuid().ToString("N") + "')"));
            Assert.Contains("Results for Class Person are not found. No operation is performed for this class.", run.Log);
        }

        /// <summary>052: its model source starts with the host's service provider.</summary>
        [Fact]
        public void AlfaIDocUploader_StartsItsModelSource()
        {
            using ConsoleRun run = new ConsoleRun();
            // it joins the log path and name with a backslash
            run.Main("AlfaIDocUploader", "-msalias", Alias, "-logpath", run.Folder + "/");
            Assert.Contains("Model source alias " + Alias + " started.", run.Log);
        }

        /// <summary>The default menu of a profile with a guide page (096's CreateDefaultHomePage) opens with it.</summary>
        [Fact]
        public void ProfileMenu_DefaultMenuWithTheGuidePage()
        {
            ProfileMenu menu = new ProfileMenu();
            menu.CreateDefaultMenu(true);
            Assert.Equal(AlfaViewType.GuidePageView, menu.Items[0].TargetType);

            menu.CreateDefaultMenu(false);
            Assert.Equal(new[] { ProfileMenuItem.Types.Bookmarks, ProfileMenuItem.Types.Continue }, new[] { menu.Items[0].Type, menu.Items[1].Type });
            Assert.Equal(2, menu.Items.Count);
        }
    }
}
