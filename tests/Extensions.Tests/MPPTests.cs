using AlfaCore;
using Briritor.Extensions.MPPIntegration;
using PrideRen;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 025: the MS Project Server import view's handler, found as its view's code handler finds it,
    /// offers the project server connections of the MicrosoftProjectPlanConfig configuration after
    /// an empty choice.
    /// </summary>
    public class MPPTests
    {
        [Fact]
        public void ServerListHoldsTheConfiguredConnectionsAfterAnEmptyChoice()
        {
            var host = new ExtensionHost();
            host.AddXmlObject("MicrosoftProjectPlanConfig", "<MicrosoftProjectPlanConfig><DataConnections>"
                + "<DataConnection Name=\"PWA Prod\"/><DataConnection Name=\"PWA Test\" IsActive=\"false\"/></DataConnections></MicrosoftProjectPlanConfig>");
            AlfaCodeHandler_AutoMethods handler = host.EditorHandler(typeof(MppImportFromServerHandler));
            var view = new AlfaView(host.MS, "MPP_ImportFromServer");
            var control = new AlfaControl();

            handler.Execute(host.MS.Context, "OnGetControlData", new object[] { view, control });

            Assert.True(view.ErrorState.IsEmpty, view.ErrorState.Message);
            Assert.Equal(3, control.DataSet.Count);
            Assert.Equal("", control.DataSet.GetString(0, "Name"));
            Assert.Equal("PWA Prod", control.DataSet.GetString(1, "Name"));
        }
    }
}
