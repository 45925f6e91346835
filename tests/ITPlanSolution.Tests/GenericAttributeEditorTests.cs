using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The generic attribute editor, found by name as the engine finds an editor handler (the
    /// methods of its handler type, one handler object for the editor's calls): on entering a new
    /// attribute's view and asking for the type list, the type control gets the attribute types
    /// of the generic attribute manager, the pick-list types among them.
    /// </summary>
    public class GenericAttributeEditorTests
    {
        [Fact]
        public void TheTypeListOfANewAttributeOffersTheAttributeTypes()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("EditorHandler", "OnEnterView,OnGetControlData")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.GenericAttribute_EditorHandler"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);
            AlfaView view = new AlfaView(ms, "GenericAttribute");
            AlfaControl typeControl = new AlfaControl();

            handler.Execute(ms.Context, "OnEnterView", new object[] { view });
            handler.Execute(ms.Context, "OnGetControlData", new object[] { view, typeControl });

            AlfaDataSet types = typeControl.DataSet;
            Assert.NotNull(types);
            AlfaStrArray names = new AlfaStrArray();
            for (int i = 0; i < types.Count; i++)
                names.Add(types.GetString(i, "Name"));
            Assert.Contains(AttributeType.String.ToString(), names);
            Assert.Contains(AttributeType.Range.ToString(), names);
        }
    }
}
