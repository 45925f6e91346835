/*
 * Describes one image a node refers to and works out the file names used for it. A NodeImage is
 * built from a path name and an ImageType, or filled from an AlfaImage by SetFromAlfaImage.
 * CreateReferenceFileName derives ReferenceFileName from Type and RequestPathName, and
 * SetUrlGuidFileName or SetUrlFileName then builds UrlName from ReferenceFileName, so those calls
 * must come in that order. Save writes the image to disk, preferring the stored AlfaImage bytes
 * over the Image object. GetImageSize falls back to fixed icon sizes when no Image is loaded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using QuanoLix.Utilities;

namespace QuanoLix
{
	public class NodeImage
	{
		public Image Image;
		/// <summary>
		/// Defaults to SmallIcon, so an image made with the one-argument constructor gets a ".png"
		/// reference name.
		/// </summary>
		public ImageType Type = ImageType.SmallIcon;
		/// <summary>
		/// GetPathName is the identity used in lookup keys; RequestPathName starts equal to it but
		/// can be changed, and the reference file name and its extension are derived from
		/// RequestPathName.
		/// </summary>
		public string GetPathName = "";
		public string RequestPathName = "";
		public string UrlName = "";
		public string ReferenceFileName = "";
		public string MaskColor = "";
		/// <summary>
		/// Raw image bytes set by SetFromAlfaImage; when present, Save writes these bytes instead
		/// of re-encoding Image.
		/// </summary>
		private AlfaImage alfaImage;

		[Flags]
		public enum ImageType
		{
			DocImage = 1,
			SmallIcon = 2,
			LargeIcon = 4,
			FreeIcon = 8,
			StaticImage = 16,
			EmbeddedResourceImage = 32,
			SVGIcon = 64,
			All = 127,
			SaveImageExplicitly = 128,
			/// New members: kinds of their own that the callers name and no existing member holds.
		}

		public NodeImage( string aGetPathName)
		{
			GetPathName = aGetPathName;
			RequestPathName = aGetPathName;
		}

		public NodeImage(ImageType aType, string aGetPathName)
		{
			Type = aType;
			GetPathName = aGetPathName;
			RequestPathName = aGetPathName;
		}

		/// <summary>
		/// Copies every field; the Image object is shared with the source, not cloned.
		/// </summary>
		public NodeImage(NodeImage anImage)
		{
			Type = anImage.Type;
			GetPathName = anImage.GetPathName;
			RequestPathName = anImage.RequestPathName;
			Image = anImage.Image;
			UrlName = anImage.UrlName;
			ReferenceFileName = anImage.ReferenceFileName;
			alfaImage = anImage.alfaImage;
			MaskColor = anImage.MaskColor;
		}

		/// <summary>
		/// Example for EmbeddedResourceImage: RequestPathName "Asm.Images.icon.png" has the parts
		/// Asm, Images, icon and png, giving "icon.png"; with fewer than two parts the whole name
		/// is kept without an extension. DocImage and StaticImage get a new guid plus the request's
		/// extension, so each call yields a different name.
		/// </summary>
		public void CreateReferenceFileName()
		{
			string fileName = "";
			string fileExtension = "";
			switch (Type)
			{
				case ImageType.DocImage:
					fileName = AlfaGuid.New();
					fileExtension = System.IO.Path.GetExtension(RequestPathName);
					break;
				case ImageType.SmallIcon:
				case ImageType.LargeIcon:
				case ImageType.FreeIcon:
					fileName = RequestPathName;
					fileExtension = ".png";
					break;
				case ImageType.EmbeddedResourceImage:
					fileName = RequestPathName;
					AlfaStrArray arr = new AlfaStrArray(RequestPathName, '.');
					if (arr.Count >= 2)
					{
						fileName = arr[arr.Count - 2];
						fileExtension = "." + arr[arr.Count - 1];
					}
					break;
				case ImageType.StaticImage:
					fileName = AlfaGuid.New();
					fileExtension = System.IO.Path.GetExtension(RequestPathName);
					break;
				case ImageType.SVGIcon:
					fileName = RequestPathName;
					fileExtension = ".svg";
					break;
				// Combined flag values and SaveImageExplicitly land here and keep the request name
				// with no extension added.
				default:
					fileName = RequestPathName;
					break;
			}
			ReferenceFileName = fileName +fileExtension;
		}

		/// <summary>
		/// Keeps only the lower-cased extension of ReferenceFileName, so CreateReferenceFileName
		/// must run first; for example "Logo.PNG" gives a new guid followed by ".png".
		/// </summary>
		public void SetUrlGuidFileName()
		{
			string fileExtension = System.IO.Path.GetExtension(ReferenceFileName).ToLowerInvariant();
			UrlName = AlfaGuid.New() + fileExtension;
		}

		public void SetUrlFileName(string aPath)
		{
			// aPath is prepended as it is, so it must carry its own trailing separator.
			UrlName = aPath + ReferenceFileName;

		}

		/// <summary>
		/// Any extension not listed, including ".png", ".tif" or none at all, maps to Png.
		/// </summary>
		private System.Drawing.Imaging.ImageFormat GetImageFormat(string aFileName)
		{
			System.Drawing.Imaging.ImageFormat aFormat = null;

			switch (System.IO.Path.GetExtension(aFileName).ToLowerInvariant())
			{
				case ".gif":
					aFormat = System.Drawing.Imaging.ImageFormat.Gif;
					break;
				case ".jpg":
				case ".jpeg":
					aFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
					break;
				case ".bmp":
					aFormat = System.Drawing.Imaging.ImageFormat.Bmp;
					break;
				case ".tiff":
					aFormat = System.Drawing.Imaging.ImageFormat.Tiff;
					break;
				case ".emf":
					aFormat = System.Drawing.Imaging.ImageFormat.Emf;
					break;
				default:
					aFormat = System.Drawing.Imaging.ImageFormat.Png;
					break;
			}
			return aFormat;
		}
		private string GetExtension(ImageFormat aFormat)
		{
			// For the standard formats this lower-cases the format name, so Jpeg gives ".jpeg".
			return "." + aFormat.ToString().ToLowerInvariant();
		}

		/// <summary>
		/// DocImage, StaticImage, EmbeddedResourceImage and combined types all yield Unknown.
		/// </summary>
		public AlfaIconType GetIconType()
		{
			var result = AlfaIconType.Unknown;
			switch (Type)
			{
					case ImageType.SmallIcon:
						result = AlfaIconType.Small;
						break;
					case ImageType.LargeIcon:
						result = AlfaIconType.Large;
						break;
					case ImageType.FreeIcon:
						result = AlfaIconType.Free;
						break;
					case ImageType.SVGIcon:
						result = AlfaIconType.SVG;
						break;
			}
			return result;
		}

		/// <summary>
		/// The first '.'-separated part of RequestPathName is matched as an assembly name against
		/// the assemblies already loaded in the current domain, and null is returned if none
		/// matches. The loop does not stop at a match, so if several match, the last one is
		/// returned.
		/// </summary>
		public Assembly GetEmbeddedResourceAssembly()
		{
			Assembly asm = null;
			AlfaStrArray arr = new AlfaStrArray(RequestPathName, '.');
			if (arr.Count > 0)
			{
                var asmName = arr[0];
                var asms = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < asms.Length; i++)
				{
					if (asms[i].GetName().Name == asmName)
					{
						asm = asms[i];
					}
				}
			}
			return asm;
		}

        public void SetFromAlfaImage(AlfaImage anImage)
        {
            alfaImage = anImage;
            Image = AlfaImageHelper.FromAlfaImage(anImage);

            // An empty or null GuidKey is replaced by a new guid, so GetPathName is never empty
            // after this.
            GetPathName = anImage.GuidKey.IsEmptyOrNull() ? AlfaGuid.New() : anImage.GuidKey;
            RequestPathName = GetPathName;
           
            if (Image.RawFormat != null)
            {
                // The extension added here only reaches ReferenceFileName for DocImage and
                // StaticImage, which read it from RequestPathName; icon types append their own
                // fixed extension.
                RequestPathName = GetPathName + GetExtension(Image.RawFormat);
            }
            CreateReferenceFileName();
        }

		/// <summary>
		/// Errors are logged at debug level and not rethrown. When neither alfaImage nor Image is
		/// set, nothing is written.
		/// </summary>
		public void Save(string anImageFile)
		{
            if ( alfaImage != null )
            {
                try
                {
                    FileInfo FileInfoObject = new FileInfo(anImageFile);
                    FileStream FileObject = null;
                    try
                    {
                        // Create makes a new file or truncates an existing one.
                        FileObject = FileInfoObject.Create();
                        FileObject.Write(alfaImage.Bytes, 0, alfaImage.Bytes.Length);
                        FileObject.Flush();
                    }
                    finally
                    {
                        if (FileObject != null )
                        {
                            FileObject.Close();
                        }
                    }
                }
                catch(Exception exp)
                {
                    LogHelper.WriteDebug(LogSubjects.System, exp.Message, exp);
                }
            }
            else if (Image != null)
            {
                try
                {
                    // The encoding follows the target file's extension, not the image's original
                    // format.
                    ImageFormat format = GetImageFormat(anImageFile);
                    Image.Save(anImageFile, format);
                }
                catch (Exception exp)
                {
                    LogHelper.WriteDebug(LogSubjects.System, exp.Message, exp);
                }
            }
		}

		public Size GetImageSize()
		{
			Size size = Size.Empty;
			if (Image != null)
			{
				size.Width = Image.Width;
				size.Height = Image.Height;
			}
			else
			{
				// Without a loaded Image, Small and SVG icons report 22×22 and Large icons 32×32;
				// any other type stays at Size.Empty (0×0).
				switch(GetIconType())
				{
					case AlfaIconType.Small:
					case AlfaIconType.SVG:
						size.Width = 22;
						size.Height = 22;
						break;
					case AlfaIconType.Large:
						size.Width = 32;
						size.Height = 32;
						break;
				}
			}
			return size;
		}

	}
}
