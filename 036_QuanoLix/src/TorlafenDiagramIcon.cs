/*
 * Implements a diagram node that draws an image taken from an image path through the owning
 * diagram. The image is loaded lazily by SetShapeImage, which is called before rendering and when
 * a consistent shape is requested, and only while no image is already set; setting ImagePath
 * clears the image so that it is loaded again. Attributes are stored in XML and in the binary
 * buffer, and after reading XML the image scaling held by the node and by its shape is brought
 * into line. For computed shape copies, Object icons can take their image from the referenced
 * object.
 */
using System;
using System.Text;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;

namespace QuanoLix
{
	public class AlfaDiagramIcon : AlfaDiagramNode
	{
		public static AlfaDiagramObjectCreateAction CreateAction
		{
			get { return new AlfaDiagramObjectCreateAction("Resources.Icon.bmp", "Resources.Icon.cur", "Icon"); }
		}

		public static string Name
		{
			get { return "Icon"; }
		}

		public static string ShortName
		{
			get { return "IC"; }
		}

		protected string imagePath = "";
		protected bool bLarge = false;
		/// <summary>
		/// Any value other than Manual makes HasCalculateableShape report true.
		/// </summary>
		protected DiagramIconType iconType = DiagramIconType.Manual;
		protected AlfaIconType alfaIconType = AlfaIconType.Unknown;
		protected DiagramShapeImageScaling imageScaling = DiagramShapeImageScaling.ScaleMin;

		public AlfaDiagramIcon() : base()
		{
		}

		#region IDisposable Members
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!this.ToolboxItemObject && this.state != null)
				{
					// Non-toolbox icons with a state update the state's back rectangles before the
					// shape image is released.
					UpdateRectangles(this.state.BackRectangles);
				}
				if (NodeShape.Image != null && NodeShape.Image.Image != null)
				{
					NodeShape.Image = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		public DiagramShapeImageScaling ImageScaling
		{
			get { return imageScaling; }
			// The value is also copied to the shape, so drawing uses the new scaling at once.
			set { imageScaling = value; NodeShape.ImageScaling = value; }
		}

		/// <summary>
		/// DesignLargeImagePath and DesignFreeImagePath both read and write the same ImagePath.
		/// </summary>
		public string DesignLargeImagePath
		{
			get { return this.ImagePath; }
			set { this.ImagePath = value; }
		}

		public string DesignFreeImagePath
		{
			get { return this.ImagePath; }
			set { this.ImagePath = value; }
		}

		public string ImagePath
		{
			get {
				return imagePath;
			}
			set {
				// Clearing the image matters because SetShapeImage loads only when the image is
				// null; otherwise the old picture would remain after the path changed.
				this.NodeShape.Image = null;
				imagePath = value;
			}
		}

		public bool Large
		{
			get { return bLarge; }
			set { bLarge = value; }
		}

		public DiagramIconType IconType
		{
			get { return iconType; }
			set { iconType = value; }
		}

		public AlfaIconType AlfaIconType
		{
			get { return alfaIconType; }
			set { alfaIconType = value; }
		}

		public string AlfaIconTypeDesign
		{
			get { return alfaIconType.ToString(); }
			set
			{
				try
				{
					// An invalid name is logged and the previous type is kept. Enum.Parse without
					// an ignoreCase argument matches case-sensitively.
					alfaIconType = (AlfaIconType)System.Enum.Parse(typeof(AlfaIconType), value);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				}
			}
		}

		public override string ObjectName
		{
			get { return Name; }
		}

		public override string ObjectNameShort
		{
			get { return ShortName; }
		}

		public override string GetDesignNamePrefix()
		{
			return "Icon";
		}

		public override string GetObjectDescriptor()
		{
			return this.GetDescriptorTypeString("AlfaDiagramIconDescriptor");
		}

		public override string GetDesignObjectDescriptor()
		{
			return this.GetDesignDescriptorTypeString("AlfaDesignDiagramIconDescriptor");
		}

		protected override void Reset()
		{
			base.Reset();
			imagePath = "";
			bLarge = false;
			NodeShape.Image = null;
			NodeShape.ImageName = "";
			iconType = DiagramIconType.Manual;
			// Uses the property so that the shape is also reset to ScaleMin.
			this.ImageScaling= DiagramShapeImageScaling.ScaleMin;
		}

		public override void ReadXml(XmlReader reader)
		{
			this.Reset();
			this.ReadXmlAttributes(reader);
			// When the ImageScaling attribute is absent, the scaling is taken from the shape after
			// the child elements are read, rather than from the field.
			bool bOldImageScaling = true;
			if (reader.GetAttribute("ImageScaling") != null)
			{
				bOldImageScaling = false;
			}
			if (!reader.IsEmptyElement)
			{
				// Reading stops at the end element named after the runtime type, so a subclass
				// stops at its own tag.
				string end = this.GetType().Name;
				bool bEnd = false;
				while (!bEnd && reader.Read())
				{
					XmlNodeType nType = reader.NodeType;
					switch (nType)
					{
						case XmlNodeType.Element:
							this.ReadXmlElement(reader);
							break;

						case XmlNodeType.EndElement:
							if (reader.Name == end)
							{
								bEnd = true;
							}
							break;
					}
				}
			}
			this.Initialized = true;
			// Icon types other than Free always end up at ScaleMin on both the node and the shape,
			// whatever was stored.
			if (alfaIconType != AlfaIconType.Free)
			{
				this.ImageScaling = DiagramShapeImageScaling.ScaleMin;
			}
			else
			{
				if (bOldImageScaling)
				{
					this.imageScaling = NodeShape.ImageScaling;
				}
				else
				{
					NodeShape.ImageScaling = this.imageScaling;
				}
			}
		}

		protected override void ReadXmlAttributes(XmlReader reader)
		{
			base.ReadXmlAttributes(reader);
			String val = reader.GetAttribute("ImagePath");
			if (val != null)
			{
				imagePath = val;
			}
			val = reader.GetAttribute("Large");
			if (val != null)
			{
				// The exact text "False" maps to false without going through XmlConvert; any other
				// value goes to XmlConvert.ToBoolean, which accepts true, false, 1 and 0.
				if (val == "False")
				{
					bLarge = false;
				}
				else
				{
					bLarge = XmlConvert.ToBoolean(val);
				}
			}
			val = reader.GetAttribute("IconType");
			if (val != null)
			{
				// These two enum parses are not guarded, so an unknown name throws out of
				// ReadXmlAttributes.
				iconType = (DiagramIconType)Enum.Parse(typeof(DiagramIconType), val);
			}
			val = reader.GetAttribute("AlfaIconType");
			if (val != null)
			{
				alfaIconType = (AlfaIconType)Enum.Parse(typeof(AlfaIconType), val);
			}
			val = reader.GetAttribute("ImageScaling");
			if (val != null)
			{
				// An invalid scaling name is logged and the value set by Reset (ScaleMin) is kept.
				try
				{
					this.imageScaling = (DiagramShapeImageScaling)System.Enum.Parse(typeof(DiagramShapeImageScaling), val);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				}
			}
		}

		protected override void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			if (imagePath != "")
			{
				writer.WriteAttributeString("ImagePath", imagePath);
			}
			// Large is written only when true. When it is false the attribute is omitted, and
			// Reset then reads it back as false.
			if (bLarge)
			{
				writer.WriteAttributeString("Large", XmlConvert.ToString(bLarge));
			}
			if (iconType != DiagramIconType.Manual)
			{
				writer.WriteAttributeString("IconType", iconType.ToString());
			}
			if (alfaIconType != AlfaIconType.Unknown)
			{
				writer.WriteAttributeString("AlfaIconType", alfaIconType.ToString());
			}
			// ImageScaling is written every time, so XML written here always takes the branch in
			// ReadXml that pushes the stored scaling into the shape.
			writer.WriteAttributeString("ImageScaling", this.imageScaling.ToString());
		}

		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			base.PutIntoBuffer(buffer);
			// The order here (marker, path, Large, icon type, Alfa icon type, scaling) must match
			// GetFromBuffer read for read.
			const int code = 520;
			buffer.Put(code);
			buffer.Put(imagePath);
			buffer.Put(bLarge);
			buffer.Put((int)iconType);
			buffer.Put((int)alfaIconType);
			buffer.Put((int)imageScaling);
		}

		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			base.GetFromBuffer(buffer);
			// The marker is read and discarded to keep the buffer position in step with
			// PutIntoBuffer.
			int code = buffer.GetInt();
			imagePath = buffer.GetString();
			bLarge = buffer.GetBoolean();
			iconType = (DiagramIconType)buffer.GetInt();
			alfaIconType = (AlfaIconType)buffer.GetInt();
			imageScaling = (DiagramShapeImageScaling)buffer.GetInt();
			this.Initialized = true;
		}

		public void SetShapeImage()
		{
			// Acts only with an owner and a normal box shape. It clears the text, and loads the
			// image only when none is set yet, so repeated calls do not reload it.
			if (owner != null && NodeShape.BoxNormal)
			{
				NodeShape.Text = "";
				if (NodeShape.Image == null)
				{
					NodeShape.ImageName = imagePath;
					NodeShape.Image = this.ReadImage();
				}
			}
		}

		public override AlfaDiagramObjectShape GetConsistentShape()
		{
			SetShapeImage();
            return base.GetConsistentShape();
		}

		public override void Draw()
		{
			// Nothing is drawn without a state, before initialization, or while hidden.
			if (state == null)
			{
				return;
			}
			if (!Initialized)
			{
				return;
			}
			if (!Visible)
			{
				return;
			}
			this.BeforeRenderShape();
			// In design mode an icon without an image shows its design name as text instead.
			if (owner != null && owner.DesignMode)
			{
				if (NodeShape.Image == null)
				{
					NodeShape.Text = shape.DesignName;
				}
				else
				{
					NodeShape.Text = "";
				}
			}
			NodeShape.State = state;
			NodeShape.Draw();
		}

		protected NodeImage ReadImage()
		{
			// Returns null without an owner or with an empty path, which leaves the shape without
			// an image.
			if (owner == null)
			{
				return null;
			}

			NodeImage img = null;
			if (imagePath != "")
			{
				AlfaIconType aIconType = this.alfaIconType;
				if (aIconType == AlfaIconType.Unknown)
				{
					aIconType = AlfaIconType.Unknown;
				}
				img = owner.GetIconImage(imagePath, aIconType);
			}
			return img;
		}

		public override bool HasCalculateableShape()
		{
			if (iconType != DiagramIconType.Manual)
			{
				return true;
			}
			return base.HasCalculateableShape();
		}

		public override bool CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
		{
			base.CalculateShape(semObj, shapeCopy);
			AlfaDiagramNodeShape nodeShapeCopy = (AlfaDiagramNodeShape)shapeCopy;
			nodeShapeCopy.ImageScaling = this.imageScaling;

			// Object icons read their image from the referenced object, using the property chosen
			// by GetIconProperty, and cache it in item data under the design name when both exist.
			if (iconType == DiagramIconType.Object && semObj.Owner != null && semObj.Owner.ObjectRescanProperties)
			{
				string iconProperty = GetIconProperty();
				nodeShapeCopy.Image = semObj.Owner.GetObjectIconImage(semObj.ObjRef, iconProperty);
				if (!Utilities.StringExtensions.IsEmptyOrNull(nodeShapeCopy.DesignName)
					&& nodeShapeCopy.Image != null)
				{
					semObj.AddItemData(nodeShapeCopy.DesignName, nodeShapeCopy.Image);
				}
			}

			// устанавливаем изображение из оригинального объекта
			if (nodeShapeCopy.Image == null)
			{
				nodeShapeCopy.Image = NodeShape.Image;
			}

			return true;
		}

		protected override void BeforeRenderShape()
		{
			this.SetShapeImage();
		}

		public string GetIconProperty()
		{
			string iconProperty = "";
			// Returns the content control info only for PropertyValue content with non-empty info.
			// For example, PropertyValue with "Logo" gives "Logo", and any other content type
			// gives "".
			if (contentType == AlfaDiagramObjectContentType.PropertyValue &&
				!string.IsNullOrEmpty(contentControlInfo))
			{
				iconProperty = contentControlInfo;
			}
			return iconProperty;
		}
	}
}
