namespace AlfaCore.Licensing
{
	/// <summary>
	/// Licence information exchanged with a licence code handler (see
	/// <see cref="AlfaLicenseCodeMethodArg"/>): ActivateLicense reads SerialNumber and EnvID and
	/// stores the product licence as XML in ProductLicense; ApplyLicense reads it back.
	/// </summary>
	public class AlfaLicenseInfo
	{
		/// <summary>Serial number of the licence.</summary>
		public string SerialNumber { get; set; } = "";

		/// <summary>Identifier of the environment the licence is for.</summary>
		public string EnvID { get; set; } = "";

		/// <summary>The product licence, serialised as UTF-8 XML.</summary>
		public string ProductLicense { get; set; } = "";
	}
}
