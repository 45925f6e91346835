namespace AlfaCore.Licensing
{
	/// <summary>
	/// The argument an <see cref="IAlfaLicenseCodeHandler"/> receives: it carries the licence
	/// information the handler reads (serial number, environment) and writes back (the product
	/// licence). Inferred from the handler in 093 (LicenseServerManager).
	/// </summary>
	public class AlfaLicenseCodeMethodArg
	{
		/// <summary>The licence information passed in and returned; never null.</summary>
		public AlfaLicenseInfo Info { get; set; } = new AlfaLicenseInfo();
	}
}
