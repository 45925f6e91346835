using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using QuanoLix;

namespace AlfaCore {
	public class AlfaEmbeddedResources {
		/// <summary>
		/// Writes to directory all embedded resources of an assembly with name starting with given prefix.
		/// </summary>
		/// <param name="assembly">Assembly whose resources are to write.</param>
		/// <param name="prefix">Prefix of resources to write.</param>
		/// <param name="directory">Directory that receives resources.</param>
		public static void WriteEmbeddedResources(Assembly assembly, string prefix, string directory) {
			if (!Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}
			string[] resources = assembly.GetManifestResourceNames();
			for (int i = 0; i < resources.Length; ++i) {
				string name = resources[i];
				if (name.StartsWith(prefix)) {
					try {
						WriteEmbeddedResource(assembly, name, directory, name.Substring(prefix.Length + 1));
					}
					catch (Exception) {
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Writes an embedded resource to directory.
		/// </summary>
		/// <param name="assembly">Assembly that containes resource content.</param>
		/// <param name="name">Name of resource in assembly.</param>
		/// <param name="directory">Directory that receive the resource.</param>
		/// <param name="filename">Filename de destination.</param>
		public static void WriteEmbeddedResource(Assembly assembly, string name, string directory, string filename) {
			if (!Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}
			string filePath = Path.Combine(directory, filename);
			WriteEmbeddedResource(assembly, name, filePath);
		}

		/// <summary>
		/// Writes an embedded resource to filePath file.
		/// </summary>
		/// <param name="assembly">Assembly that contains resource.</param>
		/// <param name="name">Name of resource in assembly.</param>
		/// <param name="filePath">Path to target file.</param>
		public static void WriteEmbeddedResource(Assembly assembly, string name, string filePath) {
			// Copies in 512-byte chunks. The target file is created before the resource is looked
			// up, so a missing resource closes it and throws AlfaCoreException.
			byte[] buffer = new byte[512];
			int nRead = 0;
			Stream rdr = assembly.GetManifestResourceStream(name);
			Stream wrt;
			try {
				wrt = File.Open(filePath, FileMode.Create);
			}
			catch {
				if (rdr != null) rdr.Close();
				throw;
			}
			if (rdr == null && wrt != null) {
				wrt.Close();
				throw new AlfaCoreException(string.Format(Tr.Translate("Resource {0} has not been found."), name));
			}
			try {
				while ((nRead = rdr.Read(buffer, 0, 512)) > 0) {
					wrt.Write(buffer, 0, nRead);
				}
			}
			finally {
				wrt.Close();
				rdr.Close();
			}
		}

		/// <summary>
		/// Gets a resource as text.
		/// </summary>
		/// <param name="assembly">Assembly that contains resources.</param>
		/// <param name="name">Resource name.</param>
		public static string GetEmbeddedResourceAsText(Assembly assembly, string name) {
			// A missing resource gives an empty string, not null. The content is read as UTF-8.
			Stream rdr = assembly.GetManifestResourceStream(name);
			if (rdr == null) return "";
			rdr.Position = 0;
			StreamReader txr = new StreamReader(rdr, System.Text.Encoding.UTF8);
			string sValue = txr.ReadToEnd();
			rdr.Close();
			return sValue;
		}

		/// <summary>
		/// Gets a resource as stream.
		/// </summary>
		/// <param name="assembly">Assembly that contains resources.</param>
		/// <param name="name">Resource name.</param>
		public static Stream GetEmbeddedResourceAsStream(Assembly assembly, string name) {
			Stream rdr = assembly.GetManifestResourceStream(name);
			// Returns null when the resource is missing; otherwise the caller owns the stream and
			// must close it.
			if (rdr == null) return null;
			rdr.Position = 0;
			return rdr;
		}

		/// <summary>
		/// Gets a resource as a bitmap.
		/// </summary>
		/// <param name="assembly">Assembly contaning resources.</param>
		/// <param name="name">Resource name</param>
		public static Image GetEmbeddedResourceAsImage(Assembly assembly, string name) {
			// Returns null when the resource is missing.
			Stream rdr = assembly.GetManifestResourceStream(name);
			if (rdr == null) return null;
			Image img;
			using (Image src = Image.FromStream(rdr)) {
				img = new Bitmap(src);
			}
			rdr.Close();
			return img;
		}
	}
}
