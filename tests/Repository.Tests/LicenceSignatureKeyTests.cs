using System;
using System.Reflection;
using AlfaCore;
using AlfaCore.Licensing;
using AlfaCore.Licensing.V3;
using QuanoLix.Cryptography;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// A licence signature is read with the licence key (030's placeholder, no key), never with the
	/// default key of this build, which alias passwords and server variables are encrypted with.
	/// </summary>
	public class LicenceSignatureKeyTests
	{
		private const string Content = "<AlfaLicenseItems><CustomerDataBaseId>ENV</CustomerDataBaseId></AlfaLicenseItems>";

		[Fact]
		public void LicenceRowSignedWithTheDefaultKeyIsRefused()
		{
			var rows = new AlfaDataSet();
			rows.AddColumn("LICENSE");
			rows.AddColumn("LICENSE_SIGNATURE");
			rows.AddRow(new System.Collections.Generic.Dictionary<string, object>
			{
				{ "LICENSE", Content },
				{ "LICENSE_SIGNATURE", AlfaSymmetricCryptographyManager.EncryptDataToString(Content) }
			});
			// the signature check of ValidateLicenseFileEntries over the licence rows it read
			MethodInfo validateContent = typeof(AlfaLicenseValidations).GetMethod("ValidateContent", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(AlfaDataSet) }, null);

			var ex = Assert.Throws<TargetInvocationException>(() => validateContent.Invoke(new AlfaLicenseValidations(null), new object[] { rows }));
			Assert.IsType<FormatException>(ex.InnerException);
		}

		[Fact]
		public void LicenceFileSignatureWithTheDefaultKeyReadsNothing()
		{
			var items = new AlfaLicenseItems { Signature = AlfaSymmetricCryptographyManager.EncryptDataToString(Content) };

			Assert.Null(new AlfaLicenseManager(null).SwitchToSignature(items));
		}
	}
}
