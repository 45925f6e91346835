using AlfaCore;
using PrideRen;
using Briritor.Extensions.webMethodsIS;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 027: the webMethods Integration Server connection editor, found as its view's code handler finds it, offers the
    /// connections of the webMethodsISConfig configuration in their order.
    /// </summary>
    public class webMethodsISTests
    {
        [Fact]
        public void ConnectionListHoldsTheConfiguredConnections()
        {
            var host = new ExtensionHost();
            host.AddXmlObject("webMethodsISConfig", "<webMethodsISConfig><webMethodsISConnections><webMethodsISConnection Name=\"IS Prod\"/><webMethodsISConnection Name=\"IS Test\"/></webMethodsISConnections></webMethodsISConfig>");
            AlfaCodeHandler_AutoMethods handler = host.EditorHandler(typeof(webMethodsIS_Editor));
            var view = new AlfaView(host.MS, "webMethodsIS_Connection");
            var control = new AlfaControl();

            handler.Execute(host.MS.Context, "OnGetControlData", new object[] { view, control });

            Assert.True(view.ErrorState.IsEmpty, view.ErrorState.Message);
            Assert.Equal(2, control.DataSet.Count);
            Assert.Equal("IS Prod", control.DataSet.GetString(0, "Name"));
            Assert.Equal("IS Test", control.DataSet.GetString(1, "Name"));
        }
    }
}
