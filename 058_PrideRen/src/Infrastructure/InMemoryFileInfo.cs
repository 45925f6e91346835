/*
 * Exposes an icon's image bytes as a file that always exists and has no physical path, so
 * in-memory icons can be served through the file-info interface.
 */
using QuanoLix;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;

namespace PrideRen.Infrastructure
{
	public class InMemoryFileInfo : IFileInfo
	{
#region Fields

		private readonly byte[] _fileContent;

#endregion

		public bool Exists => true;

		public bool IsDirectory => false;

		public DateTimeOffset LastModified
		{
			get;
			init;
		}

		/// <summary>
		/// A null image buffer reports a length of zero.
		/// </summary>
		public long Length => _fileContent?.Length ?? 0;

		public string Name
		{
			get;
			init;
		}

		public string PhysicalPath => null;

		public Stream CreateReadStream()
		{
			return new MemoryStream(_fileContent, false);
		}

		public InMemoryFileInfo(AlfaIcon icon)
		{
			if (icon == null)
			{
				throw new ArgumentNullException(nameof(icon));
			}

			Name = icon.Name;
			_fileContent = icon.ImageBuffer;
			LastModified = icon.TechInfo.TechLastUpdate;
		}
	}
}
