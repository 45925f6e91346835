/*
 * Loads an Authorization file whose top-level AllowAll is false from a temporary file, then checks
 * that a user of the listed CORP domain is allowed and a user of an unlisted domain is refused.
 */
using System.IO;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaMSAliasWinAthorizationTests
{
    /// <summary>
    /// A server file whose Authorization element denies by default keeps unlisted domains out.
    /// </summary>
    [Fact]
    public void FileDenyDefaultRefusesAnUnlistedDomain()
    {
        string file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "<Authorization AllowAll=\"false\"><Domain Name=\"CORP\" AllowAll=\"true\" /></Authorization>");
            AlfaMSAliasWinAthorization auth = new AlfaMSAliasWinAthorization();

            auth.ReadXml(file);

            Assert.True(auth.IsAllowedUser("CORP\\ann"));
            Assert.False(auth.IsAllowedUser("OTHER\\bob"));
        }
        finally
        {
            // The finally block removes the temporary file even when an assertion fails.
            File.Delete(file);
        }
    }
}
