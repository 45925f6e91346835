/*
 * Holds a license link's text and target plus the text shown before and after it.
 */
namespace MibeNor.Model.Response
{ 
    public class CopyrightModel
    {
        public string BeforeLicenseLinkText { get; set; }
        public string AfterLicenseLinkText { get; set; }
        public string LicenseLinkHref { get; set; }
        public string LicenseLinkText { get; set; }        
    }
}
