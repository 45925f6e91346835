using System.IO;
using System.Reflection;

namespace QuanoLix
{
	/// <summary>
	/// Hands the Aspose licence file to the Aspose components: the "Aspose.Total.lic" resource of
	/// this assembly, else that file beside the application. Where neither is installed the stream
	/// is empty, so no licence is set.
	/// </summary>
	public static class AsposeLicense
	{
		private const string LicenseFileName = "Aspose.Total.lic";

		public static Stream GetStream()
		{
			Assembly assembly = typeof(AsposeLicense).Assembly;
			foreach (string name in assembly.GetManifestResourceNames())
			{
				if (name.EndsWith(LicenseFileName))
					return assembly.GetManifestResourceStream(name);
			}
			string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, LicenseFileName);
			if (File.Exists(path))
				return File.OpenRead(path);
			return new MemoryStream();
		}
	}
}
