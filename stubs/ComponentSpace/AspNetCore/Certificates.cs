// Stand-in for ComponentSpace.Saml2.Certificates (not served by NuGet): loads a certificate from a
// PKCS#12 file and passes it through the registered validators.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Certificates
{
    public interface ICertificateValidator
    {
        void Validate(X509Certificate2 certificate);
    }

    public interface ICertificateLoader
    {
        Task<X509Certificate2> LoadCertificateFromFileAsync(string certificateFile, string certificatePassword);
    }

    public class CertificateLoader : ICertificateLoader
    {
        private readonly IEnumerable<ICertificateValidator> _certificateValidators;
        private readonly ILogger _logger;

        public CertificateLoader(IConfiguration configuration, IEnumerable<ICertificateValidator> certificateValidators, ILoggerFactory loggerFactory)
        {
            Configuration = configuration;
            _certificateValidators = certificateValidators ?? Array.Empty<ICertificateValidator>();
            _logger = loggerFactory?.CreateLogger<CertificateLoader>();
        }

        protected IConfiguration Configuration { get; }

        public virtual Task<X509Certificate2> LoadCertificateFromFileAsync(string certificateFile, string certificatePassword)
        {
            if (string.IsNullOrEmpty(certificateFile))
            {
                throw new ArgumentNullException(nameof(certificateFile));
            }
            _logger?.LogDebug("Loading the certificate {CertificateFile}.", certificateFile);
            X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(certificateFile, certificatePassword);
            foreach (ICertificateValidator validator in _certificateValidators)
            {
                validator.Validate(certificate);
            }
            return Task.FromResult(certificate);
        }
    }
}
