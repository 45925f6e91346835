using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml
{
	public sealed class AssemblyInfo : QuaneniaSoftware.Products.AssemblyInfo
	{
		private static AssemblyInfo instance;
		private AssemblyInfo()
		{
		}
		public static AssemblyInfo Instance
		{
			get
			{
				if (AssemblyInfo.instance == null)
				{
					AssemblyInfo.instance = new AssemblyInfo();
				}
				return AssemblyInfo.instance;
			}
		}
		public override AssemblyLicenseType LicenseType
		{
			get
			{
				return AssemblyLicenseType.Advanced;
			}
		}
		public override AssemblyPlatform Platform
		{
			get
			{
				return AssemblyPlatform.WinForms;
			}
		}
		public sealed override string ProductCode
		{
			get
			{
				return StringResolver.hBG(2120);
			}
		}
		public sealed override int ProductId
		{
			get
			{
				return 4096;
			}
		}
	}
}
