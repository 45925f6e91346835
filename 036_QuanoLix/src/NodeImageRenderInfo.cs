/*
 * Keeps one NodeImage per image type and name, and assigns each image a URL file name when it is
 * first added. Each AdjoinImage overload builds a NodeImage, computes its ReferenceFileName and
 * passes it to AdjoinImage(NodeImage). That method stores a copy under a key made from the type
 * and GetPathName, and returns the stored entry on later calls. The URL is either a fresh guid
 * file name in TmpGuid mode, or the path property for the image's type followed by
 * ReferenceFileName, so the mode and paths must be set before images are added.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;

namespace QuanoLix
{
	public class NodeImageRenderInfo
	{
		private string docImagePath = "";
		private string smallIconPath = "";
		private string largeIconPath = "";
		private string freeIconPath = "";
		private string svgIconPath = "";
		private string staticImagePath = "";
		private string embeddedResourceImagePath = "";
		private RenderType renderType = RenderType.Standard;

		/// <summary>
		/// Keys come from GetImageKey and values are NodeImage copies; the table is exposed through
		/// Images and emptied by Clear.
		/// </summary>
		private Hashtable images = new Hashtable();

		public enum RenderType
		{
			Standard = 1,
			TmpGuid = 2,
		}

		public NodeImageRenderInfo()
		{
		}
		#region Dispose
		public void Clear()
		{
			ClearHash();
		}
		private void ClearHash()
		{
			images.Clear();
		}
		#endregion
		#region Properties
		/// <summary>
		/// Returns the live table, so changes made by callers affect the cache directly.
		/// </summary>
		public Hashtable Images
		{
			get { return images; }
		}

		public RenderType Type
		{
			get { return renderType; }
			set
			{
				renderType = value;
			}
		}

		public string DocImagePath
		{
			get { return docImagePath; }
			set { docImagePath = value; }
		}
		public string SmallIconPath
		{
			get { return smallIconPath; }
			set { smallIconPath = value; }
		}
		public string LargeIconPath
		{
			get { return largeIconPath; }
			set { largeIconPath = value; }
		}
		public string FreeIconPath
		{
			get { return freeIconPath; }
			set { freeIconPath = value; }
		}
		public string SVGIconPath
		{
			get { return svgIconPath; }
			set { svgIconPath = value; }
		}
		public string StaticImagePath
		{
			get { return staticImagePath; }
			set { staticImagePath = value; }
		}
		public string EmbeddedResourceImagePath
		{
			get { return embeddedResourceImagePath; }
			set { embeddedResourceImagePath = value; }
		}

		#endregion Properties
		#region Methods
		/// <summary>
		/// Only looks the image up; the Hashtable indexer returns null when the key is absent.
		/// </summary>
		public NodeImage GetImage(NodeImage.ImageType aType, string aName)
		{
			string key = GetImageKey(aType, aName);
			return (NodeImage)images[key];
		}

		/// <summary>
		/// Adds the icon when it is not cached yet, so this lookup also registers it.
		/// </summary>
		public string GetUrlFileName(AlfaIconType anIconType, string anIconName)
		{
			NodeImage nodeImage = AdjoinImage(anIconType,anIconName);
			if (nodeImage != null)
			{
				return nodeImage.UrlName;
			}
			return "";
		}

		/// <summary>
		/// The key still uses aName, so a later call with the same type and name returns the first
		/// entry even if aRequestName differs.
		/// </summary>
		public NodeImage AdjoinImage(NodeImage.ImageType aType, string aName, string aRequestName)
		{
			NodeImage nodeImage = new NodeImage(aType, aName);
			nodeImage.RequestPathName = aRequestName;
			nodeImage.CreateReferenceFileName();
			return AdjoinImage(nodeImage);
		}
		public NodeImage AdjoinImage(NodeImage.ImageType aType, string aName)
		{
			NodeImage nodeImage = new NodeImage(aType, aName);
			nodeImage.CreateReferenceFileName();
			return AdjoinImage(nodeImage);
		}
		public NodeImage AdjoinImage(AlfaIconType anIconType, string anIconName)
		{
			NodeImage nodeImage = new NodeImage(GetImageType(anIconType), anIconName);
			nodeImage.CreateReferenceFileName();
			return AdjoinImage(nodeImage);
		}

		/// <summary>
		/// Stores a copy, so later changes to anImage do not reach the cache. UrlName is set only
		/// here, so changing the render type or the paths afterwards does not update entries
		/// already stored.
		/// </summary>
		public NodeImage AdjoinImage(NodeImage anImage)
		{
			string key = GetImageKey(anImage);

			NodeImage foundImage = (NodeImage)images[key];
			if (foundImage == null)
			{
				foundImage = new NodeImage(anImage);
				SetUrlFileName(foundImage);
				images.Add(key, foundImage);
			}
			return foundImage;
		}

		private void SetUrlFileName(NodeImage anImage)
		{
			// In TmpGuid mode the per-type paths are ignored.
			if (renderType == RenderType.TmpGuid)
			{
				anImage.SetUrlGuidFileName();
				return;
			}

			// Combined or unlisted types match no case here and keep an empty UrlName.
			switch (anImage.Type)
			{
				case NodeImage.ImageType.DocImage:
					anImage.SetUrlFileName(docImagePath);
					break;
				case NodeImage.ImageType.SmallIcon:
					anImage.SetUrlFileName(smallIconPath);
					break;
				case NodeImage.ImageType.LargeIcon:
					anImage.SetUrlFileName(largeIconPath);
					break;
				case NodeImage.ImageType.FreeIcon:
					anImage.SetUrlFileName(freeIconPath);
					break;
				case NodeImage.ImageType.SVGIcon:
					anImage.SetUrlFileName(svgIconPath);
					break;
				case NodeImage.ImageType.StaticImage:
					anImage.SetUrlFileName(staticImagePath);
					break;
				case NodeImage.ImageType.EmbeddedResourceImage:
					anImage.SetUrlFileName(embeddedResourceImagePath);
					break;

			}
		}

		/// <summary>
		/// Icon types not listed fall back to SmallIcon.
		/// </summary>
		private NodeImage.ImageType GetImageType(AlfaIconType anIconType)
		{
			NodeImage.ImageType imageType = NodeImage.ImageType.SmallIcon;
			switch( anIconType)
			{
				case AlfaIconType.Small:
					imageType = NodeImage.ImageType.SmallIcon;
					break;
				case AlfaIconType.Large:
					imageType = NodeImage.ImageType.LargeIcon;
					break;
				case AlfaIconType.Free:
					imageType = NodeImage.ImageType.FreeIcon;
					break;
				case AlfaIconType.SVG:
					imageType = NodeImage.ImageType.SVGIcon;
					break;
			}
			return imageType;
		}
		private string GetImageKey(AlfaIconType anIconType, string anIconName)
		{
			NodeImage.ImageType imageType = GetImageType(anIconType);
			return GetImageKey(imageType, anIconName);
		}

		private string GetImageKey(NodeImage anImage)
		{
			return GetImageKey(anImage.Type, anImage.GetPathName);
		}
		private string GetImageKey(NodeImage.ImageType aType, string aName)
		{
			// Uses the enum name, so SmallIcon with the name "home" gives the key
			// "SmallIcon|||home".
			return aType.ToString() + "|||" + aName;
		}

		/// <summary>
		/// True only when all seven path properties are empty; the render type and the cached
		/// images are not considered.
		/// </summary>
		public bool IsEmpty()
		{
			return docImagePath == "" &&
				smallIconPath == "" &&
				largeIconPath == "" &&
				svgIconPath == "" &&
				freeIconPath == "" &&
				staticImagePath == "" &&
				embeddedResourceImagePath == "";
		}

		#endregion Methods
	}
}
