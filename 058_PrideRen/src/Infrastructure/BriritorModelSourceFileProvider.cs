using System;
using System.IO;
using System.Linq;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// Serves the model source runtime files of the presentation session service's runtime folder
	/// (runtimeFolderPhysicalPath), as the runtime path manager names them: a path is
	/// "/root/sub/path", whose first segment is the runtime files' virtual root
	/// (runtimeFilesVirtualRoot, e.g. "/Runtime/tmp/x.png" is the temp file a picture control
	/// shows); ".." is rejected.
	/// </summary>
	public class BriritorModelSourceFileProvider : IBriritorModelSourceFileProvider
	{
		private readonly IOptions<BriritorPresentationSessionServiceOptions> _options;

		public BriritorModelSourceFileProvider(IOptions<BriritorPresentationSessionServiceOptions> options)
		{
			_options = options;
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
				|| !string.Equals(_options.Value.runtimeFilesVirtualRoot, pathParts[0], StringComparison.OrdinalIgnoreCase)
				|| pathParts.Any(p => "..".Equals(p)))
			{
				return new NotFoundFileInfo(subpath);
			}
			string[] runtimeSubPath = pathParts.Skip(1).Where(p => p.Length > 0).ToArray();
			if (runtimeSubPath.Length == 0)
			{
				return new NotFoundFileInfo(subpath);
			}
			var fi = new FileInfo(Path.Combine(_options.Value.runtimeFolderPhysicalPath, Path.Combine(runtimeSubPath)));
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
