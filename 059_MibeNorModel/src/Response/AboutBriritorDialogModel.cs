
/*
 * Extends DialogModel with nullable strings for an about dialog: logo path, configuration and
 * version, a product comment split into leading text, link url and name, and trailing text, plus
 * alias and license details.
 */
namespace MibeNor.Model.Response
{
	public class AboutBriritorDialogModel : DialogModel
	{
		public string? LogoImageRelPath { get; set; }

        public string? ConfigurationName { get; set; }

		public string? ProductVersion { get; set; }

        public string? ProductCommentPre { get; set; }

        public string? ProductCommentLinkUrl { get; set; }

        public string? ProductCommentLinkName { get; set; }

        public string? ProductCommentPost { get; set; }

        public string? Alias { get; set; }
        
        public string? PartnerLicence { get; set; }

        public string? LicenseIssuedFor { get; set; }
	}
}
