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

        /// <summary>
        /// What 045's diagram resources (AlfaDiagramRTE.InitDesignResources) take from the
        /// manager: the provider (the standard one where none is set), each standard type with
        /// its create action and the modify actions its markers use, and the position actions,
        /// the same action objects on every call so that the loaded pictures stay with them.
        /// </summary>
        [Fact]
        public void TheDesignResourcesFindEachTypeWithTheActionsToLoadPicturesInto()
        {
            AlfaDiagramManager manager = new AlfaDiagramManager(new AlfaModelSource(true));
            manager.ObjectProvider = null;

            manager.InitDesignResources();

            PrideRen.AlfaDiagramObjectProvider op = Assert.IsType<PrideRen.AlfaDiagramObjectProvider>(manager.ObjectProvider);
            PrideRen.AlfaDiagramObjectTypeInfo ellipse = op.TypeInfos.Find(ti => ti.ObjectType == typeof(AlfaDiagramEllipse));
            Assert.NotNull(ellipse);
            Assert.Equal(AlfaDiagramEllipse.Name, ellipse.CreateAction.Name);
            Assert.Contains(StandardDiagramObjectActions.MoveItemTopLeftCorner, ellipse.ModifyActions.ToArray());
            Assert.Same(ellipse, op.TypeInfos.Find(ti => ti.ObjectType == typeof(AlfaDiagramEllipse)));
            Assert.Same(StandardDiagramPositionActions.Select, op.GetStandardPositionActions()[0]);
            Assert.Same(op.GetStandardPositionActions(), op.GetStandardPositionActions());
        }
    }
}
