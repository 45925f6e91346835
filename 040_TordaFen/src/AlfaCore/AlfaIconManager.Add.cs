using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaIconManager
	{
		/// <summary>
		/// The name itself when no icon of the type has it, else the name followed by the first
		/// number from 1 that none has ("Logo1", "Logo2" ...).
		/// </summary>
		public string GetUniqueName(string aName, AlfaIconType anIconType)
		{
			if (GetIcon(aName, anIconType) == null)
				return aName;
			int i = 1;
			while (GetIcon(aName + i, anIconType) != null)
				i++;
			return aName + i;
		}

		/// <summary>
		/// Creates an icon of the type from a picture file's content (its bytes, or a loaded image,
		/// which is stored as PNG) with the extension its bytes show (else the file's) and the accessibility, marks it changed
		/// when bChanged (to be saved) and adds it, replacing one of the same name and type.
		/// </summary>
		public AlfaIcon AddIcon(string aName, string aFileName, object anImage, AlfaIconType anIconType, bool bChanged, AlfaAccessibility anAccessibility = AlfaAccessibility.Private)
		{
			byte[] buffer = anImage as byte[];
			if (buffer == null && anImage is Image)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					((Image)anImage).Save(stream, ImageFormat.Png);
					buffer = stream.ToArray();
				}
			}
			AlfaIcon icon = new AlfaIcon(aName, anIconType, buffer ?? new byte[0]);
			if (icon.FileExtension == "")
				icon.FileExtension = Path.GetExtension(aFileName);
			icon.Accessibility = anAccessibility;
			icon.Changed = bChanged;
			AddIcon(icon);
			return icon;
		}
	}
}
