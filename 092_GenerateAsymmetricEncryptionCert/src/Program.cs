/*
 * Writes two self-signed 2048-bit RSA certificates, each with its private key, as PFX files into a
 * Config/Certs folder beside the running assembly. Main builds and creates that folder, then runs
 * the signing generator before the encryption generator. Both generators use a SHA-256 PKCS#1
 * request, add one critical key-usage extension and make certificates valid for two years from the
 * current UTC time. Any exception prints its message and returns -1; otherwise the exit code is 0.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GenerateAsymmetricEncryptionCertificates;

internal class Program
{
    static int Main(string[] args)
    {
        try
        {
            string exeName = typeof(Program).Assembly.Location;
            string exePath = Path.GetDirectoryName(exeName);
            // With no directory, nothing is generated, yet Main still returns 0.
            if (exePath != null)
            {
                exePath = Path.Combine(exePath.Trim(), "Config", "Certs");

                if (!Directory.Exists(exePath))
                {
                    Directory.CreateDirectory(exePath);
                }

                // An exception here stops the run before the encryption certificate is made.
                GenerateSigningCertificate(exePath);
                GenerateEncryptionCertificate(exePath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Generation not run, Exception message: " + ex.Message);
            return -1;
        }
       
        return 0;
    }

    private static void GenerateSigningCertificate(string path)
    {
        using RSA rsa = RSA.Create(2048);
        var request = new CertificateRequest(
            "CN=Briritor SCIM Service Signing Certificate",
            rsa,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);

        // Being critical, the extension limits the key to digital signatures for any consumer that
        // checks it.
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, critical: true));

        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(2));
        string targetFile = Path.Combine(path, @"signing-certificate.pfx");
        // WriteAllBytes replaces an existing file, so each run overwrites the earlier certificate.
        File.WriteAllBytes(targetFile, certificate.Export(X509ContentType.Pfx, string.Empty));

        Console.WriteLine("signing-certificate.pfx created with path: " + targetFile);
    }

    private static void GenerateEncryptionCertificate(string path)
    {
        using RSA rsa = RSA.Create(2048);
        var certificateRequest = new CertificateRequest(
       "CN=Briritor SCIM Service Encryption Certificate",
       rsa,
       HashAlgorithmName.SHA256,
       RSASignaturePadding.Pkcs1);

        // Marks the key for key encipherment only, unlike the signing certificate.
        certificateRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyEncipherment, critical: true));

        X509Certificate2 certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(2));
        byte[] publicKey = certificate.GetPublicKey();
        // Prints the certificate's encoded public key bytes as Base64.
        Console.WriteLine("RSA key: " + Convert.ToBase64String(publicKey));

        string targetFile = Path.Combine(path, @"encryption-certificate.pfx");
        File.WriteAllBytes(targetFile, certificate.Export(X509ContentType.Pfx, string.Empty));

        Console.WriteLine("encryption-certificate.pfx created with path: " + targetFile);
    }

}
