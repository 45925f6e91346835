using System.Linq;
using AlfaCore;
using AlfaCore.Design;
using PrideRen;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// The class nodes that the survey designer (046's AlfaSurveyDesigner) builds and edits
    /// through the class designer: a property created on a class node shows in its Properties
    /// folder, and a copied property pastes into the class under a name of its own.
    /// </summary>
    public class ClassDesignerNodesTests
    {
        [Fact]
        public void A_created_property_is_copied_and_pasted_into_its_class()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            ms.ExpandManager = new ExpandManager(ms);
            AlfaClassDesigner designer = new AlfaClassDesigner(new AlfaView(ms, new AlfaViewDef(), "v"), new AlfaControl());
            designer.Init();
            AlfaClass survey = designer.MMManager.CreateRootClass("Survey1");

            AlfaExplNode root = new AlfaExplNode();
            AlfaExplNode classNode = designer.CreateClassNode(root, survey, null);
            designer.SelectedNode = classNode;
            PresentationEvent ev = new PresentationEvent();
            ev.XmlAttributes["semantic_name"] = "Answer";
            designer.CmCreateProperty(ev);
            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            AlfaExplNode propNode = (AlfaExplNode)classNode.FindNode("Answer");
            Assert.Same(survey.GetProperty("Answer"), propNode.Tag);

            designer.SelectedNode = propNode;
            designer.CmCopy(ev);
            designer.SelectedNode = classNode;
            designer.CmPaste(ev);
            Assert.True(string.IsNullOrEmpty(designer.State.Error), designer.State.Error);
            Assert.NotNull(survey.GetProperty("Answer_1"));
            Assert.NotNull(classNode.FindNode("Answer_1"));
        }
    }
}
