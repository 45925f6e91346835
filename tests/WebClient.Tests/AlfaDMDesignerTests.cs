/*
 * Builds a DM designer on a session model source and fills two fresh menus through
 * FillObjectContextMenu, once for a node tagged "DDGroup" and once for a node tagged
 * "TBItemGroup". It then compares the commands each menu holds. The kind of folder is given only
 * by the string in the node's Tag, and the nodes are not placed in any tree.
 */
using System.Linq;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's diagram model designer (AlfaDMDesigner): the context menu of a definition group
    /// folder offers the definition commands, and that of a design-group folder of custom items
    /// offers the item template command.
    /// </summary>
    public class AlfaDMDesignerTests
    {
        [Fact]
        public void Group_folders_offer_the_commands_of_their_own_kind()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);

            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "DMDesigner", "DMDesigner", "DMDesigner_1");
            AlfaDMDesigner designer = new AlfaDMDesigner(control.View, control);
            designer.Id = control.Id + "_po1";
            // Init is not called here, so the menus are filled on the designer as constructed and
            // linked to its control.
            control.PresentationObject = designer;

            PrideRen.Expand.WebDesignerMenu definitionGroupMenu = new PrideRen.Expand.WebDesignerMenu();
            designer.FillObjectContextMenu(definitionGroupMenu, new AlfaExplNode { Tag = "DDGroup" });
            PrideRen.Expand.WebDesignerMenu itemGroupMenu = new PrideRen.Expand.WebDesignerMenu();
            designer.FillObjectContextMenu(itemGroupMenu, new AlfaExplNode { Tag = "TBItemGroup" });

            // Each command is checked both ways: present in one folder's menu and absent from the
            // other's, so a menu that offers both kinds fails.
            Assert.Contains("CmNewCustomDescription", definitionGroupMenu.Select(i => i.Command));
            Assert.DoesNotContain("CmNewCustomItem", definitionGroupMenu.Select(i => i.Command));
            Assert.Contains("CmNewCustomItem", itemGroupMenu.Select(i => i.Command));
            Assert.DoesNotContain("CmNewCustomDescription", itemGroupMenu.Select(i => i.Command));
        }
    }
}
