/*
 * Declares storage for uploaded and downloaded files addressed by string file ids. Creation and
 * write streams come in plain and chunked-upload forms, alongside reading, IFileInfo lookup, and
 * removal by id or by IFileInfo.
 */
using System.IO;
using System.Threading.Tasks;

using Microsoft.Extensions.FileProviders;

namespace MibeNor.ResourceProviders
{
	public interface IUploadDownloadFileStorageProvider
	{
		Task<string> CreateFileStorage(string declaredFilePath);

		Task CreateFileStorageForChunkUpload(string declaredFilePath, string fileId);

		Stream CreateWriteStream(string fileId);

		Stream CreateWriteStreamForChunkUpload(string fileId);

		Stream CreateReadStream(string fileId);

		IFileInfo GetFileInfo(string fileId);

		Task<bool> RemoveFileAsync(string fileId);

		Task<bool> RemoveFileAsync(IFileInfo fileInfo);
	}
}
