using System;
using System.IO;
using QuanoLix;
using AlfaCore;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;

namespace PrideRen
{
	/// <summary>
	/// Checks on files uploaded through an <see cref="IUploadDownloadFileStorageProvider"/>.
	/// </summary>
	public static class UploadDownloadFileStorageProviderExtensions
	{
		/// <summary>
		/// Reads the uploaded file of the given id as a picture: the file must exist, be no larger
		/// than maxFileSize bytes and hold a picture type that its signature (or, failing that, its
		/// file extension) shows. Returns that type and the file; any failure throws an
		/// AlfaSolutionException with a message for the user.
		/// </summary>
		public static (PicType picType, IFileInfo fileInfo) ValidateAndParsePictureFileDownloadData(this IUploadDownloadFileStorageProvider aProvider, string aFileId, long maxFileSize)
		{
			if (aProvider == null)
				throw new ArgumentNullException(nameof(aProvider));
			if (string.IsNullOrEmpty(aFileId))
				throw new AlfaSolutionException(Tr.Translate("No picture file has been uploaded."));

			IFileInfo fileInfo = aProvider.GetFileInfo(aFileId);
			if (fileInfo == null || !fileInfo.Exists)
				throw new AlfaSolutionException(Tr.Translate("The uploaded picture file could not be found."));

			if (maxFileSize > 0 && fileInfo.Length > maxFileSize)
				throw new AlfaSolutionException(string.Format(Tr.Translate("The picture file is too large. The maximum size is {0} KB."), maxFileSize / 1024));

			// The signature of the content decides; the extension only helps where the signature
			// is not known.
			byte[] head = new byte[512];
			int read = 0;
			using (Stream stream = fileInfo.CreateReadStream())
			{
				int n;
				while (read < head.Length && (n = stream.Read(head, read, head.Length - read)) > 0)
					read += n;
			}
			if (read < head.Length)
				Array.Resize(ref head, read);

			PicType picType = AlfaImage.DetectPicType(head);
			if (picType == PicType.UNKNOWN)
				picType = AlfaImage.ParsePicType(Path.GetExtension(fileInfo.Name ?? ""));
			if (picType == PicType.UNKNOWN)
				throw new AlfaSolutionException(string.Format(Tr.Translate("The file {0} is not a supported picture."), fileInfo.Name));

			return (picType, fileInfo);
		}
	}
}
