using MibeNor;
using AlfaCore.Infrastructure;
using System;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Extensions.FileProviders;
using QuanoLix.Cryptography;
using MibeNor.ResourceProviders;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// Exposes a stored content file under the user-declared path that was kept in the metadata
	/// file.
	/// </summary>
	internal class FileSystemUploadDownloadFileInfo : IFileInfo
	{
		private readonly FileInfo _info;
		private readonly string _declaredFilePath;
		
		public FileSystemUploadDownloadFileInfo(FileInfo info, string declaredFilePath)
		{
			_info = info;
			_declaredFilePath = declaredFilePath;
		}

		public bool Exists
		{
			get { return _info.Exists; }
		}

		public long Length
		{
			get { return _info.Length; }
		}

		public string PhysicalPath
		{
			get { return _info.FullName; }
		}

		public string Name
		{
			get { return _declaredFilePath; }
		}

		public DateTimeOffset LastModified
		{
			get { return _info.LastWriteTimeUtc; }
		}

		public bool IsDirectory
		{
			get { return false; }
		}

		public Stream CreateReadStream()
		{
			int BufferSize = 1;

			// FileShare.ReadWrite lets a download read while an upload is still writing. A buffer
			// size of 1 turns off FileStream's own buffering.
			return new FileStream(PhysicalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, BufferSize, FileOptions.Asynchronous | FileOptions.SequentialScan);
		}

	}

	/// <summary>
	/// Each file ID maps to two files in a per-instance temp folder: ID.meta holds the declared
	/// path and ID.cont holds the bytes.
	/// </summary>
	internal class FileSystemUploadDownloadFileStorageProvider : IUploadDownloadFileStorageProvider
	{
		private readonly IRuntimePathManager _runtimePathManager;
		private const string metadataFileExtension = ".meta";
		private const string contentFileExtension = ".cont";
		private readonly string _storageFolderName;

		public FileSystemUploadDownloadFileStorageProvider(IRuntimePathManager runtimePathManager)
		{
			_runtimePathManager = runtimePathManager;
			// A random folder for each provider instance, so files written by another instance or
			// an earlier run are not found.
			_storageFolderName = Base36Utility.CreateBase36Guid();
		}

		public IFileInfo GetFileInfo(string fileId)
		{
			if(String.IsNullOrEmpty(fileId))
			{
				throw new ArgumentException("File ID can not be null or empty.", nameof(fileId));
			}
			
			string filePathBase = GetFilePathBase(fileId);
			string metadataPath = filePathBase + metadataFileExtension;
			if (!File.Exists(metadataPath))
			{
				// Existence is decided by the metadata file alone; the content file may not exist
				// yet.
				return new NotFoundFileInfo(fileId);
			}

			string declaredFilePath = File.ReadAllText(metadataPath);
			return new FileSystemUploadDownloadFileInfo(new FileInfo(filePathBase + contentFileExtension), declaredFilePath);
		}

		public Stream CreateReadStream(string fileId)
		{
			IFileInfo fileInfo = GetFileInfo(fileId);
			return fileInfo.CreateReadStream();
		}

		private string GetFilePathBase(string fileId)
		{
			string storageFolder = Path.GetFullPath(Path.Combine(_runtimePathManager.GetTempFolderPhysicalPath(), _storageFolderName));
			// The trailing separator stops a sibling such as "abc2" from passing as a prefix match
			// for folder "abc".
			string storageFolderPrefix = Path.TrimEndingDirectorySeparator(storageFolder) + Path.DirectorySeparatorChar;
			string filePathBase = Path.GetFullPath(Path.Combine(storageFolder, fileId));

			// Rejects IDs such as "../x" or absolute paths that resolve outside the folder, and
			// IDs that resolve to the folder itself.
			if (!filePathBase.StartsWith(storageFolderPrefix, StringComparison.Ordinal) || filePathBase.Length == storageFolderPrefix.Length)
			{
				throw new ArgumentException("File ID is not valid.", nameof(fileId));
			}

			return filePathBase;
		}

		private async Task WriteMetadata(string storagePathBase, string declaredFilePath)
		{
			await File.WriteAllTextAsync(storagePathBase + metadataFileExtension, declaredFilePath);
		}

		private void EnsureStorageFolder()
		{
			string storageFolder = Path.Combine(_runtimePathManager.GetTempFolderPhysicalPath(), _storageFolderName);

			if(!Directory.Exists(storageFolder))
			{
				Directory.CreateDirectory(storageFolder);
			}
		}

		// For the "unified" upload/download WP this is created when the initial POST comes in and we know the incoming file path.
		public async Task<string> CreateFileStorage(string declaredFilePath)
		{
			EnsureStorageFolder();
			string token = Base36Utility.CreateBase36Guid();
			// The token is generated here, so it always resolves inside the storage folder.
			string filePathBase = GetFilePathBase(token);
			await WriteMetadata(filePathBase, declaredFilePath);
			return token;
		}

		public async Task CreateFileStorageForChunkUpload(string declaredFilePath, string fileId)
		{
			EnsureStorageFolder();
			string filePathBase = GetFilePathBase(fileId);
			await WriteMetadata(filePathBase, declaredFilePath);
		}

		public async Task<bool> RemoveFileAsync(string fileId)
		{
			if (String.IsNullOrEmpty(fileId))
			{
				throw new ArgumentException("File ID can not be null or empty.", nameof(fileId));
			}

			string filePathBase = GetFilePathBase(fileId);
			return await RemoveFileImpl(filePathBase);
		}

		public async Task<bool> RemoveFileAsync(IFileInfo fileInfo)
		{
			string fileExtension = Path.GetExtension(fileInfo.PhysicalPath);
			// Strips the extension: ".../id.cont" becomes ".../id", and both companion files are
			// then removed.
			string filePathBase = fileInfo.PhysicalPath[0..^fileExtension.Length];

			return await RemoveFileImpl(filePathBase);
		}

		private async Task<bool> RemoveFileImpl(string filePathBase)
		{
			FileInfo contentFileInfo = new FileInfo(filePathBase + contentFileExtension);
			FileInfo metaDataFileInfo = new FileInfo(filePathBase + metadataFileExtension);

			// With no content file, the metadata file is left in place and false is returned.
			if (!contentFileInfo.Exists)
			{
				return false;
			}

			// This section is to address dealing with temp file characteristics like read sharing mode etc..
			// Ideally we should stop writing the stream after download is completed/aborted, close the handle (possibly by dispose) and then delete..
			// If this doesn't work, apply a delay and retry once (e.g. virus checking happening or scanning locked the file or about to lock it) before giving up.
			// If 2nd attempt fails, we give up because these files are cleaned on a session change anyways.
			bool bRetry = true;
			while (true)
			{
				try
				{
					// Metadata is deleted first; if the content delete then fails, the retry finds
					// the metadata already gone and still succeeds.
					metaDataFileInfo.Delete();
					contentFileInfo.Delete();
					return true;
				}
				catch
				{
					if (!bRetry)
						return false;
					else
					{
						bRetry = false;
						// Restrict the time to a second - no point in retrying "longer" if the locker is actively using the file.
						await Task.Delay(TimeSpan.FromSeconds(1));
					}
				}
			}
		}
		
		public Stream CreateWriteStream(string fileId)
		{
			// Create truncates, so writing the same ID again replaces the previous content.
			return new FileStream(GetFilePathBase(fileId) + contentFileExtension, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);
		}

		public Stream CreateWriteStreamForChunkUpload(string fileId)
		{
			// Append allows each chunk to add to the file; chunks must arrive in order.
			return new FileStream(GetFilePathBase(fileId) + contentFileExtension, FileMode.Append, FileAccess.Write, FileShare.Read, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);
		}
	}
}
