using System.IO;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaRunTimeEnv
	{
		/// <summary>
		/// The virtual path of a gallery icon of the small type (the type callers mean when they
		/// give none).
		/// </summary>
		public static string GetGalleryIconFullPath(string anIconName)
		{
			return GetGalleryIconFullPath(anIconName, AlfaIconType.Small);
		}

		/// <summary>
		/// The physical path of the "Download" folder under the temporary folder, where files
		/// offered for download are written.
		/// </summary>
		public static string TmpPhysicalPathFileDownload
		{
			get
			{
				return Path.Combine(TmpPhysicalPath, "Download");
			}
		}

		/// <summary>
		/// Whether the web pages load the Skype SDK scripts (the web application sets it at its start
		/// from the model source's Skype settings).
		/// </summary>
		public static bool UseSkypeSDK { get; set; }
	}
}
