namespace SolnoLor
{
    public partial class TestSSE
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
