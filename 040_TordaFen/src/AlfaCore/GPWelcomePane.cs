/*
 * Holds the settings of a start page's welcome panel: name, description, tooltip, alignment, a
 * repeat flag and three images (logo, name picture and description background). All of it is
 * stored as attributes of the panel's own XML element, not as child content. Image setters go
 * through the project's ImageFiles collection, which releases the previous image and supplies the
 * source that gets stored. Reading the attributes registers each non-empty image source with that
 * same collection.
 */
using System;
using System.Xml;
using QuanoLix;
using System.Globalization;

namespace AlfaCore
{
	public class GPWelcomePane : GPDesignerNode
	{
		private GPStartPage page;
		private bool bDescrBackgroundImageRepeat;
		string name = "";
		string description = "";
		/// <summary>
		/// An empty string in logoSrc, namePictureSrc or descrBackgroundImage means there is no
		/// such image; the Has* properties test exactly that.
		/// </summary>
		string logoSrc = "";
		string logoAlt = "";
		string namePictureSrc = "";
		string namePictureAlt = "";
		/// <summary>
		/// Center is only the value of a new pane; ReadXmlAttributes overwrites it.
		/// </summary>
		private GPAlign descrAlign = GPAlign.Center;
		private string descrBackgroundImage = "";
		string tooltip = "";
		string logoUrl = "";

		public GPWelcomePane(GPStartPage aPage) : base(aPage.Project)
		{
			page = aPage;
		}

		public override GPDesignerNodeType Type
		{
			get
			{
				return GPDesignerNodeType.WelcomePane;
			}
		}

		public override string DisplayName
		{
			get
			{
				return Tr.Translate("Welcome Panel");
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public GPStartPage Page
		{
			get
			{
				return page;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public string Tooltip
		{
			get
			{
				return tooltip;
			}
			set
			{
				tooltip = value;
			}
		}

		public bool HasLogo
		{
			get
			{
				return logoSrc != "";
			}
		}

		public bool HasNamePicture
		{
			get
			{
				return namePictureSrc != "";
			}
		}

		public string NamePictureSrc
		{
			get
			{
				return namePictureSrc;
			}
			set
			{
				// The getter returns what ImageFiles.AddImage handed back, which need not equal
				// the file name set here; LogoSrc and DescrBackgroundImage behave the same way.
				AddNamePicture(value);
			}
		}

		public string NamePictureAlt
		{
			get
			{
				return namePictureAlt;
			}
			set
			{
				namePictureAlt = value;
			}
		}

		public string LogoSrc
		{
			get
			{
				return logoSrc;
			}
			set
			{
				AddLogo(value);
			}
		}

		public string LogoAlt
		{
			get
			{
				return logoAlt;
			}
			set
			{
				logoAlt = value;
			}
		}

		public string LogoUrl
		{
			get
			{
				return logoUrl;
			}
			set
			{
				logoUrl = value;
			}
		}

		public GPAlign DescriptionAlign
		{
			get
			{
				return descrAlign;
			}
			set
			{
				descrAlign = value;
			}
		}

		public string DescrBackgroundImage
		{
			get
			{
				return descrBackgroundImage;
			}
			set
			{
				AddDescrBackgroundImage(value);
			}
		}

		public bool DescrBackgroundImageRepeat
		{
			get
			{
				return bDescrBackgroundImageRepeat;
			}
			set
			{
				bDescrBackgroundImageRepeat = value;
			}
		}
		public bool HasDescrBackgroundImage
		{
			get
			{
				return descrBackgroundImage != "";
			}
		}


		protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
		{
			base.WriteStartElement (xmlWriter);

			xmlWriter.WriteAttributeString("name", name);
			xmlWriter.WriteAttributeString("description", description);
			// The tooltip is written under both descrLabel and tooltip.
			xmlWriter.WriteAttributeString("descrLabel", tooltip);
			xmlWriter.WriteAttributeString("logoSrc", logoSrc);
			xmlWriter.WriteAttributeString("logoAlt", logoAlt);
			xmlWriter.WriteAttributeString("logoUrl", logoUrl);
			xmlWriter.WriteAttributeString("namePictureSrc", namePictureSrc);
			xmlWriter.WriteAttributeString("namePictureAlt", namePictureAlt);
			xmlWriter.WriteAttributeString("descrBackgroundImage", descrBackgroundImage);
			xmlWriter.WriteAttributeString("descrAlign", descrAlign.ToString());
			xmlWriter.WriteAttributeString("tooltip", tooltip);
			// The invariant culture writes True or False, which bool.TryParse reads back
			// regardless of case.
			xmlWriter.WriteAttributeString("bDescrBackgroundImageRepeat", bDescrBackgroundImageRepeat.ToString(CultureInfo.InvariantCulture));
		}

		protected override void ReadXmlAttributes(XmlTextReader xmlReader)
		{
			base.ReadXmlAttributes (xmlReader);

			name = GetXmlAttributeString(xmlReader, "name");
			description = GetXmlAttributeString(xmlReader, "description");
			// This value is read from descrLabel first and then overwritten by the tooltip
			// attribute below, so tooltip takes precedence.
			tooltip = GetXmlAttributeString(xmlReader, "descrLabel");
			logoSrc = GetXmlAttributeString(xmlReader, "logoSrc");
			// Source names read from the file are registered with the project's image collection
			// instead of being added as new files.
			if (logoSrc != "")
				project.ImageFiles.AddImageFromImgSource(logoSrc);
			logoAlt = GetXmlAttributeString(xmlReader, "logoAlt");
			logoUrl = GetXmlAttributeString(xmlReader, "logoUrl");
			namePictureSrc = GetXmlAttributeString(xmlReader, "namePictureSrc");
				if (namePictureSrc != "")
					project.ImageFiles.AddImageFromImgSource(namePictureSrc);
			namePictureAlt = GetXmlAttributeString(xmlReader, "namePictureAlt");
			descrBackgroundImage = GetXmlAttributeString(xmlReader, "descrBackgroundImage");
			if (descrBackgroundImage != "")
				project.ImageFiles.AddImageFromImgSource(descrBackgroundImage);

			// If the value does not parse, TryParse sets descrAlign to the enum's zero value, not
			// to Center.
			Enum.TryParse<GPAlign>(GetXmlAttributeString(xmlReader, "descrAlign"), true, out descrAlign);
			tooltip = GetXmlAttributeString(xmlReader, "tooltip");
			// On a failed parse the flag becomes false.
			bool.TryParse(GetXmlAttributeString(xmlReader, "bDescrBackgroundImageRepeat"), out bDescrBackgroundImageRepeat);
		}

		public void AddLogo(string pictureFileName)
		{
			// Any current logo is released first, so a blank name clears the logo; a null name
			// throws at Trim.
			if (HasLogo)
				RemoveLogo();
			if (pictureFileName.Trim() != "")
				logoSrc = project.ImageFiles.AddImage(pictureFileName);
		}

		public void RemoveLogo()
		{
			project.ImageFiles.RemoveImage(logoSrc);
			logoSrc = "";
		}

		public void AddNamePicture(string pictureFileName)
		{
			if (HasNamePicture)
				RemoveNamePicture();
			if (pictureFileName.Trim() != "")
				namePictureSrc = project.ImageFiles.AddImage(pictureFileName);
		}

		public void RemoveNamePicture()
		{
			project.ImageFiles.RemoveImage(namePictureSrc);
			namePictureSrc = "";
		}

		public void AddDescrBackgroundImage(string pictureFileName)
		{
			if (HasDescrBackgroundImage)
				RemoveBackgroundImage();
			if (pictureFileName.Trim() != "")
				descrBackgroundImage = project.ImageFiles.AddImage(pictureFileName);
		}

		public void RemoveBackgroundImage()
		{
			project.ImageFiles.RemoveImage(descrBackgroundImage);
			descrBackgroundImage = "";
		}

		public string GetDesciptionTooltip()
		{
			// An empty tooltip falls back to the description.
			if (tooltip!="")
			{
				return tooltip;
			}
			else
			{
				return description;
			}
		}
	}
}
