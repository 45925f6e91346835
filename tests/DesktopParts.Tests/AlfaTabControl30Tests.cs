using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 067's AlfaTabControl30: the selected page index follows the selected page when that page is
    /// moved past the end, and when a page before it is removed.
    /// </summary>
    public class AlfaTabControl30Tests
    {
        [Fact]
        public void TheSelectedPageStaysSelectedAfterAMoveAndARemoval()
        {
            AssembliesPanelTests.EnsureDisplay();
            using (AlfaTabControl30 control = new AlfaTabControl30())
            {
                AlfaPage30 a = control.CreatePage("A", true);
                control.CreatePage("B", false);
                control.CreatePage("C", false);
                AlfaPage30 d = control.CreatePage("D", false);

                // B, C, D, A: the selected A moves to the end
                control.MovePageToPos(a, 4);
                Assert.Same(a, control.FindPageByIndex(control.selectedPage));

                // C, D, A: the selected D moves up when B goes
                control.SelectPage(2);
                control.RemovePage(0);
                Assert.Same(d, control.FindPageByIndex(control.selectedPage));
            }
        }
    }
}
