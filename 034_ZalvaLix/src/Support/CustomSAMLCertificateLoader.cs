/*
 * Certificate loader for the SAML library that treats a configured certificate file password as
 * encrypted. It decrypts the password with AlfaSymmetricCryptographyManager before the base loader
 * opens the file.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using QuanoLix.Cryptography;
using ComponentSpace.Saml2.Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ZalvaLix.Support
{
    public class CustomSAMLCertificateLoader : CertificateLoader
    {
        public CustomSAMLCertificateLoader(IConfiguration configuration,
          IEnumerable<ICertificateValidator> certificateValidators,
          ILoggerFactory loggerFactory
          ) : base(configuration, certificateValidators, loggerFactory)
        { }

        public override Task<X509Certificate2> LoadCertificateFromFileAsync(string certificateFile, string certificatePassword)
        {
            // Null, empty or whitespace passwords pass through unchanged, so certificate files
            // without a password still load.
            if (!string.IsNullOrWhiteSpace(certificatePassword))
            {
                certificatePassword = AlfaSymmetricCryptographyManager.DecryptDataFromString(certificatePassword);
            }

            return base.LoadCertificateFromFileAsync(certificateFile, certificatePassword);
        }
    }
}
