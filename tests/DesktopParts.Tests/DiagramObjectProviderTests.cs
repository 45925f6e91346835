using AlfaCore;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// The diagram manager's object provider (PrideRen.AlfaDiagramObjectProvider): the diagram
    /// engine builds a definition's custom buttons from its "User Item" and "User Link" create
    /// actions (DiagramBaseEngine.CreateDiagramButtons), 046's DM designer lists its creatable
    /// object names, and 045's diagram control creates objects by name.
    /// </summary>
    public class DiagramObjectProviderTests
    {
        [Fact]
        public void TheManagersProviderOffersTheCreateActionsAndCreatesByName()
        {
            AlfaDiagramManager manager = new AlfaDiagramManager(new AlfaModelSource(true));
            AlfaDiagramObjectActionArray actions = new AlfaDiagramObjectActionArray();

            manager.ObjectProvider.GetObjectCreateActions(ref actions);

            Assert.NotNull(actions.FindByName(AlfaDiagramUserItem.Name));
            Assert.NotNull(actions.FindByName(AlfaDiagramUserLink.Name));
            Assert.Contains(AlfaDiagramEllipse.Name, manager.ObjectProvider.GetObjectNames(false, false));
            Assert.IsType<AlfaDiagramEllipse>(manager.ObjectProvider.CreateObjectByName(AlfaDiagramEllipse.Name));
            Assert.IsType<AlfaDiagramEllipse>(manager.ObjectProvider.CreateObjectByTypeName(typeof(AlfaDiagramEllipse).FullName));
        }
    }
}
