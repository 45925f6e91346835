using AlfaCore;
using PrideRen;
using Briritor.Extensions.webMethodsTN;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 028: the webMethods Trading Networks connection editor, found as its view's code handler finds it, offers the
    /// connections of the webMethodsTNConfig configuration in their order.
    /// </summary>
    public class webMethodsTNTests
    {
        [Fact]
        public void ConnectionListHoldsTheConfiguredConnections()
        {
            var host = new ExtensionHost();
            host.AddXmlObject("webMethodsTNConfig", "<webMethodsTNConfig><webMethodsTNConnections><webMethodsTNConnection Name=\"TN Prod\"/><webMethodsTNConnection Name=\"TN Test\"/></webMethodsTNConnections></webMethodsTNConfig>");
            AlfaCodeHandler_AutoMethods handler = host.EditorHandler(typeof(webMethodsTN_Editor));
            var view = new AlfaView(host.MS, "webMethodsTN_Connection");
            var control = new AlfaControl();

            handler.Execute(host.MS.Context, "OnGetControlData", new object[] { view, control });

            Assert.True(view.ErrorState.IsEmpty, view.ErrorState.Message);
            Assert.Equal(2, control.DataSet.Count);
            Assert.Equal("TN Prod", control.DataSet.GetString(0, "Name"));
            Assert.Equal("TN Test", control.DataSet.GetString(1, "Name"));
        }
    }
}
