/*
 * Sets up an admin designer, gives a business function two item names and builds matching explorer
 * nodes by hand. It then deletes the node of the first item through the menu command and checks
 * the function's item list. Only the first item node carries a Tag, and the second node is left
 * untagged.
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
    /// 046's admin designer (AlfaAdminDesigner): deleting one view item listed under a business
    /// function removes that item only; the function's other items stay.
    /// </summary>
    public class AlfaAdminDesignerTests
    {
        [Fact]
        public void Deleting_one_item_of_a_business_function_keeps_the_other_items()
        {
            // The assembly manager is initialized before any services or model source are built.
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);

            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "AdminDesigner", "AdminDesigner", "AdminDesigner_1");
            AlfaAdminDesigner designer = new AlfaAdminDesigner(control.View, control);
            designer.Id = control.Id + "_po1";
            designer.Init();
            control.PresentationObject = designer;

            AlfaBFunction fun = new AlfaBFunction { Name = "Orders" };
            fun.Items.Add("Orders View");
            fun.Items.Add("Customers View");
            AlfaExplNode funNode = designer.Explorer.rootNode.CreateNode(fun.Name) as AlfaExplNode;
            funNode.Tag = fun;
            AlfaExplNode itemNode = funNode.CreateNode("Orders View") as AlfaExplNode;
            // The tag is a fresh view definition whose Name equals the first item's string. It is
            // not registered in the model source.
            itemNode.Tag = new AlfaViewDef { Name = "Orders View" };
            funNode.CreateNode("Customers View");

            designer.SelectedNode = itemNode;
            designer.ExecuteMenuCommand("CmDelete", new PresentationEvent());

            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            // Comparing whole arrays checks that exactly one item is left, and that it is the
            // second one.
            Assert.Equal(new[] { "Customers View" }, fun.Items.ToArray());
        }
    }
}
