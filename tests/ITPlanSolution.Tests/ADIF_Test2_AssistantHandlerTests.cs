/*
 * Enters the test assistant on a view whose ASSISTANT_OWNER global is a one-entry import scheme,
 * then cancels. The scheme must still hold exactly that one entry object.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Leaving the test assistant with Cancel keeps the scheme's entries.
    /// </summary>
    public class ADIF_Test2_AssistantHandlerTests
    {
        [Fact]
        public void CancellingKeepsTheEntries()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = "Customers" };
            scheme.Items.Add(entry);
            AlfaView view = new AlfaView(ms, new AlfaViewDef(), "1");
            view.Globals["ASSISTANT_OWNER"] = scheme;
            ADIF_Test2_AssistantHandler handler = new ADIF_Test2_AssistantHandler();
            // Unlike the indicators assistant test, no context is set on this handler before
            // entering.
            handler.OnEnterView(view);

            handler.OnExitView(view, false);

            // A count of 1 rules out entries being added or removed on cancel, and Assert.Same
            // rules out the entry being replaced.
            Assert.Equal(1, scheme.Items.Count);
            Assert.Same(entry, scheme.Items[0]);
        }
    }
}
