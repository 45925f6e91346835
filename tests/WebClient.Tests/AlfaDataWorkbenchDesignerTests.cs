/*
 * Registers one workbench definition, Orders in group Sales, on a session model source before the
 * designer is built and initialized. The test then selects the definition's node and runs copy,
 * selects its group folder and runs paste. Finally it checks the names and groups of all
 * definitions in the manager.
 */
using System.Linq;
using AlfaCore;
using AlfaCore.DataWorkbench;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's data workbench designer (AlfaDataWorkbenchDesigner): a copied definition pasted onto
    /// its group folder is added to that group under a name of its own.
    /// </summary>
    public class AlfaDataWorkbenchDesignerTests
    {
        [Fact]
        public void Pasting_a_copied_definition_onto_its_group_adds_a_copy_to_the_group()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);
            // Added before the designer exists, so the definition is already in the manager when
            // Init runs.
            ms.DataWorkbenchManager.DataWorkbenches.Add(new DataWorkbenchDef { Name = "Orders", Group = "Sales" });

            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "DataWorkbenchDesigner", "DataWorkbenchDesigner", "DataWorkbenchDesigner_1");
            AlfaDataWorkbenchDesigner designer = new AlfaDataWorkbenchDesigner(control.View, control);
            designer.Id = control.Id + "_po1";
            designer.Init();
            control.PresentationObject = designer;

            // The group folder is the first child of the root's first child, and the definition
            // node is that folder's first child. With one definition in one group, these are the
            // Sales folder and Orders.
            AlfaExplNode groupNode = designer.Explorer.rootNode.Nodes[0].Nodes[0];
            designer.SelectedNode = groupNode.Nodes[0];
            designer.ExecuteMenuCommand("CmCopy", new PresentationEvent());
            designer.SelectedNode = groupNode;
            designer.ExecuteMenuCommand("CmPaste", new PresentationEvent());

            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            DataWorkbenchDefArray defs = ms.DataWorkbenchManager.DataWorkbenches;
            // The names are sorted before comparing, so the order the manager keeps does not
            // matter. The copy is expected to take the suffix _1.
            Assert.Equal(new[] { "Orders", "Orders_1" }, defs.Select(d => d.Name).OrderBy(n => n).ToArray());
            Assert.All(defs, d => Assert.Equal("Sales", d.Group));
        }
    }
}
