using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The data quality rules list, asked for its add handler by method type through the code
    /// handler that collects the methods of a handler type, gives its own OnAddInstance.
    /// </summary>
    public class DQRG_DataQualityRulesDataSetTests
    {
        [Fact]
        public void TheAddEventFindsTheRulesListsOnAddInstance()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_ADD_INSTANCE)
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.DQRG_DataQualityRulesDataSet"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);

            AlfaMethod onAdd = handler.GetExecutableMethods().FindByType(AlfaMethodNames.ON_ADD_INSTANCE);

            Assert.NotNull(onAdd);
            Assert.Equal("OnAddInstance", onAdd.MethodInfo.Name);
            Assert.Equal(typeof(DQRG_DataQualityRulesDataSet), onAdd.MethodInfo.DeclaringType);
        }
    }
}
