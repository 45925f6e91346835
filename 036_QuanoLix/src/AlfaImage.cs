using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Microsoft.Extensions.FileProviders;

namespace QuanoLix
{
    /// <summary>
    /// A picture held as its encoded bytes (the datum of a picture value), with its name, size in
    /// pixels and picture type. The bytes are kept exactly as they were given, so a picture is
    /// written out again in its original encoding. GuidKey is a run-time key only (the picture
    /// cache sets it) and is neither copied to the buffer or stream nor compared.
    /// </summary>
    public class AlfaImage
    {
        private string name = "";
        private byte[] bytes = new byte[0];
        private int width;
        private int height;
        private PicType subType = PicType.UNKNOWN;

        public AlfaImage()
        {
        }

        /// <summary>
        /// Copies the other picture; the bytes are copied too, so the two pictures are independent.
        /// </summary>
        public AlfaImage(AlfaImage anImage)
        {
            if (anImage == null) return;
            name = anImage.name;
            bytes = (byte[])anImage.bytes.Clone();
            width = anImage.width;
            height = anImage.height;
            subType = anImage.subType;
            GuidKey = anImage.GuidKey;
        }

        /// <summary>
        /// Takes the bytes as they are (no copy); type and size are read from the bytes' header.
        /// </summary>
        public AlfaImage(string aName, byte[] aBytes)
        {
            name = aName ?? "";
            Bytes = aBytes;
        }

        /// <summary>
        /// Reads the whole file (an uploaded picture) into the picture; the file's name becomes the
        /// picture's name.
        /// </summary>
        public AlfaImage(IFileInfo aFile)
        {
            if (aFile == null) throw new ArgumentNullException(nameof(aFile));
            name = aFile.Name ?? "";
            using (Stream stream = aFile.CreateReadStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Bytes = ms.ToArray();
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>
        /// The encoded picture. Setting it reads the type (while it is UNKNOWN) and the size from
        /// the header of a PNG, GIF, BMP or JPEG; for other encodings the size stays as it was.
        /// </summary>
        public byte[] Bytes
        {
            get { return bytes; }
            set
            {
                bytes = value ?? new byte[0];
                if (subType == PicType.UNKNOWN)
                    subType = DetectPicType(bytes);
                int w, h;
                if (TryReadSize(bytes, out w, out h))
                {
                    width = w;
                    height = h;
                }
            }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public PicType SubType
        {
            get { return subType; }
            set { subType = value; }
        }

        /// <summary>
        /// Run-time key of the picture (e.g. the cache key of PictureFactory); "" or null when none.
        /// </summary>
        public string GuidKey { get; set; }

        /// <summary>
        /// The file extension (with the dot) of the picture's type; for an unknown type the one the
        /// bytes show, else the one of the name, else "".
        /// </summary>
        public string GetFileExtension()
        {
            string ext = GetFileExtension(subType);
            if (ext.Length > 0) return ext;
            ext = GetFileExtension(DetectPicType(bytes));
            if (ext.Length > 0) return ext;
            string nameExt = Path.GetExtension(name ?? "");
            return nameExt ?? "";
        }

        /// <summary>
        /// The MIME type of the picture's type, else of the type its bytes show;
        /// "application/octet-stream" when neither is known.
        /// </summary>
        public string MimeType
        {
            get
            {
                return GetMimeType(subType) ?? GetMimeType(DetectPicType(bytes)) ?? "application/octet-stream";
            }
        }

        private static string GetMimeType(PicType aType)
        {
            switch (aType)
            {
                case PicType.BMP: return "image/bmp";
                case PicType.GIF: return "image/gif";
                case PicType.JPEG: return "image/jpeg";
                case PicType.PNG: return "image/png";
                case PicType.TIFF: return "image/tiff";
                case PicType.EMF: return "image/emf";
                case PicType.SVG: return "image/svg+xml";
                default: return null;
            }
        }

        public static string GetFileExtension(PicType aType)
        {
            switch (aType)
            {
                case PicType.BMP: return ".bmp";
                case PicType.GIF: return ".gif";
                case PicType.JPEG: return ".jpg";
                case PicType.PNG: return ".png";
                case PicType.TIFF: return ".tif";
                case PicType.EMF: return ".emf";
                case PicType.SVG: return ".svg";
                default: return "";
            }
        }

        #region Buffer and stream

        /// <summary>
        /// Layout: name, type (byte), width, height, byte count, bytes. PutIntoBuffer writes the same.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            name = aBuffer.GetString();
            subType = (PicType)aBuffer.GetByte();
            width = aBuffer.GetInt();
            height = aBuffer.GetInt();
            int count = aBuffer.GetInt();
            bytes = count > 0 ? aBuffer.GetBytes(count) : new byte[0];
        }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(name ?? "");
            aBuffer.Put((byte)subType);
            aBuffer.Put(width);
            aBuffer.Put(height);
            aBuffer.Put(bytes.Length);
            if (bytes.Length > 0) aBuffer.Put(bytes);
        }

        /// <summary>
        /// Same layout as GetFromBuffer, read with the BinaryReader's own string format.
        /// </summary>
        public void GetFromStream(BinaryReader aReader)
        {
            name = aReader.ReadString();
            subType = (PicType)aReader.ReadByte();
            width = aReader.ReadInt32();
            height = aReader.ReadInt32();
            int count = aReader.ReadInt32();
            bytes = count > 0 ? aReader.ReadBytes(count) : new byte[0];
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(name ?? "");
            aWriter.Write((byte)subType);
            aWriter.Write(width);
            aWriter.Write(height);
            aWriter.Write(bytes.Length);
            if (bytes.Length > 0) aWriter.Write(bytes);
        }

        #endregion

        #region Equality

        /// <summary>
        /// Two pictures are equal when name, type, size and bytes are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            AlfaImage other = obj as AlfaImage;
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (name != other.name || subType != other.subType || width != other.width || height != other.height)
                return false;
            if (bytes.Length != other.bytes.Length) return false;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != other.bytes[i]) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = (name ?? "").GetHashCode() ^ (bytes.Length * 31) ^ (int)subType;
            // A few leading bytes are enough to tell most pictures of one length apart.
            for (int i = 0; i < bytes.Length && i < 16; i++)
            {
                hash = hash * 31 + bytes[i];
            }
            return hash;
        }

        #endregion

        #region Types and formats

        /// <summary>
        /// Parses a PicType name (as PicValue writes it, case ignored) or a file extension ("jpg",
        /// ".png"); anything else gives UNKNOWN.
        /// </summary>
        public static PicType ParsePicType(string aValue)
        {
            if (string.IsNullOrWhiteSpace(aValue)) return PicType.UNKNOWN;
            string s = aValue.Trim();
            PicType result;
            if (Enum.TryParse(s, true, out result) && Enum.IsDefined(typeof(PicType), result))
                return result;
            switch (s.TrimStart('.').ToLowerInvariant())
            {
                case "bmp": return PicType.BMP;
                case "gif": return PicType.GIF;
                case "jpg":
                case "jpe":
                case "jpeg": return PicType.JPEG;
                case "png": return PicType.PNG;
                case "tif":
                case "tiff": return PicType.TIFF;
                case "emf": return PicType.EMF;
                case "svg": return PicType.SVG;
                default: return PicType.UNKNOWN;
            }
        }

        /// <summary>
        /// The System.Drawing format for a file extension (with or without the dot); PNG for an
        /// extension it does not know.
        /// </summary>
        public static ImageFormat ParseImageFormat(string anExtension)
        {
            switch ((anExtension ?? "").Trim().TrimStart('.').ToLowerInvariant())
            {
                case "bmp":
                case "dib": return ImageFormat.Bmp;
                case "gif": return ImageFormat.Gif;
                case "jpg":
                case "jpe":
                case "jpeg": return ImageFormat.Jpeg;
                case "tif":
                case "tiff": return ImageFormat.Tiff;
                case "emf": return ImageFormat.Emf;
                case "wmf": return ImageFormat.Wmf;
                case "ico": return ImageFormat.Icon;
                default: return ImageFormat.Png;
            }
        }

        /// <summary>
        /// The System.Drawing format for a picture file by its extension; PNG for an extension it
        /// does not know.
        /// </summary>
        public static ImageFormat GetImageFormat(string aFileName)
        {
            return ParseImageFormat(Path.GetExtension(aFileName ?? ""));
        }

        /// <summary>
        /// The picture formats a view can be exported to, as "caption|.extension" entries; callers
        /// append their own formats to the returned (new) array.
        /// </summary>
        public static AlfaStrArray GetExportImageTypes()
        {
            AlfaStrArray result = new AlfaStrArray();
            result.Add(AlfaCore.Tr.Translate("PNG") + "|.png");
            result.Add(AlfaCore.Tr.Translate("JPEG") + "|.jpg");
            result.Add(AlfaCore.Tr.Translate("GIF") + "|.gif");
            result.Add(AlfaCore.Tr.Translate("BMP") + "|.bmp");
            return result;
        }

        /// <summary>
        /// The file extensions (with the dot, lower case) accepted for an uploaded picture: those of
        /// the picture types.
        /// </summary>
        public static List<string> GetAllowedImageFileExtensions()
        {
            return new List<string> { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff", ".emf", ".svg" };
        }

        /// <summary>
        /// The type the bytes' signature shows; UNKNOWN when none matches.
        /// </summary>
        public static PicType DetectPicType(byte[] aBytes)
        {
            if (aBytes == null || aBytes.Length < 4) return PicType.UNKNOWN;
            if (aBytes[0] == 0x89 && aBytes[1] == 0x50 && aBytes[2] == 0x4E && aBytes[3] == 0x47) return PicType.PNG;
            if (aBytes[0] == 'G' && aBytes[1] == 'I' && aBytes[2] == 'F' && aBytes[3] == '8') return PicType.GIF;
            if (aBytes[0] == 0xFF && aBytes[1] == 0xD8 && aBytes[2] == 0xFF) return PicType.JPEG;
            if (aBytes[0] == 'B' && aBytes[1] == 'M') return PicType.BMP;
            if ((aBytes[0] == 'I' && aBytes[1] == 'I' && aBytes[2] == 42 && aBytes[3] == 0) ||
                (aBytes[0] == 'M' && aBytes[1] == 'M' && aBytes[2] == 0 && aBytes[3] == 42)) return PicType.TIFF;
            if (aBytes.Length >= 44 && aBytes[40] == 0x20 && aBytes[41] == 0x45 && aBytes[42] == 0x4D && aBytes[43] == 0x46) return PicType.EMF;
            string head = Encoding.UTF8.GetString(aBytes, 0, Math.Min(aBytes.Length, 512));
            if (head.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0) return PicType.SVG;
            return PicType.UNKNOWN;
        }

        /// <summary>
        /// Reads the pixel size from the header of a PNG, GIF, BMP or JPEG; false for other data.
        /// </summary>
        private static bool TryReadSize(byte[] b, out int aWidth, out int aHeight)
        {
            aWidth = 0;
            aHeight = 0;
            switch (DetectPicType(b))
            {
                case PicType.PNG:
                    if (b.Length < 24) return false;
                    aWidth = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                    aHeight = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                    return true;
                case PicType.GIF:
                    if (b.Length < 10) return false;
                    aWidth = b[6] | (b[7] << 8);
                    aHeight = b[8] | (b[9] << 8);
                    return true;
                case PicType.BMP:
                    if (b.Length < 26) return false;
                    aWidth = BitConverter.ToInt32(b, 18);
                    // A negative height marks a top-down bitmap.
                    aHeight = Math.Abs(BitConverter.ToInt32(b, 22));
                    return true;
                case PicType.JPEG:
                    int i = 2;
                    while (i + 9 < b.Length)
                    {
                        if (b[i] != 0xFF) { i++; continue; }
                        byte marker = b[i + 1];
                        // SOF0..SOF15 hold the frame size; C4 (DHT), C8 (JPG) and CC (DAC) do not.
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        {
                            aHeight = (b[i + 5] << 8) | b[i + 6];
                            aWidth = (b[i + 7] << 8) | b[i + 8];
                            return true;
                        }
                        if (marker == 0xFF || marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01)
                        {
                            i += (marker == 0xFF) ? 1 : 2;
                            continue;
                        }
                        int segLength = (b[i + 2] << 8) | b[i + 3];
                        if (segLength < 2) return false;
                        i += 2 + segLength;
                    }
                    return false;
                default:
                    return false;
            }
        }

        #endregion
    }
}
