/*
 * Checks that licence functions throw or return nothing: a licence file import, a key written by
 * the V5 writer, content encryption and activation.
 */
using System;
using System.IO;
using AlfaCore;
using AlfaCore.Licensing;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The licence rule through the joined licensing classes: a licence file import, an alias
	/// licence key, a licence content signature and an activation are each refused.
	/// </summary>
	public class LicenceRefusalTests
	{
		[Fact]
		public void LicenceFileImportIsRefusedOnThePlaceholderKey()
		{
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N") + ".alfaLic");
			// A fixed prefix plus sixteen letters; the import must throw FormatException.
			File.WriteAllText(file, "LICA1109" + new string('A', 16));
			try
			{
				Assert.Throws<FormatException>(() => AlfaCore.Licensing.V5.Utils.ImportLicenseFromFile(file, "db+name", out _));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void AliasLicenceKeyIsRefused()
		{
			var license = new AlfaCore.Licensing.V5.AlfaLicense { Version = "11.7", ValidUntil = DateTime.Now.AddYears(1) };
			// Writer and reader get the same database string, so only the read itself can give
			// null.
			string key = AlfaCore.Licensing.V5.Utils.WriteLicense_V5(license, "db+name");

			Assert.Null(LicenseUtils.ReadLicense(key, "db+name"));
		}

		[Fact]
		public void LicenceContentSignatureIsRefused()
		{
			Assert.Throws<NotSupportedException>(() => new AlfaLicenseManager(null).GetEncryptedLicenseContent(new AlfaLicenseItems()));
		}

		[Fact]
		public void LicenceActivationIsRefused()
		{
			var info = new AlfaLicenseInfo { SerialNumber = "SN", EnvID = "ENV" };

			Assert.Throws<NotSupportedException>(() => new AlfaLicenseManager(null).ActivateLicense(info, ExecutionModes.Service));
			// The throw leaves ProductLicense at the empty string.
			Assert.Equal("", info.ProductLicense);
		}
	}
}
