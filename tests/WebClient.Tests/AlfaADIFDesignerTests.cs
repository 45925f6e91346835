/*
 * Builds an ADIF designer on a session model source, hangs a hand-made set node with one entry
 * node under its explorer root, selects the entry and runs the delete command through the
 * designer's menu dispatch. The nodes are not generated from the scheme. Each node's Tag holds the
 * object the command is expected to act on, and the scheme is only the owner passed to the set and
 * the entry.
 */
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's ADIF designer (AlfaADIFDesigner): deleting the last entry of an import set removes
    /// the entry only; the set, which stays in the scheme, keeps its node in the tree.
    /// </summary>
    public class AlfaADIFDesignerTests
    {
        static AlfaADIFDesigner CreateDesigner(IServiceScope scope)
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);
            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "ADIFDesigner", "ADIFDesigner", "ADIFDesigner_1");
            AlfaADIFDesigner designer = new AlfaADIFDesigner(control.View, control);
            // The designer's Id is the control's Id with "_po1" appended, and it is set before
            // Init.
            designer.Id = control.Id + "_po1";
            designer.Init();
            control.PresentationObject = designer;
            return designer;
        }

        [Fact]
        public void Deleting_the_last_entry_of_an_import_set_keeps_the_set_node()
        {
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaADIFDesigner designer = CreateDesigner(scope);

            ADIF_ImportScheme scheme = new ADIF_ImportScheme { Name = "Import Persons" };
            ADIF_XmlImportSet importSet = new ADIF_XmlImportSet(scheme) { Name = "Persons" };
            ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = "Person" };
            importSet.Entries.Add(entry);
            AlfaExplNode setNode = designer.Explorer.rootNode.CreateNode(importSet.Name) as AlfaExplNode;
            setNode.Tag = importSet;
            AlfaExplNode entryNode = setNode.CreateNode(entry.Name) as AlfaExplNode;
            entryNode.Tag = entry;

            designer.SelectedNode = entryNode;
            designer.ExecuteMenuCommand("CmDelete", new PresentationEvent());

            // An empty State.Error means the command reported no failure; if there was one, the
            // message is shown as the assertion text.
            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            Assert.Equal(0, importSet.Entries.Count);
            // Checking the parent, rather than the node alone, shows the set node is still
            // attached to the root after its only child was removed.
            Assert.Same(designer.Explorer.rootNode, setNode.Parent);
        }
    }
}
