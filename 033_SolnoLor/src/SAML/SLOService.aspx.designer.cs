namespace SolnoLor.SAML
{

    public partial class SLOService
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
