using System;
using System.IO;
using System.Linq;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// Serves the model source runtime files below a runtime folder in the temp directory. A path
	/// is "/root/sub/path": the first segment must name the runtime root; ".." is rejected.
	/// Inferred from the native provider of the presentation interface and the static files setup.
	/// </summary>
	public class BriritorModelSourceFileProvider : IBriritorModelSourceFileProvider
	{
		private readonly string _runtimeRoot;

		public BriritorModelSourceFileProvider()
		{
			_runtimeRoot = Path.Combine(Path.GetTempPath(), "briritorWebTemp");
			Directory.CreateDirectory(_runtimeRoot);
		}

		public IFileInfo GetFileInfo(string subpath)
		{
			if (string.IsNullOrEmpty(subpath))
			{
				return new NotFoundFileInfo(subpath);
			}
			string path = subpath.TrimStart('/');
			string[] pathParts = path.Split('/');
			if (pathParts.Length < 2
				|| !string.Equals(Path.GetFileName(_runtimeRoot), pathParts[0], StringComparison.OrdinalIgnoreCase) && !string.Equals(_runtimeRoot, pathParts[0], StringComparison.OrdinalIgnoreCase)
				|| pathParts.Any(p => "..".Equals(p)))
			{
				return new NotFoundFileInfo(subpath);
			}
			string[] runtimeSubPath = pathParts.Skip(1).Where(p => p.Length > 0).ToArray();
			if (runtimeSubPath.Length == 0)
			{
				return new NotFoundFileInfo(subpath);
			}
			var fi = new FileInfo(Path.Combine(_runtimeRoot, Path.Combine(runtimeSubPath)));
			return fi.Exists ? new PhysicalFileInfo(fi) : (IFileInfo)new NotFoundFileInfo(subpath);
		}

		public IDirectoryContents GetDirectoryContents(string subpath)
		{
			// Directory listing is not offered.
			return NotFoundDirectoryContents.Singleton;
		}

		public IChangeToken Watch(string filter)
		{
			return NullChangeToken.Singleton;
		}
	}
}
