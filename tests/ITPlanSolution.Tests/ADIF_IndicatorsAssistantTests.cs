/*
 * Enters the indicators assistant on a view that holds a one-entry import scheme, then leaves it
 * with Cancel. It checks that the scheme's assembly name is still empty and that its first item is
 * still the original entry object.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Leaving the indicators assistant with Cancel leaves the scheme as it was.
    /// </summary>
    public class ADIF_IndicatorsAssistantTests
    {
        [Fact]
        public void CancellingLeavesTheSchemeUnchanged()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = "Indicators" };
            scheme.Items.Add(entry);
            AlfaView view = new AlfaView(ms, new AlfaViewDef(), "1");
            // The scheme reaches the assistant only through this view global, under the
            // ASSISTANT_OWNER key.
            view.Globals["ASSISTANT_OWNER"] = scheme;
            ADIF_IndicatorsAssistant handler = new ADIF_IndicatorsAssistant();
            handler.SetContext(ms.Context);
            handler.OnEnterView(view);

            handler.OnExitView(view, false);

            // An empty AssemblyName shows that cancelling wrote nothing back to the scheme.
            Assert.Equal("", scheme.AssemblyName);
            // Identity, not equality: a rebuilt entry at index 0 would fail.
            Assert.Same(entry, scheme.Items[0]);
        }
    }
}
