using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// An icon (or stored picture) of the model: its name, its kind (small, large, free,
	/// original ...), the encoded picture bytes with their file extension, and the technical info.
	/// The decoded Image is built lazily from the bytes and rebuilt when the bytes change.
	/// </summary>
	public class AlfaIcon : AlfaObjectDef, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
	{
		public const string XMLTAG = "Icon";

		private AlfaIconType iconType = AlfaIconType.Small;
		private byte[] imageBuffer = new byte[0];
		private string fileExtension = "";
		private Image image;
		private IxviDexInfo techInfo = new IxviDexInfo();

		public AlfaIcon()
		{
		}

		public AlfaIcon(string aName, AlfaIconType anIconType, byte[] anImageBuffer)
		{
			name = aName ?? "";
			iconType = anIconType;
			ImageBuffer = anImageBuffer;
		}

		/// <summary>
		/// Format in which gallery icons are stored.
		/// </summary>
		public static ImageFormat GalleryIconFileFormat
		{
			get { return ImageFormat.Png; }
		}

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public AlfaIconType IconType
		{
			get { return iconType; }
			set { iconType = value; }
		}

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
		}

		/// <summary>
		/// The encoded picture as stored. Setting it drops the decoded Image and takes the file
		/// extension from the bytes' header when they show one.
		/// </summary>
		public byte[] ImageBuffer
		{
			get { return imageBuffer; }
			set
			{
				imageBuffer = value ?? new byte[0];
				ReleaseImage();
				string ext = new AlfaImage(name, imageBuffer).GetFileExtension();
				if (!string.IsNullOrEmpty(ext))
					fileExtension = ext;
			}
		}

		/// <summary>
		/// The extension (with the dot) of the stored picture, ".png" when nothing else is known.
		/// </summary>
		public string FileExtension
		{
			get { return string.IsNullOrEmpty(fileExtension) ? ".png" : fileExtension; }
			set { fileExtension = value ?? ""; }
		}

		/// <summary>
		/// The decoded picture, or null when there are no bytes or they are no picture. It is a
		/// copy independent of any stream, owned by the icon.
		/// </summary>
		public Image Image
		{
			get
			{
				if (image == null && imageBuffer.Length > 0)
				{
					try
					{
						using (MemoryStream stream = new MemoryStream(imageBuffer, false))
						using (Image decoded = Image.FromStream(stream))
						{
							image = new Bitmap(decoded);
						}
					}
					catch (ArgumentException)
					{
						image = null;
					}
				}
				return image;
			}
		}

		/// <summary>
		/// Replaces the picture by the whole content of the stream (read from its start) and marks
		/// the icon changed.
		/// </summary>
		public void SetImage(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException(nameof(aStream));
			if (aStream.CanSeek)
				aStream.Position = 0;
			using (MemoryStream copy = new MemoryStream())
			{
				aStream.CopyTo(copy);
				ImageBuffer = copy.ToArray();
			}
			bChanged = true;
		}

		/// <summary>
		/// The format an icon file is written in: the one its file name's extension names; without
		/// a known extension, the gallery format for gallery icons (small, large, free) and PNG
		/// for the others.
		/// </summary>
		public static ImageFormat GetIconFileFormat(AlfaIconType anIconType, string aFileName)
		{
			string ext = (Path.GetExtension(aFileName ?? "") ?? "").ToLowerInvariant();
			switch (ext)
			{
				case ".png": return ImageFormat.Png;
				case ".gif": return ImageFormat.Gif;
				case ".jpg":
				case ".jpeg": return ImageFormat.Jpeg;
				case ".bmp": return ImageFormat.Bmp;
				case ".ico": return ImageFormat.Icon;
				case ".tif":
				case ".tiff": return ImageFormat.Tiff;
			}
			switch (anIconType)
			{
				case AlfaIconType.Small:
				case AlfaIconType.Large:
				case AlfaIconType.Free:
					return GalleryIconFileFormat;
				default:
					return ImageFormat.Png;
			}
		}

		/// <summary>
		/// Attributes Name, IconType and FileExtension; children IxviDexInfo and Image (the bytes
		/// in base64).
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			string ext = null;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "IconType")
				{
					AlfaIconType t;
					if (Enum.TryParse(reader.Value, out t))
						iconType = t;
				}
				else if (reader.Name == "FileExtension")
					ext = reader.Value;
			}
			reader.MoveToElement();
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == IxviDexInfo.XMLTAG)
							techInfo.ReadXml(reader);
						else if (reader.Name == "Image")
							ImageBuffer = Convert.FromBase64String(reader.ReadElementContentAsString());
					}
					else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
						break;
				}
			}
			if (!string.IsNullOrEmpty(ext))
				fileExtension = ext;
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("IconType", iconType.ToString());
			xmlWriter.WriteAttributeString("FileExtension", FileExtension);
			techInfo.WriteXml(xmlWriter);
			xmlWriter.WriteStartElement("Image");
			xmlWriter.WriteString(Convert.ToBase64String(imageBuffer));
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		private void ReleaseImage()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}

		public void Dispose()
		{
			ReleaseImage();
		}

		public override string ToString()
		{
			return name;
		}
	}
}
