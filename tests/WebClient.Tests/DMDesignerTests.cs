using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// The diagram model designer (046's AlfaDMDesigner) on the diagram manager of a model source:
    /// a custom diagram item template derived from a basic shape goes into the custom items group
    /// and is listed under its base shape, and a custom definition copied from a definition gets
    /// a name of its own and shows in the customizing tree.
    /// </summary>
    public class DMDesignerTests
    {
        [Fact]
        public void Custom_items_and_definitions_are_derived_from_their_base()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaDiagramManager dm = ms.DiagramManager;

            AlfaDiagramGroup customItems = dm.GetCustomItemsGroup();
            AlfaDiagram item = AlfaDMDesigner.CreateCustomItemDiagram(ms, "Rectangle", customItems);
            Assert.Same(item, Assert.Single(dm.GetCustomItems("Rectangle")));
            Assert.Equal("Rectangle_1", item.ItemName);
            Assert.True(item.IsToolbox);
            Assert.Null(AlfaDMDesigner.CreateCustomItemDiagram(ms, "No Such Shape", customItems));

            AlfaDataSet shapes = AlfaDMDesigner.CreateDesignableShapesDataSet(ms.Context, true);
            AlfaDataSetRow rectangle = shapes.Rows.First(r => r.GetString(2) == "Rectangle");
            Assert.Equal("CustomItems:Rectangle_1", Assert.Single(rectangle.Rows).GetString(2));

            dm.DiagramDefs.Add(new AlfaDiagramDescription { Name = "Process", Caption = "Process Flow", Accessibility = AlfaAccessibility.Public });
            AlfaDiagramDescription copy = AlfaDMDesigner.CreateCustomDefinition(ms, "Process");
            Assert.Equal("Process_1", copy.Name);
            Assert.Equal("Process Flow_1", copy.Caption);
            Assert.Equal(2, dm.GetDescriptionGroupDictionary(false)[""].Count);
        }
    }
}
