using System;
using System.Text;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Graphic object representing a rectangle on "Send to back" mode,
    /// binded to a TorlafenDiagramRectangleShape shape.
    /// </summary>
    public class AlfaDiagramRectObj : AlfaDiagramNode
    {
        //--- Create Action ---
        /// <summary>
        /// Returns creator object for the TorlafenDiagramRectObj.
        /// </summary>
        static public AlfaDiagramObjectCreateAction CreateAction {
            get { 
                return new AlfaDiagramObjectCreateAction("Resources.Rectangle.bmp", "Resources.Rectangle.cur", Name); 
            }
        }

        //--- Object Name and Short Name ---
        /// <summary>
        /// Returns the name of the TorlafenDiagramRectObj.
        /// </summary>
        static public string Name {
            get { return "Rectangle"; }
        }
        
        /// <summary>
        /// Returns the short(prefix) name of the TorlafenDiagramRectObj.
        /// </summary>
        static public string ShortName {
            get { return "RT"; }
        }

        //--- Properties ---
        protected AlfaReference           imageRef = AlfaReference.Empty;
        protected string                    imagePath = "";

        //--- Constructors and Destructor ---
        /// <summary>
        /// Constructs an empty rectangle object.
        /// </summary>
        public AlfaDiagramRectObj()
        {
        }
        
        /// <summary>
        /// Releases the image and updates the back rectangles.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Back rectangles are updated only for objects placed on a diagram, not toolbox items.
            if(disposing)
            {
                if(!ToolboxItemObject && state != null)
                {
                    UpdateRectangles(state.BackRectangles);
                }
                RemoveImage();
            }
            base.Dispose(disposing);
        }

        //--- Attributes ---
        /// <summary>
        /// Specifies a path to a resource image.
        /// </summary>
        public string ImagePath {
            get { return imagePath; }
            set 
            {
                // A new path makes any loaded image stale, so it is released before the path
                // changes.
                if(imagePath != value)
                    RemoveImage();
                imagePath = value;
            }
        }

        /// <summary>
        /// Returns the TorlafenDiagramRectObj name.
        /// </summary>
        public override string ObjectName {
            get { return Name; }
        }

        /// <summary>
        /// Returns the TorlafenDiagramRectObj short name.
        /// </summary>
        public override string ObjectNameShort {
            get { return ShortName; }
        }

        /// <summary>
        /// Returns the TorlafenDiagramRectObj design name prefix.
        /// </summary>
        public override string GetDesignNamePrefix()
        {
            return "Rect";
        }

        /// <summary>
        /// Returns the TorlafenDiagramObject descriptor for this TorlafenDiagramRectObj.
        /// </summary>
        public override string GetObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDiagramRectangleDescriptor");
        }

        /// <summary>
        /// Returns the DesignDiagramObject descriptor for this TorlafenDiagramRectObj.
        /// </summary>
        public override string GetDesignObjectDescriptor()
        {
            return GetDesignDescriptorTypeString("AlfaDesignDiagramRectangleDescriptor");
        }
        
        //--- XML Read/Write Operations ---
        protected override void Reset()
        {
            base.Reset();
            imageRef = AlfaReference.Empty;
            imagePath = "";
        }

        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
            string value = (string)reader.GetAttribute("Image");
            if(value != null)
            {
                AlfaReference img = new AlfaReference(value);
                // An empty reference in XML keeps the current value rather than overwriting it.
                if(!img.Equals(AlfaReference.Empty))
                    imageRef = img;
            }
            value = (string)reader.GetAttribute("ImagePath");
            if(value != null)
            {
                imagePath = value;
            }
        }

        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Attributes are omitted when empty; ReadXmlAttributes together with Reset restores
            // the same empty values.
            if(!imageRef.Equals(AlfaReference.Empty))
            {
                string value = imageRef.ToString();
                writer.WriteAttributeString("Image", value);
            }
            if(imagePath != "")
            {
                writer.WriteAttributeString("ImagePath", imagePath);
            }
        }

        //--- Buffer Read/Write Operations ---
        /// <summary>
        /// Writes the object into a specified TorlafenBuffer.
        /// </summary>
        /// <param name="buffer">An TorlafenBuffer to write into.</param>        
        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);
            // Version marker; GetFromBuffer skips it, so the field order here must match
            // GetFromBuffer.
            int version = 500;
            buffer.Put(version);
            imageRef.PutIntoBuffer(buffer);
            buffer.Put(imagePath);
        }

        /// <summary>
        /// Reads the object from a specified TorlafenBuffer.
        /// </summary>
        /// <param name="buffer">An TorlafenBuffer to read from.</param>        
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);
            RemoveImage();
            buffer.GetInt();
            imageRef.GetFromBuffer(buffer);
            imagePath = buffer.GetString();
            // A buffer load counts as complete initialization; Draw does nothing until Initialized
            // is set.
            Initialized = true;
        }

        //--- Support Operations ---
        /// <summary>
        /// Sets the Image property on the shape.
        /// </summary>
        public void SetShapeImage()
        {
            // Loads the image only once per shape, only while the box is normal and an owner
            // exists to resolve it.
            if(owner != null && NodeShape.BoxNormal && ImageDefined() && NodeShape.Image == null)
            {
                NodeShape.Image = ReadImage();
            }
        }

        /// <summary>
        /// Returns the TorlafenDiagramObjectShape instance that consistent with this object.
        /// </summary>
        /// <returns>Returns this graphic object.</returns>
        public override AlfaDiagramObjectShape GetConsistentShape()
        {
            SetShapeImage();
            return base.GetConsistentShape();
        }

        /// <summary>
        /// Draws the object in "Send to back" mode
        /// </summary>
        public override void Draw()
        {
            if(state == null)
                return;
            if(!Initialized)
                return;
            if(!Visible)
                return;
            
            BeforeRenderShape();
            if(owner != null && owner.DesignMode)
            {
                // In design mode the displayed text is replaced by the raw content or by the
                // design name.
                if(contentType == AlfaDiagramObjectContentType.PlainText)
                    NodeShape.Text = originalContent;
                else 
                    NodeShape.Text = shape.DesignName;
            }
            NodeShape.State = state;
            NodeShape.Draw();
            if(CheckStateFlags(AlfaDiagramObjectState.HasNavigationElement))
                NodeShape.DrawNavigationElement();
        }

        protected bool ImageDefined()
        {
            // A reference with ClassId 0 counts as no stored image.
            if(imageRef.ClassId != 0 || imagePath != "")
                return true;
            return false;
        }

        protected NodeImage ReadImage()
        {
            if(owner == null || !ImageDefined())
                return null;
            NodeImage img = null;
            // The stored image wins over the file path; a stored reference that fails to load is
            // cleared, so later lookups fall through to the path.
            if(imageRef.ClassId != 0)
            {
                img = owner.ReadImage(imageRef);
                if(img == null)
                    imageRef = AlfaReference.Empty;
            }
            if(img == null && imagePath != "")
            {
                img = owner.ReadImage(imagePath);
            }
            return img;
        }

        protected void ReleaseImage()
        {
            if(owner == null)
                return;
            // Releases both sources, since either may have been used by ReadImage.
            if(imageRef.ClassId != 0)
            {
                owner.ReleaseImage(imageRef);
            }
            if(imagePath != "")
            {
                owner.ReleaseImage(imagePath);
            }
        }

        protected void RemoveImage()
        {
            // Release is tied to a loaded image, so owner release calls happen only after a
            // successful load.
            if(NodeShape.Image != null)
            {
                NodeShape.Image = null;
                ReleaseImage();
            }
        }

        protected override void BeforeRenderShape()
        {
            SetShapeImage();
        }
    }
}
