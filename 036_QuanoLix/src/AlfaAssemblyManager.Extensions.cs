using System;
using System.IO;
using System.Reflection;

namespace QuanoLix
{
	public partial class AlfaAssemblyManager
	{
		/// <summary>
		/// The folder of the extension assemblies (the web application's extDLLsPath); relative to
		/// the application's base directory unless rooted. Empty: no extensions are loaded.
		/// </summary>
		public static string ExtensionAsmPath = "";

		/// <summary>
		/// Loads every assembly of ExtensionAsmPath into this manager, the way the solution
		/// assemblies are loaded at design time (from bytes, so the files are not locked); a file
		/// that fails to load is logged and skipped.
		/// </summary>
		public void LoadExtensionsDlls()
		{
			if (string.IsNullOrWhiteSpace(ExtensionAsmPath))
				return;

			DirectoryInfo di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExtensionAsmPath));
			if (!di.Exists)
				return;

			foreach (FileInfo fi in di.GetFiles("*.dll"))
			{
				try
				{
					Assembly asm = AppDomain.CurrentDomain.Load(LoadFile(fi.FullName));
					if (asm != null)
						AddAssembly(asm);
				}
				catch (Exception ex)
				{
					LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
				}
			}
		}
	}
}
