/*
 * Prepares a stored document for download and returns a storage token for it. A document found by
 * reference or by path has its name checked against the extension lists loaded from the
 * "FileExtensionLists" definition. Its content is then written into a slot created by the
 * registered upload/download storage provider. Names with an executable-type extension cannot be
 * opened, and for other operations they are first copied to a temporary file and zipped into the
 * slot. The token is added to the model source's token list only after the content has been
 * written. A separate helper replaces characters in a file name with underscores for use on the
 * web.
 */
using System;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

using QuanoLix;
using ObdaLix;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using System.Xml.Serialization;

namespace AlfaCore
{
	public class DownloadManager
	{
		public const String DownloadDir = "Download";

		/// <summary>
		/// Entries include the leading dot and are lower case, because lookups use the lower-cased
		/// result of Path.GetExtension.
		/// </summary>
		public static AlfaStrArray ExecutableFiles = new AlfaStrArray(".com,.bat,.exe,.ad,.adprototype,.asp,.asax,.ascx,.ashx,.asmx,.aspx,.axd,.browser,.cd,.compiled," +
			".config,.cs,.csproj,.dd,.exclude,.java,.jsl,.ldb,.ldd,.lddprototype,.ldf,.licx,.master,.mdb,.mdf,.msgx,.refresh,.rem,.resources,.resx,.sd,.sdm,.sdmdocument,.sitemap," +
			".skin,.soap,.svc,.vb,.vbproj,.vjsproj,.vsdisco,.webinfo,.cshtm,.cshtml,.vbhtm,.vbhtml", ",");

		public static bool IsExecutableFile(String aFileName)
		{
			String fileExt = Path.GetExtension(aFileName);
			// A name with no extension, such as "README", returns false; "Setup.EXE" yields
			// ".EXE", which is lowered to ".exe" and matches.
			return !String.IsNullOrEmpty(fileExt) && ExecutableFiles.Contains(fileExt.ToLower());
		}

		public static String DownloadIDocumentByReference(AlfaModelSource aMS, AlfaReference aDocRef, IDocOperation anOper,
													ref String anImage,
													String moduleFileExt = null)
		{
			DocNodeInfo di = aMS.DocManager.FindDocumentByReference(aDocRef);
			if (di == null)
			{
				throw new AlfaSolutionException(Tr.Translate("Document does not exist."));
			}

			return DownloadIDocument(aMS, di, anOper, ref anImage, moduleFileExt);
		}

		public static String DownloadIDocumentByPath(AlfaModelSource aMS, String aDocPath, IDocOperation anOper,
													ref String anImage)
		{
			DocNodeInfo di = aMS.DocManager.FindDocumentByPath(aDocPath);
			if (di == null)
			{
				throw new AlfaSolutionException(Tr.Translate("Document does not exist."));
			}

			return DownloadIDocument(aMS, di, anOper, ref anImage);
		}

		private static String DownloadIDocument(AlfaModelSource aMS, DocNodeInfo di, IDocOperation anOper,
													ref String anImage,
													String moduleFileExt = null)
		{
			// The extension lists are read again from the view definitions on every download.
			AlfaCore.FileExtensionLists errorMessage = GetFileExtensionList(aMS);
			errorMessage.CheckFileExtention(di.Name, moduleFileExt);

			// Only the Open operation is rejected here; other operations on executable-type files
			// continue and receive a zipped copy below.
			if (anOper == IDocOperation.Open && IsExecutableFile(di.Name))
			{
				throw new AlfaSolutionException(Tr.Translate("The file may not be opened."));
			}

			IUploadDownloadFileStorageProvider storageProvider = aMS.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();

			// Result blocks synchronously until the provider has created the slot for this name.
			String token = storageProvider.CreateFileStorage(di.Name).Result;
			if (IsExecutableFile(di.Name))
			{
				String tmpPhysDir = AlfaRunTimeEnv.TmpPhysicalPath;

				// A GUID-based temporary name keeps the extension and stops concurrent downloads
				// of documents with the same name from colliding.
				String tmpFileName = AlfaGuid.New() + Path.GetExtension(di.Name);
				String tmpPhysFilePath = Path.Combine(tmpPhysDir, tmpFileName);

				try
				{
					aMS.DocManager.DownloadDocument(di, tmpPhysFilePath);
					using (Stream stream = storageProvider.CreateWriteStream(token))
					{
						ZipUtils.CompressFileToStream(tmpPhysFilePath, di.Name, stream);
					}
				}
				finally
				{
					// The temporary file is removed whether the download or the compression
					// succeeded or threw.
					File.Delete(tmpPhysFilePath);
				}

				// For example, "setup.exe" becomes "setup.zip", while the entry inside the archive
				// keeps the name "setup.exe".
				anImage = Path.GetFileNameWithoutExtension(di.Name) + ".zip";

				aMS.UploadDownloadStorageTokens.Add(token);

				return token;
			}

			anImage = di.Name;
			using (Stream stream = storageProvider.CreateWriteStream(token))
			{
				aMS.DocManager.DownloadDocument(di, stream);
			}

			aMS.UploadDownloadStorageTokens.Add(token);

			return token;
		}

		// Regex to replace characters with patterns[;/?:@&=+,<>#%{}|\^[]]` ] with replacement strings "_"
		private static readonly Regex _pattern = new Regex(@"[;/\?:@\&\=\+\,\<\>\#%\{\}|\\\^\[\]` ]", RegexOptions.Compiled);
		/// <summary>
		/// Each matched character becomes one underscore, so "a b#c.txt" becomes "a_b_c.txt".
		/// </summary>
		public static String VetFileNameForWeb(String aFileName)
		{
			return _pattern.Replace(aFileName, "_"); ;
		}

		public static AlfaCore.FileExtensionLists GetFileExtensionList(AlfaModelSource ms)
		{
			// A missing definition or blank XML gives a default-constructed list instead of an
			// error.
			String xDef = ((AlfaObjectDef)ms.ViewManager.GetXmlObjectDef("FileExtensionLists"))?.XmlDef;
			if (string.IsNullOrWhiteSpace(xDef))
			{
				return new AlfaCore.FileExtensionLists();
			}

			try
			{
				XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(AlfaCore.FileExtensionLists));
				using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xDef)))
				{
					return (AlfaCore.FileExtensionLists)x.Deserialize(stream);
				}
			}
			catch (Exception ex)
			{
				// Malformed XML is logged and replaced by a default list, so a bad definition does
				// not stop the download.
				LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
				return new AlfaCore.FileExtensionLists();
			}
		}
	}
}
