using System.IO;
using System.Text;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's PM designer (AlfaPMDesigner): a file that cannot be read leaves the view model as it
    /// was, and a new presentation button never takes the name of a button that is already there.
    /// </summary>
    public class AlfaPMDesignerTests
    {
        // as AlfaExpandDesktop.CreatePMDesigner makes it
        private static AlfaPMDesigner CreateDesigner(AlfaModelSource ms)
        {
            AlfaControl control = GPDesignerTests.CreateDesignerControl(ms, "PMDesigner", "PMDesigner", "PMDesigner_1");
            AlfaPMDesigner designer = new AlfaPMDesigner(control.View, control);
            designer.Id = control.Id + "_po1";
            designer.Init();
            control.PresentationObject = designer;
            return designer;
        }

        // a view model file that ends before its root element is closed
        private static Stream TruncatedFile()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<BriritorViewModel>\n"));
        }

        [Fact]
        public void Reading_a_truncated_file_keeps_the_view_model()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);
            AlfaPMDesigner designer = CreateDesigner(ms);
            ms.ViewManager.ObjectViews.Add(new AlfaObjectViewDef { Name = "Orders" });

            designer.CmReadFromFile(new PresentationEvent(), TruncatedFile());

            Assert.False(string.IsNullOrEmpty(designer.State.Error));
            Assert.NotNull(ms.ViewManager.ObjectViews.FindByName("Orders"));
        }

        [Fact]
        public void A_new_button_after_a_deleted_one_takes_a_free_name()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            using var provider = GPDesignerTests.BuildPresentationServices();
            using var scope = provider.CreateScope();
            AlfaModelSource ms = GPDesignerTests.CreateSessionModelSource(scope);
            AlfaPMDesigner designer = CreateDesigner(ms);

            // a presentation object with three buttons, of which the first has been deleted
            AlfaPresentationDef presentation = new AlfaPresentationDef { Name = "Orders" };
            for (int i = 2; i <= 3; i++)
                presentation.Buttons.Add(new AlfaButton { Name = "MenuItem" + i, Caption = "MenuItem" + i });
            ms.ViewManager.Presentations.Add(presentation);
            AlfaExplNode presentationNode = designer.Explorer.rootNode.CreateNode(presentation.Name) as AlfaExplNode;
            presentationNode.Tag = presentation;
            designer.SelectedNode = presentationNode;

            designer.ExecuteMenuCommand("CmNewPresentationButton", new PresentationEvent());

            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            Assert.Equal(3, presentation.Buttons.Count);
            Assert.Equal(3, new System.Collections.Generic.HashSet<string>(presentation.Buttons.ConvertAll(b => b.Name)).Count);
        }
    }
}
