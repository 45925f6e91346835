/*
 * Runs the certificate generator the way its users do, as a separate dotnet process started from a
 * temp copy of its own files, and then checks the two PFX files it leaves under Config/Certs
 * beside that copy. The test makes the temp folder and always removes it, while RunFrom copies,
 * runs and inspects. KeyUsage requires each certificate to have exactly one key usage extension,
 * marked critical, and returns its flags for an exact comparison.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace GenerateAsymmetricEncryptionCert.Tests;

public class GenerateCertificatesTests
{
    /// <summary>
    /// Starts the program as its users do, from a folder of its own, and checks the two
    /// certificates that it writes under Config/Certs beside itself.
    /// </summary>
    [Fact]
    public void WritesSigningAndEncryptionCertificatesBesideTheProgram()
    {
        string built = Path.GetDirectoryName(typeof(GenerateCertificatesTests).Assembly.Location);
        string home = Directory.CreateTempSubdirectory("certgen").FullName;
        try
        {
            RunFrom(built, home);
        }
        finally
        {
            // This sits in finally, so the copied program and its certificates are removed even
            // when an assertion in RunFrom fails.
            Directory.Delete(home, recursive: true);
        }
    }

    private static void RunFrom(string built, string home)
    {
        // This copies every file named GenerateAsymmetricEncryptionCert.* from the test output
        // folder, so the program's companion files sit next to the copied dll.
        foreach (string file in Directory.GetFiles(built, "GenerateAsymmetricEncryptionCert.*"))
        {
            File.Copy(file, Path.Combine(home, Path.GetFileName(file)));
        }

        var start = new ProcessStartInfo("dotnet", Path.Combine(home, "GenerateAsymmetricEncryptionCert.dll"))
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetTempPath(),
        };
        using Process program = Process.Start(start);
        // Reading all output before WaitForExit keeps the child from blocking on a full redirected
        // pipe.
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();

        Assert.Equal(0, program.ExitCode);
        string certs = Path.Combine(home, "Config", "Certs");

        using var signing = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certs, "signing-certificate.pfx"), string.Empty);
        Assert.True(signing.HasPrivateKey);
        Assert.Equal(X509KeyUsageFlags.DigitalSignature, KeyUsage(signing));

        using var encryption = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certs, "encryption-certificate.pfx"), string.Empty);
        Assert.True(encryption.HasPrivateKey);
        Assert.Equal(X509KeyUsageFlags.KeyEncipherment, KeyUsage(encryption));

        // Single requires exactly one "RSA key: " line. Trim removes the '\r' that remains when
        // the output uses CRLF, because the split is on '\n' only.
        string printedKey = output.Split('\n').Single(l => l.StartsWith("RSA key: ")).Substring("RSA key: ".Length).Trim();
        Assert.Equal(Convert.ToBase64String(encryption.GetPublicKey()), printedKey);
    }

    private static X509KeyUsageFlags KeyUsage(X509Certificate2 certificate)
    {
        var usage = certificate.Extensions.OfType<X509KeyUsageExtension>().Single();
        Assert.True(usage.Critical);
        return usage.KeyUsages;
    }
}
