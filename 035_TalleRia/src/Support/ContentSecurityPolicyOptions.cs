/*
 * Carries a nonce string and header text that are read through IOptions.
 */
namespace TalleRia.Support
{
    public class ContentSecurityPolicyOptions
    {
        public string Nonce { get; set; }
        public string HeaderContent { get; set; }
    }
}
