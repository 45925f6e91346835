using System;
using System.IO;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The file extensions that may be uploaded and downloaded, read from the XML object
	/// "FileExtensionLists" (see DownloadManager.GetFileExtensionList). The lists are the XML
	/// attributes WhiteList, ModuleWhiteList and BlackList, each a list of extensions separated by
	/// ',' or ';' (".pdf;.docx" or "pdf,docx"). When WhiteListEnabled is true, only the extensions
	/// of WhiteList (and, for module files, of ModuleWhiteList) are allowed; otherwise every
	/// extension but those of BlackList is.
	/// </summary>
	[XmlRoot("FileExtensionLists")]
	public class FileExtensionLists
	{
		private static readonly char[] separators = new char[] { ',', ';' };

		/// <summary>
		/// Whether WhiteList decides. False by default, so a missing definition allows every
		/// extension that BlackList does not name.
		/// </summary>
		[XmlAttribute]
		public bool WhiteListEnabled { get; set; }

		[XmlAttribute]
		public string WhiteList { get; set; } = "";

		/// <summary>
		/// Extensions allowed in addition to WhiteList for files that belong to a module (a call
		/// that passes a module file extension).
		/// </summary>
		[XmlAttribute]
		public string ModuleWhiteList { get; set; } = "";

		[XmlAttribute]
		public string BlackList { get; set; } = "";

		/// <summary>
		/// Whether a file of this name (or this extension alone, ".pdf") may be uploaded or
		/// downloaded. moduleFileExt is the extension of the module file the file belongs to, or
		/// null when it belongs to none.
		/// </summary>
		public bool IsExtensionAllowed(string aFileName, string moduleFileExt = null)
		{
			string ext = NormalizeExtension(Path.GetExtension(aFileName ?? ""));
			if (WhiteListEnabled)
			{
				if (Contains(WhiteList, ext))
					return true;
				return moduleFileExt != null && Contains(ModuleWhiteList, ext);
			}
			return !Contains(BlackList, ext);
		}

		/// <summary>
		/// Throws when the extension of the file is not allowed (see IsExtensionAllowed).
		/// </summary>
		public void CheckFileExtention(string aFileName, string moduleFileExt = null)
		{
			if (!IsExtensionAllowed(aFileName, moduleFileExt))
			{
				throw new AlfaSolutionException(string.Format(Tr.Translate("File type not allowed: {0}. The file extension must be specified in the XML attribute WhiteList/ModuleWhiteList in the XML object FileExtensionLists.  If the WhiteList is not enabled, the file extension must not be specified in the XML attribute BlackList."), Path.GetExtension(aFileName ?? "")));
			}
		}

		/// <summary>
		/// Adds the extension to BlackList unless the list names it already; true when it was added
		/// (the stored definition then needs writing).
		/// </summary>
		public bool AddToBlackList(string anExt)
		{
			string ext = NormalizeExtension(anExt);
			if (ext.Length == 0 || Contains(BlackList, ext))
				return false;
			BlackList = string.IsNullOrWhiteSpace(BlackList) ? ext : BlackList.TrimEnd(';', ',', ' ') + ";" + ext;
			return true;
		}

		private static bool Contains(string aList, string anExt)
		{
			if (string.IsNullOrWhiteSpace(aList))
				return false;
			foreach (string item in aList.Split(separators, StringSplitOptions.RemoveEmptyEntries))
			{
				if (NormalizeExtension(item) == anExt)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Lower case, trimmed, with a leading dot: "PDF" and ".pdf" both give ".pdf". An empty
		/// extension stays empty.
		/// </summary>
		private static string NormalizeExtension(string anExt)
		{
			string ext = (anExt ?? "").Trim().ToLowerInvariant();
			if (ext.Length > 0 && ext[0] != '.')
				ext = "." + ext;
			return ext;
		}
	}
}
