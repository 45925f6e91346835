using AlfaCore;
using QuanoLix;
using ZendeLin;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's meta-model update dialog lists the guide pages with their last change and a Save check;
    /// the checked rows are the pages the update takes over (MMUpdateDlg_EditorHandler.OnExitView).
    /// </summary>
    public class MMUpdateDialogTests
    {
        [Fact]
        public void The_guide_page_list_shows_a_page_and_its_save_check()
        {
            var ds = MMUpdateDlg_EditorHandler.CreateGPDataset(new AlfaContext(new AlfaModelSource(true)), false);
            var page = new GPStartPage(new GPProject()) { Name = "Home" };

            MMUpdateDlg_EditorHandler.AddStartPageToDataset(ds, page, false);
            Assert.False(ds.GetBool(0, "Checked"));

            MMUpdateDlg_EditorHandler.SetCheckedRows(ds, true);
            Assert.True(ds.GetBool(0, "Checked"));
            Assert.Equal("Home", ds.GetString(0, "Name"));
            Assert.Equal(page.LastModifiedDate, ds.GetString(0, "LastModifiedDate"));
            Assert.Same(page, ds[0].Tag);
        }
    }
}
