using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's workflow design engine on a diagram of a workflow template the test builds: the engine
    /// follows the diagram's moves (its event subscriptions), so a step dropped into a pool joins
    /// it and a step dragged out of the pool leaves it; the workflow tree's image list.
    /// </summary>
    public class WorkflowDesignEngineTests
    {
        [Fact]
        public void AStepMovedIntoAPoolJoinsItAndMovedOutLeavesIt()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaDiagram diagram = new AlfaDiagram();
            diagram.ModelSource = ms;
            diagram.SystemTag = new AlfaWorkflowTemplate();
            AlfaDiagramObject pool = diagram.CreateObject(AlfaDiagramAggregate.Name, new AlfaDRect(0, 0, 200, 200));
            AlfaDiagramObject step = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(300, 300, 30, 20));
            diagram.UndoManager.Activate();
            using (AlfaWorkflowDesignDiagramEngine engine = new AlfaWorkflowDesignDiagramEngine(diagram, null))
            {
                Move(step, new AlfaDSize(-250, -250));
                Assert.Same(pool, step.GroupOwner);

                Move(step, new AlfaDSize(400, 400));
                Assert.Null(step.GroupOwner);
            }
        }

        [Fact]
        public void TheWorkflowTreeFindsItsImageListWithAnImageForEveryKeyItNames()
        {
            // AlfaWorkflowTree's InitializeComponent names images 0 to 235 of this stream.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaWorkflowTree));
            ImageList list = new ImageList();

            list.ImageStream = (ImageListStreamer)resources.GetObject("fullImageList.ImageStream");

            Assert.True(list.Images.Count >= 236, list.Images.Count + " images");
        }

        /// <summary>As the diagram control's left-button-up for MoveOneItem.</summary>
        private static void Move(AlfaDiagramObject anObject, AlfaDSize anOffset)
        {
            anObject.StartMove(StandardDiagramObjectActions.MoveOneItem);
            anObject.Move(ref anOffset);
            Assert.True(anObject.ValidateMove(ref anOffset));
            anObject.Owner.UndoManager.StartGroup();
            anObject.EndMove(ref anOffset);
            anObject.Owner.UndoManager.CloseGroup();
        }
    }
}
