using AlfaCore;
using AlfaCore.Events;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The project event handler called without parameters reports the missing argument instead of
    /// "Event processed.".
    /// </summary>
    public class AEMF_ProjectEventHandlerTests
    {
        [Fact]
        public void WithoutParametersTheMissingArgumentIsReported()
        {
            AlfaModelSource ms = new AlfaModelSource(true);

            AEMF_ProjectEventHandler handler = new AEMF_ProjectEventHandler();
            handler.SetContext(ms.Context);

            Assert.Equal("Argument '@Project' not valid ''", handler.OnExecute(new AEMF_TaskEventArg()).Message);
        }
    }
}
