using System;
using System.IO;
using AlfaCore.Infrastructure;
using MibeNor.Model.Configuration;
using QuanoLix;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The solution assembly ITPlan (093, net48) that 034's build puts into solutions/ beside the
    /// program: the engine's assembly manager finds the default solution resetters there by name, as
    /// the shared model source's start does (SolutionResettersCollection), and they run in the host.
    /// </summary>
    public class SolutionAssemblyTests
    {
        [Fact]
        public void Default_solution_resetters_load_from_the_solutions_folder_of_the_web_client()
        {
            string solutions = FindWebClientSolutionsFolder();
            string oldPath = AlfaAssemblyManager.SolutionAssemblyPath;
            AlfaAssemblyManager.SolutionAssemblyPath = solutions;
            try
            {
                var manager = new AlfaAssemblyManager();
                foreach (string resetter in BriritorPresentationSessionServiceOptions.DefaultSolutionResetters)
                {
                    int comma = resetter.LastIndexOf(',');
                    Type type = manager.GetClass(resetter.Substring(comma + 1).Trim(), resetter.Substring(0, comma).Trim());

                    Assert.NotNull(type);
                    Assert.Equal(Path.Combine(solutions, "ITPlan.dll"), type.Assembly.Location);
                    ((IMetaModelDependentServiceResetter)Activator.CreateInstance(type)).Reset();
                }
            }
            finally
            {
                AlfaAssemblyManager.SolutionAssemblyPath = oldPath;
            }
        }

        internal static string FindWebClientSolutionsFolder()
        {
            // tests/WebClient.Tests/bin/<configuration>/net10.0/ -> 034_ZalvaLix/bin/<configuration>/net10.0/solutions
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "034_ZalvaLix", "bin", output.Parent.Name, output.Name, "solutions");
        }
    }
}
